using System;
using System.Collections.Generic;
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

    /// <summary>
    /// The steps over rapi.dll that the USB layer takes as one: the session, a folder's listing and
    /// typed registry reads.
    /// </summary>
    internal static class RapiHelp
    {
        public const uint RAPI_SUCCESS = 0u;
        private const uint FILE_ATTRIBUTE_DIRECTORY = 0x10;

        /// <summary>
        /// Opens a fresh session. The last one closes with every handle left open in it, so a file
        /// just copied to the device is complete before a program there is started on it.
        /// </summary>
        public static void Connect(bool showMessage)
        {
            RapiDll.CeRapiUninit();
            if (RapiDll.CeRapiInit() != RAPI_SUCCESS)
                throw new ConnectException("Error trying to communicate with the device");
        }

        /// <summary>
        /// Device paths of the files in dir ending in ext. A missing folder lists nothing; a lost
        /// session is a disconnect.
        /// </summary>
        public static List<string> GetFilesFromDevice(string dir, string ext, Action cancel)
        {
            var list = new List<string>();
            string folder = dir.TrimEnd('\\') + "\\";
            CE_FIND_DATA fd;
            IntPtr h = RapiDll.CeFindFirstFile(folder + "*" + ext, out fd);
            if (h == new IntPtr(-1))
            {
                if (RapiDll.CeRapiGetError() != RAPI_SUCCESS)
                    throw new ConnectException("Device was disconnected!");
                return list;
            }
            try
            {
                do
                {
                    cancel?.Invoke();
                    if ((fd.dwFileAttributes & FILE_ATTRIBUTE_DIRECTORY) == 0)
                        list.Add(folder + fd.cFileName);
                }
                while (RapiDll.CeFindNextFile(h, out fd));
            }
            finally
            {
                RapiDll.CeFindClose(h);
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
        /// The name of the first listed program running on the device, or null. RAPI lists no
        /// device processes, so none is found.
        /// </summary>
        public static string ProcessIsRunning(string[] names)
        {
            return null;
        }
    }
}
