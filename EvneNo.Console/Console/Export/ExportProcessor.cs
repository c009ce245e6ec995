/*
 * Runs one export query and passes each row, after column and row processing, to a caller's
 * callback, while other threads follow progress through the processor. State shared with those
 * threads (done flag, error, total rows, last access time) is guarded by the processor's own
 * monitor, which ExportStream also locks when it flushes. SetDone, the TotalRows setter, Cancel
 * and each flush pulse that monitor to wake a waiter. Cancellation goes through the query registry
 * keyed by Id and UserId, and an idle check cancels an export whose consumer stops touching the
 * processor.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.AccessControl;
using System.Threading;
using EvneNo.Console.Config;
using EvneNo.Console.Data;
using EvneNo.Console.Endpoints;
using EvneNo.Console.Reports;
using EvneNo.Console.Reports.Filtering;
using EvneNo.Console.Security;
using EvneNo.Console.Services.Console;
using EvneNo.Console.ServiceTasks;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;
using EvneNo.Mail;
using EvneNo.Security;

namespace EvneNo.Console.Export
{
    internal class ExportProcessor : IExportProcessor, IThreadedProcessor
    {
        /// <summary>
        /// Optional parent processor whose stop request also stops this export.
        /// </summary>
        private readonly IThreadedProcessor externalProcessor;
        private volatile bool isStop;

        private bool isDone;
        private DateTime lastAccess;
        private long processedRows;
        private long? totalRows;
        private volatile bool readerWaiting;
        public ExportProcessor(ExportConfig config, IThreadedProcessor externalProcessor = null)
        {
            this.externalProcessor = externalProcessor;

            if (config == null)
            {
                throw new ArgumentNullException("config");
            }

            Id = Guid.NewGuid();
            Config = config;
            // Without a current user a random id is used, so queries can still be registered and
            // cancelled under a key.
            UserId = SystemUser.CurrentUserId ?? Guid.NewGuid();
        }

        public Guid Id { get; }

        public Guid? UserId {get; }

        public ExportConfig Config { get; }

        public bool IsDone { get { return isDone; } }

        public DateTime LastAccess
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get { return lastAccess; }
        }


        /// <summary>
        /// Records the outcome once; a second call throws. The pulse wakes a thread waiting on this
        /// monitor for completion.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void SetDone(Exception error = null)
        {
            if (isDone)
            {
                throw new InvalidOperationException("The processor has already finished.");
            }
            Error = error;
            isDone = true;
            Monitor.Pulse(this);
        }

        public Exception Error { get; private set; }

        public long WrittenRows { get; private set; }

        public long? TotalRows
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get { return totalRows; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            private set
            {
                totalRows = value;
                Monitor.Pulse(this);
            }
        }


        /// <summary>
        /// Copies the running row count into WrittenRows; ExportStream calls it after each flush
        /// while holding this processor's monitor.
        /// </summary>
        public void OnFlush()
        {
            WrittenRows = processedRows;
        }

        /// <summary>
        /// True when this processor was cancelled or when the external processor reports a stop.
        /// </summary>
        public bool IsStop
        {
            get { return isStop || (externalProcessor != null && externalProcessor.IsStop); }
            set { isStop = value; }
        }

        /// <summary>
        /// A change of the flag counts as activity and refreshes LastAccess; setting the same value
        /// again does nothing.
        /// </summary>
        public bool ReaderWaiting
        {
            get { return readerWaiting; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                if (readerWaiting == value) { return; }

                readerWaiting = value;
                UpdateLastAccess();
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        private void UpdateLastAccess()
        {
            lastAccess = DateTime.Now;
        }

        /// <summary>
        /// Returns true once every row has been read and the transaction committed, and false when
        /// a ConsoleServicesException with code Canceled ends the run; other failures propagate.
        /// </summary>
        bool IExportProcessor.ProcessData(Action<object[]> action)
        {
            if (action == null) { throw new ArgumentNullException("action", "action is null."); }

            processedRows = 0;

            // The value is used as a modulo divisor for the idle check below, so zero or negative
            // values are rejected before any query runs.
            int checkInterval = (int)Exporter.Settings.RowsToCheckForInactivity;
            if(checkInterval <= 0) { throw new ApplicationException(@"The setting ""Rows To Check For Inactivity"" is invalid."); }

            try
            {
                using(IDb db = DbHelper.Create())
                {
                    db.BeginTransaction(IsolationLevel.ReadUncommitted);

                    Pair<string, string> sqls = Config.GenerateSqls();

                    // An empty count result gives 0; the TotalRows setter pulses the monitor, so a
                    // waiter sees the total as soon as it is known.
                    Action<DataRowReader> assignTotalRows = (DataRowReader reader) =>
                    {
                        TotalRows = reader.Read() ? reader.GetNInt(0) : 0;
                    };

                    // Both queries go through date mnemonic resolution before execution.
                    Func<string, SqlSimpleClause> getClause = sql => new SqlSimpleClause(DateFilterCondition.ResolveMnemonics(sql));

                    // first, get total amount
                    if (Config.CalculateTotal && !StringUtility.IsNullOrEmpty(sqls.First))
                    {
                        // When a separate count query exists, it runs before the main query on the
                        // same connection and transaction.
                        using (var totalReaderDisposer = CancellableDatabaseQueries.RegisterReader
                            (db.CreateReader(getClause(sqls.First)), Id, UserId))
                        {
                            try
                            {
                                assignTotalRows(totalReaderDisposer.Object);
                            }
                            catch (DbException)
                            {
                                // The registration handles the database error before it is
                                // rethrown.
                                totalReaderDisposer.HandleException();
                                throw;
                            }
                        }
                    }

                    using (var readerDisposer = CancellableDatabaseQueries.RegisterReader(
                        db.CreateReader(getClause(sqls.Second)), Id, UserId))
                    {
                        DataRowReader reader = readerDisposer.Object;
                        try
                        {
                            // Without a separate count query, the main query must return the count
                            // as its first result set; a missing second result set throws.
                            if (Config.CalculateTotal && StringUtility.IsNullOrEmpty(sqls.First))
                            {
                                // obtain total and go to a next result
                                assignTotalRows(reader);
                                if (!reader.NextResult()) { throw new ApplicationException(); }
                            }

                            List<IDataProcessor> outerProcessors = Config.Processors;
                            if (outerProcessors != null)
                            {
                                foreach (IDataProcessor p in outerProcessors)
                                {
                                    p.Initialize();
                                }
                            }

                            var columnNames = new List<string>();
                            var maskedColumnNames = new List<string>();

                            // An empty order exports the columns in stored order, as
                            // GetOrderedColumnsConfig does.
                            var columnsOrder = Config.ColumnsOrder.Count == 0 ? Enumerable.Range(0, Config.ColumnsConfig.Count).ToList() : Config.ColumnsOrder;

                            // Names come from the reader by ordinal; MapField gives the name under
                            // which each value is read back after the row processors. Example:
                            // with ColumnsOrder [2, 0], output column 0 is reader column 2.
                            foreach (int ordinal in columnsOrder)
                            {
                                string columnName = reader.Reader.GetName(ordinal);
                                columnNames.Add(columnName); // names as in db
                                maskedColumnNames.Add(Config.MapField(columnName));
                            }

                            // columnNames gets one entry per ordinal, so totalCount equals
                            // columnsOrder.Count.
                            int totalCount = Math.Min(columnNames.Count, columnsOrder.Count); // optimization - calculate only once
                            // This one array is refilled for every row and passed to action, so
                            // its contents are overwritten on the next row.
                            var values = new object[totalCount];

                            // Starts the idle clock just before the first row is read.
                            UpdateLastAccess();

                            while (true)
                            {
                                if (!reader.Read()) { break; }

                                var data = new RowNamedValues();
                                // A column's processors run in order, each receiving the previous
                                // one's output, and the result is stored under the database column
                                // name.
                                for (int i = 0; i < totalCount; i++)
                                {
                                    int ordinal = columnsOrder[i];
                                    var columnProcessors = Config.ColumnsConfig[i].Processors;
                                    object value = reader.GetNValue(ordinal);

                                    if (columnProcessors != null)
                                    {
                                        value = columnProcessors.Aggregate(value, (current, p)
                                            => p.Process(current));
                                    }
                                    data[columnNames[i]] = value;
                                }

                                // Row processors see the whole row and may change or add values
                                // before output.
                                if (outerProcessors != null)
                                {
                                    foreach (IDataProcessor p in outerProcessors)
                                    {
                                        p.Process(data);
                                    }
                                }

                                for (int i = 0; i < totalCount; i++)
                                {
                                    // Values are read back by mapped name, and a null value is
                                    // written as an empty string.
                                    values[i] = data[maskedColumnNames[i]] ?? string.Empty;
                                }

                                processedRows++;
                                action(values);

                                // in case we are waiting for the reader, we don't check idle period
                                if (!ReaderWaiting && processedRows % checkInterval == 0)
                                {
                                    // Example: with checkInterval 1000 and an allowed period of
                                    // five minutes, after row 3000 the export is cancelled if
                                    // LastAccess is older than five minutes.
                                    var barrier = DateTime.Now - Exporter.Settings.AllowedInactivityPeriod;

                                    // Cancel does not break the loop itself; the loop ends only
                                    // when Read returns false or an exception propagates.
                                    if (LastAccess < barrier) { Cancel(); }
                                }

                                if (externalProcessor != null && externalProcessor.IsStop)
                                {
                                    Cancel();
                                }
                            }
                        }
                        catch (DbException)
                        {
                            readerDisposer.HandleException();
                            throw;
                        }
                    }

                    db.CommitTransaction();

                    return true;
                }
            }
            catch (ConsoleServicesException ex)
            {
                // A cancellation becomes a false result; any other service error is rethrown.
                if (ex.Code == ErrorCode.Canceled) { return false; }
                throw;
            }
        }

        /// <summary>
        /// Runs under the processor's monitor: it sets the stop flag, wakes any waiter and cancels
        /// the database queries registered under this Id and UserId.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Cancel()
        {
            IsStop = true;
            Monitor.Pulse(this);
            CancellableDatabaseQueries.CancelOperation(Id, UserId);
        }
    }
}
