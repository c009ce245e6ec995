/*
 * Wraps a System.Threading.Timer as a repeating timer. Start resets Elapsed and, when Interval is
 * positive, fires Callback every Interval ms. Each fire adds Interval to Elapsed and then runs
 * Tick on a thread-pool thread. Stop halts the timer but keeps Elapsed.
 */
using System;
using System.Threading;

namespace Console.Common.Common
{
    public class TimerEx : IDisposable
    {
        Timer _timer;
        bool _disposed;

        int _elapsed;
        int _interval;

        public Action Tick;

        public int Elapsed
        {
            get { return _elapsed; }
        }
        public int Interval
        {
            get { return _interval; }
            set { _interval = value;}
        }

        public TimerEx()
        {
            // The timer is created disabled, so it stays idle until Start.
            _timer = new Timer(new TimerCallback(Callback), null, Timeout.Infinite, Timeout.Infinite);
        }

        void Callback(object Null)
        {
            // For example, with Interval 100, Elapsed reads 300 after three ticks.
            _elapsed += _interval;
            if (Tick != null) Tick();
        }

        public void Start()
        {
            _elapsed = 0;
            // An Interval of zero or less leaves the timer stopped.
            if (_interval > 0)
            {
                _timer.Change(_interval, _interval);
            }
        }
        public void Stop()
        {
            _timer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        public void Dispose()
        {
            // A second call returns early.
            if (!_disposed) _disposed = true;
            else return;

            GC.SuppressFinalize(this);
            try
            {
                if (_timer != null)
                    _timer.Dispose();
            }
            catch
            {
                _timer = null;
            }
        }
    }
}
