/*
 * Splits error logging and one-time script history into separate single-set contracts, so a
 * context can implement either one on its own, each with a struct key.
 */
using Talrenia.Common.Models;

namespace Talrenia.Common.EFCore;

public interface IErrorLogDbContext<TKey> : IDbContext, IDisposable
	where TKey : struct, IEquatable<TKey>
{
	GenericDbSet<IErrorLog<TKey>> ErrorLog { get; }
}

public interface IOneTimeScriptHistoryDbContext<TKey> : IDbContext, IDisposable
	where TKey : struct, IEquatable<TKey>
{
	GenericDbSet<IOneTimeScriptHistory<TKey>> OneTimeScriptHistory { get; }
}
