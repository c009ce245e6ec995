/*
 * Handles one lookup-file update request on an open device connection. It finds the requested file
 * in the client's suite XML, imports it into a Lookup subfolder with LookupFileSync, and then
 * exchanges results with the device in a fixed order: task result, updated file, task result
 * again, then the rewritten suite XML. Each later step runs only if the previous send succeeded
 * and the result is UpdatedLatest. Import failures are reported through the callback and stored on
 * the task. Stream exceptions propagate to DeviceListener's session catch.
 */
using Console.Core.Database2;
using Console.Core.Dashboard.Network;
using Console.Core.Sync.SyncOps;
using Console.Model;
using System;
using System.Net.Sockets;

namespace Console.Core.Sync.Network
{
    class LookupFileProcessor // Mirrors SyncOps.LookupFileSync
    {
        private readonly DCSuiteXML _dc;
        private readonly NetworkStream _stream;
        /// <summary>
        /// Called with a null file name when only a message is reported, and a null message when
        /// only the file name is set.
        /// </summary>
        private readonly Action<string, string> SetFileNameAndMessage;
        private readonly string _sourceDir;
        private readonly string _xmlFilePath;
        private LookupFileSync _lookupSync;
        private string _debugt1;
        private string _debugt2;

        //-----------------------------------------------
        //
        // Public
        //
        //-----------------------------------------------

        public LookupFileProcessor(Action<string, string> setFileNameAndMessage, DCSuiteXML dc, NetworkStream stream, string sourceDir)
        {
            SetFileNameAndMessage = setFileNameAndMessage;
            _dc = dc;
            _stream = stream;

            // sourceDir must already end in a backslash because paths are built by concatenation;
            // DeviceListener passes the client directory plus one.
            _sourceDir = sourceDir + "Lookup\\";
            // CreateDirectory does not fail if the folder exists, so a second processor on the
            // same directory is harmless.
            System.IO.Directory.CreateDirectory(_sourceDir);

            // Same file DeviceListener saved the client's suite XML to; ModifyUpdateDate saves
            // into its directory and the last step sends it back.
            _xmlFilePath = sourceDir + "VALBERIO_App.xml";

            _lookupSync = new LookupFileSync();
        }

        public void Run(ServerTask task, ref ExcelHandler2 excel)
        {
            // The task message carries the requested file's real name.
            string realFileName = task.Message;
            LookupFileEx lookupFile = GetLookupFile(realFileName);
            // An unknown name is reported and the method returns without replying to the device.
            if (lookupFile == null)
            {
                SetFileNameAndMessage("Unknown", "Lookup file: Could not find lookup file associated with file '" + realFileName + "'."); // Should not happen within the APP since to get the lookup file it calls for, it means one exists
                return;
            }
            _debugt1 = lookupFile.UpdateDate;

            SetFileNameAndMessage(lookupFile.OrigFileName, null);

            // From here on in its "Import" code, but server version includes some client communication in its own try/catch...

            try
            {
                // A null return means the import succeeded.
                string error = _lookupSync.Import(lookupFile, _sourceDir, ref excel, false, null);
                if (error == null)
                {
                    task.SetResult(SvrTaskResult.UpdatedLatest);
                }
                else
                {
                    SetFileNameAndMessage(null, "Lookup file: " + error);
                    task.SetResult(SvrTaskResult.UpdatedError);
                    task.Message = error;
                }
            }
            catch (ExcelException ex)
            {
                // Workbook errors get their own result. Other exceptions set only the message and
                // keep the task's existing result, which the send below still delivers.
                task.SetResult(SvrTaskResult.MatchedButInvalidCriteria);
                SetFileNameAndMessage(null, ex.Message);
                task.Message = ex.Message;
            }
            catch (Exception ex)
            {
                SetFileNameAndMessage(null, ex.Message);
                task.Message = ex.Message;
            }

            // start of server/client stuff

            try
            {
                // The first reply tells the device the outcome; a failed send is reported locally
                // according to the result and stops further exchange.
                if (!StreamHelp.SendObj<ServerTask>(_stream, task, DeviceListener.BUFFER_SIZE, true))		// Up to client to determine if a newer version exists on the server
                {
                    if (task.HasResult(SvrTaskResult.UpdatedLatest))
                        SetFileNameAndMessage(null, "Lookup file: Could not report update completion to device.");

                    if (task.HasResult(SvrTaskResult.UpdatedError))
                        SetFileNameAndMessage(null, "Lookup file: Could not report '" + task.Message + "' to device.");

                    return;
                }
            }
            catch { throw; }

            // Only a successful import is followed by the file itself.
            if (!task.HasResult(SvrTaskResult.UpdatedLatest))
                return;

            // We can include this information into the xml (i.e. a hash string), but I don't know how "secure" that is... so just send this afterwards
            try
            {
                // The file is read from the Lookup subfolder under its real name.
                if (!StreamHelp.SendFile(_stream, _sourceDir + lookupFile.RealFileName, DeviceListener.BUFFER_SIZE))
                {
                    SetFileNameAndMessage(null, "Lookup file: Could not send update to device.");
                    return;
                }
            }
            catch { throw; }

            // Modify APP's suite XML with the new date created
            if (!ModifyUpdateDate(lookupFile))
            {
                SetFileNameAndMessage(null, "Lookup file: Updated, but could not modify suite XML with the new update time.");
                // The result is changed before the second send so the device learns that the suite
                // XML could not be saved.
                task.SetResult(SvrTaskResult.UpdatedButDateError);
                task.Message = "Lookup file: Updated, but server could not modify the suite XML to set the new update date/time.";
            }

            // Send the update date.
            try
            {
                // The task is sent a second time, now carrying any date-error result.
                if (!StreamHelp.SendObj<ServerTask>(_stream, task, DeviceListener.BUFFER_SIZE, true))
                {
                    SetFileNameAndMessage(null, "Lookup file: Updated, but could not report lookup update date/time modification to device.");
                    return;
                }
            }
            catch { throw; }

            if (!task.HasResult(SvrTaskResult.UpdatedLatest))
                return;

            try
            {
                // Sends the suite XML that ModifyUpdateDate just saved, so the device receives the
                // lookup file's current update date.
                if (!StreamHelp.SendFile(_stream, _xmlFilePath, DeviceListener.BUFFER_SIZE))
                {
                    SetFileNameAndMessage(null, "Lookup file: Updated, but could not send modified suite XML, with new update time, to device.");
                    return;
                }
            }
            catch { throw; }

            SetFileNameAndMessage(null, "Lookup file: Update complete.");
        }

        //-----------------------------------------------
        //
        // Private
        //
        //-----------------------------------------------

        private bool ModifyUpdateDate(LookupFileEx lookupFile)
        {
            try
            {
                _debugt2 = lookupFile.UpdateDate;
                System.Console.WriteLine("[" + _debugt1 + "] [" + _debugt2 + "]");
                // Saves the whole client suite. lookupFile is one of _dc's own entries, found by
                // GetLookupFile, so changes made to it are included. Any exception becomes false.
                _dc.SaveToPath(System.IO.Path.GetDirectoryName(_xmlFilePath));
                return true;
            }
            catch
            {
                return false;
            }
        }

        private LookupFileEx GetLookupFile(string realFileName)
        {
            // Search each app in this suite for the realFileName
            foreach (AppInfo ai in _dc.Apps)
            {
                foreach (LookupFileEx lf in ai.LookupFiles)
                {
                    // Exact, case-sensitive match; the first match across all apps wins.
                    if (lf.RealFileName == realFileName)
                    {
                        lf.Parent = ai; // In this instance, the suite XML is the client's, not the APP's
                        return lf;
                    }
                }
            }
            // Null makes Run report the file as unknown.
            return null;
        }
    }
}
