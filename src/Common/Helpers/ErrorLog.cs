/*
 * Extends the standard logging abstraction with parent logger, batch and source state. It adds
 * calls that log exceptions, HTTP responses or text, or that write a database entry.
 */
using System;
using System.Net.Http;

namespace Talrenia.Common.Helpers;

/// <summary>
/// Values are implicit and count up from 0 in declared order, so inserting a member renumbers every
/// member after it.
/// </summary>
public enum LogEntryErrorLevel {
	Information,
	Warning,
	Debug,
	Error,
	Response,
	Request,
	JobRun
}

public interface ILogger : Microsoft.Extensions.Logging.ILogger {
	ILogger ParentLogger { get; set; }
	Guid? Batch { get; set; }
	string Source { get; set; }
	void LogError(Exception ex);
	void LogError(HttpResponseMessage Response);
	void LogError(string Message);
	void LogErrorBatch(Exception ex);
	void LogMessage(LogEntryErrorLevel LogEntryLevel, string Message);
	void LogMessageBatch(LogEntryErrorLevel LogEntryLevel, string Message);
	void WriteLogEntryDB(LogEntryErrorLevel ErrorLevel, string Source, string Message, string StackTrace = null, Guid? Batch = null);
}
