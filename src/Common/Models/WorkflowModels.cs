/*
 * Empty markers for workflows and their templates. The four runtime workflow and activity markers
 * take a struct key type that is equatable to itself.
 */
namespace Talrenia.Common.Models;

public interface IWorkflow<TKey>
	where TKey : struct, IEquatable<TKey>
{
}

public interface IWorkflowActivity<TKey>
	where TKey : struct, IEquatable<TKey>
{
}

public interface IWorkflowActivityBlockingLink<TKey>
	where TKey : struct, IEquatable<TKey>
{
}

public interface IWorkflowActivityCompletionLink<TKey>
	where TKey : struct, IEquatable<TKey>
{
}

/// <summary>
/// Template-side markers from here to the end take no key type parameter.
/// </summary>
public interface IWorkflowActivityTemplate
{
}

public interface IWorkflowActivityTemplateRoleLink
{
}

public interface IWorkflowTemplate
{
}

public interface IWorkflowTemplateActivity
{
}

public interface IWorkflowTemplateActivityAction
{
}

public interface IWorkflowTemplateValidParentLink
{
}

public interface IWorkflowTemplateWorkflowTemplateActivityBlockingLink
{
}

public interface IWorkflowTemplateWorkflowTemplateActivityCompletionLink
{
}
