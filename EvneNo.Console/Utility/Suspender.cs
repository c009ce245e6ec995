using System;
using System.Threading;

namespace EvneNo
{
    /// <summary>
    /// Marks a stretch of work as running so that code reached again from inside it can tell
    /// (<see cref="Suspended"/>); the action, when given, runs when the last scope ends.
    /// </summary>
    public sealed class Suspender
    {
        readonly Action onResume;
        int count;

        public Suspender(Action onResume)
        {
            this.onResume = onResume;
        }

        public bool Suspended => Volatile.Read(ref count) > 0;

        public IDisposable Scope()
        {
            Interlocked.Increment(ref count);
            return new Resumer(this);
        }

        sealed class Resumer : IDisposable
        {
            Suspender owner;

            public Resumer(Suspender owner) => this.owner = owner;

            public void Dispose()
            {
                if (owner != null && Interlocked.Decrement(ref owner.count) == 0)
                {
                    owner.onResume?.Invoke();
                }
                owner = null;
            }
        }
    }
}
