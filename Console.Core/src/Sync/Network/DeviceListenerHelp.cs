using System;
using System.Net;
using Console.Controls;

namespace Console.Core.Sync.Network
{
    /// <summary>
    /// The one device listener of the program, as the network palette and view drive it.
    /// </summary>
    internal static class DeviceListenerHelp
    {
        private static DeviceListener _listener;
        private static bool _listLoaded;

        public static bool IsRunning
        {
            get { return _listener != null && _listener.IsRunning; }
        }

        public static void Init(NetworkDeviceControl networkDeviceControl)
        {
            Deinit();
            _listLoaded = true;
            _listener = new DeviceListener(networkDeviceControl);
            _listener.InitDeviceCollection();
        }

        /// <summary>
        /// Runs a call on the WPF device list only where the list loaded. The call is a method of
        /// its own, so where WPF cannot load (Mono) its caller still runs.
        /// </summary>
        public static void OnDeviceList(Action call)
        {
            if (_listLoaded)
                call();
        }

        public static void Deinit()
        {
            if (_listener != null)
            {
                _listener.Dispose();
                _listener = null;
            }
        }

        public static bool Start(string ip, string port)
        {
            try
            {
                // Without WPF the view never called Init: the listener then runs without a list.
                if (_listener == null)
                    _listener = new DeviceListener(null);
                _listener.Start(IPAddress.Parse(ip), int.Parse(port));
                return true;
            }
            catch (Exception ex)
            {
                Console.MessageForm.MessageForm.ShowError(ex, "Start Server", null, false);
                return false;
            }
        }

        public static bool Stop()
        {
            try
            {
                if (_listener != null)
                    _listener.Stop();
                return true;
            }
            catch (Exception ex)
            {
                Console.MessageForm.MessageForm.ShowError(ex, "Stop Server", null, false);
                return false;
            }
        }
    }
}
