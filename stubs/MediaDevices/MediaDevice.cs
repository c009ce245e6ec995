// Stands in for the MediaDevices package (MTP/WPD access on Windows), with the port-list members
// of the fork the console calls. The one device it finds is a folder that plays the device's
// storage, named by the environment variable DC_DEVICE_FOLDER; device paths ("\Internal shared
// storage\...") are resolved inside that folder.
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

        private static readonly List<MediaDevice> _portDevices = new List<MediaDevice>();
        private readonly string _root;

        private MediaDevice(string root)
        {
            _root = root;
        }

        /// <summary>The storage folder of the attached stand-in device, or null when none is attached.</summary>
        public static string AttachedFolder()
        {
            string dir = Environment.GetEnvironmentVariable(FOLDER_SETTING);
            return !string.IsNullOrEmpty(dir) && Directory.Exists(dir) ? Path.GetFullPath(dir) : null;
        }

        public static IEnumerable<MediaDevice> GetDevices()
        {
            string dir = AttachedFolder();
            return dir == null ? new MediaDevice[0] : new[] { new MediaDevice(dir) };
        }

        /// <summary>Devices on a serial (COM) port; the folder device is attached over MTP only.</summary>
        public static IEnumerable<MediaDevice> GetPortDevice()
        {
            return new MediaDevice[0];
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

        public string FriendlyName => "Android device (" + Path.GetFileName(_root) + ")";
        public string Description => "M7800";
        public string Manufacturer => "GarraLio LTD.";
        public string DeviceId => @"\\?\usb#vid_18d1&pid_4ee1#" + Math.Abs(_root.GetHashCode()).ToString("x8") + "#{6ac27878-a6fa-4155-ba85-f98f491d4f33}";
        public string Protocol => "MTP: 1.0";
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
