/*
 * Runs queued actions one at a time, in enqueue order, on thread pool threads. m_working records
 * whether a drain loop is scheduled, and QueueWork starts one only when none is. After the loop
 * empties the queue, it checks again under the same lock before clearing m_working.
 */
using System;
using System.Collections;
using System.Threading;

namespace Console.Core.Sync.Tools
{
    internal class ThreadSafeQueue
    {
        private Queue m_queue;
        private bool m_working;
        private readonly object m_lock = new object();

        public ThreadSafeQueue() { m_queue = Queue.Synchronized(new Queue()); }

        public void QueueWork(Action action)
        {
            if (action != null)
            {
                lock (m_lock)
                {
                    m_queue.Enqueue(action);

                    if (!m_working)
                    {
                        m_working = true;
                        ThreadPool.QueueUserWorkItem(Work);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null for an empty queue, which is what ends the loop in Work; QueueWork never
        /// enqueues null, so null cannot be a real item.
        /// </summary>
        private object Dequeue()
        {
            if (m_queue.Count > 0)
            {
                return m_queue.Dequeue();
            }

            return null;
        }

        private void Work(object Null)
        {
            m_working = true;
            object dequeueTarget = Dequeue();

            while (dequeueTarget != null)
            {
                Action target = (dequeueTarget as Action);

                if (target != null) { target(); }

                dequeueTarget = Dequeue();
            }

            // This check and QueueWork share m_lock. An action enqueued after the last Dequeue is
            // either counted here, and Work reschedules itself, or sees m_working false and makes
            // QueueWork schedule a new drain.
            lock (m_lock)
            {
                if (m_queue.Count > 0)
                {
                    ThreadPool.QueueUserWorkItem(Work);
                }
                else
                {
                    m_working = false;
                }
            }
        }
    }
}
