/*
 * Answers DCBaseConfig for this console: which tab views exist, which images the two-state buttons
 * use, and which optional features are on. Registration and reopening the last loaded suite are
 * fixed to true, while the listener save-path override follows a stored setting.
 */
using System.Collections.Generic;
using Console.Common;
using Console.Core.Admin;
using Console.Core.Apps;
using Console.Core.Properties;
using Console.Core.Sync;

namespace Console.Core.DCConsole
{
    /// <summary>
    /// The DCConsole variant: the suite editor (APPS, ADMIN) ahead of SYNC, the last loaded suite
    /// reopened at start, and product registration.
    /// </summary>
    internal class DCConsoleCfg : DCBaseConfig
    {
        /// <summary>
        /// Each view is keyed by its own MODE. Two views with the same MODE would make
        /// Dictionary.Add throw.
        /// </summary>
        internal override Dictionary<string, CntrlTabHandler> CreatetViews()
        {
            var views = new Dictionary<string, CntrlTabHandler>();
            foreach (var v in new CntrlTabHandler[] { new MainAppView(), new MainAdminView(), new MainSyncView() })
                views.Add(v.MODE, v);
            return views;
        }

        internal override Dictionary<TwoStateBtn, ButtonTwoState> GetButtonImages()
        {
            // Builds a new dictionary on each call. UNKNOWN has no entry. NewSuite and NewApp
            // share the same images, and LoadBlank reuses the LoadFile images with empty text.
            return new Dictionary<TwoStateBtn, ButtonTwoState>
            {
                { TwoStateBtn.NewSuite, new ButtonTwoState("New Suite", Resources.appPal_new_suite_app_up, Resources.appPal_new_suite_app_down) },
                { TwoStateBtn.OpenSuite, new ButtonTwoState("Open Suite", Resources.appPal_open_suite_up, Resources.appPal_open_suite_down) },
                { TwoStateBtn.SaveSuite, new ButtonTwoState("Save Suite", Resources.appPal_save_suite_up, Resources.appPal_save_suite_down) },
                { TwoStateBtn.SaveSuiteAs, new ButtonTwoState("Save Suite As", Resources.appPal_save_suite_as_up, Resources.appPal_save_suite_as_down) },
                { TwoStateBtn.NewApp, new ButtonTwoState("New App", Resources.appPal_new_suite_app_up, Resources.appPal_new_suite_app_down) },
                { TwoStateBtn.DeleteApp, new ButtonTwoState("Delete App", Resources.appPal_delete_app_up, Resources.appPal_delete_app_down) },
                { TwoStateBtn.CopyApp, new ButtonTwoState("Copy App", Resources.appPal_copy_app_up, Resources.appPal_copy_app_down) },
                { TwoStateBtn.CopyAppTo, new ButtonTwoState("Copy App To", Resources.appPal_copy_app_to_up, Resources.appPal_copy_app_to_down) },
                { TwoStateBtn.SuiteToDevice, new ButtonTwoState("Send To Device", Resources.appPal_send_to_device_full_up, Resources.appPal_send_to_device_full_down) },
                { TwoStateBtn.LoadPredefined, new ButtonTwoState("Built-in Suite", Resources.predefined_slider_menu, Resources.predefined_slider_menu_down) },
                { TwoStateBtn.LoadDevice, new ButtonTwoState("Device Suite", Resources.device_apps_slider_menu, Resources.device_apps_slider_menu_down) },
                { TwoStateBtn.LoadFile, new ButtonTwoState("Suite File", Resources.load_file_slider_menu, Resources.load_file_slider_menu_down) },
                { TwoStateBtn.LoadBlank, new ButtonTwoState("", Resources.load_file_slider_menu, Resources.load_file_slider_menu_down) },
                { TwoStateBtn.LoaderClose, new ButtonTwoState("Close", Resources.close_slider_menu, Resources.close_slider_menu_down) },
            };
        }

        /// <summary>
        /// Constant answers, unlike the listener override below, which reads a stored setting
        /// through GetBoolValue.
        /// </summary>
        internal override bool SupportLastLoadedSuite() { return true; }

        internal override bool SupportRegistration() { return true; }

        // The SYNC palette's "override predefined path" box (NetworkPaletteLogic_DCConsole) sets it.
        internal override bool SupportListenerOverrideSavePath() { return GetBoolValue("NetFetchOverridePredefinedSavePath"); }
    }
}
