/*
 * Runs the sync screen's device operations: fetching selected data files to the PC, replacing the
 * device suite, a full sync that reloads the suite and lookups and pushes updated lookups back,
 * and switching the link between RAPI and serial modes. Each public *Thread method disables the
 * buttons, reports progress through TaskReport and re-enables the buttons whether it succeeds or
 * fails. Between device calls the methods check the connection and call ThrowIfCanceled, which
 * reads the shared Res.Canceled flag. Helpers copy device files into local folders, and
 * SendSuiteFiles copies a folder back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Text;
using Console.Common;
using Console.Controls;
using Console.Core.Apps;
using Console.Core.Database2;
using Console.Core.Sync.SubControls;
using Console.Core.Sync.SyncOps;
using Console.Core.Sync.Tools;
using Console.Core.Sync.View;
using Console.Core.USB;
using Console.Model;

namespace Console.Core.Sync.ComPort
{
  internal class UsbOps
  {
    /// <summary>
    /// Shared with the caller. Res.Canceled is read to stop work, and a non-empty Res.Msg replaces
    /// the plain "Done." at the end of the send and sync runs.
    /// </summary>
    public UsbOpsResult Res;
    private UsbDevice _device;
    private System.Action ThrowIfCanceled;
    /// <summary>
    /// Both flags are fixed from the device's suite version when the object is built. They gate the
    /// copying of lookup files and of the device-info and data-file XML.
    /// </summary>
    private bool _supportsLookup;
    private bool _supportsNewXML;

    public UsbOps(UsbDevice device, UsbOpsResult res)
    {
      try
      {
        _device = device;
        System.Version v = _device.CurrentDeviceDCSuiteVersion();
        _supportsLookup = VersionSupportsLookup(v);
        _supportsNewXML = VersionSupportsNewXML(v);
        Res = res;
        // Cancellation surfaces as a VALBERIOException, so callers' VALBERIOException handlers
        // report it. Any catch-all around a step will also swallow it unless that handler checks
        // again.
        ThrowIfCanceled = () =>
        {
          if (Res.Canceled)
          {
            throw new VALBERIOException("Canceled.");
          }
        };
      }
      catch (ConnectException e)
      {
        throw e;
      }

    }


    /// <summary>
    /// Copies each selected device data file into the fetch storage folder, then converts it
    /// through FetchMethods into the save folder and marks it SavedOnPC on success. Every file in a
    /// run shares one timestamp, one counter passed by ref and one Excel handler, which finally
    /// disposes. A ConnectException ends the whole run. A failed copy is only recorded on that
    /// file, and the loop moves on.
    /// </summary>
    public void FetchThread(DCDataFileList dfList, List<object> parameters, bool changeComm, bool setRapi)
    {
      DC.EnableButtons(false);
      ExcelHandler2 savexlHandler = null;
      try
      {
        
        string sLocalDir = Const.FETCH_STORAGE_DIR;
        string subDirName = null;
        // parameters[0] is the default save folder, [1] overrides the apps' predefined save paths,
        // [2] decides whether the device copy is removed after saving, and [3] true overwrites
        // existing files without asking. A backslash is appended to a non-empty folder, e.g.
        // "Run1" becomes "Run1\".
        if ( parameters[0] != null )
        {
          subDirName = (string)parameters[0];

          if ( subDirName != string.Empty )
          {
            subDirName += "\\";
          }

        }

        // delete is passed on to the save step. warn, when true, removes the device copy after a
        // successful save. xls is the inverse of parameters[3].
        bool delete = (bool)parameters[1];
        bool warn = (bool)parameters[2];
        bool xls = !((bool)parameters[3]);

        // Read once, so every file saved in this run is given the same date and time value.
        DateTime dateTimeNow = DateTime.Now;

        // Passed by ref, so any change the save step makes carries over to the next file.
        int numFilesExportedWithDate = 1;
        UsbDCDataFile dataFile = null;
        StringBuilder report = new StringBuilder();
        for (int i = 0; i < dfList.Count; ++i)
        {
          dataFile = dfList[i];
          if ( dataFile.Selected )
          {
            // After cancellation the loop still visits the remaining selected files, but it only
            // marks each one "Canceled." so that it appears in the report.
            if ( !Res.Canceled )
            {
              CopyFromDevice(dataFile, dataFile.FullPathAndFileName, sLocalDir + dataFile.FileName);

              // CopyFromDevice sets InPCStorage only when the copy succeeded. Otherwise it has
              // left a message, and the file is only reported.
              if ( dataFile.State == UsbDataFileState.InPCStorage )
              {
                string reason = null;
                if ( dataFile.App != null )
                {
                  if ( SyncOps.FetchMethods.SaveDataFileAsFileType(sLocalDir, subDirName, dataFile, ref savexlHandler, delete, xls, dateTimeNow, dfList.SerialNum, ref numFilesExportedWithDate, ref reason) == SvrTaskResult.SUCCESS )
                  {
                    dataFile.State = UsbDataFileState.SavedOnPC;
                  }

                  // A reason from the save step replaces any earlier message. The outcome of the
                  // device delete is then appended to it.
                  if ( reason != null )
                  {
                    dataFile.Message = reason;
                  }

                  if ( warn && dataFile.State == UsbDataFileState.SavedOnPC )
                  {
                    try
                    {
                      if ( _device.DeleteFile(dataFile.FullPathAndFileName) )
                      {
                        dataFile.Deleted = true;
                        dataFile.AppendMessage("Deleted on device.");
                      }
                      else
                      {
                        dataFile.AppendMessage("Could not delete data file.");
                      }
                    }
                    catch
                    {
                      dataFile.AppendMessage("Failed to delete data file.");
                    }
                  }
                }
                else
                {
                  // App stays null when GetDataFilePaths found no suite app whose name matches the
                  // file's AssociatedApp.
                  dataFile.AppendMessage("Failed to associate file with an existing DC Suite app on device.");
                }
              }
            }
            else
            {
              dataFile.Message = "Canceled.";
            }

            if ( !string.IsNullOrEmpty(dataFile.Message) )
            {
              // The builder is reused across files, so it is emptied before each report line.
              report.Length = 0;
              report.Append(dataFile.FriendlyName)
                    .Append(" -> ")
                    .Append(dataFile.Message);
              TaskReport.AddItem(report.ToString());
            }
          }
        }

        // The mode switch runs only after every file has been processed, as the last device step
        // of the run.
        if ( changeComm )
        {
          if ( setRapi )
          {
            _device.SwitchToRapiThread(true);
          }
          else
          {
            _device.SwitchToSerialThread(true);
          }
        }
        CntrlFetchView._DisplayFetchReport();
        TaskReport.Done("Done.");
      }
      catch (ConnectException e)
      {
        // A lost connection ends the run with its message. Files handled earlier keep the states
        // they already reached.
        TaskReport.DoneAppend(e.Message);
      }
      catch (Exception ex)
      {
        TaskReport.DoneAppend("Error fetching: " + ex.Message);
      }
      finally
      {
        DC.EnableButtons(true);
        if ( savexlHandler != null )
        {
          savexlHandler.Dispose();
        }
        savexlHandler = null;
      }

    }

    /// <summary>
    /// Any error is reported as "Failed". The buttons are re-enabled after the try in either case.
    /// </summary>
    public void ChangeToRapiMode()
    {
      try
      {
        DC.EnableButtons(false);
        _device.SwitchToRapiThread(false);
        TaskReport.DoneAppend("Done.");
      }
      catch
      {
        TaskReport.DoneAppend("Failed");
      }

      DC.EnableButtons(true);
    }
    /// <summary>
    /// Mirrors ChangeToRapiMode for the serial link.
    /// </summary>
    public void ChangeToSerialMode()
    {
      try
      {
        DC.EnableButtons(false);
        _device.SwitchToSerialThread(false);
        TaskReport.DoneAppend("Done.");
      }
      catch
      {
        TaskReport.DoneAppend("Failed.");
      }

      DC.EnableButtons(true);
    }

    /// <summary>
    /// Replaces the device suite with the app storage folder's files. First it asks to close the
    /// running suite on RAPI, COM-port and TDX20 devices. It then deletes every .db data file in
    /// the database path and every .db lookup file in the app data path, and finally sends the
    /// folder. A delete that fails throws into the general catch, so nothing is sent after a
    /// partial cleanup. Connection and cancel checks follow each device call, so a long delete loop
    /// stops promptly.
    /// </summary>
    public void SendSuiteToDeviceThread(bool changeComm, bool setRapi)
    {
      try
      {
        DC.EnableButtons(false);
        if ( _device == null || !_device.IsConnected() )
        {
          throw new ConnectException("Device was disconnected!");
        }

        ThrowIfCanceled();

        // The device kind is matched by a substring of the runtime type's full name, so any class
        // whose name contains one of these strings takes this path.
        if ( _device.GetType().FullName.Contains("RapiDevice") ||
             _device.GetType().FullName.Contains("ComPortDevice") ||
             _device.GetType().FullName.Contains("TDX20Device") )
        {
          TaskReport.AddItem("Closing " + Model.RootConst.ACRONYM + "Suite...");
          _device.HandleDCSuiteRunningOnDevice("Close " + Model.RootConst.ACRONYM + " Suite on the connected device to allow changes.",
                                                       "Send Suite to Device",
                                                       null);
        }


        if ( _device == null || !_device.IsConnected() )
        {
          throw new ConnectException("Device was disconnected!");
        }

        ThrowIfCanceled();

        TaskReport.AddItem("Removing data files...");
        // The data files are removed from the device here without being copied to the PC first.
        List<string> devDatafiles = _device.GetFilesFromDevice(_device.DatabasePath, ".db", ThrowIfCanceled);
        if ( _device == null || !_device.IsConnected() )
        {
          throw new ConnectException("Device was disconnected!");
        }

        ThrowIfCanceled();

        foreach ( string s in devDatafiles )
        {
          if ( !_device.DeleteFile(s) )
          {
            throw new ApplicationException("Could not delete data files.  Please retry.");
          }
          if ( _device == null || !_device.IsConnected() )
          {
            throw new ConnectException("Device was disconnected!");
          }

          ThrowIfCanceled();
        }

        if ( _device == null || !_device.IsConnected() )
        {
          throw new ConnectException("Device was disconnected!");
        }

        ThrowIfCanceled();

        TaskReport.AddItem("Removing lookup files...");
        // The lookup .db files live in the app data path, beside the suite files that are about to
        // replace them.
        List<string> lkpFiles = _device.GetFilesFromDevice(_device.AppDataPath, ".db", ThrowIfCanceled);
        if ( _device == null || !_device.IsConnected() )
        {
          throw new ConnectException("Device was disconnected!");
        }

        ThrowIfCanceled();


        foreach ( string s in lkpFiles )
        {
          if ( !_device.DeleteFile(s) )
          {
            throw new ApplicationException("Could not delete lookup files.  Please retry.");
          }

          if ( _device == null || !_device.IsConnected() )
          {
            throw new ConnectException("Device was disconnected!");
          }

          ThrowIfCanceled();
        }


        if ( _device == null || !_device.IsConnected() )
        {
          throw new ConnectException("Device was disconnected!");
        }

        ThrowIfCanceled();

        SendSuiteFiles(Const.APP_STORAGE_DIR);

        if ( changeComm )
        {
          if ( setRapi )
          {
            _device.SwitchToRapiThread(true);
          }
          else
          {
            _device.SwitchToSerialThread(true);
          }
        }

        // A non-empty Res.Msg is both reported without an alert and shown in a warning box.
        // Otherwise the report simply ends with "Done.".
        if ( !string.IsNullOrEmpty(Res.Msg) )
        {
          TaskReport.DoneNoAlert(Res.Msg,
                                 false);
          VALBERIOMsgBox.ShowWarning(Res.Msg,
                                        "Send Suite Status",
                                        false);
        }
        else
        {
          TaskReport.DoneAppend("Done.");
        }
        DC.EnableButtons(true);
      }
      catch (ConnectException ex)
      {
        TaskReport.DoneAppend(ex.Message);
        DC.EnableButtons(true);
      }
      catch (VALBERIOException ex)
      {
        TaskReport.DoneAppend(ex.Message);
        DC.EnableButtons(true);
      }
      catch ( Exception ex )
      {
        TaskReport.DoneAppend(ex.Message);
        DC.EnableButtons(true);
      }

    }

    public void FreshInstallDCSuiteThread()
    {
    }

    /// <summary>
    /// Full sync through the sync storage folder. It loads the suite and its lookup files, copies
    /// the device-info and data-file XML, and rebuilds dfList from the device's data files. When
    /// all lookups were copied and at least one was updated from its source, it sends the whole
    /// folder back as the suite. The files LoadSuite copied, including the suite XML, are therefore
    /// what is sent.
    /// </summary>
    public void SyncEverythingThread(DCDataFileList dfList, bool changeComm, bool setRapi)
    {
      try
      {
        DC.EnableButtons(false);

        string localDir = Const.SYNC_STORAGE_DIR;

        if ( _device == null || !_device.IsConnected() )
        {
          throw new ConnectException("Device was disconnected!");
        }

        ThrowIfCanceled();
        bool allLookupFilesLoaded;
        DCSuiteXML dc = LoadSuite(localDir, out allLookupFilesLoaded);
        if ( _device == null || !_device.IsConnected() )
        {
          throw new ConnectException("Device was disconnected!");
        }

        ThrowIfCanceled();
        // Both XML copies are skipped silently when the device's version or files lack them, and
        // the loaders below then find no file.
        CopyDeviceInfoXMLTo(localDir);
        if ( _device == null || !_device.IsConnected() )
        {
          throw new ConnectException("Device was disconnected!");
        }

        ThrowIfCanceled();
        CopyDeviceDataFileXMLTo(localDir);

        if ( _device == null || !_device.IsConnected() )
        {
          throw new ConnectException("Device was disconnected!");
        }

        ThrowIfCanceled();



        DeviceInfoXML deviceInfo = Model.DeviceInfoXML.LoadFromPath(localDir);
        // The serial number comes from the device-info XML when LoadFromPath returned an object,
        // and otherwise from the suite XML's SerialNum_Obsolete.
        dfList.SerialNum = deviceInfo != null ? deviceInfo.SerialNum : dc.SerialNum_Obsolete;
        if ( _device == null || !_device.IsConnected() )
        {
          throw new ConnectException("Device was disconnected!");
        }

        ThrowIfCanceled();
        DataFileXML dataFileReader = Model.DataFileXML.LoadFromPath(localDir);
        // This clears dfList and fills it again, replacing the items it held before.
        GetDataFilePaths(dfList, dc, dataFileReader);

        List<AppInfo> availSuiteApps = dc.Apps;

        // The && short-circuits, so lookups are re-imported only when every listed lookup file was
        // copied from the device.
        if ( allLookupFilesLoaded && SyncLookupFiles(localDir, availSuiteApps) )
        {
          SendSuiteFiles(localDir);



        }

        if ( _device == null || !_device.IsConnected() )
        {
          throw new ConnectException("Device was disconnected!");
        }

        ThrowIfCanceled();
        if ( changeComm )
        {
          if ( setRapi )
          {
            _device.SwitchToRapiThread(true);
          }
          else
          {
            _device.SwitchToSerialThread(true);
          }
        }

        if ( !string.IsNullOrEmpty(Res.Msg) )
        {
          TaskReport.Done(Res.Msg);
        }
        else
        {
          TaskReport.DoneAppend("Done.");
        }
        CntrlFetchView._RefreshDataFileDisplay();
        DC.EnableButtons(true);
      }
      catch ( ConnectException ex )
      {
        TaskReport.DoneAppend(ex.Message);
        DC.EnableButtons(true);
      }
      catch ( VALBERIOException ex )
      {
        TaskReport.DoneAppend(ex.Message);
        DC.EnableButtons(true);
      }
      catch (Exception ex)
      {
        TaskReport.DoneAppend(ex.Message);
        DC.EnableButtons(true);
      }
    }

    /// <summary>
    /// Copies the suite XML and its lookup files into the app storage folder, which is cleared
    /// first, and then calls the selector's _SetDeviceXML.
    /// </summary>
    public void LoadSuiteThread(bool changeComm, bool setRapi)
    {
      try
      {
        DC.EnableButtons(false);

        if ( _device == null || !_device.IsConnected() )
        {
          throw new ConnectException("Device was disconnected!");
        }

        ThrowIfCanceled();
        bool allLookupFilesLoaded;
        LoadSuite(Const.APP_STORAGE_DIR,
                  out allLookupFilesLoaded);

        CntrlSelector._SetDeviceXML();
        if ( changeComm )
        {
          if ( setRapi )
          {
            _device.SwitchToRapiThread(true);
          }
          else
          {
            _device.SwitchToSerialThread(true);
          }
        }

        TaskReport.Done("Done.");
        DC.EnableButtons(true);
      }
      catch (ConnectException ex)
      {
        TaskReport.DoneAppend(ex.Message);
        DC.EnableButtons(true);
      }
      catch (VALBERIOException ex)
      {
        TaskReport.DoneAppend(ex.Message);
        DC.EnableButtons(true);
      }
      catch (Exception ex)
      {
        TaskReport.DoneAppend(ex.Message);
        DC.EnableButtons(true);
      }
    }

    /// <summary>
    /// A file missing on the device raises VALBERIOException, which the XML copiers below treat as
    /// not present. A lost link raises ConnectException.
    /// </summary>
    private void CopyRemoteAppFileTo(string name,
                                     string dir)
    {
      if ( _device == null || !_device.IsConnected() )
      {
        throw new ConnectException("Device was disconnected!");
      }

      // The file is read from the device's app data folder and written under the same name into
      // dir.
      string path = Path.Combine(_device.AppDataPath,
                                 name);
      if ( !_device.FileExists(path) )
      {
        throw new VALBERIOException("Cannot find file " + name + " for transfer.");
      }

      if ( _device == null || !_device.IsConnected() )
      {
        throw new ConnectException("Device was disconnected!");
      }

      _device.CopyFromDevice2(path,
                              Path.Combine(dir,
                                           name));
    }

    private void CopyDeviceDataFileXMLTo(string dir)
    {
      // A device whose suite version is below 3.6 gets no copy, so the local folder holds no such
      // file.
      if ( _supportsNewXML )
      {
        try
        {
          CopyRemoteAppFileTo("valberioDF.xml",
                              dir);
        }
          //ignore error when file does not exist, but throw if device is simply disconnected.
        catch (VALBERIOException)
        {
        }
        catch (ConnectException e)
        {
          throw e;
        }
      }
    }
    private void CopyDeviceInfoXMLTo(string dir)
    {
      if ( _supportsNewXML )
      {
        try
        {
          CopyRemoteAppFileTo("valberioDI.xml",
                              dir);
        }
          //ignore error when file does not exist, but throw if device is simply disconnected.
        catch (VALBERIOException)
        {
        }
        catch (ConnectException)
        {
          throw new ConnectException("Device was disconnected!");
        }
      }
    }

    /// <summary>
    /// Copies each app's lookup files into dir. It returns true only when at least one file was
    /// listed and every copy worked, and it returns false on unsupported versions. The local named
    /// success is set by a failed copy: with three lookups and one in use, atleastOne and success
    /// are both true, so the result is false. Each failure is reported, and the loop continues.
    /// </summary>
    private bool CopyDeviceLookupFilesTo(List<AppInfo> apps,
                                         string dir)
    {
      if ( !_supportsLookup )
      {
        return false;
      }

      bool success = false;
      bool atleastOne = false;
      foreach ( AppInfo a in apps )
      {
        if ( _device == null || !_device.IsConnected() )
        {
          throw new ConnectException("Device was disconnected!");
        }

        // These checks sit outside the try, so a cancel or a lost link is not caught by the
        // catch-all below.
        ThrowIfCanceled();
        foreach ( LookupFileEx lkp in a.LookupFiles )
        {
          if ( _device == null || !_device.IsConnected() )
          {
            throw new ConnectException("Device was disconnected!");
          }

          ThrowIfCanceled();
          try
          {
            // Set before the copy, so a listed file counts even when its copy fails.
            atleastOne = true;
            CopyRemoteAppFileTo(lkp.RealFileName,
                                dir);
          }
          catch (ConnectException)
          {
            throw new ConnectException("Device was disconnected!");
          }
            catch
            {
              success = true;
              string file;
              // The report name prefers the update file name, then the original name, then the
              // real name on the device.
              if ( !string.IsNullOrEmpty(lkp.UpdateFileName) )
              {
                file = lkp.UpdateFileName;
              }
              else if ( !string.IsNullOrEmpty(lkp.OrigFileName) )
              {
                file = lkp.OrigFileName;
              }
              else
              {
                file = lkp.RealFileName;
              }

              TaskReport.AddItem("Lookup file '" +
                                 file +
                                 "' is in use on device. Please exit '" +
                                 a.FriendlyName +
                                 "' and retry.");
              continue;
            }
          }
      }

      return atleastOne && !success;
    }

    /// <summary>
    /// Clears localDir, copies and parses the suite XML, then copies each app's lookup files beside
    /// it. allLookupFilesLoaded carries CopyDeviceLookupFilesTo's result. Clearing the folder first
    /// keeps an earlier run's files out of a later SendSuiteFiles on the same folder.
    /// </summary>
    private DCSuiteXML LoadSuite(string localDir,
                                 out bool allLookupFilesLoaded)
    {
      if ( _device == null || !_device.IsConnected() )
      {
        throw new ConnectException("Device was disconnected!");
      }

      ThrowIfCanceled();
      FileHelp.ClearDirFiles(localDir);

      //load suite xml
      try
      {
        CopyRemoteAppFileTo("VALBERIO_App.xml",
                            localDir);
      }
      catch (ConnectException)
      {
        throw new ConnectException("Device was disconnected!");
      }
        catch
        {
          // Any other failure, such as the file being missing, becomes a warning that the suite
          // may not be installed.
          throw new VALBERIOException(VALBERIOException.Code.WARNING,
                                         "Could not retrieve device suite.  Verify that DC Suite is installed on the device.",
                                         "Missing File");
        }

      DCSuiteXML dc = DCSuiteXML.LoadFromPath(localDir);
      if ( _device == null || !_device.IsConnected() )
      {
        throw new ConnectException("Device was disconnected!");
      }

      ThrowIfCanceled();
      allLookupFilesLoaded = CopyDeviceLookupFilesTo(dc.Apps,
                                                     localDir);
      return dc;
    }

    /// <summary>
    /// Re-imports, through LookupFileSync into targetDir, each lookup that has both an update path
    /// and an update file name. It returns true if any import returned null, which counts as "File
    /// updated."; a non-null result is reported as the outcome text. One Excel handler is shared
    /// across all imports and disposed at the end.
    /// </summary>
    private bool SyncLookupFiles(string targetDir,
                                 List<AppInfo> apps)
    {
      ExcelHandler2 xlHandler = null;
      try
      {
        bool somethingChanged = false;
        foreach ( AppInfo a in apps )
        {
          if ( _device == null || !_device.IsConnected() )
          {
            throw new ConnectException("Device was disconnected!");
          }

          ThrowIfCanceled();
          foreach ( LookupFileEx lkp in a.LookupFiles )
          {
            if ( _device == null || !_device.IsConnected() )
            {
              throw new ConnectException("Device was disconnected!");
            }

            ThrowIfCanceled();


            try
            {
              if ( !string.IsNullOrEmpty(lkp.UpdatePath) && !string.IsNullOrEmpty(lkp.UpdateFileName) )
              {
                TaskReport.AddItem("Updating " + lkp.UpdateFileName + "...");
                lkp.Parent = a;
                LookupFileSync lkpSync = new LookupFileSync();
                string result = lkpSync.Import(lkp,
                                               targetDir,
                                               ref xlHandler,
                                               false,
                                               ThrowIfCanceled)
                           ;
                if ( result == null )
                {
                  result = "File updated.";
                  somethingChanged = true;
                }
                
                TaskReport.AddItem(result);
              }
            }
            catch (Exception ex)
            {
              // An error on one lookup is logged and the next lookup is tried. The link and the
              // cancel flag are checked first, because a cancellation thrown inside Import would
              // otherwise be swallowed here.
              if ( _device == null || !_device.IsConnected() )
              {
                throw new ConnectException("Device was disconnected!");
              }

              ThrowIfCanceled();

              TaskReport.AddItem(ex.Message);

              continue;
            }

          }
        }
        return somethingChanged;
      }
      finally
      {
        if ( xlHandler != null )
        {
          xlHandler.Dispose();
        }
      }
    }

    /// <summary>
    /// Rebuilds dataFiles from the .db files in the device's database path and pairs each file with
    /// its suite app by AssociatedApp. A file that the data-file XML lists with zero rows is left
    /// out. Files the XML does not list are kept, and so is every file when no XML was loaded.
    /// </summary>
    private void GetDataFilePaths( DCDataFileList dataFiles,
                                   DCSuiteXML dc,
                                   DataFileXML dfs )
    {
      dataFiles.List.Clear();

      List<string> devDF = _device.GetFilesFromDevice( _device.DatabasePath, ".db", ThrowIfCanceled );
      if ( _device == null || !_device.IsConnected() )
      {
        throw new ConnectException( "Device was disconnected!" );
      }

      ThrowIfCanceled();

      foreach ( string s in devDF )
      {
        if ( dfs != null )
        {
          DataFile df = dfs.getFile( s );
          if ( df != null )
          {
            if ( df.Rows > 0 )
            {
              dataFiles.Add( s, UsbDataFileState.OnDevice );
            }
          }
          else
          {
            dataFiles.Add( s, UsbDataFileState.OnDevice );
          }

        }
        else
        {
          dataFiles.Add( s, UsbDataFileState.OnDevice );
        }
      }//df data file loop

      if ( dataFiles.Count < 1 )
      {
        return;
      }

      // OrderBy is stable, so the second sort makes AssociatedApp the main key and keeps
      // DefaultFriendlyName order within each app. The list gets its own copy, so removing matched
      // items from ddf does not shrink it, while the items themselves are shared and get their App
      // set.
      List<UsbDCDataFile> ddf = dataFiles.List.OrderBy( x =>  x.DefaultFriendlyName ).OrderBy( x => x.AssociatedApp ).ToList();
      dataFiles.List = ddf.ToList();

      //match up the data files from the device with app info.
      foreach ( AppInfo appInfo in dc.Apps )
      {
        //sorted capture fields...
        var fields = appInfo.GetSortedCaptureFields();

        string cleanDataFileName = appInfo.DataFileName.Trim();

        // The loop walks backwards so RemoveAt does not skip an item. Removal means each file is
        // matched only to the first app with its name, and a later app with the same name cannot
        // overwrite it.
        for ( int i = ddf.Count - 1; i >= 0; i-- )
        {
          var item = ddf[i];
          if ( item.AssociatedApp == appInfo.AppName )
          {
            // A blank app data-file name keeps the file's existing friendly name.
            if ( cleanDataFileName != "" )
            {
              item.FriendlyName = cleanDataFileName;
            }
            item.App = appInfo;
            item.SortedCaptureFields = fields;
            ddf.RemoveAt( i );
          }
        }

      }//app info loop
    }

    /// <summary>
    /// Replaces the local copy and marks the file InPCStorage on success. A ConnectException
    /// propagates and ends the fetch. INVALID_HANDLE produces an in-use message, and any other
    /// error's text becomes the message. On each of these failures the state stays as it was, so
    /// FetchThread skips the save.
    /// </summary>
    private void CopyFromDevice( UsbDCDataFile dataFile,
                                 string remoteFile,
                                 string localFile )
    {
      Exception p = null;
      try
      {
        // Deleted first, so no earlier copy is left at localFile if this copy fails.
        if ( File.Exists( localFile ) )
        {
          File.Delete( localFile );
        }

        if ( _device == null || !_device.IsConnected() )
        {
          throw new ConnectException( "Device was disconnected!" );
        }

        _device.CopyFileFromDevice( remoteFile, localFile, true );
        dataFile.State = UsbDataFileState.InPCStorage;
        return;
      }
      catch ( ConnectException ex )
      {
        throw ex;
      }
      catch ( VALBERIOException ex )
      {
        if ( ex.VALBERIOCode == VALBERIOException.Code.INVALID_HANDLE )
        {
          // The wording uses the app name when it is known, then the suite XML case, then the
          // plain file name.
          if ( dataFile.AssociatedApp != "" )
          {
            dataFile.Message = "File in use. Exit '" + dataFile.AssociatedApp + "' application.";
          }
          else if ( Path.GetFileName( remoteFile ) == "VALBERIO_App.xml" )
          {
            dataFile.Message = "Error opening device App Suite. Suite file is in use or does not exist.";
          }
          else
          {
            dataFile.Message = "Error opening file " + dataFile.FileName + ". File is in use or does not exist.";
          }

          return;
        }
        else
        {
          p = ex;
        }
      }
      catch ( Exception ex )
      {
        p = ex;
      }


      if ( p != null )
      {
        dataFile.Message = p.Message;
      }
    }

    /// <summary>
    /// Copies the top-level files of sourceDir into the device's app data folder, and fails with a
    /// warning if that folder is missing. .suite files are deleted locally and never sent. XML
    /// files are held back and copied after all the others, so a send cut off partway leaves the
    /// device's existing XML files untouched.
    /// </summary>
    private void SendSuiteFiles(string sourceDir)
    {
      string appDir = _device.AppDataPath;
      if ( !_device.FolderExists( appDir ) )
      {
        throw new VALBERIOException( VALBERIOException.Code.WARNING,
                                        "Device app data path does not exist.  Verify that DC Suite is installed on the connected device.",
                                        "Missing folder" );
      }

      //Get files in this directory
      //Can't send folders on a serial connection...
      string[] sourceFiles = Directory.GetFiles( sourceDir );
      if ( _device == null || !_device.IsConnected() )
      {
        throw new ConnectException( "Device was disconnected!" );
      }

      ThrowIfCanceled();



      TaskReport.AddItem( "Sending suite files to device..." );


      if ( _device == null || !_device.IsConnected() )
      {
        throw new ConnectException( "Device was disconnected!" );
      }

      ThrowIfCanceled();

      //Dont send xml files.  Need to do last.

      List<string> xmlPaths = new List<string>();


      foreach ( string s in sourceFiles )
      {
        var ext = Path.GetExtension(s);
        if (string.Equals(".suite", ext, StringComparison.OrdinalIgnoreCase))
        {
          File.Delete(s);
          continue;
        }
        // Resets attributes such as read-only on the local file before it is copied.
        File.SetAttributes( s, FileAttributes.Normal );
        //skip xml files.  Do them last.

        if (string.Equals(".xml", ext, StringComparison.OrdinalIgnoreCase))
        {
          xmlPaths.Add( s );
          continue;
        }

        _device.CopyFileToDevice( s, Path.Combine( appDir, Path.GetFileName( s ) ) );
          if ( _device == null || !_device.IsConnected() )
          {
            throw new ConnectException( "Device was disconnected!" );
          }

          ThrowIfCanceled();
      }//for


      foreach ( string s in xmlPaths )
      {

        _device.CopyFileToDevice( s, Path.Combine( appDir, Path.GetFileName( s ) ) );
          if ( _device == null || !_device.IsConnected() )
          {
            throw new ConnectException( "Device was disconnected!" );
          }

          ThrowIfCanceled();
      }//foreach

      TaskReport.AddItem( "Device suite updated." );

    }

    /// <summary>
    /// Compares as Version, not as text. 1.9 is below 1.15 because minor 9 is less than 15, while
    /// 1.15.2 passes. A null version turns the feature off.
    /// </summary>
    private static bool VersionSupportsLookup(System.Version v)
    {
      return (v != null) && (v.CompareTo(new System.Version("1.15")) >= 0);
    }
    /// <summary>
    /// Same rule with 3.6: 3.10 qualifies and 3.5 does not.
    /// </summary>
    private static bool VersionSupportsNewXML(System.Version v)
    {
      return (v != null) && (v.CompareTo(new System.Version("3.6")) >= 0);
    }
  }
}
