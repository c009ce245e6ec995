/*
 * Wraps a detected media device in a device-specific subclass and provides the shared handling
 * around it. GetMediaDevices enumerates media devices and passes each one to Create, which picks a
 * subclass from the device id, manufacturer and description, or skips the device. When nothing is
 * recognised, WMI queries run: they either warn about a USB hub entry whose id matches
 * ContainsAndroidVID, or add a serial-port device. The base class forwards public calls such as
 * Connect, the copy methods and FileTransferSupportCheck to protected hooks that each subclass
 * implements. It owns the wrapped device and releases it once, through Dispose or the finaliser.
 */
using MediaDevices;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
// Mono has no WMI; the stand-in answers the device queries below.
using ManagementObject = Wmi.ManagementObject;
using ManagementObjectCollection = Wmi.ManagementObjectCollection;
using ManagementObjectSearcher = Wmi.ManagementObjectSearcher;
using System.Threading;
using System.Windows.Forms;
using Console.Common;
using Console.Common.Database2;
using Console.Controls;
using Console.Core.Properties;
using Console.Core.Sync.ComPort;
using Console.Core.Sync.Tools;
using Console.Model;
using Console.Core.WinCE;

namespace Console.Core.USB
{
    internal abstract class UsbDevice : IDisposable
    {
        private const string ANDROID_MANU = "GarraLio LTD.";
        private const string SCEPTER_MODEL = "M7800";
        /// <summary>
        /// Create compares only the first character of each of these two strings. Any manufacturer
        /// and description starting with the same characters therefore take the RAPI branch.
        /// </summary>
        public const string WINCE_MANU = "(Standard Windows Mobile devices)";
        public const string WINCE_DESC = "Windows Mobile-based device";
        private const string TDX_DEVID = "amltdx20";
        /// <summary>
        /// Vendor and product ids are matched as case-insensitive substrings of a PnP device id, so
        /// the mixed case of PDX_VID and the serial ids does not matter.
        /// </summary>
        private const string GOOGLE_VID = "vid_18d1";
        private const string QUALCOM_VID = "vid_05c6";
        private const string PDX_VID = "vid_0E8D";
        private const string WINDOWSCE_SERIAL_VID = "vid_0B8B";
        private const string WINDOWSCE_SERIAL_PID = "pid_7300";
        private const string WINCE_SERIAL_MANU = "VALBERIO";
        private const string WINCE_SERIAL_DESC = "VALBERIO Serial USB";

        /// <summary>
        /// Set once from Const.PC_EXE_DIR for use by subclasses; the base class itself never reads
        /// it.
        /// </summary>
        protected readonly string InstallerDir;

        /// <summary>
        /// Created together with the instance; it cannot be replaced because the property has no
        /// setter.
        /// </summary>
        public DCDataFileList DataFiles { get; } = new DCDataFileList();

        public string DatabasePath { get; protected set; }
        public string AppDataPath { get; protected set; }
        public bool InitialSyncComplete { get; set; }
        public bool IsWireless { get; protected set; }

        public enum Mode { None, Serial, Rapi }
        public Mode mode { get; protected set; }

        /// <summary>
        /// Clean sets this to null. After that, Connect throws because it reads MD.FriendlyName.
        /// </summary>
        protected MediaDevice MD { get; private set; }

        /// <summary>
        /// Guards Dispose so that a second call does nothing.
        /// </summary>
        private bool _disposed;

        protected UsbDevice(MediaDevice m)
        {
            MD = m;

            InstallerDir = Const.PC_EXE_DIR;
        }

        /// <summary>
        /// Runs only if Dispose was never called, because Dispose suppresses finalisation. In that
        /// case OnDispose runs on the finaliser thread.
        /// </summary>
        ~UsbDevice()
        {
            Clean();
        }

        /// <summary>
        /// Calls the subclass OnDispose while MD is still set, then clears MD before disposing it.
        /// A repeated call finds null and returns. Errors from disposing the device are swallowed.
        /// </summary>
        private void Clean()
        {
            if (MD != null)
            {
                OnDispose();

                MediaDevice md = MD;
                MD = null;

                try
                {
                    md.Dispose();
                }
                catch
                {
                    // Ignore
                }
            }
        }

        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;

                Clean();

                GC.SuppressFinalize(this);
            }
        }

        public void Connect()
        {
            OnConnect(MD.FriendlyName);
        }

        /// <summary>
        /// The public copy and check methods forward to protected hooks, so callers use one
        /// interface whichever subclass Create chose.
        /// </summary>
        public bool CopyFileFromDevice(string remoteFile, string localFile, bool throwException = true)
        {
            return OnCopyFileFromDevice(remoteFile, localFile, throwException);
        }

        public void CopyFileToDevice(string localFile, string remoteFile)
        {
            OnCopyFileToDevice(localFile, remoteFile);
        }

        public virtual void PostTaskCleanup()
        {
        }

        /// <summary>
        /// The subclass reports a problem by setting errorMsg. A null, empty or whitespace message
        /// means transfer is supported, which is also the base default because
        /// OnFileTransferSupportCheck does nothing.
        /// </summary>
        public void FileTransferSupportCheck()
        {
            string errorMsg = null;
            OnFileTransferSupportCheck(ref errorMsg);

            if (!string.IsNullOrWhiteSpace(errorMsg))
                throw new Exception(errorMsg);
        }

        protected virtual void OnFileTransferSupportCheck(ref string errorMsg)
        {
        }

        /// <summary>
        /// Any existing local file is deleted before the copy starts, whether or not the copy then
        /// succeeds. ConnectException passes up unchanged, and exceptions from the delete are not
        /// caught here.
        /// </summary>
        public void CopyFromDevice2(string remoteFile, string localFile)
        {
            try
            {
                if (File.Exists(localFile))
                    File.Delete(localFile);

                CopyFileFromDevice(remoteFile, localFile, true);
            }
            catch (ConnectException ce) // DO NOT REMOVE - Needs to be handled by caller
            {
                throw ce;
            }
            catch (VALBERIOException ae)
            {
                // Only an invalid-handle error is reworded, naming the suite when the file is
                // VALBERIO_App.xml. Every other VALBERIO code is rethrown unchanged.
                if (ae.VALBERIOCode == VALBERIOException.Code.INVALID_HANDLE)
                {
                    string filename = Path.GetFileName(remoteFile);

                    if (filename == "VALBERIO_App.xml")
                        throw new VALBERIOException("Error opening device App Suite. Suite file is in use or does not exist.");
                    else
                        throw new VALBERIOException("Error opening file " + filename + ". File is in use or does not exist.");
                }
                else
                    throw;
            }
        }

        /// <summary>
        /// Accepts either a MediaDevice or a UsbDevice and compares the underlying devices. The
        /// same object matches at once; otherwise DeviceId, Manufacturer and Description must all
        /// be equal. Any other type of argument leaves md null.
        /// </summary>
        public bool Same(object obj)
        {
            MediaDevice md = obj as MediaDevice;
            if (md == null)
            {
                UsbDevice usb = obj as UsbDevice;
                if (usb != null)
                    md = usb.MD;
            }

            if (MD == md)
                return true;

            if (MD == null || md == null)
                return false;

            return MD == md || MD.DeviceId == md.DeviceId && MD.Manufacturer == md.Manufacturer && MD.Description == md.Description;
        }

        /// <summary>
        /// The abstract members below hold all device-specific behaviour, and each class that
        /// Create can return supplies them.
        /// </summary>
        public abstract Version CurrentDeviceDCSuiteVersion();

        public abstract Version CurrentDeviceSuiteCommunicationVersion();

        public abstract void SetDCSuiteVersion(string version);

        public abstract void SetSuiteCommVersion(string version);

        public abstract string GetDCSuiteVersion();

        public abstract string GetSuiteCommVersion();

        public abstract DeviceType GetDeviceType();

        public abstract bool SupportsSuiteComms();

        public abstract List<string> GetFilesFromDevice(string dir, string ext, Action cancel);

        /// <summary>
        /// Returns once the suite is not running. If closing fails, or the suite is still running
        /// after the one-second wait, it throws VALBERIOException.
        /// </summary>
        public void HandleDCSuiteRunningOnDevice(string msg, string caption, string cancelMsg)
        {
            var dr = DialogResult.OK;
            while (dr == DialogResult.OK && DCSuiteIsRunning())
            {
                if (CloseDCSuite())
                {
                    Thread.Sleep(1000);
                    if (!DCSuiteIsRunning())
                        break;

                    throw new VALBERIOException("Could not close DC Suite.\nClose DC Suite manually and try again.");
                }

                throw new VALBERIOException("Could not close DC Suite.\nClose DC Suite manually and try again.");
            }

            if (dr != DialogResult.OK)
            {
                if (cancelMsg == null)
                    cancelMsg = "Cancelled!";

                throw new VALBERIOException(cancelMsg);
            }
        }

        public abstract bool GetDCSuiteInstError();

        protected abstract bool DCSuiteIsRunning();

        public abstract bool IsConnected();

        protected abstract bool CloseDCSuite();

        public abstract bool RebootDevice();

        public abstract bool RenameFile(string oldFile, string newFile);

        public abstract bool DeleteFile(string filename);

        public abstract bool FileExists(string filename);

        public abstract bool FolderExists(string dir);

        public abstract void SendDCSuiteUpdateThread(ComPort.UsbOpsResult Res, bool firstTimeInstall);

        public abstract void SwitchToRapiThread(bool allowMessages);

        public abstract void SwitchToSerialThread(bool allowMessages);

        public abstract void SendSuiteCommunicationUpdateThread(ComPort.UsbOpsResult Res);

        protected abstract void OnConnect(string friendlyName);

        protected abstract bool OnCopyFileFromDevice(string remoteFile, string localFile, bool throwException = true);

        protected abstract void OnCopyFileToDevice(string localFile, string remoteFile);

        protected abstract void OnDispose();

        /// <summary>
        /// Picks the subclass in a fixed order. An empty id gives null. An id matching
        /// ContainsAndroidVID gives ScepterDevice whatever the manufacturer. Otherwise both
        /// manufacturer and description must be non-empty. Example: manufacturer "(Other)" and
        /// description "Windows X" match WINCE_MANU and WINCE_DESC on their first characters, so
        /// the device becomes TDX20Device if its id contains TDX_DEVID, and RapiDevice otherwise.
        /// The serial pair must match exactly to give ComPortDevice. Anything else gives null.
        /// </summary>
        public static UsbDevice Create(MediaDevice m)
        {
            string manu = m.Manufacturer;
            string desc = m.Description;
            string id = m.DeviceId;

            if (!string.IsNullOrEmpty(id))
            {
                if (ContainsAndroidVID(id))
                {
                    return new ScepterDevice(m);
                }
                else if (!String.IsNullOrEmpty(manu) && !String.IsNullOrEmpty(desc))
                {
                    if ((manu[0] == WINCE_MANU[0]) && (desc[0] == WINCE_DESC[0]))
                    {
                        if (id.Contains(TDX_DEVID))
                            return new TDX20Device(m);
                        return new RapiDevice(m);
                    }
                    else if ((manu == WINCE_SERIAL_MANU) && (desc == WINCE_SERIAL_DESC))
                    {
                        return new ComPortDevice(m);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the recognised devices, an empty list, or null. The WMI fallbacks run only when
        /// no media device was recognised. Null is returned when the matching serial-port device is
        /// already in the port device list, so callers must treat null differently from an empty
        /// list.
        /// </summary>
        public static List<UsbDevice> GetMediaDevices()
        {
            List<UsbDevice> list = new List<UsbDevice>();

            try
            {
                foreach (MediaDevice m in MediaDevice.GetDevices())
                {
                    UsbDevice u = Create(m);
                    if (u != null)
                        list.Add(u);
                }

                string friendly = null;
                string descrip = null;
                string id = null;

                if (list.Count == 0)
                {
                    // A USB hub entry with an Android vendor id, found when no media device was
                    // recognised, only produces a warning, and the list stays empty.
                    if (NonMTPAndroidDeviceFound())
                    {
                        if (DC.Cfg.GetBoolValue("MTPWarningOnDeviceConnect") == false)
                        {
                            // The user's choice is handled in the callback. Ticking the checkbox
                            // stores the setting tested above, so later scans skip this warning.
                            Console.MessageForm.MessageForm.Create(ScepterDevice.GetMTPComErrorMessage(), MessageBoxIcon.Warning)
                                                           .AddCheckBox("Never show this message when device detected")
                                                           .ShowAsync(result => {
                                                               if (result.Checked)
                                                                   DC.Cfg.SetValue("MTPWarningOnDeviceConnect", true);
                                                           });
                        }
                    }
                    else if (SerialPortDeviceFound(ref friendly, ref descrip, ref id))
                    {
                        // The ref values filled by SerialPortDeviceFound identify the port. An
                        // exact match on name, description and id in the port device list means
                        // the port is already known.
                        bool allowConnection = true;
                        List<MediaDevice> mds = MediaDevice.GetPortDeviceList();
                        if (mds != null)
                        {
                            foreach (MediaDevice md in mds)
                            {
                                if (md.FriendlyName == friendly && md.Description == descrip && md.DeviceId == id)
                                {
                                    System.Console.WriteLine("GetMediaDevices can't connect to serial, already in device list");
                                    allowConnection = false;
                                    break;
                                }
                            }
                        }

                        if (allowConnection)
                        {
                            // Port devices go through the same Create factory, so they are
                            // filtered by the same rules as media devices.
                            foreach (MediaDevice m in MediaDevice.GetPortDevice())
                            {
                                UsbDevice u = Create(m);
                                if (u != null)
                                    list.Add(u);
                            }
                        }
                        else
                            return null;
                    }
                }
            }
            catch (ConnectException ce) // DO NOT REMOVE - Needs to be handled by caller
            {
                throw ce;
            }
            catch (Exception e)
            {
                VALBERIOMsgBox.ShowWarning(e.Message);
            }

            return list;
        }

        private static bool MobileCEDeviceFound()
        {
            ManagementObjectCollection results = null;
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity WHERE ClassGuid='{25dbce51-6c8f-4a72-8a6d-b54c2b4fc835}'"))
                {
                    results = searcher.Get();
                }

                foreach (ManagementObject result in results)
                {
                    string compare = (string)result.GetPropertyValue("DeviceID");
                    if (compare.Contains("00CE"))
                        return true;
                }
            }
            catch (Exception e)
            {
                VALBERIOMsgBox.ShowWarning(e.Message);
            }
            finally
            {
                if (results != null)
                    results.Dispose();
            }
            return false;
        }

        /// <summary>
        /// Returns true when any USB hub entry's DeviceID matches ContainsAndroidVID. The searcher
        /// is disposed before the results are iterated, and the collection is disposed in finally.
        /// Any failure is shown as a warning and gives false.
        /// </summary>
        public static bool NonMTPAndroidDeviceFound()
        {
            ManagementObjectCollection results = null;
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select * From Win32_USBHub"))
                {
                    results = searcher.Get();
                }

                foreach (ManagementObject result in results)
                {
                    string compare = (string)result.GetPropertyValue("DeviceID");

                    if (ContainsAndroidVID(compare))
                        return true;
                }
            }
            catch (Exception e)
            {
                VALBERIOMsgBox.ShowWarning(e.Message);
            }
            finally
            {
                if (results != null)
                    results.Dispose();
            }
            return false;
        }

        /// <summary>
        /// The ref parameters are overwritten for every entity examined. After true they describe
        /// the match; after false they hold the last entity seen, or stay unchanged if the query
        /// found none. A match needs the serial VID and PID in the id and a Name containing COM,
        /// which is the case the log calls a COM port being assigned.
        /// </summary>
        public static bool SerialPortDeviceFound(ref string friendly, ref string descrip, ref string id)
        {
            ManagementObjectCollection results = null;
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity WHERE ClassGuid='{4d36e978-e325-11ce-bfc1-08002be10318}'"))
                {
                    results = searcher.Get();
                }

                foreach (ManagementObject result in results)
                {
                    id = (string)result.GetPropertyValue("DeviceID");
                    descrip = (string)result.GetPropertyValue("Description");
                    friendly = (string)result.GetPropertyValue("Name");

                    if (ContainsWindowsCESerialPortVID(id))
                    {
                        System.Console.WriteLine("SerialPortDeviceFound id: " + id + " d: " + descrip + " f: " + friendly);
                        if (friendly.Contains("COM"))
                        {
                            System.Console.WriteLine("SerialPortDeviceFound com port assigned");
                            return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                VALBERIOMsgBox.ShowWarning(e.Message);
            }
            finally
            {
                if (results != null)
                    results.Dispose();
            }
            return false;
        }

        /// <summary>
        /// True if the id contains any of the three vendor ids, ignoring case. For example, an id
        /// containing VID_18D1 matches GOOGLE_VID.
        /// </summary>
        public static bool ContainsAndroidVID(string id)
        {
            return id.IndexOf(GOOGLE_VID, StringComparison.OrdinalIgnoreCase) >= 0 ||
                   id.IndexOf(QUALCOM_VID, StringComparison.OrdinalIgnoreCase) >= 0 ||
                   id.IndexOf(PDX_VID, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Both the vendor id and the product id must appear in the id, ignoring case.
        /// </summary>
        public static bool ContainsWindowsCESerialPortVID(string id)
        {
            return id.IndexOf(WINDOWSCE_SERIAL_VID, StringComparison.OrdinalIgnoreCase) >= 0 &&
                   id.IndexOf(WINDOWSCE_SERIAL_PID, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
