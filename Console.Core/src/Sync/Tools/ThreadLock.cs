/*
 * A single process-wide gate: NetDB(true) waits until the gate is open and closes it behind the
 * caller, and NetDB(false) reopens it, so each true call needs a matching false.
 */
using System; 
using System.Threading;

namespace Console.Core.Sync.Tools
{
    internal static class ThreadLock
    {
        private static ManualResetEvent _netDBEvent = new ManualResetEvent(true);
        private static object _netDBLock = new object();

        public static void NetDB(bool lockThread)
        {
            if (lockThread)
            {
                // Holding the lock across WaitOne and Reset lets only one waiter pass per Set;
                // other callers wait on the lock.
                lock (_netDBLock)
                {
                    _netDBEvent.WaitOne();
                    _netDBEvent.Reset();
                }
            }
            else
            {
                _netDBEvent.Set();
            }
        }
    }
}
