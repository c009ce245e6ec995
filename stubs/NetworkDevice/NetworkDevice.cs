// Stands in for a network handheld device: its sync client, which connects to the listener over
// TCP (127.0.0.1 only) and speaks with the listener's own StreamHelp calls. A folder plays the
// device's storage: VALBERIO_App.xml, valberioDI.xml and its data files (friendly.app.db).
using System;
using System.IO;
using System.Net.Sockets;
using Console.Core.Dashboard.Network;
using Console.Model;

namespace NetworkDevice
{
    public class NetworkDeviceClient : IDisposable
    {
        public const int BUFFER_SIZE = 1024;

        private readonly TcpClient _client;
        private readonly NetworkStream _stream;
        private readonly string _storageDir;

        /// <summary>
        /// Connects and identifies the device: suite XML, device info XML, then the MAC as 8 bytes.
        /// </summary>
        public NetworkDeviceClient(int port, string storageDir, long mac)
        {
            _storageDir = storageDir;
            _client = new TcpClient("127.0.0.1", port);
            _stream = _client.GetStream();
            _stream.ReadTimeout = 30000;
            StreamHelp.SendFile(_stream, Path.Combine(storageDir, DCSuiteXML.FILENAME), BUFFER_SIZE);
            StreamHelp.SendFile(_stream, Path.Combine(storageDir, "valberioDI.xml"), BUFFER_SIZE);
            _stream.Write(BitConverter.GetBytes(mac), 0, sizeof(long));
        }

        public void SendTask(SvrTaskType type, string message)
        {
            var list = new ServerTaskList();
            list.Tasks.Add(new ServerTask { Type = type, Message = message });
            StreamHelp.SendObj(_stream, list, BUFFER_SIZE);
        }

        /// <summary>
        /// Sends one data file and returns the listener's answer; the file is removed from the
        /// device when the answer asks for it.
        /// </summary>
        public ServerTask SendDataFile(string fileName)
        {
            string path = Path.Combine(_storageDir, fileName);
            SendTask(SvrTaskType.DataFile, fileName);
            StreamHelp.SendFile(_stream, path, BUFFER_SIZE);
            ServerTask answer = StreamHelp.GetObj<ServerTask>(_stream, BUFFER_SIZE);
            if (answer != null && answer.HasResult(SvrTaskResult.REMOVE_ON_SUCCESS))
                File.Delete(path);
            return answer;
        }

        /// <summary>
        /// Asks for a lookup update; on UpdatedLatest the lookup file and then the suite XML with
        /// its new update date are stored on the device.
        /// </summary>
        public ServerTask GetLookup(string realFileName)
        {
            SendTask(SvrTaskType.LookupFile, realFileName);
            ServerTask answer = StreamHelp.GetObj<ServerTask>(_stream, BUFFER_SIZE);
            if (answer == null || !answer.HasResult(SvrTaskResult.UpdatedLatest))
                return answer;
            StreamHelp.GetAndSaveFile(_stream, Path.Combine(_storageDir, realFileName), BUFFER_SIZE);
            answer = StreamHelp.GetObj<ServerTask>(_stream, BUFFER_SIZE);
            if (answer != null && answer.HasResult(SvrTaskResult.UpdatedLatest))
                StreamHelp.GetAndSaveFile(_stream, Path.Combine(_storageDir, DCSuiteXML.FILENAME), BUFFER_SIZE);
            return answer;
        }

        /// <summary>
        /// Ends the session: no more tasks, then waits for the listener to close.
        /// </summary>
        public void Dispose()
        {
            try
            {
                _client.Client.Shutdown(SocketShutdown.Send);
                while (_stream.Read(new byte[BUFFER_SIZE], 0, BUFFER_SIZE) > 0) { }
            }
            catch (IOException) { }
            _client.Close();
        }

        /// <summary>
        /// NetworkDevice.exe PORT STORAGE_DIR [FILE.App.db | lookup:REALFILENAME]...
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                System.Console.WriteLine("NetworkDevice.exe PORT STORAGE_DIR [FILE.App.db | lookup:REALFILENAME]...");
                return 1;
            }
            using (var device = new NetworkDeviceClient(int.Parse(args[0]), args[1], MAC.Get.ToTrickyLong()))
            {
                for (int i = 2; i < args.Length; i++)
                {
                    ServerTask answer = args[i].StartsWith("lookup:")
                        ? device.GetLookup(args[i].Substring(7))
                        : device.SendDataFile(args[i]);
                    System.Console.WriteLine(args[i] + ": " + (answer == null ? "no answer" : answer.Result + " " + answer.Message));
                }
            }
            return 0;
        }
    }
}
