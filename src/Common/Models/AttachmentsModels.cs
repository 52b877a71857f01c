/*
 * Empty key-typed markers for attachments and the links that attach them.
 */
namespace Talrenia.Common.Models;

public interface IAttachment<TKey>
	where TKey : struct, IEquatable<TKey>
{
}

public interface IAttachmentLink<TKey>
	where TKey : struct, IEquatable<TKey>
{
}
