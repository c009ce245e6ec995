using Microsoft.Win32;
using Console.Model;

namespace Console.Core.Sync.View
{
    /// <summary>
    /// Whether the listener starts with the computer. The setting is made by the admin utility
    /// (<ACR>SyncAdmin.exe AutoStartON/OFF) as a value of the machine's Run key; this only reads it.
    /// </summary>
    internal class AutoStartHelp
    {
        public const string RUN_KEY = "Software\\Microsoft\\Windows\\CurrentVersion\\Run";

        public static readonly string VALUE_NAME = RootConst.ACRONYM + "Sync";

        public bool IsEnabled
        {
            get
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(RUN_KEY))
                    return key != null && key.GetValue(VALUE_NAME) != null;
            }
        }
    }
}
