/*
 * Wraps a named Mutex in WaitHandleHolder and tracks whether this holder owns it, so Wait does not
 * acquire it twice and Dispose releases it only when owned.
 */
using System;
using System.Threading;

namespace EvneNo.Console
{
    public class MutexHolder : WaitHandleHolder<Mutex>
    {
        private class HandleCreator : IHandleCreator
        {
            public Mutex Create(bool initialState, string name, out bool createdNew)
            {
                return new Mutex(initialState, name, out createdNew);
            }
        }
        private bool owned;
        public MutexHolder (ApplicationCode code, bool initiallyOwned = true) : base(new HandleCreator(), code, initialState: initiallyOwned)
        {
            // Mutex grants initial ownership only when this call creates the named mutex. If it
            // already existed, CreatedNew is false and ownership must come from Wait.
            owned = initiallyOwned && CreatedNew;
        }

        public override bool Wait (int? timeout)
        {
            if (owned)
                return true;
            // A failed or timed-out wait leaves owned false.
            owned = base.Wait(timeout);
            return owned;
        }

        protected override void Dispose (bool disposing)
        {
            try
            {
                // Errors from ReleaseMutex are swallowed, and the finally block still runs the
                // base dispose.
                if (disposing && Handle != null && owned)
                {
                    try
                    {
                        Handle.ReleaseMutex();
                    }
                    catch
                    {
                    }
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
