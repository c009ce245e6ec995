using System;
using System.IO;
using Microsoft.Win32;

// DCSyncAdmin.exe AutoStartON|AutoStartOFF: makes DCSync start hidden with the computer, or not,
// by the machine Run-key value that DCSync's auto-start box reads.
static class Program
{
    static void Main(string[] a)
    {
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run"))
            if (a[0] == "AutoStartON")
                key.SetValue("DCSync", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DCSync.exe") + "\" /hide");
            else if (a[0] == "AutoStartOFF")
                key.DeleteValue("DCSync", false);
    }
}
