using System;
using System.ComponentModel;
using System.Data.Common;
using EvneNo.Data;

namespace EvneNo.Console.Data
{
    /// <summary>
    /// Wraps a <see cref="DbScope" /> so that it's operations can be cancelled by a threaded processor.
    /// </summary>
    public sealed class CancellableDbScope : DbScope
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CancellableDbScope" /> class.
        /// </summary>
        /// <param name="db">The database instance.</param>
        /// <param name="processor">The processor.</param>
        /// <exception cref="ArgumentNullException"><paramref name="processor" /> is <c>null</c></exception>
        public CancellableDbScope(IDb db, IThreadedProcessor processor)
            : base(db)
        {
            if (processor == null)
            {
                throw new ArgumentNullException("processor");
            }

            this.processor = processor;
            this.token = Guid.NewGuid();

            this.worker.WorkerSupportsCancellation = true;
            this.worker.DoWork += this.DoWork;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CancellableDbScope" /> class.
        /// </summary>
        /// <param name="processor">The processor.</param>
        /// <exception cref="ArgumentNullException"><paramref name="processor" /> is <c>null</c>.</exception>
        public CancellableDbScope(IThreadedProcessor processor)
            : this(null, processor)
        {
        }

        /// <summary>
        /// Executes the specified create reader function.
        /// </summary>
        /// <param name="createReaderFunc">The create reader function.</param>
        /// <param name="action">The action.</param>
        /// <returns><c>true</c> if the processor was not stopped; otherwise, <c>false</c>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="createReaderFunc" /> is <c>null</c>.</exception>
        public bool Execute(Func<DataRowReader> createReaderFunc, Action<DataRowReader> action = null)
        {
            if (createReaderFunc == null)
            {
                throw new ArgumentNullException("createReaderFunc");
            }

            // The reader is registered under this scope's token so the watcher in DoWork can
            // cancel it; disposing the registration releases the reader even when the action
            // throws.
            using (var disposer = CancellableDatabaseQueries.RegisterReader(createReaderFunc(), this.token, Guid.Empty))
            {
                // The watcher starts only after the reader exists, so a stop seen from here on
                // cancels a command that is really running.
                if (!this.worker.IsBusy)
                {
                    this.worker.RunWorkerAsync();
                }

                try
                {
                    DataRowReader reader = disposer.Object;
                    if (action != null)
                    {
                        action(reader);
                    }
                    else
                    {
                        reader.Read();
                    }

                    // A read that completes while the processor stops still reports false, so
                    // callers treat the result as partial.
                    return !this.processor.IsStop;
                }
                catch (DbException)
                {
                    // A database error caused by our own cancellation becomes a rollback and a
                    // false result; any other database error is rethrown unchanged.
                    if (disposer.IsCanceled)
                    {
                        this.Db.RollbackTransaction();
                        return false;
                    }

                    throw;
                }
            }
        }

        /// <summary>
        /// Polls the processor once a second until it stops or the scope asks the worker to end,
        /// then cancels the registered reader.
        /// </summary>
        private void DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                while (!this.processor.IsStop)
                {
                    if (this.worker.CancellationPending)
                    {
                        // Returning here skips the cancel call, so a scope being disposed never
                        // cancels a command that already finished.
                        return;
                    }

                    System.Threading.Thread.Sleep(1000);
                }

                e.Cancel = true;
                // The empty Guid matches the second key used in Execute; both keys must agree for
                // the registered reader to be found.
                CancellableDatabaseQueries.CancelOperation(this.token, Guid.Empty);
            }
            catch
            {
                // ignore
            }
            finally
            {
                // Always signalled, even after an exception, so Dispose never waits on it longer
                // than its timeout.
                this.completedEvent.Set();
            }
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources;
        /// <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (!disposing)
                {
                    return;
                }

                if (this.worker != null)
                {
                    try
                    {
                        this.worker.CancelAsync();

                        // Allows the configured console wait plus five seconds, in milliseconds; a
                        // setting of 10 gives 15000.
                        var timeout = (1000 * ((int)Config.GlobalSettings.Current.ServerService.ConsoleActionsWaitTimeout + 5));
                        // The wait result is ignored; after the timeout disposal goes on even if
                        // the watcher is still sleeping.
                        this.completedEvent.WaitOne(timeout);

                        this.worker.Dispose();
                    }
                    catch
                    {
                        // ignore
                    }

                    this.worker = null;
                }

                if (this.completedEvent != null)
                {
                    this.completedEvent.Dispose();
                    this.completedEvent = null;
                }
            }
            finally
            {
                // The base scope is disposed even if cleanup of the worker or event throws.
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// The processor
        /// </summary>
        private readonly IThreadedProcessor processor;

        /// <summary>
        /// The token
        /// </summary>
        private readonly Guid token;

        /// <summary>
        /// The worker
        /// </summary>
        private BackgroundWorker worker = new BackgroundWorker();

        /// <summary>
        /// The completed event
        /// </summary>
        private System.Threading.EventWaitHandle completedEvent = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset);
    }
}
