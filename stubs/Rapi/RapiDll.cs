// Stands in for the device's rapi.dll (the Windows CE Remote API, reached over ActiveSync/WMDC).
// The device is the folder named by the environment variable DC_DEVICE_FOLDER, once its device.ini
// makes it a WinCE device (see stubs/MediaDevices). Device paths ("\Program Files\...") resolve
// inside the folder, regardless of case as on the device. The device registry is kept under the
// folder's Registry/HKEY_LOCAL_MACHINE, a folder per key and a file per value that holds the
// value's 4-byte type, then its data. A storage folder runs no programs: CreateProcess starts none.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using MediaDevices;

namespace Console.Core.Sync.RAPI
{
    /// <summary>
    /// The device's CE_FIND_DATA also has file times, file size and an object id. This stub carries
    /// only the attributes and the name.
    /// </summary>
    public struct CE_FIND_DATA
    {
        public uint dwFileAttributes;
        public string cFileName;
    }

    public static class RapiDll
    {
        public const uint HKEY_LOCAL_MACHINE = 0x80000002u;
        private const uint GENERIC_WRITE = 0x40000000u;
        private const uint CREATE_ALWAYS = 2;
        private const uint FILE_ATTRIBUTE_DIRECTORY = 0x10;
        private const uint FILE_ATTRIBUTE_NORMAL = 0x80;
        private const int ERROR_FILE_NOT_FOUND = 2;
        private const int ERROR_INVALID_HANDLE = 6;
        private const int ERROR_MORE_DATA = 234;
        private const int E_FAIL = unchecked((int)0x80004005);
        private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        private static readonly object _lock = new object();
        private static readonly Dictionary<int, FileStream> _files = new Dictionary<int, FileStream>();
        private static readonly Dictionary<int, IEnumerator<string>> _finds = new Dictionary<int, IEnumerator<string>>();
        private static readonly Dictionary<uint, string> _keys = new Dictionary<uint, string>();
        private static int _nextHandle = 1;
        private static string _root;

        /// <summary>Opens the session: S_OK when a WinCE device is attached, E_FAIL otherwise.</summary>
        public static int CeRapiInit()
        {
            MediaDevice md = MediaDevice.Attached();
            _root = md != null && md.IsKind("WinCE") ? MediaDevice.AttachedFolder() : null;
            return _root != null ? 0 : E_FAIL;
        }

        /// <summary>E_FAIL once the session is closed or the device is gone.</summary>
        public static int CeRapiGetError()
        {
            string root = _root;
            return root != null && Directory.Exists(root) ? 0 : E_FAIL;
        }

        public static int CeRapiUninit()
        {
            lock (_lock)
            {
                foreach (var f in _files.Values)
                    f.Dispose();
                _files.Clear();
                _finds.Clear();
                _keys.Clear();
                _root = null;
            }
            return 0;
        }

        /// <summary>The entry of dir named name in any case, or that name in dir when there is none.</summary>
        public static string Find(string dir, string name)
        {
            string exact = Path.Combine(dir, name);
            if (File.Exists(exact) || Directory.Exists(exact) || !Directory.Exists(dir))
                return exact;
            return Directory.EnumerateFileSystemEntries(dir)
                            .FirstOrDefault(e => string.Equals(Path.GetFileName(e), name, StringComparison.OrdinalIgnoreCase)) ?? exact;
        }

        /// <summary>The local path of a device path, or null outside a session.</summary>
        private static string Local(string devicePath)
        {
            if (CeRapiGetError() != 0)
                return null;
            string path = _root;
            foreach (string part in devicePath.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries))
                path = Find(path, part);
            return path;
        }

        private static int NewHandle()
        {
            lock (_lock)
                return _nextHandle++;
        }

        public static IntPtr CeCreateFile(string fileName, uint desiredAccess, uint shareMode, int securityAttributes, uint creationDisposition, uint flagsAndAttributes, int templateFile)
        {
            string f = Local(fileName);
            if (f == null)
                return INVALID_HANDLE_VALUE;
            try
            {
                bool write = (desiredAccess & GENERIC_WRITE) != 0;
                // Only CREATE_ALWAYS is told apart: any other disposition opens an existing file,
                // where the device API can also create or truncate, as with CREATE_NEW,
                // OPEN_ALWAYS and TRUNCATE_EXISTING. shareMode and flagsAndAttributes are ignored,
                // and the file is always opened with no sharing.
                var fs = new FileStream(f, creationDisposition == CREATE_ALWAYS ? FileMode.Create : FileMode.Open,
                                        write ? FileAccess.ReadWrite : FileAccess.Read, FileShare.None);
                int h = NewHandle();
                lock (_lock)
                    _files[h] = fs;
                return new IntPtr(h);
            }
            catch (IOException)
            {
                return INVALID_HANDLE_VALUE;
            }
            catch (UnauthorizedAccessException)
            {
                return INVALID_HANDLE_VALUE;
            }
        }

        private static FileStream Handle(IntPtr h)
        {
            lock (_lock)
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
            lock (_lock)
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
            if (f == null || !File.Exists(f))
                return false;
            File.Delete(f);
            return true;
        }

        public static bool FileExists(string fileName)
        {
            string f = Local(fileName);
            return f != null && File.Exists(f);
        }

        public static bool CreateProcess(string appName, string commandLine)
        {
            return false;
        }

        /// <summary>
        /// Lists the entries of a folder that match the last part of fileName ('*' and '?'), in any
        /// case; INVALID_HANDLE_VALUE when the folder is missing or nothing matches.
        /// </summary>
        public static IntPtr CeFindFirstFile(string fileName, out CE_FIND_DATA findData)
        {
            findData = new CE_FIND_DATA();
            int cut = fileName.LastIndexOfAny(new[] { '\\', '/' });
            string dir = Local(fileName.Substring(0, cut + 1));
            if (dir == null || !Directory.Exists(dir))
                return INVALID_HANDLE_VALUE;
            var pattern = new Regex("^" + Regex.Escape(fileName.Substring(cut + 1)).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase);
            IEnumerator<string> e = Directory.GetFileSystemEntries(dir).Where(x => pattern.IsMatch(Path.GetFileName(x))).ToList().GetEnumerator();
            int h = NewHandle();
            lock (_lock)
                _finds[h] = e;
            if (CeFindNextFile(new IntPtr(h), out findData))
                return new IntPtr(h);
            CeFindClose(new IntPtr(h));
            return INVALID_HANDLE_VALUE;
        }

        public static bool CeFindNextFile(IntPtr findFile, out CE_FIND_DATA findData)
        {
            findData = new CE_FIND_DATA();
            IEnumerator<string> e;
            lock (_lock)
            {
                if (!_finds.TryGetValue(findFile.ToInt32(), out e) || !e.MoveNext())
                    return false;
            }
            findData.cFileName = Path.GetFileName(e.Current);
            findData.dwFileAttributes = Directory.Exists(e.Current) ? FILE_ATTRIBUTE_DIRECTORY : FILE_ATTRIBUTE_NORMAL;
            return true;
        }

        public static bool CeFindClose(IntPtr findFile)
        {
            lock (_lock)
                return _finds.Remove(findFile.ToInt32());
        }

        public static uint CeRegOpenKeyEx(uint hKey, string subKey, int options, uint samDesired, out uint result)
        {
            result = 0;
            // Only HKEY_LOCAL_MACHINE is served here; any other root key gives
            // ERROR_FILE_NOT_FOUND, whereas the device API also opens keys under roots such as
            // HKEY_CURRENT_USER.
            string dir = hKey == HKEY_LOCAL_MACHINE ? Local("Registry\\HKEY_LOCAL_MACHINE\\" + subKey) : null;
            if (dir == null || !Directory.Exists(dir))
                return ERROR_FILE_NOT_FOUND;
            result = (uint)NewHandle();
            lock (_lock)
                _keys[result] = dir;
            return 0;
        }

        private static string ValueFile(uint key, string name)
        {
            string dir;
            lock (_lock)
                if (!_keys.TryGetValue(key, out dir))
                    return null;
            return Find(dir, name);
        }

        public static int CeRegQueryValueEx(uint key, string valueName, int reserved, ref int type, byte[] data, ref int dataSize)
        {
            string f = ValueFile(key, valueName);
            if (f == null || !File.Exists(f))
                return ERROR_FILE_NOT_FOUND;
            byte[] all = File.ReadAllBytes(f);
            // On ERROR_MORE_DATA this stub leaves dataSize and type unchanged, unlike the device
            // API, which reports the needed size in dataSize.
            if (all.Length - 4 > dataSize)
                return ERROR_MORE_DATA;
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
            lock (_lock)
                return _keys.Remove(key) ? 0 : ERROR_INVALID_HANDLE;
        }
    }
}
