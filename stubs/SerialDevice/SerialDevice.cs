// A plain stand-in for the serial handheld (VALBERIO Serial USB, the WinCE device in serial mode):
// the device's end of the protocol that ComPortDevice and ComPortHelp speak, answered on a
// pseudo-terminal it makes itself, whose other end is linked as the port name the program opens
// (e.g. COM5 in the program's working folder). Requests are frames of SOH, command, GS, STX,
// ';'-separated fields and three end bytes; each reply is one write of a frame of the same form
// (the program cuts a 4-byte header and 3 end bytes), except the file transfers' sizes, handshake
// bytes and raw file bytes. A folder plays the device's storage, laid out as the WinCE device's:
// device paths ("\Program Files\DCSuite\Bin\...") resolve inside it in any case, and the registry is
// Registry/HKEY_LOCAL_MACHINE/<key>/<value>, a file holding the value's 4-byte type (1 text, 4
// number), then its data, text in UTF-16 ending in a 0, as stubs/Rapi reads it. A folder runs no
// programs: DC Suite is never running, a cab is never installed, and the service install and the
// reboot do nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Console.Core.Sync.ComPort;
using Console.Core.Sync.RAPI;
using Console.Core.USB;

namespace SerialDevice
{
    public class SerialHandheld : IDisposable
    {
        [DllImport("libc", SetLastError = true)]
        private static extern int grantpt(int fd);

        [DllImport("libc", SetLastError = true)]
        private static extern int unlockpt(int fd);

        [DllImport("libc", SetLastError = true)]
        private static extern int ptsname_r(int fd, byte[] name, IntPtr length);

        [DllImport("libc", SetLastError = true)]
        private static extern int symlink(string target, string link);

        private readonly string _root;
        private readonly string _link;
        private readonly FileStream _line;
        private readonly BufferedStream _in;
        private readonly FileStream _programEnd;

        /// <summary>Makes the pseudo-terminal, links its program end as portLink and starts answering.</summary>
        public SerialHandheld(string portLink, string deviceDir)
        {
            _root = Path.GetFullPath(deviceDir);
            // Each opening of /dev/ptmx makes a new pseudo-terminal; Mono's file handle is its file descriptor.
            _line = new FileStream("/dev/ptmx", FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
            int line = (int)_line.SafeFileHandle.DangerousGetHandle();
            var name = new byte[256];
            if (grantpt(line) != 0 || unlockpt(line) != 0 || ptsname_r(line, name, (IntPtr)name.Length) != 0)
                throw new IOException("Could not make a pseudo-terminal, error " + Marshal.GetLastWin32Error());
            ProgramEnd = Encoding.ASCII.GetString(name, 0, Array.IndexOf(name, (byte)0));
            _in = new BufferedStream(_line, 65536);
            // Held open, so the line stays up while the program closes and opens the port.
            _programEnd = new FileStream(ProgramEnd, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
            _link = Path.GetFullPath(portLink);
            File.Delete(_link);
            if (symlink(ProgramEnd, _link) != 0)
                throw new IOException("Could not link " + _link + ", error " + Marshal.GetLastWin32Error());
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>The pseudo-terminal's end that the program opens.</summary>
        public string ProgramEnd { get; }

        public void Dispose()
        {
            File.Delete(_link);
            // With the program's port closed too, the line hangs up and Serve ends.
            _programEnd.Dispose();
            _line.Dispose();
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    int b = _in.ReadByte();
                    if (b < 0)
                        return;
                    if (b != ComPortDevice.COM_CMD_SOH)
                        continue;
                    byte command = (byte)_in.ReadByte();
                    // The service install is SOH and its command byte alone.
                    if (command == ComPortDevice.COM_CMD_INSTALL_SERVICE)
                        continue;
                    var frame = new List<byte>();
                    for (b = _in.ReadByte(); b != ComPortDevice.COM_CMD_ETB; b = _in.ReadByte())
                    {
                        if (b < 0)
                            return;
                        frame.Add((byte)b);
                    }
                    // GS and STX before the fields, two end bytes before the ETB.
                    Answer(command, Encoding.ASCII.GetString(frame.ToArray(), 2, frame.Count - 4).Split(';'));
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void Answer(byte command, string[] fields)
        {
            string reply;
            if (command == ComPortDevice.COM_CMD_GET_FILE)
            {
                SendFile(fields[0]);
                return;
            }
            else if (command == ComPortDevice.COM_CMD_SEND_FILE)
            {
                ReceiveFile(int.Parse(fields[0]), fields[1]);
                return;
            }
            else if (command == ComPortDevice.COM_CMD_REBOOT_DEVICE)
                return;
            else if (command == ComPortDevice.COM_CMD_GET_REG_VAL)
                reply = RegistryValue(fields[0], fields[1]) ?? ComPortDevice.COM_REPLY_REG_DNE;
            else if (command == ComPortDevice.COM_CMD_GET_REG_EXISTS)
                reply = Answer(Directory.Exists(RegistryPath(fields[0])));
            else if (command == ComPortDevice.COM_CMD_SET_REG_VAL)
                reply = Answer(SetRegistryValue(fields[0], fields[1], fields[2]));
            else if (command == ComPortDevice.COM_CMD_FILE_EXISTS)
                reply = Answer(File.Exists(Local(fields[0])));
            else if (command == ComPortDevice.COM_CMD_DIR_EXISTS)
                reply = Answer(Directory.Exists(Local(fields[0])));
            else if (command == ComPortDevice.COM_CMD_DELETE_FILE)
                reply = Answer(DeleteFile(fields[0]));
            else if (command == ComPortDevice.COM_CMD_GET_FILES_FROM_DIR)
                reply = FolderFiles(fields[0]);
            else if (command == ComPortDevice.COM_CMD_IS_PROC_RUNNING || command == ComPortDevice.COM_CMD_INSTALL_DC_SUITE)
                reply = ComPortDevice.COM_CMD_FALSE;
            else if (command == ComPortDevice.COM_CMD_CLOSE_APP)
                reply = ComPortDevice.COM_CMD_TRUE;
            else
                reply = ComPortDevice.COM_REPLY_ERROR;
            Write(ComPortHelp.SetCommand(command, new[] { reply }));
        }

        private static string Answer(bool yes)
        {
            return yes ? ComPortDevice.COM_CMD_TRUE : ComPortDevice.COM_CMD_FALSE;
        }

        private void Write(byte[] bytes)
        {
            _line.Write(bytes, 0, bytes.Length);
            _line.Flush();
        }

        private string Local(string devicePath)
        {
            string path = _root;
            foreach (string part in devicePath.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries))
                path = RapiDll.Find(path, part);
            return path;
        }

        private string RegistryPath(string key)
        {
            return Local(@"Registry\HKEY_LOCAL_MACHINE\" + key);
        }

        /// <summary>A value as text (a number in decimal), or null when there is none.</summary>
        private string RegistryValue(string key, string name)
        {
            string f = RapiDll.Find(RegistryPath(key), name);
            if (!File.Exists(f))
                return null;
            byte[] all = File.ReadAllBytes(f);
            if (BitConverter.ToInt32(all, 0) == 4)
                return BitConverter.ToUInt32(all, 4).ToString();
            return Encoding.Unicode.GetString(all, 4, all.Length - 4).Split('\0')[0];
        }

        /// <summary>Stores the value as text, or as a number where a number is stored.</summary>
        private bool SetRegistryValue(string key, string name, string value)
        {
            string dir = RegistryPath(key), f = RapiDll.Find(dir, name);
            uint number;
            try
            {
                Directory.CreateDirectory(dir);
                if (File.Exists(f) && BitConverter.ToInt32(File.ReadAllBytes(f), 0) == 4 && uint.TryParse(value, out number))
                    File.WriteAllBytes(f, BitConverter.GetBytes(4).Concat(BitConverter.GetBytes(number)).ToArray());
                else
                    File.WriteAllBytes(f, BitConverter.GetBytes(1).Concat(Encoding.Unicode.GetBytes(value + "\0")).ToArray());
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private bool DeleteFile(string devicePath)
        {
            string f = Local(devicePath);
            if (!File.Exists(f))
                return false;
            File.Delete(f);
            return true;
        }

        /// <summary>The folder's files as device paths, ';'-separated.</summary>
        private string FolderFiles(string devicePath)
        {
            string dir = Local(devicePath);
            if (!Directory.Exists(dir))
                return ComPortDevice.COM_REPLY_DIR_DNE;
            string[] files = Directory.GetFiles(dir).Select(f => devicePath.TrimEnd('\\') + "\\" + Path.GetFileName(f)).ToArray();
            return files.Length == 0 ? ComPortDevice.COM_REPLY_NO_FILES_IN_DIR : string.Join(";", files);
        }

        /// <summary>Get file: the size, and on the program's ready byte the file's bytes.</summary>
        private void SendFile(string devicePath)
        {
            byte[] data;
            try
            {
                data = File.ReadAllBytes(Local(devicePath));
            }
            catch (Exception)
            {
                Write(Encoding.ASCII.GetBytes(ComPortDevice.COM_FILE_INUSE));
                return;
            }
            Write(Encoding.ASCII.GetBytes(data.Length.ToString()));
            if (data.Length == 0)
                return;
            int b;
            do
                b = _in.ReadByte();
            while (b >= 0 && b != ComPortDevice.COM_CMD_READY_FOR_FILE);
            if (b >= 0)
                Write(data);
        }

        /// <summary>Send file: the ready byte, the file's bytes, then the success or error byte.</summary>
        private void ReceiveFile(int size, string devicePath)
        {
            Write(new[] { ComPortDevice.COM_CMD_READY_FOR_FILE });
            var data = new byte[size];
            for (int read = 0, n; read < size; read += n)
            {
                n = _in.Read(data, read, size - read);
                if (n <= 0)
                    return;
            }
            bool stored;
            try
            {
                File.WriteAllBytes(Local(devicePath), data);
                stored = true;
            }
            catch (Exception)
            {
                stored = false;
            }
            // The program reads the ready byte and this one in reads of their own.
            if (size == 0)
                Thread.Sleep(200);
            Write(new[] { stored ? ComPortDevice.COM_CMD_SUCCESS_BYTE : ComPortDevice.COM_CMD_ERROR_BYTE });
        }

        /// <summary>
        /// SerialDevice.exe PORT_LINK DEVICE_DIR: answers until stopped (Ctrl+C).
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                System.Console.WriteLine("SerialDevice.exe PORT_LINK DEVICE_DIR");
                return 1;
            }
            var device = new SerialHandheld(args[0], args[1]);
            System.Console.WriteLine("Answering on " + args[0] + " (" + device.ProgramEnd + ") from " + args[1]);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
