/*
 * Tracks the attached USB device and runs device jobs on pool threads. Init hooks a window-message
 * monitor whose change callback re-resolves the device list, and QueryDevices does similar work on
 * a new thread. After a connection, a device not yet set up is offered a suite update or a comms
 * update, or else gets a plain file sync. Commands go through BeginThreadLocked, which connects,
 * refuses to start while another job runs, opens a task report and queues the work. Failures end
 * in HandleErrorMessageLocked, and _processing marks a job in flight.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Console.Common;
using Console.Core.Sync.SubControls;
using Console.Core.USB;
using Console.Model;

namespace Console.Core.Sync.ComPort
{
  internal static class UsbManager
  {
    /// <summary>
    /// Lock object taken by Init, the USB change callback, IsWireless, the queries and the
    /// LoadSuite, Fetch, send, install and SyncFiles commands.
    /// </summary>
    private static object _lock = new object();
    /// <summary>
    /// Set once by Init; a second Init throws instead of replacing it.
    /// </summary>
    private static UsbDeviceMonitor _monitor;
    /// <summary>
    /// Current device, or null when none is held; it is disposed and replaced when the device list
    /// changes or when resolution fails.
    /// </summary>
    private static UsbDevice _device;
    /// <summary>
    /// True from the moment BeginThreadLocked queues a job until that job's finally block clears
    /// it, so a second job is refused with "Device already in use".
    /// </summary>
    private static bool _processing;

    #region PC/WCE Changed

    #region Global Methods
    // Usb events
    public static Action<Message> Init(IntPtr handle)
    {
      lock (_lock)
      {
        if (_monitor != null)
        {
          throw new ApplicationException("Cannot init twice.");
        }
        _monitor = new UsbDeviceMonitor(handle);
        // Device-list changes from the monitor go to ResolveUsbDevices, which takes the lock
        // before resolving.
        _monitor.UsbChanged = ResolveUsbDevices;
        // The returned delegate lets the owning window's message handler forward each message to
        // the monitor; the null-conditional call skips forwarding when _monitor is null.
        return (Message msg) => _monitor?.WndProcReceived(msg);
      }
    }

    public static void QueryDevices()
    {
      // Runs resolution on its own thread so the caller is not blocked while media devices are
      // enumerated and prompts are shown.
      Thread thread = new Thread(new ThreadStart(ResolveDevices));
      thread.Start();
    }

    private static void ResolveDevices()
    {
      List<UsbDevice> devices = UsbDevice.GetMediaDevices();
      // A null enumeration leaves the state untouched.
      if (devices == null)
      {
        return;
      }
      try
      {
        if (devices!=null && devices.Count > 0)
        {
          // Takes the first media device found; with an empty list, _device keeps its previous
          // value.
          _device = devices[0];
        }
        // With no device this only shows the disconnected status, and the method then stops.
        ConnectLocked();
        if (_device == null)
        {
          return;
        }
        // Setup runs once per device object: the flag is set before any update, so later
        // resolutions of the same device skip it.
        if (!_device.InitialSyncComplete)
        {
          var currentDcSuiteVersion = _device.CurrentDeviceDCSuiteVersion();
          _device.InitialSyncComplete = true;
          var updateSuiteComms = UpdateSuiteComms();
          bool firstTimeInstall;
          // PerformUpdateLocked prompts the user; on Yes, the suite update is combined with the
          // comms update when UpdateSuiteComms found comms missing or below 3.60.
          if (PerformUpdateLocked(out firstTimeInstall))
          {
            if (updateSuiteComms)
            {
              UpdateDCSuiteAndCommsLocked(firstTimeInstall);
            }
            else
            {
              UpdateDCSuiteLocked(firstTimeInstall);
            }
          }
          else if (updateSuiteComms
                   && currentDcSuiteVersion != null
                   && currentDcSuiteVersion.CompareTo(new Version("3.58")) == 0)
          {
            // devices with DC Suite 3.58 require an upgrade of comms otherwise something goes wrong with the wireless scanner
            UpdateSuiteCommunicationLocked();
          }
          else
          {
            // No update is needed or the user declined, so an ordinary file sync is queued,
            // subject to the auto-sync check in SyncFilesLocked.
            SyncFilesLocked(false);
          }
        }
      }
      catch (Exception ex)
      {
        // On any failure the device is dropped and the status shows disconnected, so the next
        // change event or query starts over with no device.
        if (_device != null)
        {
          _device.Dispose();
          _device = null;
          CntrlStatus._Connected(false);
        }
        var message = ex.Message;
        var usbMtp = message != null && message.Contains("MTP");
        if (usbMtp)
        {
          usbMtp = false;
          ex = new MTPException(message);
        }

        // These exact disconnect and no-response texts are treated as connection problems and
        // shown as connection info rather than as errors.
        var connectEx = message != null && (
                          message.Equals("Device disconnected for reboot")
                          || message.Equals("Error trying to communicate with the device")
                          || message.Equals(
                            "Did not receive a response from the device. Try to restart the VALBERIO device.")
                          || message.Equals(
                            "Could not initialize serial port for communication. Try to restart the VALBERIO device.")
                          || message.Equals("Device was disconnected!")
                        );

        HandleErrorMessageLocked(ex, usbMtp, connectEx);
      }
    }

    /// <summary>
    /// Monitor callback; the lock serializes resolution with the commands and queries.
    /// </summary>
    private static void ResolveUsbDevices(List<UsbDevice> devices)
    {
      lock (_lock)
      {
        ResolveUsbDevicesLocked(devices);
      }
    }

    private static void ResolveUsbDevicesLocked(List<UsbDevice> devices)
    {
      if (devices == null)
      {
        return;
      }
      try
      {
        if (devices!=null && devices.Count > 0)
        {
          // If a device is already held, the matching entry in the new list replaces it and
          // inherits its setup flag, so enumerating the same device again does not repeat setup;
          // if nothing matches, _device becomes null.
          if (_device != null)
          {
            var result = devices.Find(x => x.Same(_device));
            if (result != null)
            {
              result.InitialSyncComplete = _device.InitialSyncComplete;
            }
            _device.Dispose();
            _device = result;
          }
          else
          {
            // With no current device, the first listed one is taken.
            _device = devices[0];
          }
        }
        else if (_device != null)
        {
          // An empty list means the device is gone, so it is released.
          _device.Dispose();
          _device = null;
        }        
        ConnectLocked();
        if (_device == null)
        {
          return;
        }
        // Same one-time setup decision as in ResolveDevices.
        if (!_device.InitialSyncComplete)
        {
          var currentDcSuiteVersion = _device.CurrentDeviceDCSuiteVersion();
          _device.InitialSyncComplete = true;
          var updateSuiteComms = UpdateSuiteComms();
          bool firstTimeInstall;
          if (PerformUpdateLocked(out firstTimeInstall))
          {
            if (updateSuiteComms)
            {
              UpdateDCSuiteAndCommsLocked(firstTimeInstall);
            }
            else
            {
              UpdateDCSuiteLocked(firstTimeInstall);
            }
          }
          else if (updateSuiteComms
                   && currentDcSuiteVersion != null
                   && _device.CurrentDeviceDCSuiteVersion().CompareTo(new Version("3.58")) >= 0)
          {
            // Reached when no suite update runs, comms need updating, and the installed suite is
            // 3.58 or later; versions compare by component, so 3.100 counts as later than 3.58.
            UpdateSuiteCommunicationLocked();
          }
          else
          {
            SyncFilesLocked(false);
          }
        }
      }
      catch (Exception ex)
      {
        if (_device != null)
        {
          _device.Dispose();
          _device = null;
          CntrlStatus._Connected(false);
        }
        var message = ex.Message;
        var usbMtp = message != null && message.Contains("MTP");
        if (usbMtp)
        {
          usbMtp = false;
          ex = new MTPException(message);
        }

        var connectEx = message != null && (
                          message.Equals("Device disconnected for reboot")
                          || message.Equals("Error trying to communicate with the device")
                          || message.Equals("Did not receive a response from the device. Try to restart the VALBERIO device.")
                          || message.Equals("Could not initialize serial port for communication. Try to restart the VALBERIO device.")
                          || message.Equals("Device was disconnected!")
                          );
        
        HandleErrorMessageLocked(ex, usbMtp, connectEx);
      }
    }

    private static void ConnectLocked()
    {
      // Connects the held device and lights the status; with no device it only shows disconnected.
      // On failure it shows disconnected and re-enables the buttons, then rethrows so the caller
      // reports the error.
      try
      {
        if (_device != null)
        {
          _device.Connect();
          CntrlStatus._Connected(true);
        }
        else
        {
          CntrlStatus._Connected(false);
        }
      }
      catch (SystemException e)
      {
        var msg = e.Message;
        CntrlStatus._Connected(false);
        DC.EnableButtons(true);
        throw;
      }
      catch
      {
        CntrlStatus._Connected(false);
        DC.EnableButtons(true);
        throw;
      }
    }

    private static bool CommModeUpdated(UsbDevice device, out bool setRapiMode)
    {
      // Device user may have changed the device suite or suite communication version.
      // Build to see if we need to make an update of the mode.
      var dcSuiteV = _device.CurrentDeviceDCSuiteVersion();
      // Returns true with setRapiMode true when the legacy setting is on and the device is not in
      // Rapi mode, and true with setRapiMode false when the setting is off and the device is not
      // in Serial mode; this happens only for TDX20 or LDX10 in Rapi or Serial mode. Versions are
      // read from _device and stored as strings for ChangeModes.
      var mode = device.mode;
      if (mode == UsbDevice.Mode.Rapi || mode == UsbDevice.Mode.Serial)
      {
        var suiteCommV = _device.CurrentDeviceSuiteCommunicationVersion();

        // Update the device model version info
        _device.SetDCSuiteVersion(DC.VersionToStrFormat(dcSuiteV));
        _device.SetSuiteCommVersion(DC.VersionToStrFormat(suiteCommV));

        // Both versions must be known and at least 3.58; for example, suite 3.60 with comms 3.57
        // leaves the mode unchanged.
        if (dcSuiteV != null && suiteCommV != null 
          && dcSuiteV.CompareTo(new Version("3.58")) >= 0 && suiteCommV.CompareTo(new Version("3.58")) >= 0)
        {
          var deviceType = device.GetDeviceType();
          if (deviceType == WinCE.DeviceType.TDX20 || deviceType == WinCE.DeviceType.LDX10)
          {
            if (DC.Cfg.GetBoolValue("UseLegacyCommunication"))
            {
              if (mode != UsbDevice.Mode.Rapi)
              {
                setRapiMode = true;
                return true;
              }
            }
            else if (mode != UsbDevice.Mode.Serial)
            {
              setRapiMode = false;
              return true;
            }
          }
        }
      }
      else
      {
        // Update the device model version info
        _device.SetDCSuiteVersion(DC.VersionToStrFormat(dcSuiteV));
        // Modes other than Rapi and Serial keep no comms version.
        _device.SetSuiteCommVersion(null);
      }
      // No mode change; the out parameter must still be assigned on this path.
      setRapiMode = false;
      return false;
    }

    public static bool IsWireless()
    {
      lock (_lock)
      {
        return _device != null && _device.IsWireless;
      }
    }

    #endregion

    #region Global Queries
    public static UsbDevice.Mode getMode()
    {
      lock (_lock)
      {
        return _device.mode;
      }
    }
    public static DCDataFileList GetDataFiles()
    {
      lock (_lock)
      {
        // Gives an empty list instead of null when no device is held, so callers can iterate the
        // result directly.
        return _device != null ? _device.DataFiles : new DCDataFileList();
      }
    }
    #endregion

    #region Global Methods (Commands)
    public static void LoadSuite()
    {
      lock (_lock)
      {
        // The mode check runs on the worker thread just before the load, so a needed mode switch
        // is part of the same job.
        BeginThreadLocked(
          "Loading device suite...",
          false, true,
          ops =>
            {
              bool setModeRapi;
              var setMode = CommModeUpdated(_device, out setModeRapi);
              ops.LoadSuiteThread(setMode, setModeRapi);
            });
      }
    }

    public static void Fetch(List<object> parameters)
    {
      lock (_lock)
      {
        BeginThreadLocked(
          "Fetching data files...",
          false, true,
          ops =>
            {
              bool setModeRapi;
              var setMode = CommModeUpdated(_device, out setModeRapi);
              // Parameters pass unchanged to FetchThread, along with the device's current data
              // file list.
              ops.FetchThread(_device.DataFiles, parameters, setMode, setModeRapi);
            });
      }
    }
    /// <summary>
    /// Acts only for TDX20 and LDX10 in Rapi or Serial mode whose stored suite and comm versions
    /// are 3.58 or later (compared as versions, so "3.100" counts); otherwise nothing happens.
    /// </summary>
    public static void ChangeModes(bool legacy)
    {
      if (_device != null)
      {
        var mode = _device.mode;
        if (mode == UsbDevice.Mode.Rapi || mode == UsbDevice.Mode.Serial)
        {
          var dcSuiteVersion = _device.GetDCSuiteVersion();
          var commVersion = _device.GetSuiteCommVersion();
          // Uses the version strings stored by CommModeUpdated; if StringToVersion yields null,
          // the lifted comparison is false and no change is made.
          if (dcSuiteVersion != null && commVersion != null
                                     && DC.StringToVersion(dcSuiteVersion)?.CompareTo(new Version("3.58")) >= 0 && DC.StringToVersion(commVersion)?.CompareTo(new Version("3.58")) >= 0)
          {
            var deviceType = _device.GetDeviceType();
            if (deviceType == WinCE.DeviceType.TDX20 || deviceType == WinCE.DeviceType.LDX10)
            {
              // Legacy selects Rapi mode, otherwise Serial; either change is queued as a
              // non-cancellable job.
              if (legacy)
              {
                ChangeToRapiMode();
              }
              else
              {
                ChangeToSerialMode();
              }
            }
          }
        }
      }
    }

    public static void SendSuiteToDevice()
    {
      lock (_lock)
      {
        BeginThreadLocked(
          "Send suite requested.",
          false, true,
          ops =>
            {
              bool setModeRapi;
              var setMode = CommModeUpdated(_device, out setModeRapi);
              ops.SendSuiteToDeviceThread(setMode, setModeRapi);
            });
      }
    }

    public static void FreshInstallDCSuite()
    {
      lock (_lock)
      {
        // Unlike the other commands, this job cannot be cancelled and does no mode check.
        BeginThreadLocked(
          "Install DC Suite requested.",
          false, false,
          ops => ops.FreshInstallDCSuiteThread());
      }
    }
    #endregion

    #region Global Methods (Detect and Error)
    public static bool SyncFiles()
    {
      // Shows the connection error when no device is detected.
      return SyncFiles(false);
    }

    /// <summary>
    /// Returns true only when a sync job was queued; skipConnectError suppresses the
    /// ConnectException popup.
    /// </summary>
    public static bool SyncFiles(bool skipConnectError)
    {
      lock (_lock)
      {
        return SyncFilesLocked(skipConnectError);
      }
    }
    #endregion
    #endregion

    #region Worker Methods [Locked, called, under lock, or... to do work]
    // Detect Thread worker methods & Error Unlocking
    public static bool SyncFilesLocked(bool skipConnectError)
    {
      // Returns false without queuing when auto-sync is not allowed; otherwise it returns whether
      // BeginThreadLocked queued the job.
      if (!DC.CanAutoSync())
      {
        return false;
      }
      return BeginThreadLocked(
        "Syncing " + RootConst.ACRONYM + " Suite files...",
        skipConnectError, true,
        ops =>
          {
            bool setModeRapi;
            var setMode = CommModeUpdated(_device, out setModeRapi);
            ops.SyncEverythingThread(_device.DataFiles, setMode, setModeRapi);
          });
    }

    /// <summary>
    /// Common launcher for device jobs. It returns true once the job is queued, and false after
    /// reporting a startup failure. A ConnectException about a reboot disconnect is rethrown
    /// instead.
    /// </summary>
    private static bool BeginThreadLocked(string msg, bool skipDetectError, bool canCancel, Action<UsbOps> TheProcess)
    {
      UsbOpsResult res;
      try
      {
        if (_device != null)
        {
          ConnectLocked();
        }
        else
        {
          CntrlStatus._Connected(false);
          // With no device, a connected Android device lacking MTP gets the MTP message instead of
          // the plain detection error.
          if (UsbDevice.NonMTPAndroidDeviceFound())
          {
            throw new MTPException(ScepterDevice.GetMTPComErrorMessage());
          }
          throw new ConnectException("Cannot detect device.");
        }
        // Only one job may run at a time; the flag is cleared in the worker's finally block.
        if (_processing)
        {
          throw new ApplicationException("Could not start process. Device already in use.");
        }
        _processing = true;
        res = new UsbOpsResult();
        // Cancelling only sets res.Canceled, which the job sees through the shared result object;
        // non-cancellable jobs pass null, so the report offers no cancel.
        var cancelAction = canCancel ? () => { res.Canceled = true; } : (Action) null;
        TaskReport.Begin(msg, cancelAction);
        ThreadPool.QueueUserWorkItem(
          x =>
            {
            try
            {
              // Each job gets a fresh UsbOps sharing res with the cancel action.
              var ops = new UsbOps(_device, res);
              TheProcess(ops);
            }
            catch (Exception ex)
            {
              // Worker failures are reported from the pool thread; the caller has already received
              // true.
              HandleErrorMessageLocked(ex, false, false);
            }
            finally
            {
              // Cleared even on failure so later jobs can start; cleanup runs only if a device is
              // still held.
              _processing = false;
              if (_device!=null)
              {
                _device.PostTaskCleanup();
              }
            }
          });
        return true;
      }
      catch (MTPException ex)
      {
        HandleErrorMessageLocked(ex, false, false);
      }
      catch (ConnectException ex)
      {
        // A reboot disconnect goes back to the caller; ResolveDevices and ResolveUsbDevicesLocked
        // match that text exactly as a connection message. Other connect errors are shown unless
        // skipDetectError is set.
        if (ex.Message.Contains("Device disconnected for reboot"))
        {
          throw ex;
        }
        if (!skipDetectError)
        {
          HandleErrorMessageLocked(ex, false, true);
        }
      }
      catch (Exception ex)
      {
        // Other failures, including the "already in use" refusal, go to the general error display.
        HandleErrorMessageLocked(ex, false);
      }
      return false;
    }
    private static bool PerformUpdateLocked(out bool firstTimeInstall)
    {
      // Starts true and stays true only when updates are supported but no installed version could
      // be read.
      firstTimeInstall = true;
      if (DC.Cfg.SupportDCSuiteUpdate())
      {
        // Target is 3.75 when the device supports suite comms and 3.80 otherwise; for example, an
        // installed 3.70 on a comms-capable device is below 3.75 and prompts.
        var latestVersion = _device.SupportsSuiteComms() ? "3.75" : "3.80";
        string msg = null;
        var productAcronym = RootConst.ACRONYM + " Suite";
        var currentDcSuiteVersion = _device.CurrentDeviceDCSuiteVersion();
        if (currentDcSuiteVersion != null)
        {
          firstTimeInstall = false;
          if (currentDcSuiteVersion.CompareTo(new Version(latestVersion)) < 0)
          {
            msg = "Device is running an outdated " 
                  + productAcronym + " version (v" + DC.VersionToStrFormat(currentDcSuiteVersion) + ")."
                  + "  Latest known version is v" + latestVersion + ".\r\n\r\nWould you like to update "
                  + "this device to " + productAcronym + " v" + latestVersion + "?";
          }
        }
        else
        {
          msg = "Could not determine device " + productAcronym + " version.  Your device may be using an outdated"
          + " version of " + productAcronym + ".\r\n\r\nWould you like to update this device to "
          + productAcronym + " v" + latestVersion + "?\r\nNOTE: This update will overwrite current"
          + " device suite apps and data files.";
        }
        // The install-error prompt is used only when the version check raised no prompt.
        if (msg == null && _device.GetDCSuiteInstError())
        {
          msg = "Detected a previous installation error.\r\n\r\nWould you like to update this device "
                + "to " + productAcronym + " v" + latestVersion + "?";
        }
        if (msg != null)
        {
          return VALBERIOMsgBox.Show(msg, productAcronym + " Version", 
                         MessageBoxButtons.YesNo, 
                         MessageBoxIcon.Exclamation, 
                         MessageBoxDefaultButton.Button1, false) == DialogResult.Yes;
        }
      }
      // Updates unsupported, no prompt needed, or the user answered No.
      return false;
    }

    public static void LogMessage(string message)
    {
      // Appends the text as is, without adding a newline, to ConsoleLog.txt in the executable
      // directory.
      File.AppendAllText(Path.Combine(Const.PC_EXE_DIR,"ConsoleLog.txt"),message);
    }

    private static bool UpdateSuiteComms()
    {
      // True when the device supports suite comms, updates are enabled, and the comms version is
      // unknown or below 3.60; for example, 3.58 needs an update and 3.60 does not.
      if (_device.SupportsSuiteComms() && DC.Cfg.SupportDCSuiteUpdate())
      {
        var currentDcSuiteCommsVersion = _device.CurrentDeviceSuiteCommunicationVersion();
        if (currentDcSuiteCommsVersion == null || currentDcSuiteCommsVersion.CompareTo(new Version("3.60")) < 0)
        {
          return true;
        }
      }
      return false;
    }
    #endregion

    #region Mode Transition Methods [Threaded under lock]
    private static void UpdateDCSuiteLocked(bool firstTimeInstall)
    {
      // Update jobs cannot be cancelled. When auto-sync is allowed, the same job rechecks the mode
      // after the update and follows it with a full sync.
      BeginThreadLocked(
        "Update " + RootConst.ACRONYM + " Suite requested.", 
        false,
        false,
        ops =>
        {
          _device.SendDCSuiteUpdateThread(ops.Res, firstTimeInstall);
          if (DC.CanAutoSync())
          {
            bool setModeRapi;
            var setMode = CommModeUpdated(_device, out setModeRapi);
            TaskReport.AddItem("Syncing " + RootConst.ACRONYM  + " Suite files...");
            ops.SyncEverythingThread(_device.DataFiles, setMode, setModeRapi);
          }
          });
    }

    private static void UpdateDCSuiteAndCommsLocked(bool firstTimeInstall)
    {
      BeginThreadLocked(
        "Update " + RootConst.ACRONYM + " Suite requested.",
        false,
        false,
        ops =>
        {
          // Suite update is sent before the comms update, within one job.
          _device.SendDCSuiteUpdateThread(ops.Res, firstTimeInstall);
          _device.SendSuiteCommunicationUpdateThread(ops.Res);
          if (DC.CanAutoSync())
          {
            bool setModeRapi;
            var setMode = CommModeUpdated(_device, out setModeRapi);
            TaskReport.AddItem("Syncing " + RootConst.ACRONYM + " Suite files...");
            ops.SyncEverythingThread(_device.DataFiles, setMode, setModeRapi);
          }
        });
    }

    private static void UpdateSuiteCommunicationLocked()
    {
      BeginThreadLocked(
        "Update Suite Communication.",
        false,
        false,
        ops =>
      {
        // Comms-only update, followed by the same optional sync.
        _device.SendSuiteCommunicationUpdateThread(ops.Res);
        if (DC.CanAutoSync())
        {
          bool setModeRapi;
          var setMode = CommModeUpdated(_device, out setModeRapi);
          TaskReport.AddItem("Syncing " + RootConst.ACRONYM + " Suite files...");
          ops.SyncEverythingThread(_device.DataFiles, setMode, setModeRapi);
        }
      });
    }

    private static void ChangeToSerialMode()
    {
      BeginThreadLocked(
        "Changing device communication to Serial Mode...",
        false, false,
        ops => ops.ChangeToSerialMode());
    }

    private static void ChangeToRapiMode()
    {
      // Reported as Legacy Mode; ChangeModes picks this when legacy is true.
      BeginThreadLocked(
        "Changing device communication to Legacy Mode...",
        false, false,
        ops => ops.ChangeToRapiMode());
    }
    #endregion

    #region Error Methods
    /// <summary>
    /// Picks one display by type: MTP (unless opted out), warning, connection info,
    /// VALBERIOException, ConnectException, then any other error; null only closes the task report.
    /// </summary>
    public static void HandleErrorMessageLocked(Exception e, bool warning = false, bool connectEx = false)
    {
      // Nothing is shown while the application is force-closing, and the buttons are left as they
      // are.
      if (DC.IsForceClosing)
      {
        return;
      }
      if (e != null)
      {
        // The task report is closed with the error text first, without its own alert, so only the
        // dialog chosen below appears.
        TaskReport.DoneNoAlert(e.Message, false);
        if (e is MTPException || e.Message.Contains("MTP"))
        {
          // The MTP warning has a checkbox; ticking it stores MTPWarningOnDeviceConnect, after
          // which MTP errors close the report without a dialog.
          if (!DC.Cfg.GetBoolValue("MTPWarningOnDeviceConnect"))
          {
            MessageForm.MessageForm.Create(e.Message, MessageBoxIcon.Warning)
              .AddCheckBox("Never show this message when device detected")
              .ShowAsync(
                result => { if (result.Checked) DC.Cfg.SetValue("MTPWarningOnDeviceConnect", true); });
          }
        }
        else if (warning)
        {
          // this path should only show this when detecting a device
          VALBERIOMsgBox.ShowWarning(e.Message);
        }
        else if (connectEx)
        {
          VALBERIOMsgBox.ShowInfo(e.Message,"Connection Info");
        }
        else if (e is Tools.VALBERIOException)
        {
          //the VALBERIOException class will handle displaying its message and stack trace
          ((Tools.VALBERIOException) e).Display();
        }
        else if (e is ConnectException)
        {
          MessageForm.MessageForm.ShowError(e.Message);
        }
        else
        {
          MessageForm.MessageForm.ShowError(e);
        }
      }
      else
      {
        TaskReport.Done(null);
      }
      // Runs for null and non-null errors alike, so the buttons become usable again after a job
      // ends or fails.
      DC.EnableButtons(true);
    }
    #endregion
  }
}
