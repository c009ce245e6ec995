/*
 * Handles one device data file announced by a ServerTask on a network stream. It resolves the file
 * name against the known apps and checks that the target lies inside the source directory. It then
 * receives and saves the file and hands it to FetchMethods to save as the configured file type.
 * Progress goes to the SetFileNameAndMessage callback, and the task, now holding the result, is
 * written back to the device. One instance can serve several files, which share the fixed date and
 * a running increment.
 */
using System;
using System.Net.Sockets;
using Console.Model;
using Console.Common;
using Console.Core.Database2;
using Console.Core.Dashboard.Network;

namespace Console.Core.Sync.Network
{
    internal class NetDCDataFileProcessor
    {
        
        
        #region Private Variables
        
        private DCSuiteXML _dc;
        private NetworkStream _stream;
        private Action<string, string> SetFileNameAndMessage;
        private string _sourceDir;
        private string _defaultSavePath;
        private bool _overrideSavePath;
        private bool _deleteAfterCopy;
        private bool _doNotOverwrite;
        /// <summary>
        /// Captured once in the constructor, so every file handled by this instance uses the same
        /// date.
        /// </summary>
        private DateTime _dtToday;
        private string _serialNumber;
        /// <summary>
        /// Starts at 1 and is passed by reference to SaveDataFileAsFileType, so any change made
        /// there carries over to the next Run call.
        /// </summary>
        private int _increment;
        
        #endregion

        #region Public Methods

        public NetDCDataFileProcessor(Action<string, string> setFileNameAndMessage, DCSuiteXML dc, NetworkStream stream, string sourceDir, string serialNumber, string defaultSavePath, bool overrideSavePath, bool deleteAfterCopy, bool doNotOverwrite)
        {
            this.SetFileNameAndMessage = setFileNameAndMessage;
            this._dc = dc;
            this._stream = stream;
            this._sourceDir = sourceDir;

            //this is used for a Save As Destination File Tpye...
            this._serialNumber = serialNumber;

            this._defaultSavePath = defaultSavePath;
            this._overrideSavePath = overrideSavePath;
            this._deleteAfterCopy = deleteAfterCopy;
            this._doNotOverwrite = doNotOverwrite;

            this._dtToday = DateTime.Now;
            this._increment = 1;
        }

        /// <summary>
        /// Receives a data file from the device, saves it and sends the result back to the device.
        /// </summary>
        /// <param name="task"></param>
        /// <param name="excel"></param>
        public void Run(ServerTask task, ref ExcelHandler2 excel)
        {

            NetDCDataFile file = new NetDCDataFile();
            file.Path = _sourceDir;
            file.FileName = task.Message;
            
            //confirm this device data file can be associated with a valid application...
            if (!SyncOps.FetchMethods.SetDCDataFile(file, this._dc.Apps))
            {
                SetFileNameAndMessage.Invoke(file.FriendlyName, "Could not associate this file with a " + RootConst.ACRONYM + " Suite app.");
                return;
            }

            SetFileNameAndMessage.Invoke(file.FriendlyName, null);

            //the received file must be saved inside the source directory...
            if (!IsInsideSourceDir(file.FullPathAndFileName))
            {
                // Rejects names that resolve outside _sourceDir, such as ones with ..\ segments,
                // before anything is received or written.
                SetFileNameAndMessage.Invoke(null, "Could not receive data file from device.");
                return;
            }

            //get reply...
            string sRes = StreamHelp.GetAndSaveFile(_stream, file.FullPathAndFileName);
            // GetAndSaveFile returns null on success; any other value means the transfer failed.
            if (sRes != null)
            {
                SetFileNameAndMessage.Invoke(null, "Could not receive data file from device.");
                return;
            }

            SetFileNameAndMessage.Invoke(null, "Received data file from device.");

            //initialize
            string sMsg = null;

            // sMsg is passed by reference and may come back with text; on failure it becomes the
            // task message sent back to the device.
            SvrTaskResult res = SyncOps.FetchMethods.SaveDataFileAsFileType(_sourceDir, _defaultSavePath, file, ref excel, this._overrideSavePath, this._doNotOverwrite, this._dtToday, this._serialNumber, ref this._increment, ref sMsg);

            task.SetResult(res);

            if (task.HasResult(SvrTaskResult.OK))
            {
                //if successs and allow to remove from device is enabled...
                if (this._deleteAfterCopy)
                {
                    // Tells the device it may delete its copy, and only after a successful save.
                    task.AppendResult(SvrTaskResult.REMOVE_ON_SUCCESS);
                }
                if (String.IsNullOrEmpty(sMsg))
                    sMsg = "Fetch complete.";
            }
            else
            {
                // On failure the device receives sMsg in place of the file name that Message held.
                task.Message = sMsg;
            }
                
            StreamHelp.SendObj<ServerTask>(_stream, task);
            SetFileNameAndMessage.Invoke(null, sMsg);
        }

        #endregion

        /// <summary>
        /// Both paths are made absolute, and a trailing separator is added to the base so that a
        /// sibling folder sharing its prefix fails: base C:\in matches C:\in\a.dat but not
        /// C:\input\a.dat. The comparison ignores case, an empty source directory means the current
        /// directory, and any path that GetFullPath rejects counts as outside.
        /// </summary>
        private bool IsInsideSourceDir(string fullPathAndFileName)
        {
            try
            {
                string baseDir = System.IO.Path.GetFullPath(String.IsNullOrEmpty(_sourceDir) ? "." : _sourceDir);
                if (!baseDir.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                    baseDir += System.IO.Path.DirectorySeparatorChar;

                string target = System.IO.Path.GetFullPath(fullPathAndFileName);
                return target.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
