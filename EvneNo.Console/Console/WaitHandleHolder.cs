/*
 * Wraps a named wait handle of any WaitHandle type. A subclass passes an IHandleCreator, which
 * builds the handle under the name WaitHandleHelper.GetGlobalNameForApp gives for the application
 * code and reports whether it was newly created. Callers then wait on the handle with a timeout in
 * seconds and dispose it.
 */
using System;
using System.Threading;

namespace EvneNo.Console {
    public abstract class WaitHandleHolder<T> : IDisposable
            where T : WaitHandle {
        private readonly bool createdNew;

        protected WaitHandleHolder(IHandleCreator creator, ApplicationCode code, bool initialState = true) {
            if (creator == null)
                throw new ArgumentNullException("creator");

            Handle = creator.Create(initialState, WaitHandleHelper.GetGlobalNameForApp(code, null), out this.createdNew);
        }

        public T Handle {
            get;
            private set;
        }

        public bool CreatedNew {
            get {
                return this.createdNew;
            }
        }

        public virtual bool Wait(int? timeout) {
            try {
                // The timeout is in seconds, so 5 becomes 5000 ms. Null or any negative value
                // waits forever.
                return Handle.WaitOne(timeout.HasValue && timeout.Value >= 0 ? timeout.Value * 1000 : Timeout.Infinite);
            } catch (AbandonedMutexException) {
                // https://blogs.msdn.microsoft.com/winuiautomation/2015/09/25/waiting-on-mutex-after-process-mutex-owner-exits/
                // considers this as successful by design, it's possible that the process that owns this abandoned a mutex, crashed and left state in a broken state
                return true;
            } catch {
                // ignore
            }

            // Any other exception during the wait is reported as not acquired.
            return false;
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) {
            if (!disposing)
                return;

            if ((object)Handle == null)
                return;

            Handle.Dispose();
            // Clearing the handle makes a second Dispose call return early at the null check.
            Handle = null;
        }

        protected interface IHandleCreator {
            T Create(bool initialState, string name, out bool createdNew);
        }
    }
}
