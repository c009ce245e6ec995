/*
 * Writes trace events into a SQLite log database and batches the inserts in transactions. On the
 * first traced event, EnsureDatabase opens the file named by the fileName attribute, creating its
 * schema or moving aside a file whose schema is not current. TraceData turns each event into a
 * LogItem and inserts it under the shared lock, committing after a run of 1000 counted writes. A
 * 10-second timer, stopped during each write and restarted after it, commits whatever is pending
 * once writes go quiet. Dispose releases the timer and the database handler.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Timers;
using EvneNo.Data.SqlBuilder;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Microsoft.Practices.EnterpriseLibrary.Logging.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Logging.TraceListeners;

namespace EvneNo.Console.Logging
{
    [ConfigurationElementType(typeof(CustomTraceListenerData))]
    public class SQLiteTraceListener : CustomTraceListener
    {
        #region Constants
        /// <summary>
        /// Idle period in seconds, converted to milliseconds for the timer, after which pending
        /// inserts are committed.
        /// </summary>
        private const int TimerIntervalInSeconds = 10;
        private const int MaxEntriesToLogAtOnce = 1000;
        private const string FileNameAttribute = "fileName";
        #endregion

        #region Fields
        /// <summary>
        /// Guards dbHandler, writeCount and the open transaction, which are shared between
        /// TraceData and the timer callback that runs on a thread-pool thread.
        /// </summary>
        private readonly object locker = new object();
        private LogDbHandler dbHandler;
        private int writeCount;
        private Timer timer;
        #endregion

        #region Constructors
        public SQLiteTraceListener()
        {
            timer = new Timer(TimerIntervalInSeconds * 1000);
            timer.Elapsed += this.TimerOnElapsed;
        }
        #endregion

        #region Private
        private bool EnsureDatabase()
        {
            // Double-checked: the unlocked check is the fast path, and the second check inside the
            // lock stops two threads from both opening the file.
            if (this.dbHandler != null)
            {
                return true;
            }

            lock (this.locker)
            {
                if (this.dbHandler != null)
                {
                    return true;
                }

                string filePath = this.Attributes[FileNameAttribute];
                // A relative fileName is resolved against the application base directory, so
                // Logs\trace.db becomes that directory plus Logs\trace.db.
                if (!Path.IsPathRooted(filePath))
                {
                    filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, filePath);
                }

                bool doCreateStructure = !File.Exists(filePath);
                if (doCreateStructure)
                {
                    var directory = Path.GetDirectoryName(filePath);
                    // If directory is empty that means that we are in root path - skip structure creation in that case.
                    if (!StringUtility.IsNullOrEmpty(directory))
                    {
                        if (!Directory.Exists(directory))
                        {
                            Directory.CreateDirectory(directory);
                        }
                    }
                }

                string originalFilePath = filePath;
                // Backup names always derive from the original path with a fresh Guid, so app.db
                // becomes app-<guid>.db in the same folder and repeated retries never stack
                // suffixes.
                Func<string> getBackupFileName = () => Path.Combine(
                    Path.GetDirectoryName(originalFilePath),
                    $"{Path.GetFileNameWithoutExtension(originalFilePath)}-{Guid.NewGuid()}{Path.GetExtension(originalFilePath)}"
                );

                // Set before the loop so the catch block can close it; it is reset to null only
                // when the last attempt fails.
                this.dbHandler = new LogDbHandler(null);

                const int maxOpeningAttempts = 2;
                // attempt starts at 2 and drops by one per failed pass, so opening is tried up to
                // three times, first at the configured path and then at two fresh backup names;
                // the third failure rethrows.
                for (int attempt = maxOpeningAttempts; ; attempt--)
                {
                    try
                    {
                        Action open = () => this.dbHandler.Open(filePath, true);
                        open();

                        if (doCreateStructure)
                        {
                            this.dbHandler.CreateStructure();
                        }
                        else if (!this.dbHandler.ReadProperties().IsCurrentVersion)
                        {
                            // An outdated file is closed and renamed to a backup name, and a new
                            // file with the current structure is created at the configured path;
                            // if the rename fails, the new file goes to a backup name instead and
                            // the old file stays untouched.
                            this.dbHandler.Close();

                            // File schema is not current, so move (rename) it
                            try
                            {
                                File.Move(filePath, getBackupFileName());
                            }
                            catch (Exception)
                            {
                                // Move operation failed, leave existing file as is but don't use it.
                                filePath = getBackupFileName();
                            }

                            // Try to open and create structure in new file
                            open();
                            this.dbHandler.CreateStructure();
                        }

                        break;
                    }
                    catch (Exception)
                    {
                        // At first open SQLite database should write version and close db.
                        // If during attempt it fails to open db for some reason then close db and retry
                        // with backup file path.
                        if (attempt <= 0)
                        {
                            this.dbHandler = null;
                            throw;
                        }

                        this.dbHandler.Close();
                        filePath = getBackupFileName();
                        // If there is no current file that means we want to create into other file
                        if (!doCreateStructure)
                        {
                            // From here on the retry target is a new file, so its structure must
                            // be created rather than its version read.
                            doCreateStructure = true;
                        }
                    }
                }
            }
            return true;
        }
        #endregion

        #region Overrides
        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, object data)
        {
            // check the event type filter
            if (this.Filter != null && !this.Filter.ShouldTrace(eventCache, source, eventType, id, null, null, data, null))
            {
                return;
            }

            if (!this.EnsureDatabase())
            {
                return;
            }

            var logEntry = data as LogEntry;

            lock (this.locker)
            {
                // Stopping the timer keeps its commit from firing during this insert; the finally
                // block restarts it, so the 10 seconds count from the last write.
                this.timer.Stop();
                // The comparison uses the value before the increment, so the commit runs on the
                // call that finds 1000 writes already counted; the counter is then reset to 0 for
                // the next batch.
                if (this.writeCount++ == MaxEntriesToLogAtOnce)
                {
                    this.dbHandler.CommitTransactionSafe();
                    this.writeCount = 0;
                }

                this.dbHandler.BeginTransactionSafe();
                try
                {                    
                    LogItem item;
                    if (logEntry != null)
                    {
                        item = new LogItem
                        {
                            Timestamp = logEntry.TimeStamp,
                            // In WCF tracing an activity should be traced as ActivityId. 
                            // Guid.Empty is possible in the activity's id that's why it's better to check all possible values.
                            Id = logEntry.ActivityId == Guid.Empty ? (Guid?)null : logEntry.ActivityId,
                            ParentId = logEntry.RelatedActivityId,
                            Category = logEntry.Categories.FirstOrDefault(),
                            Severity = logEntry.Severity,
                            Message = logEntry.Message,
                            Source = logEntry.GetExtendedProperty<string>("Source", true)
                        };

                        // A Data extended property is stored as is; only when it is empty are the
                        // exception text and the list of extended properties used instead.
                        string traceData = logEntry.GetExtendedProperty<string>("Data", true);
                        if (!StringUtility.IsNullOrEmpty(traceData))
                        {
                            item.Data = traceData;
                        }
                        else
                        {
                            var ex = logEntry.GetExtendedProperty<Exception>("Exception", true);
                            if (ex != null)
                            {
                                // The exception's formatted message is used only when the entry
                                // has no message of its own.
                                if (StringUtility.IsNullOrEmpty(item.Message))
                                {
                                    item.Message = ExceptionHelper.FormatLogMessage(ex);
                                }
                                item.Data = ex.ToString();
                            }
                            if (logEntry.ExtendedProperties.Count > 0)
                            {
                                var sb = new StringBuilder();
                                var skipper = new FirstActionSkipper();
                                foreach (var prop in logEntry.ExtendedProperties)
                                {
                                    skipper.Action(() => sb.AppendLine());
                                    // Each extended property becomes a "key: value" line with null
                                    // values written as empty text, and the lines are appended
                                    // after any exception text on a new line.
                                    sb.AppendFormat("{0}: {1}", prop.Key, prop.Value ?? string.Empty);
                                }
                                if (!StringUtility.IsNullOrEmpty(item.Data))
                                {
                                    item.Data += Environment.NewLine;
                                    item.Data += sb.ToString();
                                }
                                else
                                {
                                    item.Data = sb.ToString();
                                }
                            }
                        }
                    }
                    else
                    {
                        item = new LogItem
                        {
                            Timestamp = eventCache?.DateTime.ToUniversalTime() ?? DateTime.UtcNow,
                            Severity = eventType,
                            Message = data?.ToString() ?? "Empty Message"
                        };
                    }

                    // An exception while building or inserting the item is caught below and that
                    // event is dropped.
                    this.dbHandler.Insert(item);
                }
                // ReSharper disable once EmptyGeneralCatchClause
                catch (Exception)
                {
                    // NOTE: There is a chance that some events will not be saved, which is acceptable
                }
                finally
                {
                    this.timer.Start();
                }
            }
        }     
        private void TimerOnElapsed(object sender, ElapsedEventArgs e)
        {
            lock (this.locker)
            {
                // Stopped so the timer fires once per idle period; TraceData restarts it on the
                // next write.
                this.timer.Stop();
                // writeCount is not reset here, so the count toward 1000 carries on across timer
                // commits.
                this.dbHandler.CommitTransactionSafe();
            }
        }
        protected override string[] GetSupportedAttributes()
        {
            return new[] { FileNameAttribute };
        }
        public override void Write(string message)
        {
            // Deliberately ignored
        }
        public override void WriteLine(string message)
        {
            // Deliberately ignored
        }
        protected override void Dispose(bool disposing)
        {
            try
            {
                // Managed resources are released only on explicit disposal, and the base Dispose
                // runs in every case.
                if (!disposing)
                {
                    return;
                }

                if (timer != null)
                {
                    timer.Dispose();
                    timer = null;
                }
                if (this.dbHandler != null)
                {
                    this.dbHandler.Dispose();
                    this.dbHandler = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
        #endregion
    }
}
