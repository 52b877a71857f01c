/*
 * Error-log contract with level, source, message, stack trace and a batch value that is Guid?
 * whatever TKey is. Alongside it are empty markers for script history and code tables.
 */
namespace Talrenia.Common.Models;

public interface IErrorLog<TKey>
	where TKey : struct, IEquatable<TKey>
{
	string? ErrorLevel { get; set; }
	string? Source { get; set; }
	string? Message { get; set; }
	string? StackTrace { get; set; }
	Guid? Batch { get; set; }
}

public interface IOneTimeScriptHistory<TKey>
	where TKey : struct, IEquatable<TKey>
{
}

public interface ICode
{
}

public interface ISysCode
{
}
