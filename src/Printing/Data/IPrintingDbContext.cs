/*
 * Requires a context to expose print client, client printer, printer settings and print queue
 * sets, all keyed by the struct TKey.
 */
using Talrenia.Common.EFCore;
using Talrenia.Common.Models;

namespace Talrenia.Printing.Data;

public interface IPrintingDbContext<TKey> : IDbContext, IDisposable
	where TKey : struct, IEquatable<TKey>
{
	GenericDbSet<IPrintClient<TKey>> PrintClient { get; }
	GenericDbSet<IPrintClientPrinter<TKey>> PrintClientPrinter { get; }
	GenericDbSet<IPrinterSettings<TKey>> PrinterSettings { get; }
	GenericDbSet<IPrintQueue<TKey>> PrintQueue { get; }
}
