// Stands in for the MediaDevices package (MTP/WPD access on Windows), with the port-list members
// of the fork the console calls. The one device it finds is a folder that plays the device's
// storage, named by the environment variable DC_DEVICE_FOLDER; device paths ("\Internal shared
// storage\...") are resolved inside that folder. The device's identity comes from the folder's
// device.ini, "key=value" lines: kind (Android, WinCE or Serial), manufacturer, description, id
// and name. Each key it gives replaces the Android device's value; with no file the folder is the
// Android device. An Android or WinCE device is listed by GetDevices, a Serial one is on a COM port.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MediaDevices
{
    public enum MediaDeviceAccess { Default }

    public enum MediaDeviceShare { Default }

    public class MediaDevice : IDisposable
    {
        public const string FOLDER_SETTING = "DC_DEVICE_FOLDER";
        public const string IDENTITY_FILE = "device.ini";

        private static readonly List<MediaDevice> _portDevices = new List<MediaDevice>();
        private readonly string _root;
        private readonly Dictionary<string, string> _identity = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        private MediaDevice(string root)
        {
            _root = root;
            string ini = Path.Combine(root, IDENTITY_FILE);
            if (File.Exists(ini))
            {
                foreach (string line in File.ReadAllLines(ini))
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0)
                        _identity[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
            }
        }

        private string Identity(string key, string android)
        {
            string v;
            return _identity.TryGetValue(key, out v) ? v : android;
        }

        /// <summary>The attached stand-in device, whichever way it is attached, or null.</summary>
        public static MediaDevice Attached()
        {
            string dir = AttachedFolder();
            return dir == null ? null : new MediaDevice(dir);
        }

        /// <summary>How the device is attached: Android (MTP), WinCE (RAPI) or Serial (COM port).</summary>
        public string Kind => Identity("kind", "Android");

        public bool IsKind(string kind) => Kind.Equals(kind, StringComparison.OrdinalIgnoreCase);

        /// <summary>The storage folder of the attached stand-in device, or null when none is attached.</summary>
        public static string AttachedFolder()
        {
            string dir = Environment.GetEnvironmentVariable(FOLDER_SETTING);
            return !string.IsNullOrEmpty(dir) && Directory.Exists(dir) ? Path.GetFullPath(dir) : null;
        }

        public static IEnumerable<MediaDevice> GetDevices()
        {
            MediaDevice md = Attached();
            return md == null || md.IsKind("Serial") ? new MediaDevice[0] : new[] { md };
        }

        /// <summary>Devices on a serial (COM) port; each one returned joins the port list until removed.</summary>
        public static IEnumerable<MediaDevice> GetPortDevice()
        {
            MediaDevice md = Attached();
            if (md == null || !md.IsKind("Serial"))
                return new MediaDevice[0];
            lock (_portDevices)
                _portDevices.Add(md);
            return new[] { md };
        }

        public static List<MediaDevice> GetPortDeviceList()
        {
            lock (_portDevices)
                return _portDevices.ToList();
        }

        public static void RemoveFromPortList(MediaDevice device)
        {
            lock (_portDevices)
                _portDevices.Remove(device);
        }

        public string FriendlyName => Identity("name", "Android device (" + Path.GetFileName(_root) + ")");
        public string Description => Identity("description", "M7800");
        public string Manufacturer => Identity("manufacturer", "GarraLio LTD.");
        public string DeviceId => Identity("id", @"\\?\usb#vid_18d1&pid_4ee1#" + Math.Abs(_root.GetHashCode()).ToString("x8") + "#{6ac27878-a6fa-4155-ba85-f98f491d4f33}");
        public string Protocol => IsKind("Android") ? "MTP: 1.0" : null;
        public bool IsConnected { get; private set; }

        public void Connect(MediaDeviceAccess access, MediaDeviceShare share)
        {
            IsConnected = Directory.Exists(_root);
        }

        public void Dispose()
        {
            IsConnected = false;
        }

        internal string Local(string devicePath)
        {
            if (!IsConnected || !Directory.Exists(_root))
                throw new IOException("Device is not connected.");
            string rel = devicePath.Replace('\\', '/').Trim('/');
            return rel.Length == 0 ? _root : Path.Combine(_root, rel);
        }

        public MediaDirectoryInfo GetRootDirectory()
        {
            return new MediaDirectoryInfo(this, "\\");
        }

        public bool FileExists(string path) => File.Exists(Local(path));

        public bool DirectoryExists(string path) => Directory.Exists(Local(path));

        public IEnumerable<string> EnumerateFiles(string path)
        {
            return EnumerateFiles(path, "*", SearchOption.TopDirectoryOnly);
        }

        public IEnumerable<string> EnumerateFiles(string path, string searchPattern, SearchOption searchOption)
        {
            string local = Local(path);
            return Directory.GetFiles(local, searchPattern, searchOption)
                            .Select(f => path.TrimEnd('\\') + "\\" + f.Substring(local.Length).Trim('/').Replace('/', '\\'));
        }

        public void DownloadFile(string source, string destination)
        {
            File.Copy(Local(source), destination, true);
        }

        public void UploadFile(string source, string destination)
        {
            File.Copy(source, Local(destination));
        }

        public void DeleteFile(string path)
        {
            string local = Local(path);
            if (!File.Exists(local))
                throw new FileNotFoundException("File not found on device.", path);
            File.Delete(local);
        }
    }

    public class MediaDirectoryInfo
    {
        private readonly MediaDevice _device;

        internal MediaDirectoryInfo(MediaDevice device, string fullName)
        {
            _device = device;
            FullName = fullName;
        }

        public string FullName { get; }

        public IEnumerable<MediaDirectoryInfo> EnumerateDirectories()
        {
            string parent = FullName.TrimEnd('\\');
            return Directory.GetDirectories(_device.Local(FullName))
                            .Select(d => new MediaDirectoryInfo(_device, parent + "\\" + Path.GetFileName(d)));
        }
    }

    /// <summary>Temporary local files that are deleted on Dispose.</summary>
    public class TempFile : IDisposable
    {
        private readonly List<string> _files = new List<string>();

        public string GetNewTempFile()
        {
            string f = Path.GetTempFileName();
            _files.Add(f);
            return f;
        }

        public void Dispose()
        {
            foreach (string f in _files)
            {
                try { File.Delete(f); }
                catch { }
            }
            _files.Clear();
        }
    }
}
