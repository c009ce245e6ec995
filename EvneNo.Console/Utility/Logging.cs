using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace EvneNo
{
    public interface IEventLogger
    {
        void Log(string message, TraceEventType type = TraceEventType.Information, params object[] args);

        void LogWithContext(string message, object context, TraceEventType type = TraceEventType.Information);

        void LogErrorWithContext(string message, Exception exception);

        IEventLoggerScope Scope(string message, TraceEventType type = TraceEventType.Verbose, params object[] args);
    }

    /// <summary>A logged operation: its messages are indented under it, and its end is logged on Dispose.</summary>
    public interface IEventLoggerScope : IEventLogger, IDisposable
    {
    }

    /// <summary>
    /// Writes to a System.Diagnostics trace source ("General", "Debug" or "Internal"); the host's
    /// configuration file chooses the listeners. A disabled logger writes nothing.
    /// </summary>
    public class EventLogger : IEventLogger
    {
        readonly TraceSource source;
        readonly string indent;

        public EventLogger(string name, bool enabled = true) : this(new TraceSource(name, SourceLevels.All), enabled, string.Empty)
        {
        }

        EventLogger(TraceSource source, bool enabled, string indent)
        {
            this.source = source;
            this.indent = indent;
            Enabled = enabled;
        }

        public static EventLogger CreateGeneralLog() => new EventLogger("General");

        public static EventLogger CreateDebugLog() => new EventLogger("Debug");

        public static EventLogger CreateInternalLog() => new EventLogger("Internal");

        public bool Enabled { get; set; }

        /// <summary>Name/value pairs appended to every message of this logger.</summary>
        public Dictionary<string, object> Context { get; } = new Dictionary<string, object>();

        public void Log(string message, TraceEventType type = TraceEventType.Information, params object[] args)
        {
            if (!Enabled)
                return;
            var text = args == null || args.Length == 0 ? message : string.Format(message, args);
            if (Context.Count > 0)
                text += " [" + Context.Select(p => p.Key + p.Value).Join(", ") + "]";
            source.TraceEvent(type, 0, indent + text);
            source.Flush();
        }

        public void LogError(string message) => Log(message, TraceEventType.Error);

        public void LogWithContext(string message, object context, TraceEventType type = TraceEventType.Information) =>
            Log(message + Environment.NewLine + context, type);

        public void LogErrorWithContext(string message, Exception exception) =>
            Log(message + Environment.NewLine + ExceptionHelper.FormatLogMessage(exception), TraceEventType.Error);

        public IEventLoggerScope Scope(string message, TraceEventType type = TraceEventType.Verbose, params object[] args)
        {
            Log(message, type, args);
            return new LoggerScope(new EventLogger(source, Enabled, indent + "  "), type);
        }

        sealed class LoggerScope : IEventLoggerScope
        {
            readonly EventLogger logger;
            readonly TraceEventType type;

            public LoggerScope(EventLogger logger, TraceEventType type)
            {
                this.logger = logger;
                this.type = type;
            }

            public void Log(string message, TraceEventType type = TraceEventType.Information, params object[] args) => logger.Log(message, type, args);

            public void LogWithContext(string message, object context, TraceEventType type = TraceEventType.Information) => logger.LogWithContext(message, context, type);

            public void LogErrorWithContext(string message, Exception exception) => logger.LogErrorWithContext(message, exception);

            public IEventLoggerScope Scope(string message, TraceEventType type = TraceEventType.Verbose, params object[] args) => logger.Scope(message, type, args);

            public void Dispose() => logger.Log("Done.", type);
        }
    }

    /// <summary>A logger that writes nothing, for work run without one.</summary>
    public sealed class DummyEventLogger : EventLogger, IDisposable
    {
        public DummyEventLogger() : base("Dummy", false)
        {
        }

        public void Dispose()
        {
        }
    }

    public static class EventLoggerExtensions
    {
        /// <summary>A scope whose first entry is the context.</summary>
        public static IEventLoggerScope Scope(this IEventLogger logger, string message, object context, TraceEventType type, params object[] args)
        {
            var scope = logger.Scope(message, type, args);
            scope.LogWithContext("Context", context, type);
            return scope;
        }

        /// <summary>Logs an information message formatted with <paramref name="args"/>.</summary>
        public static void Log(this IEventLogger logger, string message, params object[] args) => logger.Log(message, TraceEventType.Information, args);

        /// <summary>Logs the message with details that are made only for a logger that writes.</summary>
        public static void Log(this IEventLogger logger, string message, Func<string> details, TraceEventType type)
        {
            if (!(logger is EventLogger e) || e.Enabled)
                logger.LogWithContext(message, details(), type);
        }
    }

    /// <summary>The debug log, written only when the setting that enables it is on.</summary>
    public class DebugLogHelper
    {
        public DebugLogHelper(bool enabled)
        {
            Log = EventLogger.CreateDebugLog();
            Log.Enabled = enabled;
        }

        public EventLogger Log { get; }
    }

    public static class ExceptionHelper
    {
        static readonly Lazy<EventLogger> log = new Lazy<EventLogger>(EventLogger.CreateGeneralLog);

        /// <summary>Type, message and stack of the exception and of each inner one.</summary>
        public static string FormatLogMessage(Exception exception)
        {
            var builder = new StringBuilder();
            for (var e = exception; e != null; e = e.InnerException)
            {
                builder.AppendFormat("{0}: {1}", e.GetType().FullName, e.Message).AppendLine();
                if (e.StackTrace != null)
                    builder.AppendLine(e.StackTrace);
            }
            return builder.ToString();
        }

        /// <summary>Logs the exception to the general log, with name/value pairs of context.</summary>
        public static void LogException(this Exception exception, string message = null, params object[] context)
        {
            var text = message ?? exception.Message;
            for (var i = 0; i + 1 < context.Length; i += 2)
                text += string.Format(" {0}: {1}", context[i], context[i + 1]);
            LogException(exception, text, log.Value);
        }

        /// <summary>Logs the exception to the given logger or scope.</summary>
        public static void LogException(Exception exception, string message, IEventLogger logger) =>
            logger.LogErrorWithContext(message ?? exception.Message, exception);

        /// <summary>Logs the exception; with <paramref name="rethrow"/> it goes on to the caller.</summary>
        public static void HandleException(Exception exception, bool rethrow)
        {
            LogException(exception);
            if (rethrow)
                throw exception;
        }
    }
}
