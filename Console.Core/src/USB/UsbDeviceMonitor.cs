using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Console.Common;
using Console.Controls;
using Console.Core.USB;


namespace Console.Core.USB
{
    /// <summary>
    /// Registers the window for device-change broadcasts. The owning form must pass its messages to
    /// WndProcReceived. Each burst of changes leads to one enumeration on a timer thread, reported
    /// through UsbChanged.
    /// </summary>
    public class UsbDeviceMonitor : IDisposable
    {
        #region Native functions

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct DevBroadcastDeviceInterface
        {
            public uint Size;
            public uint DeviceType;
            public uint Reserved;
            public Guid ClassGuid;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
            public string Name;
        }

        private static class NativeMethods
        {
            [DllImport("user32.dll", SetLastError = true)]
            public static extern IntPtr RegisterDeviceNotification(IntPtr hRecipient, IntPtr NotificationFilter,
                                                                    int Flags);

            [DllImport("user32.dll", SetLastError = true)]
            public static extern bool UnregisterDeviceNotification(IntPtr hHandle);
        }

        private const int DEVICE_NOTIFY_WINDOW_HANDLE = 0;
        private const int DEVICE_NOTIFY_ALL_INTERFACE_CLASSES = 4;

        private IntPtr deviceEventHandle = IntPtr.Zero;

        #endregion

        private const int WM_DEVICECHANGE = 0x0219;

        private System.Threading.Timer _timer;
        private readonly object _lock = new object();

        private bool _disposed;
        private int _waitCount;

        internal Action<List<UsbDevice>> UsbChanged;

        public UsbDeviceMonitor(IntPtr handle)
        {
            try
            {
                // The one-argument Timer constructor leaves the timer stopped until
                // WndProcReceived sets a due time.
                _timer = new System.Threading.Timer(timer => EnumerateDevices());

                Register(handle);
            }
            catch (SystemException)
            {
                // These Windows methods can cause sys exceptions every now and then,
                // eg when this form shown when device is connected ...
            }
        }

        ~UsbDeviceMonitor()
        {
            Unregister();
        }

        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                Unregister();

                _timer.Dispose();

                GC.SuppressFinalize(this);
            }
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        public void WndProcReceived(Message m)
        {
            try
            {
                if (m.Msg == WM_DEVICECHANGE)
                {
                    // Each message pushes the one-shot due time back to a second, so a burst of
                    // messages yields a single enumeration a second after the last one. -1
                    // disables repeats.
                    _timer.Change(1000, -1);
                }
            }
            catch (SystemException)
            {
                // These Windows methods can cause sys exceptions every now and then,
                // eg when this form shown when device is connected ...
            }
            catch (Exception)
            {
            }
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        private void EnumerateDevices()
        {
            try
            {
                // The first two callbacks get through (count 0 and 1): one enumerates while the
                // other waits on the lock. Any further callback drops out, since the waiting one
                // will already see the latest device set.
                if (_waitCount++ <= 1)
                {
                    lock (_lock)
                    {
                        try
                        {
                            // Runs on a thread-pool thread, not the UI thread. The handler must
                            // marshal UI work and accept a null list.
                            UsbChanged?.Invoke(UsbDevice.GetMediaDevices());
                        }
                        finally
                        {
                            _waitCount--;
                        }
                    }
                }
                else
                    _waitCount--;
            }
            catch (SystemException)
            {
                // These Windows methods can cause sys exceptions every now and then,
                // eg when this form shown when device is connected ...
            }
            catch (Exception)
            {
            }
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        private void Register(IntPtr windowHandle)
        {
            /// these methods were causing occasional crashes, presumably they fell over before the windowHandle, and the
            /// program was initialized, then it crashed the program.
            /// I  have put a try and catch on it.......

            int size = Marshal.SizeOf(typeof(DevBroadcastDeviceInterface));
            // Size must be the full marshalled struct size, or registration fails.
            var devBroadcastDeviceInterface = new DevBroadcastDeviceInterface
            {
                Size = (uint)size,
                DeviceType = 5 /*DBT_DEVTYP_DEVICEINTERFACE*/,
                Reserved = 0
            };

            var classGuid = new Guid("{4d1e55b2-f16f-11cf-88cb-001111000030}");

            devBroadcastDeviceInterface.ClassGuid = classGuid;

            IntPtr devBroadcastDeviceInterfaceBuffer = Marshal.AllocHGlobal(size);
            Marshal.StructureToPtr(devBroadcastDeviceInterface, devBroadcastDeviceInterfaceBuffer, true);

            try
            {
                // With DEVICE_NOTIFY_ALL_INTERFACE_CLASSES the ClassGuid filter is ignored and
                // every interface class notifies the window.
                deviceEventHandle = NativeMethods.RegisterDeviceNotification(windowHandle,
                                                                           devBroadcastDeviceInterfaceBuffer,
                                                                           DEVICE_NOTIFY_ALL_INTERFACE_CLASSES);
            }
            catch (SystemException)
            {
                // These Windows methods can cause sys exceptions every now and then,
                // eg when this form shown when device is connected ...
            }
            catch (Exception)
            {
            }

            if (deviceEventHandle == IntPtr.Zero)
            {
                Marshal.GetLastWin32Error(); // Provides us with a reason if the registering failed
            }
            // The filter buffer is only read during the registration call, so it can be freed
            // straight away.
            Marshal.FreeHGlobal(devBroadcastDeviceInterfaceBuffer);
        }

        private void Unregister()
        {
            if (deviceEventHandle != IntPtr.Zero)
            {
                try
                {
                    NativeMethods.UnregisterDeviceNotification(deviceEventHandle);
                }
                catch (Exception)
                {
                    // Thrown if we try to unregister something that has been unregisted, nothing to worry about.
                }
            }
            // Cleared so a later Dispose or finalizer call does not unregister the same handle
            // again.
            deviceEventHandle = IntPtr.Zero;
        }

        private static T GuidToEnum<T>(Guid guid)
        {
            return typeof(T).GetEnumValues()
                            .Cast<T>()
                            .Where(e => e.GetType()
                                         .GetField(e.ToString())
                                         .GetCustomAttribute<UsbMonitor.EnumGuidAttribute>().Guid == guid)
                            .FirstOrDefault();
        }
    }
}
