/*
 * Empty key-typed markers for background job runs and job status.
 */
namespace Talrenia.Common.Models;

public interface IJobRun<TKey>
	where TKey : struct, IEquatable<TKey>
{
}

public interface IJobStatus<TKey>
	where TKey : struct, IEquatable<TKey>
{
}
