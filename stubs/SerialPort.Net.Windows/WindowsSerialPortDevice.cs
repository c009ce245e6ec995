// Stands in for SerialPort.Net.Windows (Win32 serial port access). The port is opened as a file, as
// Win32 opens "\\.\COM5"; under Mono the name is a path from the working folder (a serial line or a
// pseudo-terminal linked there). When the path is a terminal, its line is set as Win32 gives a COM
// port: raw bytes both ways, and a read that returns what has arrived, or 0 after about a second.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace SerialPort.Net.Windows
{
    public class WindowsSerialPortDevice
    {
        private const int TCSANOW = 0;
        private const int VTIME = 5;
        private const int VMIN = 6;

        // struct termios of Linux's C library.
        [StructLayout(LayoutKind.Sequential)]
        private struct Termios
        {
            public uint InputFlags, OutputFlags, ControlFlags, LocalFlags;
            public byte Line;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] ControlCharacters;
            public uint InputSpeed, OutputSpeed;
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int tcgetattr(int fd, ref Termios termios);

        [DllImport("libc")]
        private static extern void cfmakeraw(ref Termios termios);

        [DllImport("libc", SetLastError = true)]
        private static extern int tcsetattr(int fd, int optionalActions, ref Termios termios);

        private readonly string _path;
        private FileStream _port;

        /// <summary>deviceName is a port name, with or without the Win32 "\\.\" prefix.</summary>
        public WindowsSerialPortDevice(string deviceName)
        {
            _path = deviceName.Replace(@"\\.\", "");
        }

        public bool IsInitialized => _port != null && _port.CanRead;

        public bool Initialize()
        {
            try
            {
                _port = new FileStream(_path, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
                // Mono's file handle is the file descriptor.
                int fd = (int)_port.SafeFileHandle.DangerousGetHandle();
                var line = new Termios();
                if (tcgetattr(fd, ref line) == 0)
                {
                    cfmakeraw(ref line);
                    line.ControlCharacters[VMIN] = 0;
                    line.ControlCharacters[VTIME] = 10;
                    tcsetattr(fd, TCSANOW, ref line);
                }
            }
            catch (Exception)
            {
            }
            return IsInitialized;
        }

        /// <summary>Reads what has arrived into buffer; 0 when nothing came within about a second.</summary>
        public uint Read(byte[] buffer)
        {
            return (uint)_port.Read(buffer, 0, buffer.Length);
        }

        public int Write(byte[] buffer, int length)
        {
            _port.Write(buffer, 0, length);
            _port.Flush();
            return length;
        }

        public void Close()
        {
            _port.Close();
        }
    }
}
