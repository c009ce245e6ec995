/*
 * Drives a Windows CE device over RAPI. It reads and writes registry values, copies files in both
 * directions in fixed-size chunks, and installs two cab packages. Each install pushes the cab and
 * InstallSuite.exe to the device root and starts the installer with the cab path. Most other
 * device-side actions (closing apps, rebooting, switching registry settings, renaming) follow one
 * pattern: copy RapiHelper.exe to the root, reconnect, and start it with a command word. The
 * connection flag, the detected device type and the two version strings are static fields, so
 * every instance shares them. The final branch of the communication update reads the device type
 * that OnConnect stores.
 */
using System.Diagnostics;
using Console.Core.Sync.RAPI;
using Console.Core.Sync.SubControls;
using Console.Core.Sync.Tools;
using Console.Core.WinCE;
using Console.Model;
using Console.Controls;
using Console.Core;
using Console.Common;
using System.IO;
using System;
using System.Collections.Generic;
using System.Text;
using Console.Core.Sync.ComPort;
using System.Threading;
using System.Windows.Forms;

namespace Console.Core.USB
{
    /// <summary>
    /// Windows CE device reached through RAPI. File copies use CE file handles directly, and remote
    /// commands run by launching helper executables on the device.
    /// </summary>
    class RapiDevice : UsbDevice
    {
        private const string LNKX_FILE = "\\Windows\\Startup\\SuiteCommunication.lnkx";
        private const string LNK_FILE = "\\Windows\\Startup\\SuiteCommunication.lnk";

        /// <summary>
        /// Install root on the device. The constructor derives the Bin and Database paths from it,
        /// and the suite update reads the installed executable back from the Bin folder to verify
        /// it.
        /// </summary>
        readonly string ROOT_DIR = "\\Program Files\\" + RootConst.ACRONYM + "Suite\\";

        /// <summary>
        /// Static, so the device type found by the last OnConnect is shared by every instance. The
        /// communication update reads it to decide whether to offer a reboot.
        /// </summary>
        public static DeviceType device;
        /// <summary>
        /// Set by OnConnect and cleared after a reboot helper is launched. IsConnected returns it
        /// directly.
        /// </summary>
        public static bool _connected = false;
        /// <summary>
        /// The setters store these version strings and the getters return them unchanged. Being
        /// static, they are shared across instances.
        /// </summary>
        public static string _dcVersion;
        public static string _comVersion;


        public RapiDevice(MediaDevices.MediaDevice m)
            : base(m)
        {
            // Device-side paths, written with backslashes because they name files on the CE file
            // system, not on the PC.
            AppDataPath = ROOT_DIR + "Bin\\";
            DatabasePath = ROOT_DIR + "Database\\";
            mode = Mode.Rapi;
        }

        ~RapiDevice()
        {

        }



        public override void SetDCSuiteVersion(string version)
        {
            _dcVersion = version;
        }
        public override DeviceType GetDeviceType()
        {
            return device;
        }
        public override void SetSuiteCommVersion(string version)
        {
            _comVersion = version;
        }

        public override string GetDCSuiteVersion()
        {
            return _dcVersion;
        }

        public override string GetSuiteCommVersion()
        {
            return _comVersion;
        }




        /// <summary>
        /// Retrieves the value of the 'Version' registry value and parses it to a Version object. 
        /// </summary>
        public override Version CurrentDeviceDCSuiteVersion()
        {
            // The raw string comes from GetDCSuiteRegVal, which yields null if the key or the
            // value can't be read.
            return DC.StringToVersion(GetDCSuiteRegVal("Version"));

        }

        public override System.Version CurrentDeviceSuiteCommunicationVersion()
        {
            // Null when the key or the Version value can't be read, and that case returns null
            // without parsing.
            var val = GetSuiteCommunicationRegVal("Version");
            if (val != null)
                return DC.StringToVersion(val);

            return null;
        }


        public override bool SupportsSuiteComms()
        {
            return true;
        }


        public override bool GetDCSuiteInstError()
        {
            var val = GetDCSuiteRegVal("Err");
            // True only for the exact text Inst. SetDCSuiteInstError writes Inst before an install
            // and an empty string after a verified one. A missing value reads as false.
            return val != null && val == "Inst";
        }

        public override List<string> GetFilesFromDevice(string dir, string ext, Action cancel)
        {
            return RapiHelp.GetFilesFromDevice(dir, ext, cancel);
        }

        public override bool DeleteFile(string filename)
        {
            return RapiDll.CeDeleteFile(filename);
        }

        public override bool FolderExists(string dir)
        {
            // Reports every folder as present without contacting the device.
            return true;
        }
        public override bool FileExists(string filename)
        {
            return RapiDll.FileExists(filename);
        }
        public override void PostTaskCleanup()
        {
            // Ends the RAPI session. OnDispose does the same.
            RapiDll.CeRapiUninit();
        }
        public override bool IsConnected()
        {
            return _connected;
        }



        /// <summary>
        /// Runs three stages, each reported through TaskReport: copy the cab, run the installer on
        /// the device, then verify and record the version. Each failure sets Res.Msg and jumps to
        /// ERROR or ERROR2.
        /// </summary>
        public override void SendDCSuiteUpdateThread(UsbOpsResult Res, bool firstTimeInstall)
        {
            string appName = RootConst.ACRONYM + " Suite";
            string cabName = RootConst.ACRONYM + "Suite.cab";
            string installer = "InstallSuite.exe";
            string rapiHelper = "RapiHelper.exe";

            const string SLASH = "\\";
            string PC_IN_DIR = Const.PC_EXE_DIR;
            string PC_OUT_DIR = Const.PC_EXE_DIR;

            string installerPath = Path.Combine(InstallerDir, installer);
            string rapiHelperPath = Path.Combine(InstallerDir, rapiHelper);

            // The leading backslash places the installer and the cab in the root of the device
            // file system. The installer is later started with the remote cab path as its
            // argument.
            string remoteInstaller = SLASH + installer;
            string remoteRapiHelper = SLASH + rapiHelper;

            string pcCabLocation = Path.Combine(PC_OUT_DIR, cabName);
            string remoteCab = SLASH + cabName;


            // filename names the PC copy whose file version is read and then deleted.
            // localFilename is the installed executable on the device, under AppDataPath.
            string filename = Const.ROOT_STORAGE_DIR + Const.DCSUITE_EXE_NAME;
            string localFilename = AppDataPath + Const.DCSUITE_EXE_NAME;


            #region Copy cab to device
            // Step 1: as the prompt text says, installing can't proceed while the suite runs. Any
            // exception from HandleDCSuiteRunningOnDevice is treated as a cancel.
            try
            {
                TaskReport.AddItem("Closing " + RootConst.ACRONYM + "Suite...");
                HandleDCSuiteRunningOnDevice("Cannot install while " + appName + " is running on device. Please exit " + appName + " and click 'OK'.", "Update " + appName, null);
            }
            catch
            {
                Res.Msg = appName + " installation canceled. Failed to close " + RootConst.ACRONYM + "Suite!";
                // Failures in this stage jump to ERROR2, which reports without deleting device
                // files. The Err flag has not been set yet.
                goto ERROR2;
            }
            try
            {
                if (!File.Exists(pcCabLocation))
                {
                    Res.Msg = appName + " installation file " + cabName + " not found.";
                    goto ERROR2;
                }

                // If a previous cab on the device can't be deleted, the update stops before
                // copying.
                if (FileExists(remoteCab))
                {
                    if (!DeleteFile(remoteCab))
                    {
                        Res.Msg = "Failed to remove previous " + appName + " installation file(s).";
                        goto ERROR2;
                    }
                }

                try
                {
                    TaskReport.Append(" complete.", "Transferring files...");
                    CopyFileToDevice(pcCabLocation, remoteCab);
                }
                catch (Exception ex)
                {
                    var message = ex.Message;
                    Res.Msg = "Failed to copy " + appName + " installation file(s) to device";
                    goto ERROR2;
                }
            }
            catch
            {
                Res.Msg = "Failed " + appName + " cab installation.  Please manually install '" + cabName + "'.";
                goto ERROR2;
            }
            #endregion

            #region Run Installer on device
            // Step 2: Err is set to Inst before anything runs, so an install interrupted from here
            // on stays flagged for GetDCSuiteInstError. Only the success path clears the flag, and
            // the ERROR path leaves it set.
            try
            {
                //flag the install as incomplete
                SetDCSuiteInstError(true);

                if (!File.Exists(installerPath))
                {
                    Res.Msg = "Installer application does not exist.";
                    goto ERROR;
                }

                if (FileExists(remoteInstaller))
                {
                    if (!DeleteFile(remoteInstaller))
                    {
                        Res.Msg = "Failed to remove previous " + appName + " installation file(s).";
                        goto ERROR;
                    }
                }

                try
                {
                    CopyFileToDevice(installerPath, remoteInstaller);
                    TaskReport.Append(" complete.");
                }
                catch
                {
                    Res.Msg = "Could not copy installer application to device.";
                    goto ERROR;
                }


                // Reconnects after the copies and before launching. The same reconnect precedes
                // every CreateProcess call in this class.
                Connect();

                // InstallSuite.exe gets the remote cab path as its command line. A false return
                // means the process could not be started, not that the install failed.
                if (!RapiDll.CreateProcess(remoteInstaller, remoteCab))
                {
                    Res.Msg = "Could not execute installer application on device.";
                    goto ERROR;
                }
                TaskReport.AddItem("Installer running...");
            }
            catch
            {
                Res.Msg = "Failed to execute " + appName + " cab installer.";
                goto ERROR;
            }
            #endregion

            //Wait For it to install
            try
            {
                // Polls once a second while the cab still exists. i++ compares the old value, so
                // with numSeconds at 45 the loop sleeps at most 45 times, about 45 seconds. An
                // exception while polling just ends the wait.
                int numSeconds = 45;
                int i = 0;
                while (FileExists(remoteCab) && i++ < numSeconds)
                    Thread.Sleep(1000);
            }
            catch { }

            #region Verify Install
            // Step 3: the cab being gone is the success signal. A cab that survived the wait is
            // thrown as a failure and lands in ERROR.
            try
            {
                //if the cab is still there the install failed
                if (FileExists(remoteCab))
                {
                    throw new Exception();
                }

                TaskReport.Append(" complete.", "Verifying installation...");

                // The installed executable is copied so FileVersionInfo can read its version from
                // filename. The formatted result goes into the Version value, which
                // CurrentDeviceDCSuiteVersion later parses.
                CopyFromDevice2(localFilename, filename);
                var version = DC.VersionToStrFormat(System.Diagnostics.FileVersionInfo.GetVersionInfo(filename).FileVersion);
                SetDCSuiteRegVal("Version", version);

                // The completion line with the version is added only when the version read back
                // equals 3.75. Otherwise the task goes on without it.
                if (version.Equals("3.75"))
                {
                    TaskReport.Append(" complete.", appName + " v" + version + " install complete.");
                }
                // Removes the temporary copy at filename once its version has been read.
                File.Delete(filename);
            }
            catch
            {
                Res.Msg = "Could not verify " + appName + " installation.";
                goto ERROR;
            }
            #endregion
            //set the flag back
            SetDCSuiteInstError(false);
            // Success path: Err was just cleared to an empty string, and control skips both error
            // blocks to reach CLEANUP.
            goto CLEANUP;
        // ERROR handles failures after files may already be on the device. It deletes the remote
        // cab and installer, then falls through into ERROR2, so both paths share the reporting
        // below.
        ERROR:

            DeleteFile(remoteCab);
            DeleteFile(remoteInstaller);

            TaskReport.DoneAppend(Res.Msg);

        ERROR2:
            if (!string.IsNullOrEmpty(Res.Msg))
            {
                TaskReport.AddItem(Res.Msg);
            }
            // Builds a versioned cab name by swapping dots for dashes, so 3.75 becomes 3-75 and
            // the hint names ACRONYM followed by Suite_v3-75.cab.
            var manLoc = "Please manually install '" + RootConst.ACRONYM + "Suite_v" + "3.75".Replace('.', '-') + ".cab'.";
            TaskReport.DoneAppend(manLoc);

            if (!string.IsNullOrEmpty(Res.Msg))
            {
                manLoc = Res.Msg + "\r\n\r\n" + manLoc;
            }

            // The error box shows the specific failure message, if any, then a blank line, then
            // the manual-install hint.
            VALBERIOMsgBox.ShowError(manLoc, RootConst.ACRONYM + "Suite Update Error", false);
            return;
        // CLEANUP doesn't touch the cab, because the success check required it to be gone already.
        // Only the copied installer is deleted.
        CLEANUP:
            //delete the installation app
            DeleteFile(remoteInstaller);

            //finish message
            TaskReport.DoneAppend("Done.");
            return;
        }

        public override void SendSuiteCommunicationUpdateThread(UsbOpsResult Res)
        {
            // Follows the suite update's three steps with these differences: it stops the
            // communication app instead of the suite, removes the old executable from the startup
            // folder, waits only 20 seconds, checks only that the cab vanished, and never touches
            // the Err flag.
            TaskReport.Begin("Updating Suite Communication.");
            const string SLASH = "\\";
            string PC_IN_DIR = Const.PC_EXE_DIR;
            string PC_OUT_DIR = Const.PC_EXE_DIR;


            string cabName = "SuiteCommunication.cab";
            string commExeName = "SuiteCommunication.exe";
            string startupFolder = "\\Windows\\StartUp\\";

            string remoteCommExePath = startupFolder + commExeName;

            string linkName = "SuiteCommunication.lnk";
            string remoteLinkPath = startupFolder + linkName;

            string installer = "InstallSuite.exe";
            string rapiHelper = "RapiHelper.exe";

            string installerPath = Path.Combine(InstallerDir, installer);
            string rapiHelperPath = Path.Combine(InstallerDir, rapiHelper);


            string remoteInstaller = SLASH + installer;
            string remoteRapiHelper = SLASH + rapiHelper;

            string pcCabLocation = Path.Combine(PC_OUT_DIR, cabName);
            string remoteCab = SLASH + cabName;



            #region Copy cab to device
            try
            {
                TaskReport.AddItem("Installing Suite Communication v 3.60...");

                // Asks RapiHelper to close the running communication app. The return value is
                // ignored, so the install goes on even if closing failed.
                CloseSuiteCommunication();

                if (!File.Exists(pcCabLocation))
                {
                    Res.Msg = "Suite Communication installation file " + cabName + " not found.";
                    goto ERROR2;
                }

                if (FileExists(remoteCab))
                {
                    if (!DeleteFile(remoteCab))
                    {
                        Res.Msg = "Failed to remove previous Suite Communication installation file(s).";
                        goto ERROR2;
                    }
                }

                //delete suite communication app if exists..
                if (FileExists(remoteCommExePath))
                {
                    // The old executable in the startup folder is deleted before the new cab goes
                    // over. The result of the delete is not checked.
                    DeleteFile(remoteCommExePath);
                }


                try
                {
                    TaskReport.AddItem("Transferring files...");
                    CopyFileToDevice(pcCabLocation, remoteCab);
                }
                catch
                {
                    Res.Msg = "Failed to copy Suite Communication installation file(s) to device";
                    goto ERROR2;
                }
            }
            catch
            {
                Res.Msg = "Failed Suite Communication cab installation.  Please manually install '" + cabName + "'.";
                goto ERROR2;
            }
            #endregion

            #region Run Installer on device
            try
            {
                if (!File.Exists(installerPath))
                {
                    Res.Msg = "Installer application does not exist.";
                    goto ERROR;
                }

                if (FileExists(remoteInstaller))
                {
                    if (!DeleteFile(remoteInstaller))
                    {
                        Res.Msg = "Failed to remove previous Suite Communication installation file(s).";
                        goto ERROR;
                    }
                }

                try
                {
                    CopyFileToDevice(installerPath, remoteInstaller);
                    TaskReport.Append(" complete.");
                }
                catch
                {
                    Res.Msg = "Could not copy installer application to device.";
                    goto ERROR;
                }


                Connect();

                if (!RapiDll.CreateProcess(remoteInstaller, remoteCab))
                {
                    Res.Msg = "Could not execute installer application on device.";
                    goto ERROR;
                }
                TaskReport.AddItem("Installer running...");
            }
            catch
            {
                Res.Msg = "Failed to execute Suite Communication cab installer.";
                goto ERROR;
            }
            #endregion

            //Wait For it to install
            try
            {
                int i = 0;
                // At most 20 one-second sleeps. Unlike the suite update, an exception while
                // polling adds one more second before verification.
                while (FileExists(remoteCab) && i++ < 20)
                    Thread.Sleep(1000);
            }
            catch { Thread.Sleep(1000); }

            #region Verify Install
            // Success is judged only by the cab having been consumed. No version is read back or
            // stored.
            try
            {
                //if the cab is still there the install failed
                if (FileExists(remoteCab))
                    throw new Exception();

                TaskReport.Append(" complete.");
            }
            catch
            {
                Res.Msg = "Could not verify Suite Communication installation.";
                goto ERROR;
            }
            #endregion
            goto CLEANUP;
        // Same fall-through as the suite update: remove the device files, then share ERROR2's
        // reporting.
        ERROR:
            DeleteFile(remoteCab);
            DeleteFile(remoteInstaller);


            TaskReport.DoneAppend(Res.Msg);

        ERROR2:
            if (!string.IsNullOrEmpty(Res.Msg))
            {
                TaskReport.AddItem(Res.Msg);
            }
            // The hint names Suite Communication_v3-60.cab, with the dot in 3.60 replaced by a
            // dash.
            var manLoc = "Please manually install 'Suite Communication_v" + "3.60".Replace('.', '-') + ".cab'.";
            TaskReport.DoneAppend(manLoc);

            if (!string.IsNullOrEmpty(Res.Msg))
            {
                manLoc = Res.Msg + "\r\n\r\n" + manLoc;
            }

            VALBERIOMsgBox.ShowError(manLoc, RootConst.ACRONYM + "Suite Communication Update Error", false);
            return;
        CLEANUP:
            //delete the installation app
            DeleteFile(remoteInstaller);

            // In legacy configuration, and for any device other than LDX10 or TDX20, the startup
            // shortcut is removed and the USB client driver is set to Serial_Class. The driver
            // value is written only when the shortcut was present.
            if (DC.Cfg.UseLegacyComm())
            {
                if (FileExists(remoteLinkPath))
                {
                    DeleteFile(remoteLinkPath);
                    SetRegVal("Drivers\\USB\\FunctionDrivers", "DefaultClientDriver", "Serial_Class");
                }

                //finish message
                TaskReport.Done("Done.");
            }
            else
            {
                // For LDX10 and TDX20 in non-legacy mode, the user is offered a reboot. This path
                // leaves the shortcut and the driver value unchanged.
                if (device == DeviceType.LDX10 || device == DeviceType.TDX20)
                {
                    if (VALBERIOMsgBox.Show("The device needs to reboot to initiate device changes. Would you like to reboot now?", "Suite Communication update", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1, false) == DialogResult.Yes)
                    {
                        TaskReport.Append("Rebooting the device...");
                        // RebootDevice only reports whether RapiHelper was launched. On true, the
                        // shared connection flag is cleared.
                        if (RebootDevice())
                            _connected = false;

                        TaskReport.DoneAppend("Done.");

                        // Thrown even after the report is finished, which unwinds the caller's
                        // task as a lost connection.
                        throw new ConnectException("Device disconnected for reboot");
                    }
                    else
                    {
                        TaskReport.DoneAppend("Done.");
                    }

                }
                else
                {
                    if (FileExists(remoteLinkPath))
                    {
                        DeleteFile(remoteLinkPath);
                        SetRegVal("Drivers\\USB\\FunctionDrivers", "DefaultClientDriver", "Serial_Class");
                    }

                    //finish message
                    TaskReport.Done("Done.");
                }
            }


            return;
        }

        protected override void OnConnect(string friendlyName)
        {

            // Opens the RAPI session, then asks for the device type. A type of 0 means no known
            // device matched, and the connect fails before _connected is set.
            RapiHelp.Connect(false);

            device = VALBERIOVerify.GetDeviceType();

            if (device == 0)
            {
                throw new ConnectException("Unknown device detected.  Please reconnect VALBERIO device.");
            }

            _connected = true;
        }

        protected override bool OnCopyFileFromDevice(string remoteFile, string localFile, bool throwException = true)
        {
            // Opens the remote file for reading only if it already exists. An invalid handle comes
            // back as -1.
            IntPtr device = RapiDll.CeCreateFile(remoteFile, (uint)FileMgmt.FileAccess.GenericRead, (uint)FileMgmt.ShareMode.None, 0, (uint)FileMgmt.CreationDisposition.OpenExisting, (uint)FileMgmt.Attributes.Normal, 0);
            FileStream writer = null;
            try
            {
                if (device.ToInt32() == -1)
                {
                    throw new VALBERIOException(VALBERIOException.Code.INVALID_HANDLE);
                }

                int actuallyRead = 0;
                const int buffSize = 4096;
                byte[] data = new byte[buffSize];
                writer = new FileStream(localFile, FileMode.Create, FileAccess.Write);

                // The first read fills the buffer before the loop. Each pass writes what was read
                // and reads again, and a read returning 0 bytes ends the copy. For example, a
                // 10000-byte file arrives as 4096, 4096 and 1808 bytes. A read call that fails
                // outright closes the handle and the writer and throws.
                RapiDll.CeReadFile(device, data, buffSize, ref actuallyRead, 0);
                while (actuallyRead > 0)
                {
                    writer.Write(data, 0, actuallyRead);
                    if (RapiDll.CeReadFile(device, data, buffSize, ref actuallyRead, 0) == 0)
                    {
                        RapiDll.CeCloseHandle(device);
                        writer.Close();
                        writer = null;
                        throw new ApplicationException("Failed to read data file.");
                    }

                }
                if (!File.Exists(localFile))
                    throw new ApplicationException("Data file was not transfered to computer.");

                return true;
            }
            catch (Exception e)
            {
                // Every failure is rewrapped with a retry prefix. With throwException false, the
                // caller just gets false.
                string msg = "Error, Please retry. ";
                if (e != null)
                    msg += e.Message;

                if (throwException)
                    throw new ApplicationException(msg);
                else
                    return false;



            }
            finally
            {
                // Runs on every exit. It closes the remote handle and flushes and closes the local
                // file if it was opened.
                RapiDll.CeCloseHandle(device);
                if (writer != null)
                {
                    writer.Flush();
                    writer.Close();
                }
            }
        }

        protected override void OnCopyFileToDevice(string localFile, string remoteFile)
        {
            // Both sizes are 5 KB, so each read can fill at most the whole buffer.
            const int MY_BUFFER_SIZE = 1024 * 5;
            const int BUFFER_LENGTH = 1024 * 5;

            // CreateAlways replaces any existing remote file. An invalid handle (-1) fails before
            // the local file is opened.
            IntPtr device = RapiDll.CeCreateFile(remoteFile, (uint)FileMgmt.FileAccess.GenericWrite, (uint)FileMgmt.ShareMode.None, 0, (uint)FileMgmt.CreationDisposition.CreateAlways, (uint)FileMgmt.Attributes.Normal, 0);

            if (device == new IntPtr(-1))
                throw new Exception("Could not create remote file.");

            try
            {
                using (FileStream fileStreamRd = new FileStream(localFile, FileMode.Open, FileAccess.Read))
                {
                    int os_bytes = 0;
                    int bytesRead = 0;
                    byte[] buffer = new byte[MY_BUFFER_SIZE];
                    // The first read uses bytesRead, still 0, as the offset, and later reads pass
                    // 0 explicitly. bytesRead then only totals the bytes sent: 12000 bytes go as
                    // 5120, 5120 and 1760.
                    int byteRead = fileStreamRd.Read(buffer, bytesRead, BUFFER_LENGTH);


                    while (byteRead > 0)
                    {
                        bytesRead += byteRead;

                        if (RapiDll.CeWriteFile(device, buffer, byteRead, ref os_bytes, 0) == 0)
                            throw new Exception("Could not write to remote file.");

                        try
                        {
                            // A read exception after the first chunk ends the loop like end of
                            // file. The remote file keeps the chunks already written.
                            byteRead = fileStreamRd.Read(buffer, 0, BUFFER_LENGTH);
                        }
                        catch
                        {
                            byteRead = 0;
                        }
                    }
                }
            }
            finally
            {
                // The remote handle is closed whether the copy finished or threw.
                RapiDll.CeCloseHandle(device);
            }


        }

        protected override void OnDispose()
        {
            RapiDll.CeRapiUninit();
        }

        protected override bool DCSuiteIsRunning()
        {
            string appName = RootConst.ACRONYM + " Suite";

            // With no suite version in the registry, a process named Form1 also counts as the
            // suite. With a version, only the app name is searched. A non-null match means it is
            // running.
            return RapiHelp.ProcessIsRunning(CurrentDeviceDCSuiteVersion() == null ? new string[] { appName, "Form1" } : new string[] { appName }) != null;
        }

        /// <summary>
        /// Pushes RapiHelper.exe to the device root, replacing any earlier copy, reconnects, and
        /// starts it with CloseDCSuite. The result only says the helper launched. The 100 ms pause
        /// gives it a moment, and any exception gives false.
        /// </summary>
        protected override bool CloseDCSuite()
        {
            try
            {
                string installerPath = Path.Combine(InstallerDir, "RapiHelper.exe");
                string remoteLocation = "\\" + "RapiHelper.exe";

                if (FileExists(remoteLocation))
                    DeleteFile(remoteLocation);

                CopyFileToDevice(installerPath, remoteLocation);

                Connect();
                var result = RapiDll.CreateProcess(remoteLocation, "CloseDCSuite");
                System.Threading.Thread.Sleep(100);
                return result;
            }
            catch (Exception e)
            {
            }


            return false;

        }

        /// <summary>
        /// Same helper pattern as CloseDCSuite, with the CloseSuiteCommunication command. The
        /// communication update calls it before installing.
        /// </summary>
        public bool CloseSuiteCommunication()
        {
            try
            {
                string installerPath = Path.Combine(InstallerDir, "RapiHelper.exe");
                string remoteLocation = "\\" + "RapiHelper.exe";

                if (FileExists(remoteLocation))
                    DeleteFile(remoteLocation);

                CopyFileToDevice(installerPath, remoteLocation);

                Connect();
                var result = RapiDll.CreateProcess(remoteLocation, "CloseSuiteCommunication");
                System.Threading.Thread.Sleep(100);
                return result;
            }
            catch (Exception e)
            {
            }


            return false;
        }

        /// <summary>
        /// Same helper pattern with the RebootDevice command and a longer 1000 ms pause. True means
        /// the helper was started, and the caller then treats the link as gone.
        /// </summary>
        public override bool RebootDevice()
        {
            try
            {
                string installerPath = Path.Combine(InstallerDir, "RapiHelper.exe");
                string remoteLocation = "\\" + "RapiHelper.exe";

                if (FileExists(remoteLocation))
                    DeleteFile(remoteLocation);

                CopyFileToDevice(installerPath, remoteLocation);

                Connect();
                var result = RapiDll.CreateProcess(remoteLocation, "RebootDevice");
                System.Threading.Thread.Sleep(1000);
                return result;
            }
            catch (Exception e)
            {
            }


            return false;
        }

        #region helper methods
        /// <summary>
        /// Reads a value under Const.DCSUITE_REG_KEY in HKEY_LOCAL_MACHINE. Both RAPI calls return
        /// 0 on success, and any failure leaves val null.
        /// </summary>
        static string GetDCSuiteRegVal(string regName)
        {
            string val = null;
            //handle to registry
            uint key = 0;

            try
            {
                //open the he registry key
                if (RapiDll.CeRegOpenKeyEx(CEConstants.HKEY_LOCAL_MACHINE, Const.DCSUITE_REG_KEY, 0, 1, out key) == 0)
                {
                    int type = 0;
                    byte[] valBytes = new byte[256];
                    int dataSize = valBytes.Length;

                    //try to retrieve the version.
                    if (RapiDll.CeRegQueryValueEx(key, regName, 0, ref type, valBytes, ref dataSize) == 0)
                    {
                        // dataSize now holds the byte count actually returned. Text stored as
                        // UTF-16 puts a NUL byte after each ASCII character, so removing NULs
                        // turns the stored bytes of 3.75 back into 3.75. This also drops the
                        // terminator.
                        val = Encoding.Default.GetString(valBytes, 0, dataSize).Replace("\0", "");
                    }
                }
            }
            catch { }

            //close the key
            RapiDll.CeRegCloseKey(key);
            return val;
        }

        /// <summary>
        /// Same read as GetDCSuiteRegVal, but under Const.SUITE_COMM_REG_KEY. Returns null when the
        /// key or the value can't be read.
        /// </summary>
        private string GetSuiteCommunicationRegVal(string cOM_CMD_VERSION)
        {
            string val = null;
            //handle to registry
            uint key = 0;

            try
            {
                //open the he registry key
                if (RapiDll.CeRegOpenKeyEx(CEConstants.HKEY_LOCAL_MACHINE, Const.SUITE_COMM_REG_KEY, 0, 1, out key) == 0)
                {
                    int type = 0;
                    byte[] valBytes = new byte[256];
                    int dataSize = valBytes.Length;

                    //try to retrieve the version.
                    if (RapiDll.CeRegQueryValueEx(key, cOM_CMD_VERSION, 0, ref type, valBytes, ref dataSize) == 0)
                    {
                        val = Encoding.Default.GetString(valBytes, 0, dataSize).Replace("\0", "");
                    }
                }
            }
            catch { }

            //close the key
            RapiDll.CeRegCloseKey(key);

            return val;
        }

        /// <summary>
        /// Writes Inst to mark an install in progress, or an empty string to clear it.
        /// GetDCSuiteInstError treats both the empty string and a missing value as no error.
        /// </summary>
        bool SetDCSuiteInstError(bool set)
        {
            if (set)
                return SetDCSuiteRegVal("Err", "Inst");
            else
                return SetDCSuiteRegVal("Err", "");
        }

        /// <summary>
        /// Writes regValue as REG_SZ under the suite key, encoded as UTF-16 with a two-byte
        /// terminator. Returns false if the key won't open, the write returns non-zero, or anything
        /// throws.
        /// </summary>
        bool SetDCSuiteRegVal(string regName, string regValue)
        {

            bool success = false;
            //handle to registry
            uint key = 0;

            byte[] buffer2;
            int code = 0;

            try
            {
                //open the he registry key
                if (RapiDll.CeRegOpenKeyEx(CEConstants.HKEY_LOCAL_MACHINE, Const.DCSUITE_REG_KEY, 0, 1, out key) == 0)
                {

                    // UTF-16 bytes plus a two-byte wide null. For "Inst" that is 8 bytes, so buffer2
                    // is 10 bytes and the size argument is 10.
                    buffer2 = new byte[System.Text.Encoding.Unicode.GetByteCount(regValue) + 2];
                    byte[] tbuff = Encoding.Unicode.GetBytes(regValue);
                    for (int i = 0; i < tbuff.Length; i++)
                    {
                        buffer2[i] = tbuff[i];
                    }
                    // The new array is already zero-filled, so both terminator bytes are 0.
                    buffer2[buffer2.Length - 1] = Convert.ToByte('\0');
                    code = RapiDll.CeRegSetValueEx(key, regName, 0, CEConstants.REG_SZ, buffer2, buffer2.Length); ;
                    success = code == 0;
                }
            }
            catch { }

            //close the key
            RapiDll.CeRegCloseKey(key);

            return success;
        }

        /// <summary>
        /// Same REG_SZ write as SetDCSuiteRegVal, but for any key path under HKEY_LOCAL_MACHINE.
        /// The communication update uses it to set DefaultClientDriver under
        /// Drivers\USB\FunctionDrivers.
        /// </summary>
        bool SetRegVal(string reg, string regName, string regValue)
        {

            bool success = false;
            //handle to registry
            uint key = 0;

            byte[] buffer2;
            int code = 0;

            try
            {
                //open the he registry key
                if (RapiDll.CeRegOpenKeyEx(CEConstants.HKEY_LOCAL_MACHINE, reg, 0, 1, out key) == 0)
                {

                    buffer2 = new byte[System.Text.Encoding.Unicode.GetByteCount(regValue) + 2];
                    byte[] tbuff = Encoding.Unicode.GetBytes(regValue);
                    for (int i = 0; i < tbuff.Length; i++)
                    {
                        buffer2[i] = tbuff[i];
                    }
                    buffer2[buffer2.Length - 1] = Convert.ToByte('\0');
                    code = RapiDll.CeRegSetValueEx(key, regName, 0, CEConstants.REG_SZ, buffer2, buffer2.Length); ;
                    success = code == 0;
                }
            }
            catch { }

            //close the key
            RapiDll.CeRegCloseKey(key);

            return success;
        }

        /// <summary>
        /// Writes the given bytes as a REG_DWORD value under any HKEY_LOCAL_MACHINE key. Returns
        /// true when the call reports 0.
        /// </summary>
        bool SetDecimalRegVal(string reg, string regName, byte[] value)
        {
            bool success = false;
            //handle to registry
            uint key = 0;

            int code = 0;

            try
            {
                //open the he registry key
                if (RapiDll.CeRegOpenKeyEx(CEConstants.HKEY_LOCAL_MACHINE, reg, 0, 1, out key) == 0)
                {
                    code = RapiDll.CeRegSetValueEx(key, regName, 0, 4 /* REG_DWORD */, value, value.Length + 1); ;
                    success = code == 0;
                }
            }
            catch { }

            //close the key
            RapiDll.CeRegCloseKey(key);

            return success;
        }



        #endregion

        /// <summary>
        /// Copies SuiteCommunication.lnkx from InstallerDir to the device startup folder as
        /// SuiteCommunication.lnk, only when that shortcut is missing. allow only controls the
        /// progress line. The helper's SetSuiteCommRegSettings command runs whether or not the copy
        /// happened.
        /// </summary>
        public override void SwitchToSerialThread(bool allow)
        {
            Connect();
            string PC_IN_DIR = Const.PC_EXE_DIR;

            string installerPath = Path.Combine(InstallerDir, "SuiteCommunication.lnkx");
            var localFilename = "\\Windows\\Startup\\SuiteCommunication.lnk";
            if (!FileExists(localFilename))
            {
                if (allow)
                    TaskReport.AddItem("Changing device communication to Serial Mode...");

                CopyFileToDevice(installerPath, localFilename);
            }
            SetRegSettingsHelper("SetSuiteCommRegSettings");
        }

        /// <summary>
        /// Reverse of SwitchToSerialThread: deletes the startup shortcut if present, and runs the
        /// helper's SetRapiRegSettings command in either case.
        /// </summary>
        public override void SwitchToRapiThread(bool allow)
        {
            Connect();
            string PC_IN_DIR = Const.PC_EXE_DIR;
            string installerPath = Path.Combine(InstallerDir, "SuiteCommunication.lnkx");

            var localFilename = "\\Windows\\Startup\\SuiteCommunication.lnk";
            if (FileExists(localFilename))
            {
                if (allow)
                    TaskReport.AddItem("Changing device communication to WMDC Legacy Mode...");

                DeleteFile(localFilename);
            }

            SetRegSettingsHelper("SetRapiRegSettings");

        }
        /// <summary>
        /// Runs RapiHelper.exe with one command word, using the same copy, reconnect and launch
        /// steps as CloseDCSuite. The launch result and any exception are discarded.
        /// </summary>
        void SetRegSettingsHelper(string command)
        {
            try
            {
                string installerPath = Path.Combine(InstallerDir, "RapiHelper.exe");
                var localFilename = "\\" + "RapiHelper.exe";

                if (FileExists(localFilename))
                    DeleteFile(localFilename);

                CopyFileToDevice(installerPath, localFilename);

                Connect();
                var result = RapiDll.CreateProcess(localFilename, command);
            }
            catch (Exception e)
            {

            }
        }



        /// <summary>
        /// Launches RapiHelper.exe with the RenameFile command word in the same way. Returns
        /// whether the launch succeeded, and any failure gives false.
        /// </summary>
        public override bool RenameFile(string original, string newFile)
        {
            try
            {
                string installerPath = Path.Combine(InstallerDir, "RapiHelper.exe");
                var localFilename = "\\" + "RapiHelper.exe";

                if (FileExists(localFilename))
                    DeleteFile(localFilename);

                CopyFileToDevice(installerPath, localFilename);

                Connect();
                var result = RapiDll.CreateProcess(localFilename, "RenameFile");
                return result;
            }
            catch (Exception e)
            {
            }
            return false;
        }


    }

    /// <summary>
    /// Derives from ConnectException, so handlers that catch ConnectException also catch it.
    /// </summary>
    class MTPException : ConnectException
    {
        public MTPException(String msg)
            : base(msg) { }
    }
    /// <summary>
    /// Thrown by OnConnect for an unrecognised device, and after a reboot request to end the
    /// current task as a lost connection.
    /// </summary>
    class ConnectException : Exception
    {
        public ConnectException(String msg)
            : base(msg) { }
    }
}
