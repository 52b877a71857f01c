/*
 * Empty marker interfaces for report headers, versions, folders, files, subscriptions,
 * subscription parameters and subscription runs. Each takes a struct key type that is equatable to
 * itself.
 */
namespace Talrenia.TelerikReporting.Models;

public interface IReportHeader<TKey>
	where TKey : struct, IEquatable<TKey>
{
}

public interface IReportVersion<TKey>
	where TKey : struct, IEquatable<TKey>
{
}

public interface IReportFolder<TKey>
	where TKey : struct, IEquatable<TKey>
{
}

public interface IReportFile<TKey>
	where TKey : struct, IEquatable<TKey>
{
}

public interface IReportSubscriptionTelerik<TKey>
	where TKey : struct, IEquatable<TKey>
{
}

public interface IReportSubscriptionParameter<TKey>
	where TKey : struct, IEquatable<TKey>
{
}

public interface IReportSubscriptionTelerikRun<TKey>
	where TKey : struct, IEquatable<TKey>
{
}
