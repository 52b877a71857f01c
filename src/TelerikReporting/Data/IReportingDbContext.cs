/*
 * Lists the report, folder and subscription sets a reporting context must supply. The folder, file
 * and subscription sets use TKey, while the report header and version sets are fixed to Guid
 * whatever TKey is.
 */
using Talrenia.Common.EFCore;
using Talrenia.TelerikReporting.Models;

namespace Talrenia.TelerikReporting.Data;

public interface IReportingDbContext<TKey> : IDbContext, IDisposable
	where TKey : struct, IEquatable<TKey>
{
	GenericDbSet<IReportHeader<Guid>> ReportHeader { get; }
	GenericDbSet<IReportVersion<Guid>> ReportVersion { get; }

	GenericDbSet<IReportFolder<TKey>> ReportFolders { get; }
	GenericDbSet<IReportFile<TKey>> Reports { get; }

	GenericDbSet<IReportSubscriptionTelerik<TKey>> ReportSubscriptionTelerik { get; }
	GenericDbSet<IReportSubscriptionParameter<TKey>> ReportSubscriptionParameter { get; }
	GenericDbSet<IReportSubscriptionTelerikRun<TKey>> ReportSubscriptionTelerikRun { get; }
}
