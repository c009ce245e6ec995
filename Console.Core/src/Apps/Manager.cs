/*
 * Keeps the one open app suite and the one app being edited, and moves them between the user's
 * suite files, a working storage directory and the editing views. Opening a suite copies an XML
 * file, or unpacks a .suite archive, into that storage directory. LoadAppButtons then reads the
 * cached suite XML into DCSX, keeps a baseline and an editable deep copy of the suite info, resets
 * the views and rebuilds the app buttons. LoadApp makes the same baseline/copy split for one app,
 * so the modified checks compare each edited copy with its baseline. Saving merges the edited app
 * into a suite object, writes it to storage and packs the storage files into a .suite archive,
 * after which most save paths call LoadAppButtons again to reselect the saved app.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Console.Common;
using Console.Controls;
using Console.Core.Admin;
using Console.Core.Apps.AppView;
using Console.Core.Apps.AppView.DisplayField;
using Console.Core.Apps.AppView.LookupFile;
using Console.Core.Apps.SubControls;
using Console.Core.DashUI;
using Console.Core.Sync;
using Console.Core.Sync.ComPort;
using Console.Core.Sync.Tools;
using Console.Model;
using Console.MessageForm;

namespace Console.Core.Apps
{
    /// <summary>
    /// All state is static, so the whole process has one open suite and one edited app.
    /// </summary>
    internal static class Manager
    {
        #region EVENTS ##INIT##

        /// <summary>
        /// Raised at the end of RevertChanges, and only when an app copy was set up, with a null
        /// sender and null event args, so handlers must read Manager.CurrentAppInfo instead of the
        /// arguments.
        /// </summary>
        public static event EventHandler OnLoadApp;

        #endregion .EVENTS


        #region SUITE and APP FLOW  ##INIT##

        /// <summary>
        /// Returns true when the caller may go on: nothing changed, the user chose No, or a save
        /// worked. False means stop. The app is checked first, so a cancelled or unfinished app
        /// save stops the suite check as well. Suite info is compared with Same against its
        /// baseline. When there is no current suite info, only a reference comparison is possible,
        /// so it counts as different only if a baseline exists.
        /// </summary>
        public static bool SuiteIsNotModified()
        {
            if (Manager.SuiteType == SuiteType.Device)
            {
                return true;
            }

            //app
            if (!AppIsNotModified())
            {
                return false;
            }

            //suite
            bool suiteDifferent = false;
            if (Manager.CurrentSuiteInfo != null)
            {
                suiteDifferent = !CurrentSuiteInfo.Same(_prevSuiteInfo);
            }
            else
            {
                suiteDifferent = (CurrentSuiteInfo != _prevSuiteInfo);
            }

            if (!suiteDifferent)
            {
                return true;
            }

            // Reached only when the suite info differs; the answer to the save prompt decides the
            // result.
            return _IsNotModified_(/*suite*/true);
        }

        /// <summary>
        /// Same contract as SuiteIsNotModified, for the app alone. It compares the edited deep copy
        /// with the baseline passed to LoadApp and prompts only when they differ. With no app
        /// loaded, both references are null and compare equal, so it returns true without a prompt.
        /// </summary>
        public static bool AppIsNotModified()
        {
            if (Manager.SuiteType == SuiteType.Device)
            {
                return true;
            }


            bool appDifferent = false;
            if (Manager.CurrentAppInfo != null)
            {
                appDifferent = !CurrentAppInfo.Same(_prevAppInfo);
            }
            else
            {
                appDifferent = (CurrentAppInfo != _prevAppInfo);
            }

            if (!appDifferent)
            {
                return true;
            }

            return _IsNotModified_(/*app*/false);
        }

        /// <summary>
        /// Asks Yes/No/Cancel, with Cancel as the default button, and uses the title "Save Suite"
        /// for apps too. Yes on a file-backed suite returns SaveSuite's result. Yes on any other
        /// suite type runs Save As and then returns false, so the caller's action is dropped even
        /// when that save worked. No returns true without saving; Cancel returns false.
        /// </summary>
        private static bool _IsNotModified_(bool suite)
        {
            string text = (suite) ? "suite" : "app";
            string question = "The current " + text + " is modified.  Would you like to save changes?";

            var res = VALBERIOMsgBox.Show(question,
                                                         "Save Suite",
                                                         MessageBoxButtons.YesNoCancel,
                                                         MessageBoxIcon.Exclamation,
                                                         MessageBoxDefaultButton.Button3,
                                                         /*inputLogReq*/false);
            if (res == DialogResult.Yes)
            {

                if (Manager.SuiteType == SuiteType.File)
                {
                    return SaveSuite();
                }
                else
                {
                    SaveSuiteAs();
                    return false;
                }
            }
            else if (res == DialogResult.Cancel)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only checks that suite info is loaded; its contents are not validated here.
        /// </summary>
        public static bool SuiteIsValid()
        {
            if (Manager.CurrentSuiteInfo == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns false with no message when no app is loaded or it has no fields. Otherwise the
        /// capture field order is resolved before Validate, which reports problems by throwing. The
        /// exception is shown as "Cannot save app." and false is returned.
        /// </summary>
        public static bool AppIsValid()
        {
            if (CurrentAppInfo == null || CurrentAppInfo.Fields7.Count == 0)
            {
                return false;
            }

            CurrentAppInfo.ResolveCaptureFieldOrder(false);

            try
            {
                CurrentAppInfo.Validate();
                return true;
            }
            catch (Exception e)
            {
                MessageForm.MessageForm.ShowError(e, "Invalid App", "Cannot save app.", false);
            }

            return false;
        }

        /// <summary>
        /// The given AppInfo becomes the baseline, not the object being edited. RevertChanges
        /// deep-copies it, so edits never touch the instance held in the suite list until SaveApp
        /// adds the edited copy in its place. The baseline also supplies PreviousAppName, which is
        /// how a save finds the entry to replace.
        /// </summary>
        public static void LoadApp(AppInfo btnInfo)
        {
            if (btnInfo == null)
            {
                VALBERIOMsgBox.ShowError("App information is corrupt.  Cannot load.", "Invalid App", false);
                return;
            }

            _prevAppInfo = btnInfo;

            RevertChanges();
        }

        /// <summary>
        /// Discards edits by replacing CurrentAppInfo with a fresh deep copy of the baseline. With
        /// no baseline, the current app is kept as is and the views are refreshed from it; with
        /// neither, nothing happens.
        /// </summary>
        public static void RevertChanges()
        {
            if (_prevAppInfo != null)
            {
                CurrentAppInfo = _prevAppInfo.DeepCopy();
            }

            if (CurrentAppInfo == null)
            {
                return;
            }

            CntrlMainView._SetApp();
            CntrlScreenView._SetApp(DC.SubMode);
            CntrlLookupView._SetApp(DC.SubMode);
            CntrlColorPalette._SetColors();

            CntrlAppPreview._GeneratePreview();

            // The handler is attached to each new copy only after the views are set up, so a
            // Modified event raised during setup doesn't reach it. The status is then cleared, so
            // a freshly loaded app never shows as modified.
            CurrentAppInfo.Modified += currentAppInfo_Modified;
            DC.ShowModifiedStatus(false, "APPS");

            if (OnLoadApp != null)
                OnLoadApp(null, null);
        }

        /// <summary>
        /// Handler on the edited copy's Modified event; flags the APPS area as having unsaved
        /// changes.
        /// </summary>
        public static void currentAppInfo_Modified(object sender, EventArgs e)
        {
            DC.ShowModifiedStatus(true, "APPS");
        }

        /// <summary>
        /// True when any app in the loaded suite reports itself as the uplink. Any exception,
        /// including the NullReferenceException raised when no suite is loaded, is shown and
        /// treated as "no uplink".
        /// </summary>
        public static bool HasDCUplink()
        {
            try
            {
                return DCSX.Apps.Find(delegate(AppInfo x)
                {
                    return x.isDCUplink();
                }) != null;
            }
            catch (Exception e)
            {
                MessageForm.MessageForm.ShowError(e, "DC Uplink Check", null, false);
                return false;
            }
        }

        /// <summary>
        /// Rebuilds everything from the cached suite XML on disk, not from DCSX in memory, so
        /// changes must be written to storage before calling it. selectedApp goes to the left frame
        /// together with the app list; callers pass the saved app's order, 1, or 0 for a new suite.
        /// Returns false only when the cache file can't be loaded, and then only the dash preview
        /// is reset.
        /// </summary>
        internal static bool LoadAppButtons(byte selectedApp)
        {
            #region LOAD SUITE

            try
            {
                DCSX = DCSuiteXML.LoadFromFile(Const.APP_SUITE_CACHE_FILE_PATH);

                // The baseline is the very SuiteInfo object held by DCSX, while CurrentSuiteInfo
                // is a separate copy. Deep-copying current info into the baseline therefore also
                // updates DCSX.
                _prevSuiteInfo = DCSX.SuiteInfo;

                CurrentSuiteInfo = _prevSuiteInfo.DeepCopy();
            }
            catch (Exception e)
            {
                CntrlDashPreview._Reset();
                MessageForm.MessageForm.ShowError(e, "Load App Suite", null, false);
                return false;
            }

            // Only file suites are remembered by path; other suite types store an empty value.
            DC.Cfg.SetValue("LastLoadedSuite", m_suiteFile.SuiteType == SuiteType.File ? m_suiteFile.FileAndPath : "");

            // The selector buttons are set up for file mode only when switching from another suite
            // type, not on every reload of a file suite.
            if (m_suiteFile.SuiteType == SuiteType.File && m_suiteFile.PrevSuiteType != SuiteType.File)
            {
                CntrlSelector._SetButtons(SuiteType.File);
            }

            #endregion


            #region RESET VIEWS

            // Both app references are cleared, so after a reload no app is loaded until LoadApp
            // runs again, and the modified checks find nothing to save.
            CurrentAppInfo = null;
            _prevAppInfo = null;
            CntrlMainView._Reset();
            CntrlAdminView._Reset();
            CntrlScreenView._Reset(DC.SubMode);
            CntrlLookupView._Reset(DC.SubMode);
            CntrlAppPreview._Reset();
            CntrlColorPalette._Reset();

            #endregion .RESET VIEWS


            CntrlLeftFrame._SetupAppSuite(DCSX.Apps, selectedApp);

            return true;
        }

        #endregion .SUITE and APP FLOW


        #region SUITE METHODS ##INIT##

        /// <summary>
        /// The suite file object decides FileAndPath, SuiteType and Ext for the rest of this class.
        /// </summary>
        internal static void SetSuite(SuiteType type)
        {
            m_suiteFile.SetSuite(type);
        }

        internal static void SetSuite(string file)
        {
            m_suiteFile.SetSuite(file);
        }

        internal static string FileAndPath
        {
            get { return m_suiteFile.FileAndPath; }
        }

        internal static SuiteType SuiteType
        {
            get { return m_suiteFile.SuiteType; }
        }

        internal static string Ext
        {
            get { return m_suiteFile.Ext; }
        }

        /// <summary>
        /// Switches to the factory suite without a modified check. SetSuite(Factory) puts the
        /// factory file's path in FileAndPath, storage is emptied, and that file is copied in as
        /// the cache XML. Exceptions from the file calls are not caught here.
        /// </summary>
        public static bool OpenFactorySuite()
        {
            string file = Const.APP_SUITE_CACHE_FILE_PATH;

            SetSuite(SuiteType.Factory);
            FileHelp.ClearDirFiles(Const.APP_STORAGE_DIR);
            File.Copy(FileAndPath, file);
            // Normal clears a read-only flag carried over from the source, so the cache file can
            // be rewritten later.
            File.SetAttributes(file, FileAttributes.Normal);

            return LoadAppButtons(1);
        }

        public static bool OpenSuite()
        {
            return OpenSuite(null);
        }

        /// <summary>
        /// A null path asks the user. An empty string, which the dialog returns on cancel, leaves
        /// everything unchanged and returns false. The extension is lowercased before the switch,
        /// so ".SUITE" is accepted.
        /// </summary>
        public static bool OpenSuite(string fileAndPath)
        {
            if (fileAndPath == null)
            {
                fileAndPath = GetOpenFileNameFromUser("Open App Suite File", /*allowXmlFiles*/true);
            }

            if (fileAndPath != "")
            {
                string info = "Could not open file: " + fileAndPath;
                // A random folder under the system temp path, with a trailing separator. It holds
                // a copy of the current storage so that a failed open can put it back.
                string backup = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + Path.DirectorySeparatorChar;
                bool restore = false;

                #region OPEN SUITE XML

                try
                {
                    string tempdir = Const.APP_STORAGE_DIR;
                    Directory.CreateDirectory(backup);
                    FileHelp.CopyAllFiles(tempdir, backup);
                    // Set only after the backup copy has finished. If creating or filling the
                    // backup fails, storage has not been cleared yet and must not be overwritten
                    // from an incomplete backup.
                    restore = true;
                    FileHelp.ClearDirFiles(tempdir);

                    string ext = Path.GetExtension(fileAndPath).ToLowerInvariant();
                    switch (ext)
                    {
                        case XML_EXT:
                            // Only the XML itself is copied, so storage holds no other files for
                            // this suite.
                            File.Copy(fileAndPath, Const.APP_SUITE_CACHE_FILE_PATH);
                            break;

                        case SUITE_EXT:
                            // Unpacking must produce the cache XML at its expected path. Otherwise
                            // the open fails and storage is restored from the backup.
                            FileHelp.UnpackZip(fileAndPath, tempdir);

                            if (!File.Exists(Const.APP_SUITE_CACHE_FILE_PATH))
                            {
                                throw new Exception("App XML not found.");
                            }
                            break;

                        default: //NOT expecting this
                            // Clearing info makes the error dialog show only the exception text,
                            // which already names the extension.
                            info = null;
                            throw new Exception("Cannot open '" + ext + "' files.  Valid files are: '" + SUITE_EXT + "', '" + XML_EXT + "'");
                    }
                }
                catch (Exception e)
                {
                    // The current suite stays loaded, so its storage files are put back.
                    if (restore)
                    {
                        FileHelp.ClearDirFiles(Const.APP_STORAGE_DIR);
                        FileHelp.CopyAllFiles(backup, Const.APP_STORAGE_DIR);
                    }

                    if (fileAndPath != null)
                    {
                        MessageForm.MessageForm.ShowError(e, "Suite Open Error", info, false);
                    }

                    return false;
                }
                finally
                {
                    // The backup folder is removed on success and on failure alike.
                    if (Directory.Exists(backup))
                    {
                        Directory.Delete(backup, true);
                    }
                }

                #endregion

                #region SET SUITE AND LOAD

                // The suite switches to the new path before loading; the folder is remembered for
                // the file dialogs only when loading worked.
                SetSuite(fileAndPath);
                if (LoadAppButtons(1))
                {
                    DC.Cfg.SetValue("FileAppSuiteDir", Path.GetDirectoryName(fileAndPath));
                    return true;
                }

                #endregion
            }

            return false;
        }

        internal static bool Save(DCSuiteXML dc)
        {
            return Save(dc, null);
        }

        internal static bool Save(string fileAndPath)
        {
            return Save(null, fileAndPath);
        }

        /// <summary>
        /// Runs two independent steps. A non-null dc is written as XML into storage, and a non-null
        /// path gets the storage files packed into a .suite archive. Either step is skipped with
        /// null: Save(dc) only updates storage, and Save(path) only repacks what storage already
        /// holds. Paths other than .suite are refused before anything is written. Errors are shown
        /// only when a path was given; storage-only saves fail silently with false.
        /// </summary>
        internal static bool Save(DCSuiteXML dc, string fileAndPath)
        {
            try
            {
                if (fileAndPath != null && Path.GetExtension(fileAndPath).ToLowerInvariant() != SUITE_EXT)
                {
                    throw new Exception("Can only save '" + SUITE_EXT + "' files!");
                }

                if (dc != null)
                {
                    dc.SaveToPath(Const.APP_STORAGE_DIR);
                }

                if (fileAndPath != null)
                {
                    // Directory.GetFiles lists only top-level files, so subfolders of storage are
                    // not packed.
                    FileHelp.PackZip(Directory.GetFiles(Const.APP_STORAGE_DIR), fileAndPath);
                    DC.Cfg.SetValue("FileAppSuiteDir", Path.GetDirectoryName(fileAndPath));
                }

                return true;
            }
            catch (Exception e)
            {
                if (fileAndPath != null)
                {
                    MessageForm.MessageForm.ShowError(e, "Suite Save Error", "Could not save file: " + fileAndPath, false);
                }
            }

            return false;
        }

        /// <summary>
        /// Returns empty if cancelled.
        /// </summary>
        /// <param name="title"></param>
        /// <returns></returns>
        private static string GetOpenFileNameFromUser(string title, bool allowXmlFiles = false)
        {
            // Offers .suite files, plus .xml when allowXmlFiles is set, and starts in the folder
            // last stored under FileAppSuiteDir.
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.CheckPathExists = true;
                string filter = FILE_DESCRIPTION + " (*" + SUITE_EXT + ")|*" + SUITE_EXT;
                if (allowXmlFiles)
                {
                    filter += "|XML File (*" + XML_EXT + ")|*" + XML_EXT;
                }

                dlg.Filter = filter;
                dlg.FilterIndex = 0;
                dlg.Multiselect = false;
                dlg.Title = title;
                dlg.CheckFileExists = true;

                dlg.InitialDirectory = DC.Cfg.GetStrValue("FileAppSuiteDir");

                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    var name = dlg.FileName;

                    try
                    {
                        // Normalizes the chosen path; if GetFullPath throws, the dialog's own name
                        // is returned unchanged.
                        name = Path.GetFullPath(name);
                        return name;
                    }
                    catch
                    {
                        return name;
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// Creates an empty suite after the modified check and a save dialog. Storage is cleared,
        /// then an empty DCSuiteXML is written there and packed into the chosen file. Only after
        /// that does the suite switch to the new file and reload with selectedApp 0.
        /// </summary>
        public static void NewSuite()
        {
            if (!SuiteIsNotModified())
            {
                return;
            }

            string fileAndPath = GetSaveFileNameFromUser(true);

            if (fileAndPath != "")
            {
                try
                {
                    FileHelp.ClearDirFiles(Const.APP_STORAGE_DIR);

                    if (Save(new DCSuiteXML(), fileAndPath))
                    {
                        SetSuite(fileAndPath);
                        LoadAppButtons(0);
                    }
                }
                catch (Exception e)
                {
                    MessageForm.MessageForm.ShowError(e, "New Suite Error", null, false);
                }
            }
        }

        /// <summary>
        /// Edits DCSX in place, writes it only to storage (the .suite file is not repacked), then
        /// reloads from storage. Adding is skipped when any app already is the uplink.
        /// </summary>
        public static void AddRemoveDCUplink(bool add)
        {
            List<AppInfo> apps = DCSX.Apps;

            //... Check for DC Uplink
            foreach (AppInfo appInfo in apps)
            {
                if (appInfo.isDCUplink() && add)
                {
                    return;
                }
            }

            if (add)
            {
                AppInfo aib = new AppInfo();
                aib.FriendlyName = "DC_UPLINK".Replace("_", " ");
                aib.Driver = "Network_Sync";
                aib.RGBMain = Color.DarkSlateGray;
                aib.RGBSecond = Color.DarkSlateGray;
                aib.RGBSelect = AppInfo.DefaultRGBSelect;
                // Appended last: in a suite of 3 apps the uplink gets order 4.
                aib.AppOrder = (byte)(apps.Count + 1);

                apps.Add(aib);
            }
            else //remove
            {
                // Walks backwards so that RemoveAt doesn't shift items not yet visited; every
                // uplink entry is removed.
                for (int i = apps.Count - 1; i >= 0; i--)
                {
                    if (apps[i].isDCUplink())
                    {
                        apps.RemoveAt(i);
                    }
                }
            }

            DCSX.SaveToPath(Const.APP_STORAGE_DIR);

            LoadAppButtons(1);
        }

        /// <summary>
        /// Saves to the current suite file. An XML-backed suite can't be repacked in place, because
        /// Save accepts only .suite paths, so it goes through Save As. In APPS mode the edited app
        /// must validate; SaveApp then swaps it into DCSX, and Save writes storage and repacks
        /// FileAndPath before the reload selects the saved app. In admin mode only the suite info
        /// is written.
        /// </summary>
        public static bool SaveSuite()
        {
            bool saved = false;
            if (Ext.ToLowerInvariant() == XML_EXT)
            {
                VALBERIOMsgBox.ShowInfo("XML files must be converted to Suite files (*" + SUITE_EXT + ").", "Save Suite", false);
                return SaveSuiteAs();
            }

            if (DCSX != null && SuiteIsValid())
            {
                byte appOrder = 0;

                if (DC._MainMode == "APPS")
                {
                    if (AppIsValid())
                    {
                        // After a load, _prevSuiteInfo is DCSX.SuiteInfo itself, so this copy puts
                        // the edited suite info into what Save writes.
                        CurrentSuiteInfo.DeepCopyTo(_prevSuiteInfo);

                        if (SaveApp(DCSX, PreviousAppName, CurrentAppInfo, ref appOrder))
                        {
                            if (Save(DCSX, FileAndPath))
                            {
                                LoadAppButtons(appOrder);
                                saved = true;
                            }
                        }
                    }
                }
                else //ADMIN MODE
                {
                    CurrentSuiteInfo.DeepCopyTo(_prevSuiteInfo);

                    if (Save(DCSX, FileAndPath))
                    {
                        if (appOrder != 0)
                        {
                            LoadAppButtons(appOrder);
                        }

                        saved = true;
                    }
                }
            }

            if (saved)
            {
                VALBERIOMsgBox.ShowInfo("Suite saved successfully.", "Save Suite", false);
            }

            return saved;
        }

        /// <summary>
        /// Works on a fresh load of the cache XML instead of editing DCSX directly. The current
        /// suite info, and in APPS mode the edited app, are merged into that copy and saved to the
        /// chosen .suite path; the suite then switches to that path and reloads. Any exception is
        /// shown and counts as not saved.
        /// </summary>
        public static bool SaveSuiteAs()
        {
            bool saved = false;

            try
            {
                if (SuiteIsValid())
                {
                    if (DC._MainMode != "APPS" || AppIsValid())
                    {
                        string fileAndPath = GetSaveFileNameFromUser(false);

                        if (fileAndPath != "")
                        {
                            DCSuiteXML ambientsDC = GetAppSuiteXML(Const.APP_SUITE_CACHE_FILE_PATH, /*loadonly*/true, /*usingDevice*/false);

                            if (ambientsDC != null)
                            {
                                // Starts at 1, so an admin-mode save reselects the first app.
                                byte appOrder = 1;
                                CurrentSuiteInfo.DeepCopyTo(ambientsDC.SuiteInfo);

                                if (DC._MainMode == "APPS")
                                {
                                    if (SaveApp(ambientsDC, PreviousAppName, CurrentAppInfo, ref appOrder))
                                    {
                                        saved = Save(ambientsDC, fileAndPath);
                                    }
                                }
                                else //ADMIN MODE
                                {
                                    saved = Save(ambientsDC, fileAndPath);
                                }

                                if (saved)
                                {
                                    SetSuite(fileAndPath);
                                    LoadAppButtons(appOrder);
                                    VALBERIOMsgBox.ShowInfo("'" + Path.GetFileName(fileAndPath) + "' suite saved successfully.", "Save Suite to File", false);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MessageForm.MessageForm.ShowError(e, "Save Suite Error", null, false);
            }

            return saved;
        }

        /// <summary>
        /// Adds the given AppInfo object itself, not a copy, to a suite loaded from the cache XML,
        /// or to an empty suite if that file is missing. It then saves, repacks the current suite
        /// file and reloads with the new app selected. Nothing happens when the user cancels the
        /// modified prompt or the load fails.
        /// </summary>
        public static void NewApp(AppInfo appInfo)
        {
            if (appInfo == null)
            {
                return;
            }

            if (!AppIsNotModified())
            {
                return;
            }

            byte appOrder = 1;
            DCSuiteXML ambientsDC = GetAppSuiteXML(Const.APP_SUITE_CACHE_FILE_PATH, /*loadonly*/false, /*usingDevice*/false);

            if (CreateNewApp(ambientsDC, appInfo, ref appOrder))
            {
                if (Save(ambientsDC, FileAndPath))
                {
                    LoadAppButtons(appOrder);
                }
            }
        }

        /// <summary>
        /// Requires a loaded app; built-in apps are refused. The app is looked up by AppName in a
        /// fresh load of the cache XML and removed only after confirmation.
        /// </summary>
        public static void DeleteApp()
        {
            AppInfo appInfo = CurrentAppInfo;

            if (DCSuiteXML.IsReservedName(appInfo.AppName))
            {
                VALBERIOMsgBox.ShowWarning("The built-in app '" + appInfo.FriendlyName + "' cannot be removed using this method.", "Delete App", false);
                return;
            }

            //... Load current suite
            DCSuiteXML ambientsDC = GetAppSuiteXML(Const.APP_SUITE_CACHE_FILE_PATH, /*loadonly*/true, /*usingDevice*/false);
            if (ambientsDC == null)
            {
                return;
            }

            //... Check if exists
            List<AppInfo> exists = ambientsDC.Apps.Where(x => x.AppName == appInfo.AppName).ToList();
            if (exists.Count == 0)
            {
                return;
            }

            //... Delete app from volatile storage
            string question = "Deleting app '" + appInfo.FriendlyName + "' from suite.  This cannot be undone.";
            if (VALBERIOMsgBox.Show(question,
                                                "Delete App Confirmation",
                                                MessageBoxButtons.OKCancel,
                                                MessageBoxIcon.Exclamation,
                                                MessageBoxDefaultButton.Button1,
                                                /*inputLogReq*/false) == DialogResult.OK)
            {
                // Only the first match is removed, and its order drives the renumbering below.
                int order = exists[0].AppOrder;
                ambientsDC.Apps.Remove(exists[0]);

                //... Keep orders synced
                var sorted = ambientsDC.Apps.Where(x => x.AppOrder > order).ToList();
                // Closes the gap in the ordering: with orders 1 to 4, deleting order 2 turns 3 and
                // 4 into 2 and 3.
                for (int i = 0; i < sorted.Count; i++)
                {
                    sorted[i].AppOrder--;
                }

                //... Save update
                if (Save(ambientsDC))
                {
                    // Runs after the storage XML no longer lists the app and before storage is
                    // packed, so the archive written next no longer carries lookup files that only
                    // this app used.
                    DeleteLookupFiles(Const.APP_STORAGE_DIR, appInfo, ambientsDC);

                    //...Save the suite file
                    if (Save(FileAndPath))
                    {
                        LoadAppButtons(1);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the current app within the suite. The current lookup file names are captured
        /// first, because CreateNewApp adds the CurrentAppInfo object itself to a fresh load of the
        /// cache XML. It may also give that object a numbered friendly name until its AppName is
        /// unique.
        /// </summary>
        public static void CopyApp()
        {
            AppInfo appInfo = CurrentAppInfo;

            if (DCSuiteXML.IsReservedName(appInfo.AppName))
            {
                VALBERIOMsgBox.ShowWarning("The built-in app '" + appInfo.FriendlyName + "' cannot be copied.", "Copy App", false);
                return;
            }

            if (!AppIsNotModified())
            {
                return;
            }

            byte appOrder = 1;

            //... Save current lookup lists
            List<string> currentFiles = new List<string>();
            foreach (var luf in appInfo.LookupFiles)
            {
                currentFiles.Add(luf.RealFileName);
            }

            //... Load current suite
            DCSuiteXML ambientsDC = GetAppSuiteXML(Const.APP_SUITE_CACHE_FILE_PATH, /*loadonly*/false, /*usingDevice*/false);

            if (CreateNewApp(ambientsDC, appInfo, ref appOrder))
            {
                //... Generate new lookup filenames
                var prevAppName = appInfo.AppName;
                // Each lookup file's real file name is re-resolved with the AppName as it stands
                // after CreateNewApp, so the copy gets its own files.
                foreach (var luf in appInfo.LookupFiles)
                {
                    luf.ResolveRealFileName(prevAppName);
                }

                //... Save suite and then lookup files
                if (Save(ambientsDC))
                {
                    // Copies by index from the names captured earlier to the new real names, so
                    // both lists must keep the same order and count. File.Copy throws if a target
                    // already exists. This runs after the storage XML is saved and before packing,
                    // so the archive includes the new files.
                    CopyLookupFiles(currentFiles, appInfo.LookupFiles);

                    //...Save the suite file
                    if (Save(FileAndPath))
                    {
                        LoadAppButtons(appOrder);
                        VALBERIOMsgBox.ShowInfo("Copied app successfully.", "Copy App", false);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the current app into another existing .suite file chosen by the user. No modified
        /// check runs, and the helper is given the storage directory, not the edited app in memory.
        /// </summary>
        public static void CopyAppTo()
        {
            string fileAndPath = GetOpenFileNameFromUser("Copy App to File", false);

            if (fileAndPath == "")
            {
                return;
            }

            SuiteHelp.CopyAppFromDirToSuiteFile(CurrentAppInfo.AppName, Const.APP_STORAGE_DIR, fileAndPath);

            VALBERIOMsgBox.ShowInfo("App copied to file '" + Path.GetFileName(fileAndPath) + "'.", "Copy App", false);
        }

        /// <summary>
        /// Unsaved changes must be settled first. The confirmation defaults to Cancel, and the
        /// transfer itself is left to UsbManager.
        /// </summary>
        public static void SendSuiteToDevice()
        {
            if (!SuiteIsNotModified())
            {
                return;
            }

            string info;
            if (SuiteType == SuiteType.Factory)
            {
                info = "Sending factory default suite.";
            }
            else
            {
                info = "Sending '" + DisplayName + "' suite to device.";
            }

            string question = info + "  This operation will delete any data files found on device.";
            if (VALBERIOMsgBox.Show(question,
                                                "Send Suite to Device",
                                                MessageBoxButtons.OKCancel,
                                                MessageBoxIcon.Exclamation,
                                                MessageBoxDefaultButton.Button2,
                                                /*inputLogReq*/false) == DialogResult.OK)
            {
                UsbManager.SendSuiteToDevice();
            }
        }

        /// <summary>
        /// The confirmation defaults to Cancel; the install itself is left to UsbManager.
        /// </summary>
        public static void FreshInstallDCSuite()
        {
            string question = "Fresh install the latest DC Suite? This will uninstall and reinstall DC Suite on the device.";
            if (VALBERIOMsgBox.Show(question,
                                                "Install DC Suite",
                                                MessageBoxButtons.OKCancel,
                                                MessageBoxIcon.Exclamation,
                                                MessageBoxDefaultButton.Button2,
                                                /*inputLogReq*/false) == DialogResult.OK)
            {
                UsbManager.FreshInstallDCSuite();
            }
        }

        /// <summary>
        /// Factory suites always reload with app 1, whatever order is passed.
        /// </summary>
        public static void ReloadCurrentSuite(byte appOrder)
        {
            if (SuiteType == SuiteType.Factory)
            {
                appOrder = 1;
            }

            LoadAppButtons(appOrder);
        }

        /// <summary>
        /// Discards suite info edits by copying the baseline into the existing CurrentSuiteInfo
        /// object rather than replacing it, then resets the admin view. Does nothing when either
        /// object is missing.
        /// </summary>
        public static void ReloadSuiteInfo()
        {
            if (_prevSuiteInfo == null || CurrentSuiteInfo == null)
            {
                return;
            }

            _prevSuiteInfo.DeepCopyTo(CurrentSuiteInfo);

            CntrlAdminView._Reset();
        }

        /// <summary>
        /// Writes each button's app order into the app with the same AppName in a fresh load of the
        /// cache XML. The result is saved to storage only; the .suite file is not repacked here.
        /// </summary>
        public static void SaveAppOrder(List<CntrlAppButton> btns)
        {
            DCSuiteXML ambientsDC = GetAppSuiteXML(Const.APP_SUITE_CACHE_FILE_PATH, /*loadonly*/true, /*usingDevice*/false);
            List<AppInfo> apps = ambientsDC.Apps;

            foreach (CntrlAppButton btn in btns)
            {
                AppInfo appInfo = apps.Where(x => x.AppName == btn.AppInfo.AppName).First();
                if (appInfo != null) 
                {
                    appInfo.AppOrder = btn.AppInfo.AppOrder;
                }
            }

            Save(ambientsDC);
        }

        #endregion .SUITE METHODS



        #region INTERNAL METHODS ##INIT##

        /// <summary>
        /// Has the same three outcomes as GetAppSuiteXML.
        /// </summary>
        private static DCSuiteXML GetAppSuiteXML_(string fileAndPath, bool loadonly, bool usingDevice)
        {
            DCSuiteXML dc = null;

            if (System.IO.File.Exists(fileAndPath))
            {
                try
                {
                    dc = DCSuiteXML.LoadFromFile(fileAndPath);
                }
                catch (Exception e)
                {
                    MessageForm.MessageForm.ShowError(e, "App Suite Load Error", "File: '" + fileAndPath + "'", false);
                    return null;
                }
            }
            else if (loadonly)
            {
                if (usingDevice)
                {
                    VALBERIOMsgBox.ShowError("App Suite XML not found on device.", "Missing Device App Suite", false);
                }
                else
                {
                    VALBERIOMsgBox.ShowError("File not found:\r\n" + fileAndPath, "Missing File", false);
                }
            }
            else
            {
                dc = new DCSuiteXML();
            }

            return dc;
        }

        /// <summary>
        /// Has three outcomes. An existing file is parsed, and a parse error is shown and returns
        /// null. A missing file with loadonly shows a "not found" message, worded for the device
        /// when usingDevice is set, and returns null. A missing file without loadonly yields a new
        /// empty suite.
        /// </summary>
        private static DCSuiteXML GetAppSuiteXML(string fileAndPath, bool loadonly, bool usingDevice)
        {
            DCSuiteXML dc = null;

            if (System.IO.File.Exists(fileAndPath))
            {
                try
                {
                    dc = DCSuiteXML.LoadFromFile(fileAndPath);
                }
                catch (Exception e)
                {
                    MessageForm.MessageForm.ShowError(e, "App Suite Load Error", "File: '" + fileAndPath + "'", false);
                    return null;
                }
            }
            else if (loadonly)
            {
                if (usingDevice)
                {
                    VALBERIOMsgBox.ShowError("App Suite XML not found on device.", "Missing Device App Suite", false);
                }
                else
                {
                    VALBERIOMsgBox.ShowError("File not found:\r\n" + fileAndPath, "Missing File", false);
                }
            }
            else
            {
                dc = new DCSuiteXML();
            }

            return dc;
        }

        /// <summary>
        /// Returns empty if cancelled.
        /// </summary>
        /// <param name="newFile"></param>
        /// <returns></returns>
        private static string GetSaveFileNameFromUser(bool newFile)
        {
            // Accepts only .suite names. AddExtension with DefaultExt appends the extension when
            // none is typed, and a name with another extension is rejected with a message and
            // returns empty, just like a cancel.
            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                dlg.AddExtension = true;
                dlg.CheckPathExists = true;
                dlg.DefaultExt = SUITE_EXT;
                dlg.Filter = FILE_DESCRIPTION + " (*" + SUITE_EXT + ")|*" + SUITE_EXT;
                dlg.FilterIndex = 0;
                dlg.OverwritePrompt = true;

                if (newFile)
                {
                    dlg.Title = "New App Suite";
                    dlg.FileName = "New_Apps.suite";
                }
                else
                {
                    dlg.Title = "Save Suite As";
                    // Factory suites get the same generic default name as new ones; otherwise the
                    // current suite's name is offered.
                    if (SuiteType == SuiteType.Factory)
                    {
                        dlg.FileName = "New_Apps.suite";
                    }
                    else
                    {
                        dlg.FileName = DisplayName + SUITE_EXT;
                    }
                }

                dlg.ValidateNames = true;

                dlg.InitialDirectory = DC.Cfg.GetStrValue("FileAppSuiteDir");

                string fileAndPath = "";

                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    fileAndPath = dlg.FileName;

                    if (Path.GetExtension(fileAndPath).ToLowerInvariant() != SUITE_EXT)
                    {
                        VALBERIOMsgBox.ShowError("Only '" + SUITE_EXT + "' files can be saved", "Suite Error", false);
                        fileAndPath = "";
                    }
                }

                return fileAndPath;
            }
        }

        /// <summary>
        /// Removes the app's lookup files from sourceDir unless another app in dc refers to the
        /// same real file name, so shared files survive. sourceDir is joined to the file name by
        /// plain concatenation, so it must end with a directory separator. Missing files are
        /// ignored.
        /// </summary>
        private static void DeleteLookupFiles(string sourceDir, AppInfo app, DCSuiteXML dc)
        {
            if (app.LookupFiles.Count == 0)
            {
                return; //short circuit
            }

            //... Find all other lookup files
            List<LookupFileEx> otherDCFiles = new List<LookupFileEx>();
            foreach (AppInfo other in dc.Apps)
            {
                if (other.AppName != app.AppName && other.LookupFiles.Count > 0)
                {
                    otherDCFiles.AddRange(other.LookupFiles);
                }
            }

            foreach (LookupFileEx file in app.LookupFiles)
            {
                if (otherDCFiles.Count > 0) //... Check if another lookup file is using it
                {
                    if (otherDCFiles.Where(x => x.RealFileName == file.RealFileName).Count() > 0) //...Another app is using it??
                    {
                        //...Skip deleting this file
                        continue;
                    }
                }

                //... Delete the lookup file
                string filePath = sourceDir + file.RealFileName;
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
        }

        /// <summary>
        /// Copies each listed file from storage into targetDir under the same real name; targetDir
        /// must end with a separator.
        /// </summary>
        private static void CopyLookupFiles(List<LookupFileEx> currentFiles, string targetDir)
        {
            string storageDir = Const.APP_STORAGE_DIR;

            for (int i = 0; i < currentFiles.Count; i++)
			{
                File.Copy(storageDir + currentFiles[i].RealFileName, targetDir + currentFiles[i].RealFileName);   
			}
        }

        /// <summary>
        /// Pairs the two lists by index: currentFiles[i] in storage is copied to newFiles[i]'s real
        /// name in storage, so newFiles needs at least as many entries.
        /// </summary>
        private static void CopyLookupFiles(List<string> currentFiles, List<LookupFileEx> newFiles)
        {
            string storageDir = Const.APP_STORAGE_DIR;
            for (int i = 0; i < currentFiles.Count; i++)
            {
                File.Copy(storageDir + currentFiles[i], storageDir + newFiles[i].RealFileName);
            }
        }

        /// <summary>
        /// Merges appInfo into dc in place of the app named prevAppName. A reserved name may be
        /// kept but not newly taken, and a reserved previous name can't be changed. A renamed app
        /// must not clash with another app's name. appOrder is set only on success.
        /// </summary>
        public static bool SaveApp(DCSuiteXML dc, string prevAppName, AppInfo appInfo, ref byte appOrder)
        {
            bool saved = true;

            #region Reserved name check

            if (DCSuiteXML.IsReservedName(appInfo.AppName))
            {
                if (appInfo.AppName != prevAppName)
                {
                    VALBERIOMsgBox.ShowError("The app name '" + appInfo.FriendlyName + "' is a reserved name for built-in " +
                        Console.Model.RootConst.COMPANY + " apps, and it cannot be used.", "App Name Conflict", false);

                    return false;
                }
            }
            else if (DCSuiteXML.IsReservedName(prevAppName) && prevAppName != appInfo.AppName)
            {
                VALBERIOMsgBox.ShowError("The app '" + appInfo.FriendlyName + "' is a built-in " + Console.Model.RootConst.COMPANY +
                    " app, and its name cannot be changed.", "App Name Conflict", false);

                return false;
            }

            #endregion

            if (dc != null)
            {
                //... Resolve capture fields to actual 'RealFiledName's
                appInfo.ResolveCaptureFieldOrder(false);

                List<AppInfo> apps = dc.Apps;

                // The default for an app not yet in the list; it is replaced below when the
                // previous name is found.
                appInfo.AppOrder = (byte)(apps.Count + 1);

                if (appInfo.AppName != prevAppName)
                {
                    var confilcts = apps.Where(x => x.AppName == appInfo.AppName).ToList();
                    if (confilcts.Count > 0)
                    {
                        VALBERIOMsgBox.ShowError("The current app name '" + appInfo.FriendlyName + "' conflicts with existing app '" + confilcts[0].FriendlyName + "'.", "App Name Conflict", false);

                        saved = false;
                    }
                }

                if (saved)
                {
                    // Removes every entry with the previous name, and the new entry takes the
                    // first one's order. With A(1), B(2), C(3), saving B renamed to D removes B
                    // and adds D with order 2. With no match, the app is appended with order 4.
                    var exists = apps.Where(x => x.AppName == prevAppName).ToList();
                    if (exists.Count > 0)
                    {
                        appInfo.AppOrder = exists[0].AppOrder;

                        foreach (AppInfo app in exists)
                        {
                            apps.Remove(app);
                        }
                    }
                }
            }
            else
            {
                saved = false;
            }


            if (saved)
            {
                appOrder = appInfo.AppOrder;
                dc.Apps.Add(appInfo);
            }

            return saved;
        }

        /// <summary>
        /// Appends appInfo itself to dc with order Count + 1 and reports that order through
        /// appOrder. A suite that already holds 50 apps is refused with a message.
        /// </summary>
        public static bool CreateNewApp(DCSuiteXML dc, AppInfo appInfo, ref byte appOrder)
        {
            if (dc == null)
            {
                return false;
            }

            //...Resolve capture fields to actual 'RealFiledName's
            appInfo.ResolveCaptureFieldOrder(false);

            List<AppInfo> apps = dc.Apps;

            //max apps
            int maxApps = 50;
            if (apps.Count >= maxApps)
            {
                VALBERIOMsgBox.ShowInfo("Arbitrary app limit is " + maxApps +
                    ".  Please contact " + Console.Model.RootConst.COMPANY +
                    " if this is not enough.", "App Limit Reached", false);
                return false;
            }

            appInfo.AppOrder = (byte)(apps.Count() + 1);
            
            // Each pass sets FriendlyName to the original friendly name plus the next number
            // ("Scan 2", then "Scan 3"). The loop ends once no listed app has the same AppName.
            int postfix = 2;
            string planB = appInfo.FriendlyName;
            while (apps.Where(x => x.AppName == appInfo.AppName).Count() > 0)
            {
                appInfo.FriendlyName = planB + " " + postfix;
                postfix++;
            }

            appOrder = appInfo.AppOrder;
            apps.Add(appInfo);

            return true;
        }

        #endregion .INTERNAL METHODS




        /// <summary>
        /// Lowercase, to match the lowercased extensions they are compared with.
        /// </summary>
        internal const string XML_EXT = ".xml";
        internal const string SUITE_EXT = ".suite";
        /// <summary>
        /// The description shown in the file dialogs' filter.
        /// </summary>
        internal static string FILE_DESCRIPTION { get { return Console.Model.RootConst.ACRONYM + " Console Suite File"; } }

        /// <summary>
        /// The suite as last read from the cache XML by LoadAppButtons; several methods edit and
        /// save it in place.
        /// </summary>
        public static DCSuiteXML DCSX;
        /// <summary>
        /// An editable deep copy of the suite info, compared with _prevSuiteInfo to detect changes.
        /// </summary>
        public static SuiteInfo CurrentSuiteInfo;
        /// <summary>
        /// The baseline suite info; after a load it is the same object as DCSX.SuiteInfo.
        /// </summary>
        private static SuiteInfo _prevSuiteInfo;

        /// <summary>
        /// The deep copy of the selected app that the views edit; null after each reload until
        /// LoadApp runs.
        /// </summary>
        public static AppInfo CurrentAppInfo;
        /// <summary>
        /// The app passed to LoadApp, used as the baseline for change checks and reverts.
        /// </summary>
        private static AppInfo _prevAppInfo;

        /// <summary>
        /// Tracks which suite is open: its type, path and extension, plus the previous type.
        /// </summary>
        private static SuiteFile m_suiteFile = new SuiteFile();


        /// <summary>
        /// The suite file name without folder or extension, used in prompts and as the default Save
        /// As name.
        /// </summary>
        public static string DisplayName
        {
            get { return Path.GetFileNameWithoutExtension(FileAndPath); }
        }

        /// <summary>
        /// The name of the app before editing, used by SaveApp to find the entry to replace. Throws
        /// NullReferenceException when no app has been loaded since the last reload.
        /// </summary>
        public static string PreviousAppName
        {
            get { return _prevAppInfo.AppName; }
        }

    }
}
