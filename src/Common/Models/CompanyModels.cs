/*
 * Empty key-typed markers; Program's Company and Contact implement them with Guid keys.
 */
namespace Talrenia.Common.Models;

public interface ICompany<TKey>
	where TKey : struct, IEquatable<TKey>
{
}

public interface IContact<TKey>
	where TKey : struct, IEquatable<TKey>
{
}
