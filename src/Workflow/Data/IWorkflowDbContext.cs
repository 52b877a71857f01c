/*
 * Requires a context to expose workflow instances, their activities and the blocking and
 * completion links between them, all keyed by the struct TKey. It must also expose the template
 * sets that describe workflows and activities.
 */
using Talrenia.Common.EFCore;
using Talrenia.Common.Models;

namespace Talrenia.Workflow.Data;

public interface IWorkflowDbContext<TKey> : IDbContext, IDisposable
	where TKey : struct, IEquatable<TKey>
{
	GenericDbSet<IWorkflow<TKey>> Workflow { get; }
	GenericDbSet<IWorkflowActivity<TKey>> WorkflowActivity { get; }
	GenericDbSet<IWorkflowActivityBlockingLink<TKey>> WorkflowActivityBlockingLink { get; }
	GenericDbSet<IWorkflowActivityCompletionLink<TKey>> WorkflowActivityCompletionLink { get; }
	/// <summary>
	/// From here on the template sets are not generic, so they do not follow the context's TKey.
	/// </summary>
	GenericDbSet<IWorkflowActivityTemplate> WorkflowActivityTemplate { get; }
	GenericDbSet<IWorkflowActivityTemplateRoleLink> WorkflowActivityTemplateRoleLink { get; }
	GenericDbSet<IWorkflowTemplate> WorkflowTemplate { get; }
	GenericDbSet<IWorkflowTemplateActivity> WorkflowTemplateActivity { get; }
	GenericDbSet<IWorkflowTemplateActivityAction> WorkflowTemplateActivityAction { get; }
	GenericDbSet<IWorkflowTemplateValidParentLink> WorkflowTemplateValidParentLink { get; }
	GenericDbSet<IWorkflowTemplateWorkflowTemplateActivityBlockingLink> WorkflowTemplateWorkflowTemplateActivityBlockingLink { get; }
	GenericDbSet<IWorkflowTemplateWorkflowTemplateActivityCompletionLink> WorkflowTemplateWorkflowTemplateActivityCompletionLink { get; }
}
