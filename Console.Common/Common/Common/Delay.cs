/*
 * Keeps input accepted while a time window is open. Setting Yes to true arms a one-shot timer for
 * 8000 ms, and when it fires the timer clears the flag. Invalid takes the button number stored in
 * Btn and, on a match, reopens the window. SuperYes equal to 1 keeps Yes true whatever the timer
 * does.
 */
using System;
using System.Threading;

namespace Console.Common.Common
{
    public static class Delay
    {
        static int _sprYes;
        static bool _yes = true;
        /// <summary>
        /// The timer starts disabled, with infinite due time and period, so nothing fires until End
        /// calls Change.
        /// </summary>
        static Timer _delayTimer = new Timer(new TimerCallback(x => { _yes = false; }), null, Timeout.Infinite, Timeout.Infinite);

        public static uint Btn = 0;

        public static int SuperYes
        {
            private get { return _sprYes; }
            set { _sprYes = value; }
        }
        public static bool Yes
        {
            get { return _yes || _sprYes == 1; }
            private set
            {
                _yes = value;
                if (_yes) End(8000);
            }
        }

        public static void Start()
        {
            Yes = true;
        }

        public static bool Invalid(uint btnNum)
        {
            uint pressed = Btn;
            // Btn is cleared before the compare, so one stored press is matched once at most.
            Btn = 0;
            if (pressed != btnNum)
            {
                return true;
            }
            Yes = true;
            return false;
        }

        public static void End()
        {
            End(200);
        }
        public static void End(int milliseconds)
        {
            _delayTimer.Change(milliseconds, Timeout.Infinite);
        }
    }
}
