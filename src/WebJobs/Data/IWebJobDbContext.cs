/*
 * Requires a context to expose job run and job status sets keyed by the struct TKey.
 */
using Talrenia.Common.EFCore;
using Talrenia.Common.Models;

namespace Talrenia.WebJobs.Data;

public interface IWebJobDbContext<TKey> : IDbContext, IDisposable
	where TKey : struct, IEquatable<TKey>
{
	GenericDbSet<IJobRun<TKey>> JobRun { get; }
	GenericDbSet<IJobStatus<TKey>> JobStatus { get; }
}
