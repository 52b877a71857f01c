/*
 * Requires a context to expose the code-table maintenance log as a set keyed by the struct TKey.
 */
using Talrenia.Common.EFCore;
using Talrenia.Common.Models;

namespace Talrenia.CodeMaintenance.Data;

public interface ICodeMaintenanceDbContext<TKey> : IDbContext, IDisposable
	where TKey : struct, IEquatable<TKey>
{
	GenericDbSet<ICodeTableMaintenanceLog<TKey>> CodeTableMaintenanceLog { get; }
}
