/*
 * Specialises the MTP device for Scepter hardware. After the base connect it requires a protocol
 * name containing "MTP" and a top-level storage folder matching one of two known names; from that
 * folder it derives the app-data and database paths the base class uses, and otherwise it throws a
 * ConnectException carrying instructions for the user. Suite version strings are kept in static
 * fields shared by all instances, while the installed suite version is read from an XML file in
 * the app-data folder.
 */
using DC = Console.Core.DC;
using MediaDevices;
using System;
using System.IO;
using Console.Common;
using Console.Core.Sync.Tools;
using Console.Model;

namespace Console.Core.USB
{
    /// <summary>
    /// Data collector is the original MTP device
    /// </summary>
    internal class ScepterDevice : MTPDevice
    {
        #region Members
        /// <summary>
        /// Static, so a version set through one instance is returned by every instance; both stay
        /// null until set.
        /// </summary>
        public static string _dcVersion;
        public static string _comVersion;

        /// <summary>
        /// Each enumerated storage folder is compared against both names, and the first folder that
        /// matches either name wins.
        /// </summary>
        private readonly string[] rootPaths = new string[] { @"\Internal shared storage", @"\Internal storage" };
        #endregion

        #region Initializers

        public ScepterDevice(MediaDevice m) : base(m)
        {

        }
        #endregion

        #region Connection Methods
        protected override void OnConnect(string friendlyName)
        {
            base.OnConnect(friendlyName);

            // A null protocol or one without "MTP" (for example PTP mode) goes straight to the
            // ConnectException below.
            if (MD.Protocol != null && MD.Protocol.IndexOf("MTP", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                MediaDirectoryInfo root = MD.GetRootDirectory();

                foreach (MediaDirectoryInfo sd in root.EnumerateDirectories())
                {
                    if (sd != null)
                    {
                        foreach(string rootPath in rootPaths)
                        {
                            // FullName must equal a listed name exactly, including case.
                            if (sd.FullName == rootPath)
                            {
                                DeviceRootPath = rootPath;
                                // AppDataPath ends with a backslash, so DatabasePath is appended
                                // directly, ending in "files\database\".
                                AppDataPath = DeviceRootPath + "\\Android\\data\\com.amltd.DCSuite\\files\\";
                                DatabasePath = AppDataPath + @"database\";
                                return;
                            }
                        }
                    }
                }
            }

            // Reached only when no storage folder matched, so the device paths stay unset.
            throw new ConnectException(GetMTPComErrorMessage());
        }
        #endregion

        #region Versioning
        public override void SetDCSuiteVersion(string version)
        {
            _dcVersion = version;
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

        public override Version CurrentDeviceDCSuiteVersion()
        {
            // Path.Combine accepts AppDataPath's trailing backslash without doubling it.
            string diFile = Path.Combine(AppDataPath, "valberioDI.xml");

            if (MD.FileExists(diFile))
            {
                using (TempFile tFile = new TempFile())
                {
                    string newFile = tFile.GetNewTempFile();
                    // The XML is parsed from a local temp copy; a failed copy returns null rather
                    // than throwing, like a missing file.
                    if (!CopyFileFromDevice(diFile, newFile, false)) return null;
                    return DC.StringToVersion(DeviceInfoXML.LoadFromFile(newFile).DCVersion);
                }
            }
            else
            {
                return null;
            }
        }

        public override Version CurrentDeviceSuiteCommunicationVersion()
        {
            try
            {
                // Parses a fixed version string; a ConnectException is rethrown, and any other
                // exception falls through to return null.
                return DC.StringToVersion("3.60");
            }
            catch (ConnectException e)
            {
                throw e; // connection error
            }
            catch (Exception) // other exception
            {

            }

            return null;
        }

        public override bool SupportsSuiteComms()
        {
            return false;
        }

        public static string GetMTPComErrorMessage()
        {
            return Const.NAME + " is trying to communicate with the attached device.\r\n\r\nOn the device, set USB for file transfer (MTP, not PTP).";
        }
        #endregion

        public override bool RenameFile(string original, string newFile)
        {
            return false;
        }
    }
}
