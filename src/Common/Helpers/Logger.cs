/*
 * Writes log records as database rows through an IErrorLogDbContext, serving both the unqualified
 * ILogger interface and Microsoft.Extensions.Logging.ILogger. Each call takes the calling method's
 * name from the stack as the source, unless the Source property is set. It then passes level,
 * message, stack trace and an optional batch id to WriteLogEntryDB. Batch ids group related
 * records: a logger with a parent takes its batch from the top of the parent chain, and BeginScope
 * swaps in a fresh batch until the scope is disposed.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Talrenia.Common.EFCore;
using Talrenia.Common.Models;

namespace Talrenia.Common.Helpers
{
    public class Logger<TKey> : ILogger, Microsoft.Extensions.Logging.ILogger
        where TKey : struct, IEquatable<TKey>
    {
        /// <summary>
        /// Saves the batch and source current at creation and gives the logger a new batch id;
        /// Dispose restores both saved values, so records written inside the using block share one
        /// new batch.
        /// </summary>
        public class LoggerScope : IDisposable
        {
            private readonly Logger<TKey> logger;
            private readonly Guid? batch;
            private readonly string? source;

            public LoggerScope(Logger<TKey> logger, Guid? batch, string? source)
            {
                this.logger = logger;
                this.batch = batch;
                this.source = source;
                logger.Batch = Guid.NewGuid();
            }
            
            public void Dispose()
            {
                logger.Batch = batch;
                logger.Source = source;
            }
        }
        
        readonly IErrorLogDbContext<TKey> db;
        readonly IServiceScopeFactory? serviceScopeFactory;
        public string? Source { get; set; }
        public LogLevel MinimumLevel { get; set; } = LogLevel.Trace;

        private Guid? _Batch;

        public Guid? Batch
        {
            get
            {
                if (ParentLogger != null)
                {
                    // Each step overwrites _Batch, so the value returned and cached is the batch
                    // of the topmost logger in the parent chain.
                    for (ILogger? pl = ParentLogger; pl != null; pl = pl.ParentLogger)
                    {
                        _Batch = pl.Batch;
                    }
                }

                return _Batch;
            }
            set { _Batch = value; }
        }
        public ILogger? ParentLogger { get; set; } = null;

        public Logger(IErrorLogDbContext<TKey> db)
        {
            this.db = db;
        }

        public Logger(IServiceScopeFactory serviceScopeFactory)
        {
            this.serviceScopeFactory = serviceScopeFactory;
        }

        public virtual void WriteLogEntryDB(LogEntryErrorLevel ErrorLevel, string? Source, string? Message, string? StackTrace = null, Guid? Batch = null)
        {
            try
            {
                // With a scope factory, each write resolves its own context from a new scope that
                // is disposed afterwards; otherwise the context passed to the constructor is
                // reused.
                using var scope = serviceScopeFactory?.CreateScope();
                var db = scope?.ServiceProvider.GetRequiredService<IErrorLogDbContext<TKey>>() ?? this.db;
                IErrorLog<TKey> entry = db.ErrorLog.New();
                entry.ErrorLevel = ErrorLevel.ToString();
                entry.Source = Source;
                entry.Message = Message;
                entry.StackTrace = StackTrace;
                entry.Batch = Batch;

                db.ErrorLog.Add(entry);
                // Each record is saved by its own SaveChanges call; any exception during the write
                // is caught and discarded, so logging does not throw to the caller.
                db.SaveChanges();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// NoInlining keeps this method as its own stack frame, so frame 1 is its caller, whose
        /// name becomes the source.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LogErrorBatch(Exception ex)
        {
            var st = new StackTrace();
            var sf = st.GetFrame(1);
            string? LogSource = sf?.GetMethod()?.Name;

            string? LogMessage = ex.Message;
            string? LogStackTrace = ex.StackTrace;
            // Only the first inner exception is appended, joined by CRLF; deeper ones are not
            // included.
            if (ex.InnerException != null)
            {
                LogMessage += "\r\n" + ex.InnerException.Message;
                LogStackTrace += "\r\n" + ex.InnerException.StackTrace;
            }

            // Unlike LogError, this passes the current Batch, so the record joins the active
            // batch.
            WriteLogEntryDB(LogEntryErrorLevel.Error, 
                Source ?? LogSource, LogMessage, LogStackTrace, Batch);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LogError(Exception ex)
        {
            var st = new StackTrace();
            var sf = st.GetFrame(1);
            string? LogSource = sf?.GetMethod()?.Name;

            string? LogMessage = ex.Message;
            string? LogStackTrace = ex.StackTrace;
            if (ex.InnerException != null)
            {
                LogMessage += "\r\n" + ex.InnerException.Message;
                LogStackTrace += "\r\n" + ex.InnerException.StackTrace;
            }

            WriteLogEntryDB(LogEntryErrorLevel.Error,
                Source ?? LogSource, LogMessage, LogStackTrace);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LogError(string Message)
        {
            var st = new StackTrace();
            var sf = st.GetFrame(1);
            string? LogSource = sf?.GetMethod()?.Name;

            WriteLogEntryDB(LogEntryErrorLevel.Error, Source ?? LogSource, Message: Message);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LogError(System.Net.Http.HttpResponseMessage Response)
        {
            var st = new StackTrace();
            var sf = st.GetFrame(1);
            string? LogSource = sf?.GetMethod()?.Name;

            // With a null Response both parts are empty, so the message is just a line break.
            string? Message = Response?.StatusCode.ToString() + "\r\n" + Response?.RequestMessage;

            WriteLogEntryDB(LogEntryErrorLevel.Error, Source ?? LogSource, Message: Message);
        }

        public void LogMessageBatch(LogEntryErrorLevel LogEntryLevel, string Message)
        {
            var st = new StackTrace();
            var sf = st.GetFrame(1);
            string? LogSource = sf?.GetMethod()?.Name;

            WriteLogEntryDB(LogEntryLevel, Source ?? LogSource, Message, null, Batch);
        }

        public void LogMessage(LogEntryErrorLevel LogEntryLevel, string Message)
        {
            var st = new StackTrace();
            var sf = st.GetFrame(1);
            string? LogSource = sf?.GetMethod()?.Name;

            WriteLogEntryDB(LogEntryLevel, Source ?? LogSource, Message);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void Microsoft.Extensions.Logging.ILogger.Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
        {
            // Entries below MinimumLevel are dropped, matching IsEnabled; with the default of
            // Trace, nothing is dropped.
            if (logLevel < MinimumLevel)
                return;

            var st = new StackTrace();
            var sf = st.GetFrame(1);
            string? LogSource = sf?.GetMethod()?.Name;

            string? LogStackTrace = exception?.StackTrace;
            if(exception?.InnerException != null)
            {
                LogStackTrace += "\r\n" + exception.InnerException.StackTrace;
            }

            // The message comes from the supplied formatter; no batch is passed, so records from
            // this path carry none.
            WriteLogEntryDB(GetLogEntryErrorLevel(logLevel), 
                Source ?? LogSource, 
                formatter(state, exception), 
                LogStackTrace,
                null);
        }

        private LogLevel GetLogLevel(LogEntryErrorLevel logEntryLevel)
        {
            return logEntryLevel switch
            {
                LogEntryErrorLevel.Information => LogLevel.Information,
                LogEntryErrorLevel.Warning => LogLevel.Warning,
                LogEntryErrorLevel.Debug => LogLevel.Debug,
                LogEntryErrorLevel.Error => LogLevel.Error,
                LogEntryErrorLevel.Response => LogLevel.Information,
                LogEntryErrorLevel.Request =>LogLevel.Information,
                LogEntryErrorLevel.JobRun =>LogLevel.Information,
                _ => LogLevel.Information
            };
        }

        private LogEntryErrorLevel GetLogEntryErrorLevel(LogLevel logLevel)
        {
            // Critical folds into Error; Trace, None and any other level map to Information.
            return logLevel switch
             {
                 LogLevel.Information => LogEntryErrorLevel.Information,
                 LogLevel.Warning => LogEntryErrorLevel.Warning,
                 LogLevel.Debug => LogEntryErrorLevel.Debug,
                 LogLevel.Error => LogEntryErrorLevel.Error,
                 LogLevel.Critical => LogEntryErrorLevel.Error,
                 _ => LogEntryErrorLevel.Information
             };
        }

        bool Microsoft.Extensions.Logging.ILogger.IsEnabled(LogLevel logLevel)
        {
            return logLevel >= MinimumLevel;
        }

        IDisposable Microsoft.Extensions.Logging.ILogger.BeginScope<TState>(TState state)
        {
            // The state argument is ignored; the scope only manages Batch and Source.
            return new LoggerScope(this, Batch, Source);
        }
    }
}
