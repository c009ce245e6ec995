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
        /// <summary>advapi32's QueryServiceConfig, asked of the service control manager that ServiceController stands over.</summary>
        static bool QueryServiceConfig(SafeHandle service, IntPtr config, int size, out int needed) => ServiceManager.QueryServiceConfig(service, config, size, out needed);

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
