using System;
using System.IO;
using System.Linq;
using Console.Core.Apps;
using Console.Core.Sync.Tools;
using Console.Model;

namespace Console.Core.Apps.SubControls
{
    /// <summary>
    /// Every call shares one fixed temp folder, so two copies must not run at the same time.
    /// </summary>
    internal static class SuiteHelp
    {
        /// <summary>
        /// Adds the app saved in sourceDir (suite XML and lookup files) to another .suite file,
        /// under a name that is unique there, and packs that file again.
        /// </summary>
        public static void CopyAppFromDirToSuiteFile(string appName, string sourceDir, string suiteFile)
        {
            AppInfo app = DCSuiteXML.LoadFromPath(sourceDir).Apps.First(x => x.AppName == appName);

            string tempDir = Path.Combine(Const.TEMP_STORAGE_DIR, "CopyAppTo") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(tempDir);
            // Emptied before unpacking so files left from an earlier run are not packed into this
            // suite.
            FileHelp.ClearDirFiles(tempDir);
            FileHelp.UnpackZip(suiteFile, tempDir);

            string xml = Path.Combine(tempDir, DCSuiteXML.FILENAME);
            DCSuiteXML target = File.Exists(xml) ? DCSuiteXML.LoadFromFile(xml) : new DCSuiteXML();

            // The source names are taken before CreateNewApp, because the new names are resolved
            // from app.AppName afterwards while sourceDir keeps the old ones.
            var lookupFiles = app.LookupFiles.Select(x => x.RealFileName).ToList();
            byte appOrder = 0;
            if (!Manager.CreateNewApp(target, app, ref appOrder))
                throw new Exception("App not copied.");

            for (int i = 0; i < lookupFiles.Count; i++)
            {
                app.LookupFiles[i].ResolveRealFileName(app.AppName);
                File.Copy(Path.Combine(sourceDir, lookupFiles[i]), tempDir + app.LookupFiles[i].RealFileName, true);
            }

            target.SaveToPath(tempDir, true);
            FileHelp.PackZip(tempDir, suiteFile);
            FileHelp.ClearDirFiles(tempDir);
        }
    }
}
