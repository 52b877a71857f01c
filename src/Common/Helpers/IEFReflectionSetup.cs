/*
 * Describes setup of an EF Core context by reflection: it configures a context and exposes foreign
 * key names for each entity type, plus table information.
 */
using System.Collections.Immutable;
using Microsoft.EntityFrameworkCore;

namespace Talrenia.Common.Helpers;

public interface IEFReflectionSetup<TDbContext> where TDbContext : DbContext
{
	public void ConfigureContext(DbContext dbContext);

	public IReadOnlyDictionary<Type, IImmutableSet<string>> ForeignKeys { get; }

	public IImmutableList<TableInfo> TableInfos { get; }
}
