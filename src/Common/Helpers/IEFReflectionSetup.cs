using System.Collections.Immutable;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace Talrenia.Common.Helpers;

public interface IEFReflectionSetup<TDbContext> where TDbContext : DbContext
{
	public void ConfigureContext(DbContext dbContext);

	public IReadOnlyDictionary<Type, IImmutableSet<string>> ForeignKeys { get; }

	public IImmutableList<TableInfo> TableInfos { get; }
}
