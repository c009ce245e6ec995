/*
 * Controls a device over a serial COM port by sending one-byte commands, built with ComPortHelp,
 * and polling the port for replies against Stopwatch deadlines. OnConnect opens the port named in
 * the friendly name, retries initialization until CONNECT_TIMEOUT, then asks the device for its
 * type. Later calls use the static _portDevice and _timer, so they need a prior successful
 * connect, and all instances share one port. File checks, deletes, registry reads and writes, and
 * process checks send a command and treat the reply "true" as success. File transfers use a
 * handshake: a size or ready reply, then raw data, then a status byte. The two update routines
 * chain these calls to upload a cab, run its installer, and report success or failure.
 */
using Console.Common;
using Console.Core.Sync;
using Console.Core.Sync.ComPort;
using Console.Core.Sync.SubControls;
using Console.Core.Sync.Tools;
using Console.Core.WinCE;
using Console.Model;
using MediaDevices;
using SerialPort.Net.Windows;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace Console.Core.USB
{
	internal class ComPortDevice : UsbDevice
	{
		/// <summary>
		/// Shared by every instance. OnConnect sets it and OnDispose clears it to null, which lets
		/// the next OnConnect open a new port.
		/// </summary>
		public static WindowsSerialPortDevice _portDevice = null;
		/// <summary>
		/// The one stopwatch used as the deadline clock by every wait loop here and by the helpers
		/// that receive it. Each loop starts it and resets it on exit, so the waits must not
		/// overlap.
		/// </summary>
		public static Stopwatch _timer = null;
		/// <summary>
		/// Set by OnConnect from the device's reply, where UNKNOWN aborts the connection.
		/// SendSuiteCommunicationUpdateThread also reads it to choose the useSuiteComms value.
		/// </summary>
		public static DeviceType device = DeviceType.UNKNOWN;
		/// <summary>
		/// Returned by IsConnected. It becomes true only at the end of a successful OnConnect and
		/// is cleared by OnDispose, by the finalizer and by the reboot path of the Suite
		/// Communication update.
		/// </summary>
		public static bool _connected = false;

		/// <summary>
		/// Command bytes written at the head of each request; the device side must use the same
		/// values.
		/// </summary>
		public static byte COM_CMD_GET_REG_VAL = 170;
		public static byte COM_CMD_GET_REG_EXISTS = 187;
		public static byte COM_CMD_SET_REG_VAL = 204;
		public static byte COM_CMD_GET_FILE = 221;
		public static byte COM_CMD_SEND_FILE = 238;
		public static byte COM_CMD_INSTALL_SERVICE = 189;
		/// <summary>
		/// 33 and 61 end a file upload in OnCopyFileToDevice as error and success. 6 is the
		/// go-ahead for file data, sent by the device before an upload and by the PC before a
		/// download.
		/// </summary>
		public static byte COM_CMD_ERROR_BYTE = 33;
		public static byte COM_CMD_SUCCESS_BYTE = 61;
		public static byte COM_CMD_READY_FOR_FILE = 6;
		public static byte COM_CMD_DELETE_FILE = 175;
		public static byte COM_CMD_DIR_EXISTS = 174;
		public static byte COM_CMD_FILE_EXISTS = 173;
		public static byte COM_CMD_GET_FILES_FROM_DIR = 172;
		public static byte COM_CMD_INSTALL_DC_SUITE = 171;
		public static byte COM_CMD_IS_PROC_RUNNING = 255;
		public static byte COM_CMD_CLOSE_APP = 205;
		public static byte COM_CMD_REBOOT_DEVICE = 188;

		/// <summary>
		/// SOH is the first byte of the raw two-byte install-service command in
		/// SendSuiteCommunicationUpdateThread.
		/// </summary>
		public static byte COM_CMD_SOH = 1;
		public static byte COM_CMD_STX = 2;

		public static byte COM_CMD_GS = 0x1D;
		public static byte COM_CMD_ETB = 0x17;
		public static byte COM_CMD_CR = 12;
		public static byte COM_CMD_FF = 13;
		public static byte COM_CMD_VAR_SEPARATOR = 59;

		public static int COM_REPLY_HEADER_LENGTH = 4;
		public static int COM_REPLY_END_LENGTH = 3;

		/// <summary>
		/// Millisecond limits checked against _timer.ElapsedMilliseconds: 120 s for a file body or
		/// the upload status, 32 s for a first reply, and 60 s to open the port.
		/// </summary>
		public static long GET_FILE_REPLY_TIMEOUT_VALUE = 120000;
		public static long RECEIVE_FILE_TIMEOUT_VALUE = 120000;
		public static long GET_REPLY_TIMEOUT_VALUE = 32000;
		public static long CONNECT_TIMEOUT = 60000;

		/// <summary>
		/// RECEIVE_BUFFER_SIZE sizes the reply buffers in OnCopyFileToDevice. SEND_FILE_BUFFER_SIZE
		/// caps each chunk of file data written to the port.
		/// </summary>
		public static int RECEIVE_FILE_BUFFER_SIZE = 100000;
		public static int RECEIVE_BUFFER_SIZE = 32768;
		public static int SEND_FILE_BUFFER_SIZE = 500000;

		public static string COM_REPLY_ERROR = "Error";
		public static string COM_REPLY_DIR_DNE = "Directory DNE";
		public static string COM_REPLY_FILE_DNE = "File DNE";
		public static string COM_REPLY_NO_FILES_IN_DIR = "Directory Empty";
		public static string COM_REPLY_REG_DNE = "Registry DNE";

		/// <summary>
		/// Reply texts: "true" is the only success answer for the boolean commands, and "false"
		/// from the installer command means it failed.
		/// </summary>
		public static string COM_CMD_TRUE = "true";
		public static string COM_CMD_FALSE = "false";
		/// <summary>
		/// Registry value names sent as the second element of registry requests. When "Err" holds
		/// "Inst", an install has not finished.
		/// </summary>
		public static string COM_CMD_VERSION = "Version";
		public static string COM_CMD_ERR = "Err";
		public static string COM_CMD_INST = "Inst";
		public static string COM_CMD_NOT_FOUND = "NOTFOUND";
		/// <summary>
		/// If a get-file reply contains this marker, OnCopyFileFromDevice throws an INVALID_HANDLE
		/// exception and does not parse a size.
		/// </summary>
		public static string COM_FILE_INUSE = "FILEINUSE";
		public static string COM_CMD_LCD_TYPE_REG = "LCDType";

		/// <summary>
		/// Appended to ROOT_DIR in the constructor to build AppDataPath and DatabasePath on the
		/// device.
		/// </summary>
		public static string COM_BIN_DIR = "Bin\\";
		public static string COM_DATA_DIR = "Database\\";

		public static long COM_CMD_TIMEOUT = 60000; // 60seconds

		/// <summary>
		/// Static, so the setters and getters at the end share these versions across all instances.
		/// They are not read from the device.
		/// </summary>
		public static string _dcVersion;
		public static string _comVersion;


		/// <summary>
		/// Builds device-side paths under ROOT_DIR and marks the transport as serial. No port is
		/// opened until OnConnect.
		/// </summary>
		public ComPortDevice(MediaDevice m) : base (m)
		{
			AppDataPath = ROOT_DIR + COM_BIN_DIR;
			DatabasePath = ROOT_DIR + COM_DATA_DIR;
			mode = UsbDevice.Mode.Serial;
		}

		/// <summary>
		/// Clears only the shared flag, so collecting any instance marks the connection as down for
		/// all of them. It does not close the port.
		/// </summary>
		~ComPortDevice()
		{
			_connected = false;
		}


		/// <summary>
		/// Device install root, built from the acronym in RootConst.
		/// </summary>
		private readonly string ROOT_DIR = "\\Program Files\\" + RootConst.ACRONYM + "Suite\\";
		/// <summary>
		/// Startup shortcut on the device. SwitchToSerialThread creates it and SwitchToRapiThread
		/// deletes it.
		/// </summary>
		private const string LNK_FILE = @"\Windows\Startup\SuiteCommunication.lnk";
		private const string LNKX_FILE = @"\Windows\Startup\SuiteCommunication.lnkx";

		/// <summary>
		/// Reads the "Version" value under the suite registry key and converts it with
		/// DC.StringToVersion. A lost connection propagates; any other failure is logged and
		/// returns null.
		/// </summary>
		public override Version CurrentDeviceDCSuiteVersion()
		{
			Const.LogMessage(System.DateTime.Now.ToString() + " ComPortDevice CurrentDeviceDCSuiteVersion()" + "\n");
			try
			{
				return DC.StringToVersion(GetDCSuiteRegVal(COM_CMD_VERSION));
			}
			catch (ConnectException ex)
			{
				throw ex;
			}
			catch (Exception ex)
			{
				Const.LogMessage(System.DateTime.Now.ToString() + " ComPortDevice CurrentDeviceDCSuiteVersion() exception " + ex.Message + "\n");
			}
			return null;
		}

		/// <summary>
		/// Same pattern as CurrentDeviceDCSuiteVersion, reading under the Suite Communication key
		/// through GetSuiteCommunicationRegVal.
		/// </summary>
		public override Version CurrentDeviceSuiteCommunicationVersion()
		{
			Const.LogMessage(System.DateTime.Now.ToString() + " ComPortDevice CurrentDeviceSuiteCommunicationVersion()" + "\n");
			try
			{
				return DC.StringToVersion(GetSuiteCommunicationRegVal(COM_CMD_VERSION));
			}
			catch (ConnectException ex)
			{
				throw ex;
			}
			catch (Exception ex)
			{
				Const.LogMessage(System.DateTime.Now.ToString() + " ComPortDevice CurrentDeviceSuiteCommunicationVersion() exception " + ex.Message + "\n");
			}
			return null;
		}

		public override bool SupportsSuiteComms()
		{
			return true;
		}

		/// <summary>
		/// Returns true only when "Err" reads exactly "Inst". SetDCSuiteInstError(true) writes that
		/// before an install and clears it after a verified one. A null reply or any error other
		/// than a disconnect gives false.
		/// </summary>
		public override bool GetDCSuiteInstError()
		{
			Const.LogMessage(System.DateTime.Now.ToString() + " ComPortDevice GetDCSuiteInstError()" + "\n");
			try
			{
				String ret = GetDCSuiteRegVal(COM_CMD_ERR);
				return (ret != null && ret == COM_CMD_INST);
			}
			catch (ConnectException ex)
			{
				throw ex;
			}
			catch (Exception ex)
			{
				Const.LogMessage(System.DateTime.Now.ToString() + " ComPortDevice GetDCSuiteInstError() exception " + ex.Message + "\n");
			}
			return false;
		}

		public override DeviceType GetDeviceType()
		{
			return device;
		}

		/// <summary>
		/// Wraps the directory in a one-element array; ComPortHelp does the request and parsing. On
		/// an error other than a disconnect it returns null, not an empty list.
		/// </summary>
		public override List<string> GetFilesFromDevice(string dir, string ext, Action cancel)
		{
			Const.LogMessage(System.DateTime.Now.ToString() + " ComPortDevice GetFilesFromDevice()" + "\n");
			try
			{
				string[] fPath = new string[1] { dir };
				return ComPortHelp.GetFilesFromDevice(_portDevice, _timer, COM_CMD_GET_FILES_FROM_DIR, fPath, ext, cancel);
			}
			catch (ConnectException ex)
			{
				throw ex;
			}
			catch (Exception ex)
			{
				Const.LogMessage(System.DateTime.Now.ToString() + " ComPortDevice GetFilesFromDevice() exception " + ex.Message + "\n");
			}
			return null;
		}

		/// <summary>
		/// Success needs both a reply and the text "true". A missing reply, any other text or an
		/// ordinary exception gives false, while ConnectException is rethrown. FolderExists and
		/// FileExists follow the same rule.
		/// </summary>
		public override bool DeleteFile(string filename)
		{
			Const.LogMessage(System.DateTime.Now.ToString() + " ComPortDevice DeleteFile()" + "\n");
			try
			{
				string val = null;
				string[] fPath = new string[1] { filename };
				return (ComPortHelp.SendCommandToDeviceForReply(_portDevice, _timer, COM_CMD_DELETE_FILE, fPath, ref val) && val == COM_CMD_TRUE);
			}
			catch (ConnectException ex)
			{
				throw ex;
			}
			catch (Exception ex)
			{
				Const.LogMessage(System.DateTime.Now.ToString() + " ComPortDevice DeleteFile() exception " + ex.Message + "\n");
			}
			return false;
		}

		public override bool FolderExists(string dir)
		{
			Const.LogMessage(System.DateTime.Now.ToString() + " ComPortDevice FolderExists()" + "\n");
			try
			{
				string val = null;
				string[] fPath = new string[1] { dir };
				return (ComPortHelp.SendCommandToDeviceForReply(_portDevice, _timer, COM_CMD_DIR_EXISTS, fPath, ref val) && val == COM_CMD_TRUE);
			}
			catch (ConnectException ex)
			{
				throw ex;
			}
			catch (Exception ex)
			{
				Const.LogMessage(System.DateTime.Now.ToString() + " ComPortDevice FolderExists() exception " + ex.Message + "\n");
			}
			return false;
		}

		public override bool FileExists(string filename)
		{
			Const.LogMessage(System.DateTime.Now.ToString() + " ComPortDevice FileExists()" + "\n");
			string val = null;
			try
			{
				string[] fPath = new string[1] { filename };
				return (ComPortHelp.SendCommandToDeviceForReply(_portDevice, _timer, COM_CMD_FILE_EXISTS, fPath, ref val) && val == COM_CMD_TRUE);
			}
			catch (ConnectException ex)
			{
				throw ex;
			}
			catch (Exception ex)
			{
				Const.LogMessage(System.DateTime.Now.ToString() + " ComPortDevice FileExists() exception " + ex.Message + "\n");
			}
			return false;
		}

		/// <summary>
		/// Nothing is held per task on this transport, so there is nothing to release.
		/// </summary>
		public override void PostTaskCleanup()
		{
		}

		/// <summary>
		/// Installs the suite cab in order: close the running suite, check the local cab, remove
		/// any old cab from the device root, upload it, set the error marker, run the installer,
		/// then verify. The labels are cleanup stages. finally0 also deletes the uploaded cab,
		/// finally1 reports the error and asks for a manual install, and finally2 reports success.
		/// A ConnectException at any step ends with "Device was disconnected!" and is rethrown.
		/// </summary>
		public override void SendDCSuiteUpdateThread(UsbOpsResult Res, bool firstTimeInstall)
		{
			Const.LogMessage(System.DateTime.Now.ToString() + " ComPortDevice SendDCSuiteUpdateThread()" + "\n");
			try
			{

				string val = null;

				string name = RootConst.ACRONYM + " Suite";

				string exeName = RootConst.ACRONYM + "Suite.cab";

				string updateCEPath = @"\";

				string updateCABTempPath = Const.PC_EXE_DIR;
				string updateCABTempFile = System.IO.Path.Combine(updateCABTempPath, exeName);

				string updateCABCEPath = updateCEPath + exeName;

				string newDCSuiteDeviceFile = Const.ROOT_STORAGE_DIR + Const.DCSUITE_EXE_NAME;
				string newDCSuiteAppDataFile = AppDataPath + Const.DCSUITE_EXE_NAME;

				// Compared with the installed exe's version to decide whether to show the
				// install-complete line. It also names the manual-install file, where "3.75"
				// becomes "3-75".
				const string DCSuiteVer5 = "3.75";
				try
				{

					try
					{
						Const.LogMessage(System.DateTime.Now.ToString() + " ComPortDevice SendDCSuiteUpdateThread() Closing DC Suite on device" + "\n");
						SubControls.TaskReport.AddItem("Closing " + RootConst.ACRONYM + "Suite...");
						// Any failure here other than a lost connection cancels the update before
						// anything is copied.
						HandleDCSuiteRunningOnDevice("Cannot install while " + name + " is running on device. Please exit " + name + " and click 'OK'.", "Update " + name, null);
						Const.LogMessage(System.DateTime.Now.ToString() + " ComPortDevice SendDCSuiteUpdateThread() finished Closing DC Suite on device" + "\n");
					}
					catch (ConnectException ex)
					{
						throw ex;
					}
					catch (Exception ex)
					{
						Const.LogMessage(System.DateTime.Now.ToString() + " ComPortDevice SendDCSuiteUpdateThread() exception closing dc suite " + ex.Message + "\n");
						Res.Msg = "Could not close " + RootConst.ACRONYM + "Suite. Installation cancelled!";
						goto finally1;
					}

					if (!File.Exists(updateCABTempFile))
					{
						Res.Msg = name + " installation file " + exeName + " not found.";
						goto finally1;
					}

					// A stale cab on the device must be deleted first; if the delete fails, the
					// update stops rather than upload over it.
					if (FileExists(updateCABCEPath))
					{
						Const.LogMessage(System.DateTime.Now.ToString() + " ComPortDevice SendDCSuiteUpdateThread() deleting old cab file from device" + "\n");
						if (!DeleteFile(updateCABCEPath))
						{
							Const.LogMessage(System.DateTime.Now.ToString() + " ComPortDevice SendDCSuiteUpdateThread() failed to delete old cab file" + "\n");
							Res.Msg = "Failed to remove previous " + name + " installation file(s).";
							goto finally1;
						}
					}

					try
					{
						Const.LogMessage(System.DateTime.Now.ToString() + " ComPortDevice SendDCSuiteUpdateThread() sending cab file to device" + "\n");
						SubControls.TaskReport.Append(new string[] { " complete.", "Transferring files..." });

						// The catch below is a plain Exception catch, so a disconnect during the
						// upload is reported as a copy failure rather than rethrown.
						CopyFileToDevice(updateCABTempFile, updateCABCEPath);

						Const.LogMessage(System.DateTime.Now.ToString() + " ComPortDevice SendDCSuiteUpdateThread() finished sending cab file to device" + "\n");

					}
					catch (Exception)
					{
						Const.LogMessage(System.DateTime.Now.ToString() + " ComPortDevice SendDCSuiteUpdateThread() exception sending cab file to device" + "\n");
						Res.Msg = "Failed to copy " + name + " installation file(s) to device";
						goto finally1;
					}
				}
				catch (ConnectException ex)
				{
					throw ex;
				}
				catch (Exception ex)
				{
					Const.LogMessage(System.DateTime.Now.ToString() + " ComPortDevice SendDCSuiteUpdateThread() exception sending cab file to device " + ex.Message + "\n");
					Res.Msg = "Failed " + name + " cab installation.  Please manually install '" + exeName + "'.";
					goto finally1;
				}

				try
				{

					Const.LogMessage(System.DateTime.Now.ToString() + " ComPortDevice SendDCSuiteUpdateThread() installing cab file on device" + "\n");

					SubControls.TaskReport.Append(new string[] { " complete.", "Installing..." });

					// The marker is written before the installer runs, so an interrupted install
					// leaves GetDCSuiteInstError true. It is cleared only after verification
					// passes.
					SetDCSuiteInstError(true);

					string[] fPath = new string[1] { updateCABCEPath };
					bool reply = ComPortHelp.SendCommandToDeviceForReply(_portDevice, _timer, COM_CMD_INSTALL_DC_SUITE, fPath, ref val);
					// val is tested before reply. When val is null, Equals throws and the catch
					// below reports an installer failure.
					if (val.Equals(COM_CMD_FALSE) || !reply)
					{
						Const.LogMessage(System.DateTime.Now.ToString() + " ComPortDevice SendDCSuiteUpdateThread() failed to install cab file" + "\n");
						Res.Msg = "Failed to execute " + name + " cab installer.";
						goto finally0;
					}
				}

				catch (ConnectException ex)
				{
					throw ex;
				}
				catch (Exception ex)
				{
					Const.LogMessage(System.DateTime.Now.ToString() + " ComPortDevice SendDCSuiteUpdateThread() exception executing cab file " + ex.Message + "\n");
					Res.Msg = "Failed to execute " + name + " cab installer.";
					goto finally0;
				}

				// check for completion
				try
				{
					// The installer is expected to remove the cab, so a cab that is still present
					// means the install did not finish. Throwing null raises a
					// NullReferenceException, which the general catch turns into "Could not
					// verify".
					if (FileExists(updateCABCEPath))
					{
						// install not complete
						throw null;
					}

					{
						SubControls.TaskReport.Append(new string[] { " complete.", "Verifying installation..." });

						// Brings the installed exe from AppDataPath to the PC storage directory so
						// FileVersionInfo can read it locally. The version is then stored in the
						// device registry and the local copy deleted.
						CopyFromDevice2(newDCSuiteAppDataFile, newDCSuiteDeviceFile);
						string DCSuiteDeviceVersion = DC.VersionToStrFormat(FileVersionInfo.GetVersionInfo(newDCSuiteDeviceFile).FileVersion);

						SetDCSuiteRegVal("Version", DCSuiteDeviceVersion);
						// Only an exact match with DCSuiteVer5 adds the completion line; any other
						// version still counts as success.
						if (DCSuiteDeviceVersion.Equals(DCSuiteVer5))
						{
							SubControls.TaskReport.Append(new string[] { " complete.", name + " v" + DCSuiteDeviceVersion + " install complete." });
						}
						File.Delete(newDCSuiteDeviceFile);
					}

				}
				catch (ConnectException ex)
				{
					throw ex;
				}
				catch (Exception)
				{
					Const.LogMessage(System.DateTime.Now.ToString() + " ComPortDevice SendDCSuiteUpdateThread() exception cab file still exists on device" + "\n");
					Res.Msg = "Could not verify " + name + " installation.";
					goto finally0;
				}

				// Reached only when every step passed. It clears the marker and skips the error
				// labels.
				SetDCSuiteInstError(false);
				goto finally2;
			// Entered only after the cab was uploaded. It deletes the cab from the device, then
			// falls through to the error report.
			finally0:
				DeleteFile(updateCABCEPath);
			// Error report shared by all failure paths. It returns after the dialog, so finally2
			// is never reached from here.
			finally1:
				if (!String.IsNullOrEmpty(Res.Msg))
				{
					SubControls.TaskReport.AddItem(Res.Msg);
				}

				// Manual-install hint, for example the acronym followed by "Suite_v3-75.cab".
				string s = "Please manually install '" + RootConst.ACRONYM + "Suite_v" + DCSuiteVer5.Replace('.','-') + ".cab'.";
				SubControls.TaskReport.DoneNoAlert(s, false);

				if (!String.IsNullOrEmpty(Res.Msg))
				{
					s = Res.Msg + "\r\n\r\n" + s;
				}
				
				VALBERIOMsgBox.ShowError(s, RootConst.ACRONYM + "Suite Update Error");

				return;
			// Only the success goto lands here.
			finally2:
				SubControls.TaskReport.DoneNoAlert("Done.", false);
			}
			catch (ConnectException ex)
			{
				SubControls.TaskReport.DoneNoAlert("Device was disconnected!", false);
				throw ex;
			}
		}

		/// <summary>
		/// Updates Suite Communication. It writes useSuiteComms, uploads the cab and
		/// RapiHelper.exe, sends the raw install command, then ends the session. useSuiteComms is
		/// "true" only when legacy comms are not configured and the device is LDX10 or TDX20. A
		/// successful run always ends by throwing ConnectException, because the device reboots.
		/// </summary>
		public override void SendSuiteCommunicationUpdateThread(UsbOpsResult Res)
		{
			try
			{
				SubControls.TaskReport.Begin("Updating Suite Communication.", null);

				string ComNameFile = "SuiteCommunication.cab";

				string CEFileAdmin = "RapiHelper.exe";
				string updateCEPath = @"\";

				string updateCABTempPath = Const.PC_EXE_DIR;
				// RapiHelper comes from InstallerDir, while the cab comes from PC_EXE_DIR.
				string RapiHelperTempPath = System.IO.Path.Combine(InstallerDir, CEFileAdmin);
				string RapiHelperCEPath = updateCEPath + CEFileAdmin;

				string updateCABTempFile = System.IO.Path.Combine(updateCABTempPath, ComNameFile);

				string updateCABCEPath = updateCEPath + ComNameFile;

				bool supportsSuiteCommunication = !DC.Cfg.UseLegacyComm();

				try
				{
					if (supportsSuiteCommunication)
					{
						if (device == DeviceType.LDX10 || device == DeviceType.TDX20)
						{
							SetSuiteCommunicationRegVal("useSuiteComms", "true");
						}
						else
						{
							SetSuiteCommunicationRegVal("useSuiteComms", "false");
						}
					}
					else
					{
						SetSuiteCommunicationRegVal("useSuiteComms", "false");
					}
				}
				catch
				{
					// Any failure while writing the flag, including a disconnect, goes to
					// finally1. That label also tries to delete the cab on the device before
					// reporting.
					Res.Msg = "Could not complete Suite Communication installation.";
					goto finally1;
				}

				try
				{
					// This progress text and the manual-install hint both carry the fixed version
					// 3.60.
					SubControls.TaskReport.AddItem("Installing Suite Communication v 3.60...");

					if (!File.Exists(updateCABTempFile))
					{
						Res.Msg = "Suite Communication installation file " + ComNameFile + " not found.";
						goto finally2;
					}

					if (FileExists(updateCABCEPath))
					{
						if (!DeleteFile(updateCABCEPath))
						{
							Res.Msg = "Failed to remove previous Suite Communication installation file(s).";
							goto finally2;
						}
					}

					try
					{
						SubControls.TaskReport.AddItem("Transferring files...");

						CopyFileToDevice(updateCABTempFile, updateCABCEPath);
						// A stale RapiHelper on the device is deleted, ignoring the result, before
						// the new copy is uploaded.
						if (FileExists(RapiHelperCEPath))
						{
							DeleteFile(RapiHelperCEPath);
						}
						CopyFileToDevice(RapiHelperTempPath, RapiHelperCEPath);
					}
					catch (ConnectException ex)
					{
						throw ex;
					}
					catch (Exception)
					{
						Res.Msg = "Failed to copy Suite Communication installation file(s) to device";
						goto finally2;
					}

					try
					{
						if (FileExists(updateCABCEPath) && FileExists(RapiHelperCEPath))
						{
							SubControls.TaskReport.Append(new string[] { " complete.", "Installing..." });

							VALBERIOMsgBox.Show("The device will reboot automatically after install is finished", "Suite Communication update", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);

							// Written straight to the port without ComPortHelp.SetCommand, and no
							// reply is read. The 4 s sleep gives the device time before the
							// session is dropped.
							byte[] COM_CMD_INSTALL_SERVICE_CMD = new byte[2];

							COM_CMD_INSTALL_SERVICE_CMD[0] = COM_CMD_SOH;
							COM_CMD_INSTALL_SERVICE_CMD[1] = COM_CMD_INSTALL_SERVICE;

							_portDevice.Write(COM_CMD_INSTALL_SERVICE_CMD, 2);

							Thread.Sleep(4000);

							SubControls.TaskReport.Append(new string[] { " complete." });
						}
						else
						{
							Res.Msg = "Failed to copy Suite Communication installation file(s) to device";
							goto finally2;
						}
					}
					catch (ConnectException ex)
					{
						throw ex;
					}
					catch (Exception)
					{

						Res.Msg = "Failed to copy Suite Communication installation file(s) to device";
						goto finally2;

					}

					// Success skips the error labels and goes to finally3.
					goto finally3;

				}
				catch (ConnectException ex)
				{
					throw ex;
				}
				catch (Exception)
				{
					Res.Msg = "Failed Suite Communication cab installation.  Please manually install '" + ComNameFile + "'.";
					goto finally2;
				}
			// Reached only from the registry step; it deletes the device cab, then falls into the
			// report.
			finally1:
				DeleteFile(updateCABCEPath);

			// Reports the failure with a manual-install hint and returns normally, without a
			// disconnect.
			finally2:
				if (!String.IsNullOrEmpty(Res.Msg))
				{
					SubControls.TaskReport.AddItem(Res.Msg);
				}

				string s = "Please manually install 'Suite Communication_v" + "3.60".Replace('.', '-') + ".cab'.";
				SubControls.TaskReport.DoneNoAlert(s, false);

				if (!String.IsNullOrEmpty(Res.Msg))
				{
					s = Res.Msg + "\r\n\r\n" + s;
				}

				VALBERIOMsgBox.ShowError(s, "Suite Communication Update Error");

				return;

			// Clears the connection flag and throws so callers treat the device as gone. The outer
			// catch then replaces "Done." with "Device was disconnected!" and rethrows.
			finally3:
				_connected = false;

				SubControls.TaskReport.DoneNoAlert("Done.", false);
				throw new ConnectException("Device disconnected for reboot");
			}
			catch (ConnectException ex)
			{
				SubControls.TaskReport.DoneNoAlert("Device was disconnected!", false);
				throw ex;
			}
		}

		/// <summary>
		/// Does nothing when a port is already open. For a friendly name such as "USB Serial Device
		/// (COM5)", LastIndexOf finds "COM5)" and the length drops the last character, giving
		/// "COM5", which is opened as \\.\COM5. A name without "COM" makes Substring throw, and
		/// that ends as the generic ConnectException.
		/// </summary>
		protected override void OnConnect(string friendlyName)
		{
			// A fresh stopwatch is created on every call, even when the port is already open.
			_timer = new Stopwatch();
			if (_portDevice == null)
			{
				SubControls.CntrlStatus._Connected("Trying");
				SubControls.TaskReport.Begin("Communicating with serial port device...", null);
				try
				{
					_timer.Start();
					var portIndex = friendlyName.LastIndexOf("COM");
					var portName = friendlyName.Substring(portIndex, friendlyName.Length - portIndex - 1);
					System.Console.WriteLine("OnConnect com port " + portName);

					_portDevice = new WindowsSerialPortDevice(@"\\.\" + portName);
					// Initialize is retried every 50 ms until it succeeds or 60 s pass;
					// IsInitialized then decides the result.
					while (!_portDevice.Initialize())
					{
						if (_timer.ElapsedMilliseconds >= CONNECT_TIMEOUT)
						{
							_timer.Reset();
							break;
						}
						Thread.Sleep(50);
					}

					_timer.Reset();

					if (!_portDevice.IsInitialized)
					{
						throw new ConnectException("Could not initialize serial port for communication. Try to restart the VALBERIO device.");
					}
					else
					{
						// Asks the device for its type using the shared timer; UNKNOWN means no
						// usable answer.
						device = WinCE.VALBERIOVerify.GetDeviceType(_portDevice, _timer);

						if (device == DeviceType.UNKNOWN)
						{
							throw new ConnectException("Did not receive a response from the device. Try to restart the VALBERIO device.");
						}
					}

					SubControls.TaskReport.DoneAndClose("Connected to device.");
					_connected = true;
				}
				catch (ConnectException ex)
				{
					SubControls.TaskReport.DoneAndClose("Could not communicate with the device.");
					throw ex;
				}
				catch (Exception ex)
				{
					Const.LogMessage(System.DateTime.Now.ToString() + " ComPortDevice OnConnect() exception " + ex.Message + "\n");
					SubControls.TaskReport.DoneAndClose("Could not communicate with the device.");
					throw new ConnectException("Error trying to communicate with the device");
				}
			}
		}

		/// <summary>
		/// Download: send GET_FILE with the remote path and wait up to 32 s for a non-empty reply.
		/// Parse the size from it, send the ready byte, then append reads to localFile until
		/// exactly that many bytes arrive or 120 s pass. It returns true only when the count
		/// matches exactly. A zero size, no reply or a timeout returns false. localFile is created
		/// or truncated first, so a failed copy leaves an empty or partial file.
		/// </summary>
		protected override bool OnCopyFileFromDevice(string remoteFile, string localFile, bool throwException = true)
		{
			FileStream fileStream = null;
			try
			{
				fileStream = new FileStream(localFile, FileMode.Create, FileAccess.Write);

				string[] fPath = new string[1] { remoteFile };
				byte[] cmd = ComPortHelp.SetCommand(COM_CMD_GET_FILE, fPath);
				_portDevice.Write(cmd, cmd.Length);
				byte[] readBuffer = new byte[4096];
				int byteCount = 0;
				int bytes_read = 0;
				bool done = false;

				_timer.Start();
				while (!done)
				{
					if (_timer.ElapsedMilliseconds >= GET_REPLY_TIMEOUT_VALUE)
					{
						_timer.Reset();
						break;
					}

					try
					{
						byteCount = (int)_portDevice.Read(readBuffer);
						if (byteCount > 0)
						{
							done = true;
						}
					}
					catch (IOException ex)
					{
						Const.LogMessage(System.DateTime.Now.ToString() + " ComPortDevice OnCopyFileFromDevice() ioexception " + ex.Message + "\n");
						_timer.Reset();
						done = true;
						throw new ConnectException("Device was disconnected!");
					}
				}
				_timer.Reset();

				// get size of file first
				int fileSize = 0;
				if (byteCount > 0)
				{
					// Size reply parsing: "FILEINUSE" anywhere throws INVALID_HANDLE. "x;12345"
					// takes the second field, 12345, and plain "2048" gives 2048. A size above
					// int.MaxValue makes Convert.ToInt32 throw, and that is handled as a general
					// error below.
					string msg = System.Text.Encoding.ASCII.GetString(readBuffer, 0, byteCount);
					if (msg.Contains(COM_FILE_INUSE))
					{
						fileSize = 0;
						throw new VALBERIOException(VALBERIOException.Code.INVALID_HANDLE);
					}
					else if (msg.Contains(";"))
					{
						fileSize = Convert.ToInt32((long.Parse(msg.Split(';')[1])));
					}
					else
					{
						fileSize = Convert.ToInt32((long.Parse(msg)));
					}
				}

				// second read for large files
				if (fileSize > 0)
				{
					done = false;

					byte[] cmd2 = new byte[1];
					cmd2[0] = COM_CMD_READY_FOR_FILE;

					_portDevice.Write(cmd2, 1);

					byteCount = 0;
					bytes_read = 0;
					// Each read fills a 500000-byte buffer and is written to the file at once, so
					// memory stays bounded whatever the file size.
					readBuffer = new byte[500000];

					_timer.Start();
					while (!done)
					{
						if (_timer.ElapsedMilliseconds >= RECEIVE_FILE_TIMEOUT_VALUE)
						{
							_timer.Reset();
							break;
						}

						try
						{
							if (_portDevice != null)
							{
								byteCount = (int)_portDevice.Read(readBuffer);

								if (byteCount > 0)
								{
									bytes_read = bytes_read + byteCount;

									fileStream.Write(readBuffer, 0, byteCount);
									byteCount = 0;
								}
							}
							else
							{
								break;
							}

							// Completion needs an exact byte total; any other total keeps looping
							// until the timeout, after which the method returns false.
							if (bytes_read == fileSize)
							{
								done = true;
							}
						}
						catch (IOException ex)
						{
							Const.LogMessage(System.DateTime.Now.ToString() + " ComPortDevice OnCopyFileFromDevice() ioexception " + ex.Message + "\n");
							_timer.Reset();
							done = true;
							throw new ConnectException("Device was disconnected!");
						}
						catch (Exception ex)
						{
							// Errors other than IO errors are logged and the loop keeps reading
							// until it completes or times out.
							Const.LogMessage(System.DateTime.Now.ToString() + " ComPortDevice OnCopyFileFromDevice() exception " + ex.Message + "\n");
						}
					}

					if (bytes_read == fileSize)
					{
						_timer.Reset();
						if (!System.IO.File.Exists(localFile))
						{
							throw new ApplicationException("Data file was not transfered to computer.");
						}
						else
						{
							return true;
						}
					}
				}
				return false;
			}
			catch (VALBERIOException ex)
			{
				throw ex;
			}
			catch (ConnectException ex)
			{
				throw ex;
			}
			catch (Exception ex)
			{
				Const.LogMessage(System.DateTime.Now.ToString() + " ComPortDevice OnCopyFileFromDevice() exception " + ex.Message + "\n");

				string s = "Error, Please retry. ";
				if (ex != null)
				{
					s = s + ex.Message;
				}

				// With throwException false, a general error returns false instead of throwing
				// ApplicationException. The in-use exception and ConnectException are rethrown
				// either way.
				if (throwException)
				{
					throw new ApplicationException(s);
				}

				return false;
			}
			finally
			{
				// Flushes and closes the stream on every path, including the early throws.
				if (fileStream != null)
				{
					fileStream.Flush();
					fileStream.Close();
				}
			}
		}

		/// <summary>
		/// Upload: send SEND_FILE with the size and remote path and wait up to 32 s for the ready
		/// byte. Stream the file in chunks, then wait up to 120 s for a status byte. Anything but
		/// the success byte becomes an ApplicationException, and errors other than a disconnect are
		/// rewrapped as "Error, Please retry. " plus the message.
		/// </summary>
		protected override void OnCopyFileToDevice(string localFile, string remoteFile)
		{
			FileStream fileStream = null;

			try
			{
				fileStream = new FileStream(localFile, FileMode.Open, FileAccess.Read);

				long fileSize = fileStream.Length;

				// Size comes first, then the path; a 1500-byte file sent to \x.cab gives { "1500",
				// "\x.cab" }.
				string[] fPath = new string[2] { fileSize.ToString(), remoteFile };
				byte[] cmd = ComPortHelp.SetCommand(COM_CMD_SEND_FILE, fPath);
				_portDevice.Write(cmd, cmd.Length);
				Const.LogMessage(System.DateTime.Now.ToString() + " ComPortDevice OnCopyFileToDevice() sent send file command for size " + fileSize.ToString() + "\n");

				byte[] readBuffer = new byte[RECEIVE_BUFFER_SIZE];
				int byteCount = 0;
				int bytes_read = 0;
				bool done = false;

				_timer.Start();
				while (!done)
				{
					if (_timer.ElapsedMilliseconds >= GET_REPLY_TIMEOUT_VALUE)
					{
						_timer.Reset();
						break;
					}
					try
					{
						byteCount = (int)_portDevice.Read(readBuffer);

						if (byteCount > 0 && readBuffer[0] == COM_CMD_READY_FOR_FILE)
						{
							done = true;
						}
					}
					catch (IOException e)
					{
						Const.LogMessage(System.DateTime.Now.ToString() + " ComPortDevice OnCopyFileToDevice() ioexception " + e.Message + "\n");
						_timer.Reset();
						done = true;
						throw new ConnectException("Device was disconnected!");
					}
					catch (Exception ex)
					{
						Const.LogMessage(System.DateTime.Now.ToString() + " ComPortDevice OnCopyFileToDevice() exception " + ex.Message + "\n");
					}
				}

				// After a timeout, readBuffer still holds the last read. Without the ready byte no
				// file data is sent and the copy fails.
				if (readBuffer[0] == COM_CMD_READY_FOR_FILE)
				{
					Const.LogMessage(System.DateTime.Now.ToString() + " ComPortDevice OnCopyFileToDevice() received ready for file reply " + "\n");

					_timer.Reset();

					done = false;
					byteCount = 0;
					int writtenBytesCount = 0;
					int fstreamCount = 0;
					bytes_read = 0;

					byte[] sendBuffer = new byte[SEND_FILE_BUFFER_SIZE];

					while (!done)
					{
						// Each chunk is written, the write is repeated while the port reports 0
						// bytes, and then the code sleeps 2 s. A 1,200,000-byte file goes out as
						// 500000, 500000 and 200000 bytes, with three pauses.
						byteCount = fileStream.Read(sendBuffer, 0, sendBuffer.Length);

						if (byteCount > 0)
						{

							int actualDataWritten = _portDevice.Write(sendBuffer, byteCount);
							if (actualDataWritten == 0)
							{
								Const.LogMessage(System.DateTime.Now.ToString() + " ComPortDevice OnCopyFileToDevice() wrote 0 bytes" + "\n");
							}
							while (actualDataWritten == 0)
							{
								actualDataWritten = _portDevice.Write(sendBuffer, byteCount);
							}
							writtenBytesCount += actualDataWritten;

							bytes_read = bytes_read + byteCount;
							fstreamCount = fstreamCount + byteCount;
							byteCount = 0;
							Thread.Sleep(2000);
						}
						else
						{
							done = true;
						}
					}

					Const.LogMessage(System.DateTime.Now.ToString() + " ComPortDevice OnCopyFileToDevice() finished copying file read: " + bytes_read.ToString() + " written: " + writtenBytesCount.ToString() + "\n");

					done = false;
					bytes_read = 0;
					byteCount = 0;

					readBuffer = new byte[RECEIVE_BUFFER_SIZE];

					_timer.Start();
					while (!done)
					{
						if (_timer.ElapsedMilliseconds >= GET_FILE_REPLY_TIMEOUT_VALUE)
						{
							_timer.Reset();
							break;
						}

						try
						{
							byteCount = (int)_portDevice.Read(readBuffer);

							if (byteCount > 0)
							{
								// Only the first byte of each read is checked; reads starting with
								// any other byte keep the wait going.
								if (readBuffer[0] == COM_CMD_ERROR_BYTE || readBuffer[0] == COM_CMD_SUCCESS_BYTE)
								{
									done = true;
								}
							}
						}
						catch (IOException e)
						{
							Const.LogMessage(System.DateTime.Now.ToString() + " ComPortDevice OnCopyFileToDevice() ioexception " + e.Message + "\n");
							_timer.Reset();
							done = true;
							throw new ConnectException("Device was disconnected!");
						}
						catch (Exception ex)
						{
							Const.LogMessage(System.DateTime.Now.ToString() + " ComPortDevice OnCopyFileToDevice() exception " + ex.Message + "\n");
						}
					}

					if (readBuffer[0] == COM_CMD_ERROR_BYTE || readBuffer[0] == COM_CMD_SUCCESS_BYTE)
					{
						_timer.Reset();
					}
					// A timeout leaves the last read in readBuffer, so if no status byte arrived
					// the upload ends here as a failure.
					if (readBuffer[0] != COM_CMD_SUCCESS_BYTE)
					{
						throw new ApplicationException("File was not transfered to device.");
					}
				}
				else
				{
					throw new ApplicationException("Device was not ready to receive the file.");
				}
			}
			catch (ConnectException ex)
			{
				throw ex;
			}
			catch (Exception ex)
			{
				Const.LogMessage(System.DateTime.Now.ToString() + " ComPortDevice OnCopyFileToDevice() exception " + ex.Message + "\n");
				string s = "Error, Please retry. ";
				if (ex != null)
				{
					s = s + ex.Message;
				}
				throw new ApplicationException(s);
			}
			finally
			{
				if (fileStream != null)
				{
					fileStream.Flush();
					fileStream.Close();
				}
			}
		}

		/// <summary>
		/// Closes and forgets the shared port so the next OnConnect opens a new one, then removes
		/// this media device from the port list.
		/// </summary>
		protected override void OnDispose()
		{
			System.Console.WriteLine("Serial port device OnDispose");
			_connected = false;
			if (_portDevice != null)
			{
				System.Console.WriteLine("Closing serial port");
				_portDevice.Close();
			}
			_portDevice = null;
			MediaDevice.RemoveFromPortList(MD);
		}

		/// <summary>
		/// Returns only the static flag and does not probe the port.
		/// </summary>
		public override bool IsConnected()
		{
			return _connected;
		}

		/// <summary>
		/// Asks whether the process named by the acronym plus "Suite" is running. Only the reply
		/// "true" means yes; errors other than a disconnect count as not running.
		/// </summary>
		protected override bool DCSuiteIsRunning()
		{
			try
			{
				string name = RootConst.ACRONYM + "Suite";
				string val = null;
				string[] fPath = new string[1] { name };
				return (ComPortHelp.SendCommandToDeviceForReply(_portDevice, _timer, COM_CMD_IS_PROC_RUNNING, fPath, ref val) && val == COM_CMD_TRUE);
			}
			catch (ConnectException ex)
			{
				throw ex;
			}
			catch (Exception ex)
			{
				Const.LogMessage(System.DateTime.Now.ToString() + " ComPortDevice DCSuiteIsRunning() exception " + ex.Message + "\n");
			}
			return false;

		}

		/// <summary>
		/// Same request shape as DCSuiteIsRunning, using CLOSE_APP; true only when the device
		/// answers "true".
		/// </summary>
		protected override bool CloseDCSuite()
		{
			try
			{
				string name = RootConst.ACRONYM + "Suite";
				string val = null;
				string[] fPath = new string[1] { name };
				return (ComPortHelp.SendCommandToDeviceForReply(_portDevice, _timer, COM_CMD_CLOSE_APP, fPath, ref val) && val == COM_CMD_TRUE);
			}
			catch (ConnectException ex)
			{
				throw ex;
			}
			catch (Exception ex)
			{
				Const.LogMessage(System.DateTime.Now.ToString() + " ComPortDevice CloseDCSuite() exception " + ex.Message + "\n");
			}
			return false;
		}

		/// <summary>
		/// Writes the reboot command without reading a reply, so true means only that the write did
		/// not throw. The command is built outside the try.
		/// </summary>
		public override bool RebootDevice()
		{
			string name = RootConst.ACRONYM + "Suite";
			string[] fPath = new string[1] { name };

			byte[] cmd = ComPortHelp.SetCommand(COM_CMD_REBOOT_DEVICE, fPath);
			try
			{
				_portDevice.Write(cmd, cmd.Length);
				return true;
			}
			catch (ConnectException ex)
			{
				throw ex;
			}
			catch (Exception ex)
			{
				Const.LogMessage(System.DateTime.Now.ToString() + " ComPortDevice RebootDevice() exception " + ex.Message + "\n");
			}
			return false;
		}


		/// <summary>
		/// Sends { suite key, value name } and returns the reply text. The result stays null when
		/// no reply comes or an ordinary error occurs.
		/// </summary>
		private static string GetDCSuiteRegVal(string regName)
		{
			string retVal = null;
			try
			{
				string[] fPath = new string[2] { Const.DCSUITE_REG_KEY, regName };
				ComPortHelp.SendCommandToDeviceForReply(_portDevice, _timer, COM_CMD_GET_REG_VAL, fPath, ref retVal);
			}
			catch (ConnectException ex)
			{
				throw ex;
			}
			catch (Exception ex)
			{
				Const.LogMessage(System.DateTime.Now.ToString() + " ComPortDevice GetDCSuiteRegVal() exception " + ex.Message + "\n");
			}
			return retVal;
		}

		/// <summary>
		/// Same as GetDCSuiteRegVal under the Suite Communication key; the parameter is the value
		/// name, such as "Version".
		/// </summary>
		private string GetSuiteCommunicationRegVal(string CLOSE_PROGRAM)
		{
			string retVal = null;
			try
			{
				string[] fPath = new string[2] { Const.SUITE_COMM_REG_KEY, CLOSE_PROGRAM };
				ComPortHelp.SendCommandToDeviceForReply(_portDevice, _timer, COM_CMD_GET_REG_VAL, fPath, ref retVal);
			}
			catch (ConnectException ex)
			{
				throw ex;
			}
			catch (Exception ex)
			{
				Const.LogMessage(System.DateTime.Now.ToString() + " ComPortDevice GetSuiteCommunicationRegVal() exception " + ex.Message + "\n");
			}
			return retVal;
		}


		/// <summary>
		/// Writes "Inst" into "Err" to mark an install in progress, and an empty string to clear
		/// it.
		/// </summary>
		private bool SetDCSuiteInstError(bool set)
		{
			if (set)
			{
				return SetDCSuiteRegVal(COM_CMD_ERR, COM_CMD_INST);
			}
			else
			{
				return SetDCSuiteRegVal(COM_CMD_ERR, "");
			}
		}

		/// <summary>
		/// Writes under a fixed key path written out here, not Const.SUITE_COMM_REG_KEY. It returns
		/// true only when the device replies "true".
		/// </summary>
		private bool SetSuiteCommunicationRegVal(string name, string value)
		{
			string val = null;

			try
			{
				string[] fPath = new string[3] { "Software\\VALBERIO\\SuiteCommunication", name, value };

				ComPortHelp.SendCommandToDeviceForReply(_portDevice, _timer, COM_CMD_SET_REG_VAL, fPath, ref val);
			}
			catch (ConnectException ex)
			{
				throw ex;
			}

			catch (Exception ex)
			{
				Const.LogMessage(System.DateTime.Now.ToString() + " ComPortDevice SetSuiteCommunicationRegVal() exception " + ex.Message + "\n");
			}

			return (val != null && val.Equals(COM_CMD_TRUE));
		}

		/// <summary>
		/// Sends { suite key, name, value }; the same success rule as SetSuiteCommunicationRegVal
		/// applies.
		/// </summary>
		private bool SetDCSuiteRegVal(string regName, string regValue)
		{
			string val = null;

			try
			{
				string[] fPath = new string[3] { Const.DCSUITE_REG_KEY, regName, regValue };
				ComPortHelp.SendCommandToDeviceForReply(_portDevice, _timer, COM_CMD_SET_REG_VAL, fPath, ref val);
			}
			catch (ConnectException ex)
			{
				throw ex;
			}

			catch (Exception ex)
			{
				Const.LogMessage(System.DateTime.Now.ToString() + " ComPortDevice SetDCSuiteRegVal() exception " + ex.Message + "\n");
			}

			return (val != null && val.Equals(COM_CMD_TRUE));
		}

		/// <summary>
		/// General form of the registry write, taking the key path as a parameter; used by the mode
		/// switches.
		/// </summary>
		private bool SetRegVal(string reg, string regName, string regValue)
		{
			string val = null;
			try
			{
				string[] rPath = new string[3] { reg, regName, regValue };
				ComPortHelp.SendCommandToDeviceForReply(_portDevice, _timer, COM_CMD_SET_REG_VAL, rPath, ref val);
			}
			catch (ConnectException ex)
			{
				throw ex;
			}

			catch (Exception ex)
			{
				Const.LogMessage(System.DateTime.Now.ToString() + " ComPortDevice SetRegVal() exception " + ex.Message + "\n");
			}

			return (val != null && val.Equals(COM_CMD_TRUE));
		}

		/// <summary>
		/// Makes sure the startup shortcut exists by uploading SuiteCommunication.lnkx from
		/// InstallerDir under the .lnk name. Then it sets the default USB client driver to
		/// USBSER_Class. allow only controls the progress message, and the result of the registry
		/// write is ignored.
		/// </summary>
		public override void SwitchToSerialThread(bool allow)
		{
			string lnkXPath = System.IO.Path.Combine(InstallerDir, "SuiteCommunication.lnkx");

			if (!FileExists(LNK_FILE))
			{
				if (allow)
				{
					SubControls.TaskReport.AddItem("Changing device communication to Serial Mode...");
				}
				CopyFileToDevice(lnkXPath, LNK_FILE);
			}

			SetRegVal("Drivers\\USB\\FunctionDrivers", "DefaultClientDriver", "USBSER_Class");
		}


		/// <summary>
		/// Reverse of SwitchToSerialThread: deletes the shortcut if present and sets the default
		/// client driver to Serial_Class.
		/// </summary>
		public override void SwitchToRapiThread(bool allow)
		{
			if (FileExists(LNK_FILE))
			{

				if (allow)
				{
					SubControls.TaskReport.AddItem("Changing device communication to WMDC Legacy Mode...");
				}
				DeleteFile(LNK_FILE);
			}

			SetRegVal("Drivers\\USB\\FunctionDrivers", "DefaultClientDriver", "Serial_Class");
		}


		/// <summary>
		/// Renaming is not supported on this transport, so it always returns false.
		/// </summary>
		public override bool RenameFile(string original, string newFile)
		{
			return false;
		}
		/// <summary>
		/// These setters and getters only store and return the static version strings.
		/// </summary>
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
	}
}
