using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using Console.Common;
using Console.Core.Sync.Tools;
using Console.Model;
using Newtonsoft.Json;

namespace Console.Core
{
    /// <summary>
    /// Compares the running version with the build list on the update server and offers the
    /// newer build's download. Without a connection or a valid list, nothing is offered.
    /// </summary>
    internal static class UpdateHelp
    {
        private const string BUILDS_URL = "https://update.example/downloads/dcconsole/builds.json";

        public static void CheckUpdate()
        {
            Version current = Assembly.GetEntryAssembly().GetName().Version;
            // The running version is recorded before the opt-out check, so it is saved even when
            // update checks are off.
            DC.Cfg.SetValue(DCBaseConfig.LastVersionRun, DC.VersionToStrFormat(current));
            if (DC.Cfg.GetBoolValue(DCBaseConfig.NoAskUpdate))
                return;

            BuildProps newer = null;
            GHelp.DoWork(DC.Instance, () =>
            {
                try
                {
                    var request = WebRequest.Create(BUILDS_URL);
                    request.Timeout = 10000;
                    using (var response = request.GetResponse())
                    using (var reader = new StreamReader(response.GetResponseStream()))
                    {
                        var list = JsonConvert.DeserializeObject<BuildPropsFile>(reader.ReadToEnd());
                        int type = RootConst.BETA ? BuildProps.DC_CONSOLE_BETA : BuildProps.DC_CONSOLE_RELEASE;
                        // Only newer builds of the running channel (beta or release) count, and
                        // the highest one is offered. For example, running 2.1 with 2.2 and 2.3
                        // listed offers 2.3.
                        newer = list.Builds.Where(b => b.Type == type && DC.StringToVersion(b.Version) > current)
                            .OrderByDescending(b => DC.StringToVersion(b.Version)).FirstOrDefault();
                    }
                }
                catch (Exception)
                {
                }
            }, () =>
            {
                // Nothing is shown when no newer build was found.
                if (newer != null && VALBERIOMsgBox.Show("Version " + newer.Version + " of " + Const.FRIENDLY_NAME + " is available. Download it now?",
                    "Update", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1, false) == DialogResult.Yes)
                {
                    try { Process.Start(newer.Url); }
                    catch (Exception ex) { VALBERIOMsgBox.ShowWarning("Could not open the download: " + ex.Message); }
                }
            });
        }
    }
}
