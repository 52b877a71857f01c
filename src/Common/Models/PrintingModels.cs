/*
 * Empty key-typed markers for print clients, their printers, printer settings and the print queue.
 */
namespace Talrenia.Common.Models;

public interface IPrintClient<TKey>
	where TKey : struct, IEquatable<TKey>
{
}

public interface IPrintClientPrinter<TKey>
	where TKey : struct, IEquatable<TKey>
{
}

public interface IPrinterSettings<TKey>
	where TKey : struct, IEquatable<TKey>
{
}

public interface IPrintQueue<TKey>
	where TKey : struct, IEquatable<TKey>
{
}
