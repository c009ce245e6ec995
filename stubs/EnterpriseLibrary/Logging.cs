// Stands in for Enterprise Library Logging (Microsoft.Practices.EnterpriseLibrary.Logging), which is
// not served: the members the library calls, over System.Diagnostics trace listeners. A LogWriter
// holds named log sources, each with its listeners; an entry goes to the sources of its
// categories, or to the default source when none of them is known.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Practices.EnterpriseLibrary.Logging.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Logging.Formatters;

namespace Microsoft.Practices.EnterpriseLibrary.Logging
{
    public class LogEntry
    {
        public string Message { get; set; }

        public ICollection<string> Categories { get; set; } = new List<string>();

        public int Priority { get; set; } = -1;

        public int EventId { get; set; }

        public TraceEventType Severity { get; set; } = TraceEventType.Information;

        public string Title { get; set; }

        public DateTime TimeStamp { get; set; } = DateTime.UtcNow;

        public Guid ActivityId { get; set; } = Trace.CorrelationManager.ActivityId;

        public Guid? RelatedActivityId { get; set; }

        public IDictionary<string, object> ExtendedProperties { get; set; } = new Dictionary<string, object>();

        /// <summary>The extended property of the key as T (default when absent or of another type); taken out of the properties when <paramref name="remove"/> is true.</summary>
        public T GetExtendedProperty<T>(string key, bool remove)
        {
            object value;
            if (!ExtendedProperties.TryGetValue(key, out value))
                return default(T);
            if (remove)
                ExtendedProperties.Remove(key);
            return value is T ? (T)value : default(T);
        }

        public override string ToString() => Message;
    }

    public class LogSourceCollection : List<LogSourceData>
    {
        /// <summary>The source of the name; throws when there is none.</summary>
        public LogSourceData this[string name] => this.FirstOrDefault(s => s.Name == name) ?? throw new KeyNotFoundException(name);
    }

    public class LoggingConfiguration
    {
        public string DefaultSource { get; set; }

        public LogSourceCollection LogSources { get; } = new LogSourceCollection();

        public LogSourceData AddLogSource(string name, SourceLevels level, bool autoFlush)
        {
            var source = new LogSourceData(name, level, autoFlush);
            LogSources.Add(source);
            return source;
        }
    }

    public class LogWriter : IDisposable
    {
        readonly LoggingConfiguration configuration = new LoggingConfiguration();

        /// <summary>Changes the sources and listeners; writes wait until the change is done.</summary>
        public void Configure(Action<LoggingConfiguration> change)
        {
            lock (configuration)
                change(configuration);
        }

        public void Write(LogEntry entry)
        {
            lock (configuration)
            {
                var sources = configuration.LogSources.Where(s => entry.Categories.Contains(s.Name)).ToList();
                if (sources.Count == 0)
                    sources = configuration.LogSources.Where(s => s.Name == configuration.DefaultSource).ToList();
                foreach (var source in sources.Where(s => new SourceSwitch(s.Name) { Level = s.Level }.ShouldTrace(entry.Severity)))
                {
                    foreach (var listener in source.Listeners)
                    {
                        listener.TraceData(new TraceEventCache(), source.Name, entry.Severity, entry.EventId, entry);
                        if (source.AutoFlush)
                            listener.Flush();
                    }
                }
            }
        }

        public void Dispose()
        {
            lock (configuration)
                configuration.LogSources.SelectMany(s => s.Listeners).ToList().ForEach(l => l.Dispose());
        }
    }

    /// <summary>Makes the writer; its sources and listeners are set in code (LogWriter.Configure).</summary>
    public class LogWriterFactory
    {
        public LogWriterFactory()
        {
        }

        public LogWriterFactory(Common.Configuration.IConfigurationSource configurationSource)
        {
        }

        public LogWriter Create() => new LogWriter();
    }

    /// <summary>The process-wide writer.</summary>
    public static class Logger
    {
        static LogWriter writer;

        public static LogWriter Writer => writer ?? throw new InvalidOperationException("No log writer has been set.");

        public static void SetLogWriter(LogWriter logWriter, bool throwIfSet = true)
        {
            if (throwIfSet && writer != null)
                throw new InvalidOperationException("The log writer is already set.");
            writer = logWriter;
        }

        public static void Reset()
        {
            writer?.Dispose();
            writer = null;
        }

        public static void Write(LogEntry entry) => Writer.Write(entry);
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Logging.Configuration
{
    public class LogSourceData
    {
        public LogSourceData(string name, SourceLevels level, bool autoFlush)
        {
            Name = name;
            Level = level;
            AutoFlush = autoFlush;
        }

        public string Name { get; }

        public SourceLevels Level { get; }

        public bool AutoFlush { get; }

        public List<TraceListener> Listeners { get; } = new List<TraceListener>();

        public void AddTraceListener(TraceListener listener) => Listeners.Add(listener);
    }

    /// <summary>Names the configuration data of a custom listener; this replacement reads no configuration file.</summary>
    public class CustomTraceListenerData
    {
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Logging.Formatters
{
    public interface ILogFormatter
    {
        string Format(LogEntry log);
    }

    public static class TextFormatter
    {
        public static string FormatFixedIsoDate(DateTime value) => value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

        public static string FormatFixedTime(DateTime value) => value.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture);
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Logging.TraceListeners
{
    /// <summary>A listener that takes log entries; a derived class does the writing.</summary>
    public abstract class CustomTraceListener : TraceListener
    {
        public ILogFormatter Formatter { get; set; }
    }

    /// <summary>Appends each entry, formatted, to a text file between an optional header and footer.</summary>
    public class FlatFileTraceListener : CustomTraceListener
    {
        readonly string fileName;
        readonly string header;
        readonly string footer;

        public FlatFileTraceListener(string fileName, string header, string footer, ILogFormatter formatter)
        {
            this.fileName = fileName;
            this.header = header;
            this.footer = footer;
            Formatter = formatter;
        }

        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, object data)
        {
            if (Filter != null && !Filter.ShouldTrace(eventCache, source, eventType, id, null, null, data, null))
                return;
            var entry = data as LogEntry;
            var text = entry != null && Formatter != null ? Formatter.Format(entry) : data?.ToString();
            if (header != null)
                WriteLine(header);
            WriteLine(text);
            if (footer != null)
                WriteLine(footer);
        }

        public override void Write(string message)
        {
            lock (this)
                File.AppendAllText(fileName, message);
        }

        public override void WriteLine(string message) => Write(message + Environment.NewLine);
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Common.Configuration
{
    /// <summary>Names the configuration element type of a custom provider.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ConfigurationElementTypeAttribute : Attribute
    {
        public ConfigurationElementTypeAttribute(Type configurationType)
        {
            ConfigurationType = configurationType;
        }

        public Type ConfigurationType { get; }
    }
}
