// Stands in for SerialPort.Net.Windows (Win32 serial port access), over System.IO.Ports.
using System;
using System.IO.Ports;

namespace SerialPort.Net.Windows
{
    public class WindowsSerialPortDevice
    {
        private readonly System.IO.Ports.SerialPort _port;

        /// <summary>deviceName is a port name, with or without the Win32 "\\.\" prefix.</summary>
        public WindowsSerialPortDevice(string deviceName)
        {
            _port = new System.IO.Ports.SerialPort(deviceName.Replace(@"\\.\", ""), 115200) { ReadTimeout = 1000 };
        }

        public bool IsInitialized => _port.IsOpen;

        public bool Initialize()
        {
            try
            {
                _port.Open();
            }
            catch (Exception)
            {
            }
            return _port.IsOpen;
        }

        /// <summary>Reads what has arrived into buffer; 0 when nothing came before the timeout.</summary>
        public uint Read(byte[] buffer)
        {
            try
            {
                return (uint)_port.Read(buffer, 0, buffer.Length);
            }
            catch (TimeoutException)
            {
                return 0;
            }
        }

        public int Write(byte[] buffer, int length)
        {
            _port.Write(buffer, 0, length);
            return length;
        }

        public void Close()
        {
            _port.Close();
        }
    }
}
