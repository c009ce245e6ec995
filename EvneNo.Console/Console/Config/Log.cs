namespace EvneNo.Console.Config
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using EvneNo.Unity;
    using Microsoft.Practices.EnterpriseLibrary.Logging;
    using Microsoft.Practices.EnterpriseLibrary.Logging.Formatters;
    using Microsoft.Practices.EnterpriseLibrary.Logging.TraceListeners;
    using Microsoft.Practices.EnterpriseLibrary.Logging.Configuration;
    using global::Unity;

    /// <summary>
    /// Helper class containing methods and properties related to logging for console side assemblies.
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// Gets the current logger instance from the current unity container.
        /// </summary>
        public static IEventLogger Current => UnityContainerProvider.Resolve<IEventLogger>();

        /// <summary>
        /// Gets directory path where log file is generated.
        /// </summary>
        public static string LogDirectory => logDirectory.Value;

        /// <summary>
        /// Gets full path to file where log is generated.
        /// </summary>
        public static string LogFile => logFile.Value;

        /// <summary>
        /// Registers a new configured logger instance in the default unity container.
        /// </summary>
        public static void ConfigureLogging()
        {
            // A fresh writer is built from the factory configuration and then reshaped below.
            var logWriter = new LogWriterFactory().Create();

            logWriter.Configure(config =>
            {
                // Every other method here looks up the source by DefaultSource, so this name must
                // stay in step with them.
                config.DefaultSource = "General";
                var source = config.AddLogSource(config.DefaultSource, SourceLevels.All, true);

                // The first access fixes the timestamped folder for the rest of the process.
                var fileName = LogFile;
                // Any leftover file is removed so each setup log starts empty. Failures such as a
                // locked file are ignored so that logging setup still goes on.
                try
                {
                    if (File.Exists(fileName))
                        File.Delete(fileName);
                }
                catch { }
                using (var listener = new Disposer<FlatFileTraceListener>())
                {
                    listener.Object = new FlatFileTraceListener(fileName, null, null, null);
                    listener.Object.Formatter = new SetupLogFormatter();
                    source.AddTraceListener(listener.Detach());
                }
            });

            // With true, a second call throws while a writer is already set, so this must run once
            // per process.
            Logger.SetLogWriter(logWriter, true);
            UnityContainerProvider.Instance.RegisterInstance<IEventLogger>(EventLogger.CreateGeneralLog());
        }

        public static void CleanUp()
        {
            var logWriter = Logger.Writer;

            logWriter.Configure(config =>
            {
                // The lists are copied first because removing items from a live collection while
                // enumerating it throws. Listeners are disposed before they are removed.
                foreach (var logSource in config.LogSources.ToList())
                {
                    foreach (var traceListener in logSource.Listeners.ToList())
                    {
                        traceListener.Dispose();
                        logSource.Listeners.Remove(traceListener);
                    }
                    config.LogSources.Remove(logSource);
                }
            });
        }

        /// <summary>
        /// Adds a new trace listener to the list of application trace listeners.
        /// </summary>
        /// <param name="listener">Trace listener to add.</param>
        public static void AddTraceListener(TraceListener listener)
        {
            if (listener == null)
            {
                throw new ArgumentNullException(nameof(listener));
            }

            var writer = Logger.Writer;
            writer.Configure(config =>
            {
                // The indexer throws if the default source is absent, and Logger.Writer throws
                // when no writer has been set. ConfigureLogging must run first.
                var source = config.LogSources[config.DefaultSource];
                source.AddTraceListener(listener);
            });
        }

        public static void RemoveTraceListener(TraceListener listener)
        {
            if (listener == null)
            {
                throw new ArgumentNullException(nameof(listener));
            }

            var writer = Logger.Writer;
            writer.Configure(config =>
            {
                var source = config.LogSources[config.DefaultSource];
                // This only detaches the listener. It is not disposed here, so the caller still
                // owns it.
                source.Listeners.Remove(listener);
            });
        }

        public static void ConfigureLogger(Action<LoggingConfiguration, LogSourceData> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            var writer = Logger.Writer;
            writer.Configure(config =>
            {
                var source = config.LogSources[config.DefaultSource];
                action(config, source);
            });
        }

        /// <summary>
        /// Logs <paramref name="message"/> as Debug.
        /// </summary>
        /// <param name="message">Log message to write.</param>
        /// <param name="args">Message arguments.</param>
        /// <param name="logger">Logger instance to use.</param>
        /// <exception cref="System.ArgumentNullException">Throws if <paramref name="logger"/> is null.</exception>
        public static void LogDebug(this IEventLogger logger, string message, params object[] args)
        {
            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }

            // Debug messages are written at the Verbose level.
            logger.Log(message, TraceEventType.Verbose, args);
        }

        /// <summary>
        /// Logs <paramref name="message"/> as Information.
        /// </summary>
        /// <param name="message">Log message to write.</param>
        /// <param name="args">Message arguments.</param>
        /// <param name="logger">Logger instance to use.</param>
        /// <exception cref="System.ArgumentNullException">Throws if <paramref name="logger"/> is null.</exception>
        public static void LogInfo(this IEventLogger logger, string message, params object[] args)
        {
            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }

            logger.Log(message, TraceEventType.Information, args);
        }

        /// <summary>
        /// Logs <paramref name="message"/> as Warning.
        /// </summary>
        /// <param name="message">Log message to write.</param>
        /// <param name="args">Message arguments.</param>
        /// <param name="logger">Logger instance to use.</param>
        /// <exception cref="System.ArgumentNullException">Throws if <paramref name="logger"/> is null.</exception>
        public static void LogWarning(this IEventLogger logger, string message, params object[] args)
        {
            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }

            logger.Log(message, TraceEventType.Warning, args);
        }

        /// <summary>
        /// The folder name is local time at first access in yyyyMMdd-HHmmss form. Each run gets its
        /// own folder, but runs started within the same second share one.
        /// </summary>
        private static readonly Lazy<string> logDirectory = new Lazy<string>(() => Path.Combine(Path.Combine(SetupConfig.DefaultSetupDirectory, "Logs"), DateTime.Now.ToString("yyyyMMdd-HHmmss")));
        /// <summary>
        /// The file name is fixed, so all messages of one run go to a single file.
        /// </summary>
        private static readonly Lazy<string> logFile = new Lazy<string>(() => Path.Combine(LogDirectory, "SetupLog.txt"));
    }
}
