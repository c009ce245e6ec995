// Stands in for the WinCE RAPI layer (rapi.dll): the device is the folder named by the environment
// variable DC_DEVICE_FOLDER. Device paths ("\Program Files\...") resolve inside it, and the device
// registry is kept under its Registry folder, one file per value.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Console.Core.USB;

namespace Console.Core.Sync.RAPI
{
    internal static class CEConstants
    {
        public const uint HKEY_LOCAL_MACHINE = 0x80000002u;
        public const int REG_SZ = 1;
    }

    internal static class FileMgmt
    {
        public enum FileAccess : uint { GenericRead = 0x80000000u, GenericWrite = 0x40000000u }
        public enum ShareMode : uint { None = 0 }
        public enum CreationDisposition : uint { CreateAlways = 2, OpenExisting = 3 }
        public enum Attributes : uint { Normal = 0x80 }
    }

    internal static class RapiDll
    {
        public const uint HKEY_LOCAL_MACHINE = CEConstants.HKEY_LOCAL_MACHINE;
        private const int ERROR_FILE_NOT_FOUND = 2;

        private static readonly Dictionary<int, FileStream> _files = new Dictionary<int, FileStream>();
        private static readonly Dictionary<uint, string> _keys = new Dictionary<uint, string>();
        private static int _nextHandle = 1;

        internal static bool Connected;

        internal static string Root()
        {
            string dir = Environment.GetEnvironmentVariable("DC_DEVICE_FOLDER");
            return !string.IsNullOrEmpty(dir) && Directory.Exists(dir) ? dir : null;
        }

        internal static string Local(string devicePath)
        {
            string root = Root();
            if (!Connected || root == null)
                throw new ConnectException("Device was disconnected!");
            return Path.Combine(root, devicePath.Replace('\\', '/').Trim('/'));
        }

        public static int CeRapiUninit()
        {
            lock (_files)
            {
                foreach (var f in _files.Values)
                    f.Dispose();
                _files.Clear();
                _keys.Clear();
            }
            Connected = false;
            return 0;
        }

        public static IntPtr CeCreateFile(string fileName, uint desiredAccess, uint shareMode, int securityAttributes, uint creationDisposition, uint flagsAndAttributes, int templateFile)
        {
            try
            {
                bool write = (desiredAccess & (uint)FileMgmt.FileAccess.GenericWrite) != 0;
                var fs = new FileStream(Local(fileName),
                                        creationDisposition == (uint)FileMgmt.CreationDisposition.CreateAlways ? FileMode.Create : FileMode.Open,
                                        write ? FileAccess.ReadWrite : FileAccess.Read, FileShare.None);
                lock (_files)
                {
                    _files[_nextHandle] = fs;
                    return new IntPtr(_nextHandle++);
                }
            }
            catch (IOException)
            {
                return new IntPtr(-1);
            }
            catch (UnauthorizedAccessException)
            {
                return new IntPtr(-1);
            }
        }

        private static FileStream Handle(IntPtr h)
        {
            lock (_files)
            {
                FileStream fs;
                return _files.TryGetValue(h.ToInt32(), out fs) ? fs : null;
            }
        }

        public static int CeReadFile(IntPtr file, byte[] buffer, int bytesToRead, ref int bytesRead, int overlapped)
        {
            var fs = Handle(file);
            if (fs == null)
                return 0;
            bytesRead = fs.Read(buffer, 0, bytesToRead);
            return 1;
        }

        public static int CeWriteFile(IntPtr file, byte[] buffer, int bytesToWrite, ref int bytesWritten, int overlapped)
        {
            var fs = Handle(file);
            if (fs == null)
                return 0;
            fs.Write(buffer, 0, bytesToWrite);
            bytesWritten = bytesToWrite;
            return 1;
        }

        public static bool CeCloseHandle(IntPtr file)
        {
            lock (_files)
            {
                FileStream fs;
                if (!_files.TryGetValue(file.ToInt32(), out fs))
                    return false;
                fs.Dispose();
                return _files.Remove(file.ToInt32());
            }
        }

        public static bool CeDeleteFile(string fileName)
        {
            string f = Local(fileName);
            if (!File.Exists(f))
                return false;
            File.Delete(f);
            return true;
        }

        public static bool FileExists(string fileName)
        {
            return File.Exists(Local(fileName));
        }

        /// <summary>
        /// A storage folder runs no programs, so no process can be started on it.
        /// </summary>
        public static bool CreateProcess(string appName, string commandLine)
        {
            return false;
        }

        public static uint CeRegOpenKeyEx(uint hKey, string subKey, int options, uint samDesired, out uint result)
        {
            result = 0;
            string dir = Path.Combine(Local("Registry"), "HKEY_LOCAL_MACHINE", subKey.Replace('\\', '/'));
            if (hKey != HKEY_LOCAL_MACHINE || !Directory.Exists(dir))
                return ERROR_FILE_NOT_FOUND;
            lock (_files)
            {
                result = (uint)_nextHandle++;
                _keys[result] = dir;
            }
            return 0;
        }

        private static string ValueFile(uint key, string name)
        {
            lock (_files)
            {
                string dir;
                return _keys.TryGetValue(key, out dir) ? Path.Combine(dir, name) : null;
            }
        }

        /// <summary>
        /// A value file holds its 4-byte type, then its data.
        /// </summary>
        public static int CeRegQueryValueEx(uint key, string valueName, int reserved, ref int type, byte[] data, ref int dataSize)
        {
            string f = ValueFile(key, valueName);
            if (f == null || !File.Exists(f))
                return ERROR_FILE_NOT_FOUND;
            byte[] all = File.ReadAllBytes(f);
            if (all.Length - 4 > dataSize)
                return 234; // ERROR_MORE_DATA
            type = BitConverter.ToInt32(all, 0);
            dataSize = all.Length - 4;
            Array.Copy(all, 4, data, 0, dataSize);
            return 0;
        }

        public static int CeRegSetValueEx(uint key, string valueName, int reserved, int type, byte[] data, int dataSize)
        {
            string f = ValueFile(key, valueName);
            if (f == null)
                return ERROR_FILE_NOT_FOUND;
            using (var fs = File.Create(f))
            {
                fs.Write(BitConverter.GetBytes(type), 0, 4);
                fs.Write(data, 0, Math.Min(dataSize, data.Length));
            }
            return 0;
        }

        public static int CeRegCloseKey(uint key)
        {
            lock (_files)
                return _keys.Remove(key) ? 0 : 6; // ERROR_INVALID_HANDLE
        }
    }

    internal static class RapiHelp
    {
        public const uint RAPI_SUCCESS = 0u;

        public static void Connect(bool showMessage)
        {
            if (RapiDll.Root() == null)
                throw new ConnectException("Error trying to communicate with the device");
            RapiDll.Connected = true;
        }

        public static List<string> GetFilesFromDevice(string dir, string ext, Action cancel)
        {
            var list = new List<string>();
            string local = RapiDll.Local(dir);
            if (Directory.Exists(local))
            {
                foreach (string f in Directory.GetFiles(local, "*" + ext))
                {
                    cancel?.Invoke();
                    list.Add(dir.TrimEnd('\\') + "\\" + Path.GetFileName(f));
                }
            }
            return list;
        }

        public static bool GetRegValue(uint key, string valueName, ref string value)
        {
            int type = 0;
            byte[] data = new byte[512];
            int size = data.Length;
            if (RapiDll.CeRegQueryValueEx(key, valueName, 0, ref type, data, ref size) != 0 || type != CEConstants.REG_SZ)
                return false;
            value = Encoding.Unicode.GetString(data, 0, size & ~1).TrimEnd('\0');
            return true;
        }

        public static bool GetRegValue(uint key, string valueName, ref uint value)
        {
            int type = 0;
            byte[] data = new byte[4];
            int size = data.Length;
            if (RapiDll.CeRegQueryValueEx(key, valueName, 0, ref type, data, ref size) != 0 || size != 4)
                return false;
            value = BitConverter.ToUInt32(data, 0);
            return true;
        }

        /// <summary>
        /// The name of the first listed program running on the device, or null. A storage folder runs none.
        /// </summary>
        public static string ProcessIsRunning(string[] names)
        {
            return null;
        }
    }
}
