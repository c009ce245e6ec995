using System;

namespace EvneNo
{
    /// <summary>
    /// Disposes the held object at the end of a using block unless it was detached: an object
    /// built step by step is freed on failure and handed on (Detach) on success.
    /// </summary>
    public sealed class Disposer<T> : IDisposable where T : class
    {
        public Disposer() { }

        public Disposer(T obj)
        {
            Object = obj;
        }

        public T Object { get; set; }

        public T Detach()
        {
            var obj = Object;
            Object = null;
            return obj;
        }

        public void Dispose()
        {
            (Detach() as IDisposable)?.Dispose();
        }
    }

    /// <summary>Runs the first action on the first call and the second one on every later call.</summary>
    public class FirstActionSkipper
    {
        bool first = true;

        /// <summary>Skips the first call and runs <paramref name="action"/> on every later one.</summary>
        public void Action(Action action) => Action(null, action);

        public void Action(Action firstAction, Action otherAction)
        {
            if (first)
            {
                first = false;
                firstAction?.Invoke();
            }
            else
                otherAction?.Invoke();
        }
    }

    /// <summary>
    /// A point in time after which something is no longer valid: fixed (a date) or a window in
    /// minutes that Refresh restarts.
    /// </summary>
    public class Expiration
    {
        readonly TimeSpan? window;
        DateTime expires;

        public Expiration(DateTime expires)
        {
            this.expires = expires;
        }

        public Expiration(double minutes)
        {
            window = TimeSpan.FromMinutes(minutes);
            Refresh();
        }

        public bool IsValid => DateTime.Now < expires;

        public void Refresh()
        {
            if (window.HasValue)
                expires = DateTime.Now + window.Value;
        }
    }

    public interface ICloneable<T>
    {
        T Clone();
    }
}
