/*
 * Implements the device operations of the USB layer over MTP, through the MediaDevices calls made
 * on MD: connecting, copying files in either direction, listing, existence checks, deletion, and
 * pushing the suite's APK installer into the device's Download folder with on-screen install
 * instructions. Suite process, reboot and version-check hooks return fixed values without touching
 * the device. DownloadDbFiles and SendDCSuiteUpdateThread build remote paths from DatabasePath and
 * DeviceRootPath, which a subclass such as ScepterDevice fills in during its connect, so both
 * expect a successful connect first.
 */
using DC = Console.Core.DC;
using MediaDevices;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Console.Common;
using Console.Core.Sync;
using Console.Core.Sync.SubControls;
using Console.Core.Sync.Tools;
using Console.Core.WinCE;
using Console.Model;

namespace Console.Core.USB
{
    // MTP Devices: Scepter
    internal abstract class MTPDevice : UsbDevice
    {
        #region Breadcrumb Utils
        /// <summary>
        /// Device-side storage root that remote paths are built from; it is null until a subclass
        /// sets it, and string concatenation then treats it as empty, so paths start at the
        /// Download folder.
        /// </summary>
        protected string DeviceRootPath { get; set; }
        #endregion

        #region Initializers
        /// <summary>
        /// The MediaDevice is handed to the base, and the device starts with mode None.
        /// </summary>
        public MTPDevice(MediaDevice m) : base(m)
        {
            IsWireless = true;

            mode = Mode.None;
        }
        #endregion

        #region Connection Methods
        /// <summary>
        /// Static, so one flag serves every MTP device instance. It is set true after a connect and
        /// false only when a connect fails; IsConnected asks the device instead of reporting it.
        /// </summary>
        public static bool _connected = false;

        /// <summary>
        /// Connects only when MD is not already connected, using default access and share modes.
        /// </summary>
        protected override void OnConnect(string friendlyName)
        {
            if (!MD.IsConnected)
            {
                MD.Connect(MediaDeviceAccess.Default, MediaDeviceShare.Default);

                // Connect can return without an exception and still leave the device disconnected,
                // so the state is checked again before the flag is set.
                if (!MD.IsConnected)
                {
                    _connected = false;
                    throw new ConnectException("Could not connect to MTP device.");
                }
            }

            _connected = true;
        }

        /// <summary>
        /// The null-conditional call lets a device that never got a MediaDevice be disposed without
        /// throwing.
        /// </summary>
        protected override void OnDispose()
        {
            MD?.Dispose();
        }
        #endregion

        #region Copy, Fetch
        /// <summary>
        /// Returns true only when DownloadFile finished without an exception; with throwException
        /// false, any failure becomes false instead of propagating.
        /// </summary>
        protected override bool OnCopyFileFromDevice(string remoteFile, string localFile, bool throwException)
        {
            if (throwException)
            {
                MD.DownloadFile(remoteFile, localFile); // throws exception
            }
            else
            {
                try
                {
                    MD.DownloadFile(remoteFile, localFile); 
                }
                catch { return false; }
            }

            return true;
        }

        protected override void OnCopyFileToDevice(string localFile, string remoteFile)
        {
            // Clears an existing remote file before uploading; DeleteFile swallows its own
            // failures, so the upload is still attempted.
            if (MD.FileExists(remoteFile)) DeleteFile(remoteFile);
            MD.UploadFile(localFile, remoteFile);
        }

        public override bool GetDCSuiteInstError()
        {
            return false;
        }

        /// <summary>
        /// A missing folder yields an empty list rather than an exception; a null or blank ext
        /// lists every file, otherwise ".db" becomes the pattern "*.db" within the top directory
        /// only.
        /// </summary>
        public override List<string> GetFilesFromDevice(string dir, string ext, Action cancel)
        {
            if (FolderExists(dir))
            {
                return string.IsNullOrWhiteSpace(ext) ? 
                    MD.EnumerateFiles(dir).ToList() : 
                    MD.EnumerateFiles(dir, "*" + ext, SearchOption.TopDirectoryOnly).ToList();
            }

            return new List<string>();
        }
        #endregion

        #region Rapi-Parallel Methods
        protected override bool DCSuiteIsRunning()
        {
            return false;
        }
        #endregion

        #region Misc.
        public override bool IsConnected()
        {
            return MD != null && MD.IsConnected;
        }

        protected override bool CloseDCSuite() // returns true on success, false otherwise
        {
            return true;
        }

        public override bool RebootDevice()
        {
            return true;
        }

        /// <summary>
        /// Any exception from the device delete is reported as false, so callers cannot tell a
        /// missing file from a transfer error.
        /// </summary>
        public override bool DeleteFile(string filename)
        {
            try
            {
                MD.DeleteFile(filename);
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Copy all database files from device. Does nothing if device doesn't have a database folder.
        /// </summary>
        /// <param name="destination"></param>
        public void DownloadDbFiles(string destination)
        {
            // Returns silently when there is no device or no database folder, leaving destination
            // uncreated.
            if (MD == null || !MD.DirectoryExists(DatabasePath)) return;

            // CreateDirectory also creates missing parent folders and succeeds if the folder
            // already exists.
            DirectoryInfo d = Directory.CreateDirectory(destination);

            foreach (string fqFile in MD.EnumerateFiles(DatabasePath))
            {
                // Only the file name is kept, so each remote database file lands directly in
                // destination; a download exception stops the loop with earlier files already
                // copied.
                string local = Path.Combine(destination, Path.GetFileName(fqFile));
                MD.DownloadFile(fqFile, local);
            }
        }

        public override bool FolderExists(string dir)
        {
            return MD.DirectoryExists(dir);
        }

        public override bool FileExists(string filename)
        {
            return MD.FileExists(filename);
        }

        public override void SendDCSuiteUpdateThread(ComPort.UsbOpsResult Res, bool firstTimeInstall)
        {
            // Both the display name and the APK file name are built from RootConst.ACRONYM, so the
            // local installer and the remote copy share one name.
            string appName = RootConst.ACRONYM + " Suite";
            string filename = "com.amltd." + RootConst.ACRONYM + "suite.apk"; 
            string localAPK = Path.Combine(InstallerDir, filename);
            // For a root of "\Internal storage" this gives "\Internal storage\Download\" followed
            // by the APK name.
            string remoteFile = DeviceRootPath + "\\Download\\" + filename; 

            try
            {
                // A missing local installer is thrown into the outer catch, which reports it and
                // asks for a manual install.
                if (!File.Exists(localAPK))
                {
                    throw new Exception(appName + " installation file " + filename + " not found.");
                }

                // delete file if it exists
                if (FileExists(remoteFile)) DeleteFile(remoteFile);

                try
                {
                    TaskReport.AddItem("Transferring files...");
                    CopyFileToDevice(localAPK, remoteFile);
                }
                catch
                {
                    // A copy failure is replaced by a message naming the app, so the outer catch
                    // shows a readable error.
                    throw new Exception("Failed to copy " + appName + " installation file to device");
                }

                TaskReport.DoneNoAlert(appName + " installation file transfer complete.", false);

                StringBuilder msg = new StringBuilder();

                // A first install needs the user to open the APK on the device by hand; an update
                // only needs the suite restarted.
                if (firstTimeInstall)
                {
                    msg.Append("To complete ").Append(appName).AppendLine(" installation, follow these steps on the device:")
                        .AppendLine("  1) Open the 'File Manager' (or 'Files') app.")
                        .AppendLine("  2) Open 'Download' (or 'Downloads').")
                        .Append("  3) Tap '").Append(filename).AppendLine("' file.")
                        .AppendLine("  4) Tap confirmation buttons to continue installation.");
                }
                else
                {
                    msg.AppendLine("Restart " + appName + " on device to complete installation.");
                }

                VALBERIOMsgBox.ShowInfo(msg.ToString(), appName + " Update Transfered", false);
            }
            catch (Exception e)
            {
                // Every failure on the path above ends here: the message goes to the task report,
                // and the user is told to install the file manually.
                TaskReport.AddItem(e.Message);

                string xMsg = "Please manually install '" + filename + "'.";
                TaskReport.DoneNoAlert(xMsg, false);
                MessageForm.MessageForm.ShowError(e, appName + " Update Error", xMsg, false);
            }
        }

        public override void SendSuiteCommunicationUpdateThread(ComPort.UsbOpsResult Res)
        {

        }

        public override void SwitchToSerialThread(bool allow)
        {

        }

        public override void SwitchToRapiThread(bool allow)
        {

        }

        public override DeviceType GetDeviceType()
        {
            return DeviceType.Scepter;
        }
        #endregion
    }
}
