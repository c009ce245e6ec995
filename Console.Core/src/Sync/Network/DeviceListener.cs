/*
 * Accepts device connections over TCP and runs one session per connection. The device first sends
 * its suite XML, its device-info XML and an 8-byte MAC, then a series of task lists. Each task
 * goes to a data-file or lookup-file processor that shares the same stream. Settings read in
 * OnStart are passed into each processor, and the DeviceHandler records a report entry per task
 * plus the final or error status for the device. Processors are created once per connection on
 * first use and share one ExcelHandler2 passed by ref, which is disposed at the end together with
 * the per-client directory.
 */
using Console.Controls;
using Console.Core.Database2;
using Console.Core.Dashboard.Network;
using Console.Model;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Console.Core.Sync.Network
{
    class DeviceListener : ListenerAbs
    {
        /// <summary>
        /// Chunk size passed to every StreamHelp read and send, both here and in
        /// LookupFileProcessor.
        /// </summary>
        public const int BUFFER_SIZE = 1024;

        /// <summary>
        /// When true, OnStart opens the device handler and OnStop closes it; the constructor sets
        /// it true, so it must be set false before start to skip both.
        /// </summary>
        public bool UseDB { get; set; }

        private string _defaultSavePath;

        /// <summary>
        /// Set false in the constructor but replaced in OnStart by the configuration's answer, so
        /// only the configured value reaches the processors.
        /// </summary>
        protected bool _overrideSavePath;

        private bool _deleteAfterCopy;

        private bool _doNotOverwrite;

        private DeviceHandler _devices;

        //-----------------------------------------------
        //
        // Public
        //
        //-----------------------------------------------

        // Override
        public DeviceListener(NetworkDeviceControl networkDeviceControl) : base()
        {
            _overrideSavePath = false;  // Only false for now.
            _devices = new DeviceHandler(networkDeviceControl);
            UseDB = true;
        }

        public void InitDeviceCollection()
        {
            _devices.InitViewControl(false);
        }

        //-----------------------------------------------
        //
        // Event handlers
        //
        //-----------------------------------------------

        // Override
        protected override void OnStart()
        {
            // A trailing backslash is appended because processors build paths by concatenation.
            _defaultSavePath = DC.Cfg.GetStrValue("NetFetchSaveDir") + "\\";
            _deleteAfterCopy = DC.Cfg.GetBoolValue("NetFetchDeleteCopiedFilesFromDevice");
            // Stored inverted: the setting allows overwrite, while the field forbids it.
            _doNotOverwrite = !DC.Cfg.GetBoolValue("NetFetchAllowOverwrite");
            _overrideSavePath = DC.Cfg.SupportListenerOverrideSavePath();

            if (UseDB)
                _devices.Open(true);
        }

        // Override
        protected override void OnClientAccepted(TcpClient client)
        {
            string ip = GetClientAddress(client);
            // The client's IP picks the working directory that receives the uploaded XML files;
            // the finally block deletes it with its contents.
            string clientDir = Const.GetNetworkStorageDir(ip);

            // Declared outside the try so the catch can report against the device and the finally
            // can dispose a workbook handler opened by any task.
            Device device = null;
            ExcelHandler2 excel = null;

            try
            {
                using (NetworkStream stream = client.GetStream())
                {
                    // The value is in milliseconds (10 seconds); a read that waits longer throws,
                    // which ends the task loop through the catch block.
                    stream.ReadTimeout = 10000;  // let client finish before throwing exception

                    //------------------------------------------    
                    //  Identify session
                    //------------------------------------------
                    DCSuiteXML dc = null;
                    string serialNumber = null;
                    long mac = 0;
                    // The handshake order is fixed: suite XML, device-info XML, then MAC. Any
                    // failure ends the session before a device is registered, so nothing is
                    // reported.
                    if (!LoadDeviceInfo(stream, clientDir, ref dc, ref serialNumber, ref mac))
                        return;

                    // The first task list is read before the device is registered; a null result
                    // also ends the session unreported.
                    ServerTask task = ServerTask.Load(StreamHelp.GetObj<ServerTaskList>(stream, DeviceListener.BUFFER_SIZE));
                    if (task == null)
                        return;

                    device = _devices.AddDevice(serialNumber, ip, mac);

                    NetDCDataFileProcessor datafileProcessor = null;
                    LookupFileProcessor lookupProcessor      = null;

                    do // One or more tasks
                    {
                        // The enum's default value marks a task whose type was missing. It is
                        // reported and skipped, and the loop still reads the next task.
                        if (task.Type == default(SvrTaskType))  // an xml error?
                        {
                            _devices.AddReport(device, "(Skipped)", "A task was requested without a task type (XML).");
                        }
                        else
                        {
                            switch (task.Type)
                            {
                                case SvrTaskType.DataFile:
                                {
                                    _devices.AddReport(device, "(Data File)", "Fetch data file requested.");

                                    // Created on first use so later data-file tasks on this
                                    // connection reuse one processor; its callback forwards file
                                    // name and message to this device's report.
                                    if (datafileProcessor == null)
                                        datafileProcessor = new NetDCDataFileProcessor(
                                            (fn, ms) => { _devices.UpdateReport(device, 0, fn, ms); },
                                            dc,
                                            stream,
                                            clientDir + "\\",
                                            serialNumber,
                                            _defaultSavePath,
                                            _overrideSavePath,
                                            _deleteAfterCopy,
                                            _doNotOverwrite);

                                    // excel is passed by ref so a handler opened by one task can
                                    // carry over to the next and is disposed once in finally.
                                    datafileProcessor.Run(task, ref excel);
                                    break;
                                }
                                case SvrTaskType.LookupFile:
                                {
                                    _devices.AddReport(device, "(Lookup File)", "Lookup file update requested.");

                                    // Same lazy creation as the data-file processor; it gets the
                                    // client directory with a trailing backslash and creates its
                                    // own Lookup subfolder there.
                                    if (lookupProcessor == null)
                                        lookupProcessor = new LookupFileProcessor(
                                            (fn, ms) => { _devices.UpdateReport(device, 0, fn, ms); },
                                            dc,
                                            stream,
                                            clientDir + "\\");

                                    lookupProcessor.Run(task, ref excel);
                                    break;
                                }

                                default:    // Expandability
                                {
                                    _devices.AddReport(device, "(Skipped)", "The task requested is not supported by this version of " + Const.FRIENDLY_NAME + ".");
                                    break;
                                }
                            }
                        }

                        //-------------------------------------
                        // Task loop + timeout exception
                        //-------------------------------------
                        task = ServerTask.Load(StreamHelp.GetObj<ServerTaskList>(stream, DeviceListener.BUFFER_SIZE));

                    } while (task != null);

                    // Reached only when the device sends no further task list; status 2 is posted
                    // here, while the catch posts 3 with the exception message.
                    _devices.UpdateReport(device, 2, null, null);
                } // stream
            }
            catch (Exception ex)
            {
                // No error is reported once the base listener's _stop flag is set, or if the
                // failure came before AddDevice.
                if (!_stop && device != null)
                    _devices.UpdateReport(device, 3, null, ex.Message);
            }
            finally
            {
                if (excel != null)
                    excel.Dispose();

                // The recursive delete also removes the Lookup subfolder created by
                // LookupFileProcessor.
                if (Directory.Exists(clientDir))
                    Directory.Delete(clientDir, true);
            }
        }

        // Override
        protected override void OnStop()
        {
            if (UseDB)
                _devices.Close();
        }

        // Override
        protected override void OnDispose()
        {
            if (_devices != null)
            {
                _devices.Dispose();
                // Nulling the field makes a repeated dispose do nothing.
                _devices = null;
            }
        }

        // Override
        protected override void OnListenerException(Exception ex)
        {
            Console.MessageForm.MessageForm.ShowError(ex, "Listener Exception", null, false);
        }

        //-----------------------------------------------
        //
        // Private
        //
        //-----------------------------------------------

        private bool LoadDeviceInfo(NetworkStream stream, string xmlDir, ref DCSuiteXML dc, ref string serialNumber, ref long mac)
        {
            // Get client's DC Suite XML
            string path = Path.Combine(xmlDir, "VALBERIO_App.xml");
            // A non-null result is error text; it is dropped and the session just ends.
            string error = StreamHelp.GetAndSaveFile(stream, path, BUFFER_SIZE);
            if (error != null)
                return false;

            dc = DCSuiteXML.LoadFromFile(path);
            // A suite with no apps is rejected before the device info is read.
            if (dc.Apps.Count == 0)  // no apps
                return false;

            // Get client's DeviceInfo XML
            path = Path.Combine(xmlDir, "valberioDI.xml");
            error = StreamHelp.GetAndSaveFile(stream, path, BUFFER_SIZE);
            if (error != null)
                return false;

            // Loaded from the directory, not the saved path. When it yields null, the serial
            // number falls back to the one in the suite XML.
            DeviceInfoXML deviceInfo = DeviceInfoXML.LoadFromPath(xmlDir);
            serialNumber = deviceInfo != null ? deviceInfo.SerialNum : dc.SerialNum_Obsolete;

            // Get client's MAC address
            byte[] bytes = StreamHelp.GetAllBytesOrNull(stream, sizeof(long));
            // Exactly sizeof(long), 8 bytes, are required; a short read yields null and ends the
            // session.
            if (bytes == null)
                return false;

            mac = StreamHelp.BytesToLong(bytes);

            return true;
        }

        private string GetClientAddress(TcpClient client)
        {
            // Using only the address drops the port, so every connection from one device maps to
            // the same directory name. Endpoints that are not IPEndPoint fall back to their string
            // form.
            IPEndPoint ep = client.Client.RemoteEndPoint as IPEndPoint;
            if (ep != null)
                return ep.Address.ToString();
            else
                return client.Client.RemoteEndPoint.ToString();
        }
    }
}
