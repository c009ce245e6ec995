using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.ServiceProcess;

namespace EvneNo.Console.Services
{
    /// <summary>The configuration of a Windows service, read through its handle.</summary>
    public class ServiceInfo
    {
        public ServiceStartMode StartType { get; set; }
    }

    public static class ServiceApiHelper
    {
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern bool QueryServiceConfig(SafeHandle service, IntPtr config, int size, out int needed);

        /// <summary>Reads QUERY_SERVICE_CONFIG: its second field is the start type.</summary>
        public static ServiceInfo GetServiceInfo(SafeHandle service)
        {
            QueryServiceConfig(service, IntPtr.Zero, 0, out int needed);
            var buffer = Marshal.AllocHGlobal(needed);
            try
            {
                if (!QueryServiceConfig(service, buffer, needed, out needed))
                {
                    throw new Win32Exception();
                }
                return new ServiceInfo { StartType = (ServiceStartMode)Marshal.ReadInt32(buffer, 4) };
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
    }
}
