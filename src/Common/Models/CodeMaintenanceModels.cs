/*
 * Empty key-typed marker for code-table maintenance log entries.
 */
namespace Talrenia.Common.Models;

public interface ICodeTableMaintenanceLog<TKey>
	where TKey : struct, IEquatable<TKey>
{
}
