// Stands in for System.ServiceProcess's ServiceController, its enums and TimeoutException over the
// Windows service control manager, which Mono does not have: the installed services are files
// NAME.service in a folder (ServiceManager.Folder, appSettings "ServiceProcess.Folder"), holding the
// start mode and the status.
using System.Configuration;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace System.ServiceProcess
{
    public enum ServiceStartMode { Boot, System, Automatic, Manual, Disabled }

    public enum ServiceControllerStatus { Stopped = 1, StartPending, StopPending, Running, ContinuePending, PausePending, Paused }

    public enum ServiceAccount { LocalService, NetworkService, LocalSystem, User }

    /// <summary>The service control manager: the folder of installed services and their configuration.</summary>
    public static class ServiceManager
    {
        public static string Folder { get; set; } = ConfigurationManager.AppSettings["ServiceProcess.Folder"] ?? Path.Combine(Path.GetTempPath(), "ServiceProcess");

        internal static string PathOf(string name) => Path.Combine(Folder, name + ".service");

        /// <summary>Installs a stopped service, as an installer does.</summary>
        public static void Install(string name, ServiceStartMode startMode)
        {
            Directory.CreateDirectory(Folder);
            Write(name, startMode, ServiceControllerStatus.Stopped);
        }

        internal static void Write(string name, ServiceStartMode startMode, ServiceControllerStatus status) => File.WriteAllLines(PathOf(name), new[] { startMode.ToString(), status.ToString() });

        internal static string[] Read(string name) => File.ReadAllLines(PathOf(name));

        /// <summary>QueryServiceConfig: fills QUERY_SERVICE_CONFIG (service type, start type, error control; the tag and the string pointers left 0).</summary>
        public static bool QueryServiceConfig(SafeHandle service, IntPtr config, int size, out int needed)
        {
            needed = IntPtr.Size == 8 ? 64 : 36;
            if (service.IsInvalid || config == IntPtr.Zero || size < needed)
            {
                return false;
            }
            for (var i = 0; i < needed; i++)
            {
                Marshal.WriteByte(config, i, 0);
            }
            Marshal.WriteInt32(config, 0, 0x10);
            Marshal.WriteInt32(config, 4, (int)(ServiceStartMode)Enum.Parse(typeof(ServiceStartMode), Read(((ServiceHandle)service).Name)[0]));
            Marshal.WriteInt32(config, 8, 1);
            return true;
        }
    }

    /// <summary>A handle to an installed service.</summary>
    sealed class ServiceHandle : SafeHandle
    {
        public ServiceHandle(string name) : base(IntPtr.Zero, true)
        {
            Name = name;
            SetHandle(File.Exists(ServiceManager.PathOf(name)) ? new IntPtr(1) : IntPtr.Zero);
        }

        public string Name { get; }

        public override bool IsInvalid => handle == IntPtr.Zero;

        protected override bool ReleaseHandle() => true;
    }

    public class ServiceController : IDisposable
    {
        ServiceControllerStatus? status;

        public ServiceController(string name)
        {
            ServiceName = name;
        }

        public string ServiceName { get; }

        public string MachineName => ".";

        public SafeHandle ServiceHandle => new ServiceHandle(ServiceName);

        public ServiceControllerStatus Status => status ?? (status = (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), ServiceManager.Read(ServiceName)[1])).Value;

        public void Refresh() => status = null;

        /// <summary>Starts the service: a disabled one refuses, a stopped or paused one runs.</summary>
        public void Start()
        {
            var startMode = (ServiceStartMode)Enum.Parse(typeof(ServiceStartMode), ServiceManager.Read(ServiceName)[0]);
            if (startMode == ServiceStartMode.Disabled)
            {
                throw new InvalidOperationException("Cannot start service " + ServiceName + ": it is disabled.");
            }
            ServiceManager.Write(ServiceName, startMode, ServiceControllerStatus.Running);
            Refresh();
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus)
        {
            for (Refresh(); Status != desiredStatus; Refresh())
            {
                Thread.Sleep(250);
            }
        }

        /// <summary>Waits as the overload above, but throws TimeoutException once the time is up.</summary>
        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            for (Refresh(); Status != desiredStatus; Refresh())
            {
                if (DateTime.UtcNow >= end)
                {
                    throw new TimeoutException("The service did not reach " + desiredStatus + " in time.");
                }
                Thread.Sleep(250);
            }
        }

        public void Dispose()
        {
        }
    }

    public class TimeoutException : SystemException
    {
        public TimeoutException(string message) : base(message)
        {
        }
    }
}
