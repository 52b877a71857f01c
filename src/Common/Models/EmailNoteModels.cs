/*
 * Empty markers for email notes, links, templates, queues, user settings, tags and privacy groups.
 * The first eight take a struct key type that is equatable to itself, while the last two take
 * none.
 */
namespace Talrenia.Common.Models;

public interface IEmailNote<TKey>
	where TKey : struct, IEquatable<TKey>
{
}

public interface IEmailNoteLink<TKey>
	where TKey : struct, IEquatable<TKey>
{
}

public interface IEmailTemplate<TKey>
	where TKey : struct, IEquatable<TKey>
{
}

public interface IEmailQueue<TKey>
	where TKey : struct, IEquatable<TKey>
{
}

public interface IEmailNoteUserSettings<TKey>
	where TKey : struct, IEquatable<TKey>
{
}

public interface IEmailNoteTagLink<TKey>
	where TKey : struct, IEquatable<TKey>
{
}

public interface IEmailNotePrivacyGroups<TKey>
	where TKey : struct, IEquatable<TKey>
{
}

public interface IEmailNotePrivacyGroupsDetail<TKey>
	where TKey : struct, IEquatable<TKey>
{
}

/// <summary>
/// From here down the tag markers carry no key type parameter.
/// </summary>
public interface ICodeEmailNoteTag
{
}

public interface ISysEmailNoteTagGroup
{
}
