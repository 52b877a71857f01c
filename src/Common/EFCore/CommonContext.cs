using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using Talrenia.Common.Models;
using Talrenia.Company.Data;
using Talrenia.Workflow.Data;
using Talrenia.Accounting.Data;
using Talrenia.Common.Helpers;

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
