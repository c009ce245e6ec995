/*
 * Holds the application's settings as text values in one XML document whose root element is
 * Settings, stored as Config.xml under Const.ROOT_STORAGE_DIR. The document is loaded lazily on
 * the first read or write. Reading a missing setting creates its element with a default value, and
 * a write that changes a value marks the document modified, so Save writes the file only when
 * something changed. Booleans are stored as "1" or empty text. Virtual members let a subclass
 * change the views, defaults and feature switches, and an optional ThirdPartyConfig found in the
 * entry assembly supplies the icon, images, registration URL and some switches, with built-in
 * resources as fallback.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using Console.Common;
using Console.Core.Apps;
using Console.Core.Apps.AppView;
using Console.Core.Apps.SubControls;
using Console.Core.Properties;
using Console.Core.Sync;
using Console.Model;
using Console.Model.Xml;

namespace Console.Core
{

    /// <summary>
    /// DC.Run creates either this class or DCConsole.DCConsoleCfg, and the rest of the program
    /// reaches the instance through DC.Cfg.
    /// </summary>
    internal class DCBaseConfig
    {
        internal const string LatestDCSuite = "3.80";
        internal const string LatestDCSuite_WindowsCE = "3.75";
        internal const string LatestSuiteCommunication = "3.60";

        internal const string FirstVersionWithSerial = "3.58";
        /// <summary>
        /// Name of the single root element; GetNode looks for it among the document's top-level
        /// children and creates it when it is absent.
        /// </summary>
        private const string ROOT_XML_NODE_NAME = "Settings";

        //Config Variables
        internal const string NoPreCheck = "NoPreCheck";
        /// <summary>
        /// Setting names double as XML element names under the root, so renaming a constant leaves
        /// a value stored under the old name in an existing Config.xml unread.
        /// </summary>
        internal const string NoAskUpdate = "NoAskUpdate";
        internal const string NoAskRegister = "NoAskRegister";
        internal const string UseLegacyCommunication = "UseLegacyCommunication";
        internal const string CommModeFixed = "CommModeFixed";
        internal const string SupportUpdateDCSuite = "SupportUpdateDCSuite";

        internal const string FetchSaveDir = "FetchSaveDir";
        internal const string FetchDeleteCopiedFilesFromDevice = "FetchDeleteCopiedFilesFromDevice";
        internal const string FetchDoNotAskToOverwrite = "FetchDoNotAskToOverwrite";

        internal const string LastVersionRun = "LastVersionRun";
        internal const string CacheLimitMB = "CacheLimitMB";
        internal const string TaskAutoClose = "TaskAutoClose";
        internal const string RunListenerOnStartup = "RunListenerOnStartup";
        internal const string ListenerIP = "ListenerIP";
        internal const string ListenerPort = "ListenerPort";
        internal const string NetFetchSaveDir = "NetFetchSaveDir";
        internal const string NetFetchDeleteCopiedFilesFromDevice = "NetFetchDeleteCopiedFilesFromDevice";
        internal const string NetFetchAllowOverwrite = "NetFetchAllowOverwrite";
        internal const string MTPWarningOnDeviceConnect = "MTPWarningOnDeviceConnect";
        internal const string LastLoadedSuite = "LastLoadedSuite";

        internal const string RapiFixAttempt = "RapiFixAttempt";

        /// <summary>
        /// Null until the first Load; GetStrValue and SetValue call Load(false) first, so the
        /// document is filled on demand.
        /// </summary>
        protected XmlDocument _doc;
        /// <summary>
        /// Set only by SetValue when a value actually changes, and cleared only by a successful
        /// load from file; Save uses it to skip writing.
        /// </summary>
        private bool _modified;
        /// <summary>
        /// Null unless the constructor found a matching type; the branding and feature getters
        /// below check it first.
        /// </summary>
        protected ThirdPartyConfig _thirdConfig;

        /// <summary>
        /// Scans every type in the entry assembly for one whose direct base type has the
        /// ThirdPartyConfig full name given here, and instantiates it with its parameterless
        /// constructor. Only the direct base is compared, so a class two levels down is not picked
        /// up; if several types match, the last one enumerated is kept.
        /// </summary>
        public DCBaseConfig()
        {
            //Try to create a third party configuration object from the EntryAssembly.
            Type[] types = Assembly.GetEntryAssembly().GetTypes();
            foreach (var type in types)
            {
                if (type.BaseType != null && type.BaseType.FullName == "VALBERIO.Sync.ThirdPartyConfig")
                {
                    var tpc = Activator.CreateInstance(type);
                    _thirdConfig = tpc as ThirdPartyConfig;
                }
            }
        }

        /// <summary>
        /// Default view set: a single MainSyncView keyed by its MODE. DC.Init treats the first key
        /// as the start mode and wires top-bar switching only when more than one view is returned,
        /// so an override must return at least one entry.
        /// </summary>
        internal virtual Dictionary<string, CntrlTabHandler> CreatetViews()
        {
            var views = new Dictionary<string, CntrlTabHandler>();
            var c = new MainSyncView();
            views.Add(c.MODE, c);
            return views;
        }

        internal bool GetDateTimeValue(string nodeName, out DateTime dt)
        {
            // TryParse uses the current culture, as does dt.ToString() in SetValue(DateTime); an
            // empty value, or one written under another culture, makes this return false with dt
            // left at its default.
            return DateTime.TryParse(GetStrValue(nodeName), out dt);
        }

        internal bool GetBoolValue(string nodeName)
        {
            // Only the exact text "1" counts as true; empty text, "0", "true" and anything else
            // read as false.
            return GetStrValue(nodeName) == "1";
        }

        internal string GetStrValue(string nodeName)
        {
            // If the setting has no element yet, GetNode adds one holding the default value, but
            // that addition does not mark the document modified.
            Load(false);
            return GetNode(nodeName).InnerText.Trim();
        }

        internal void SetValue(string nodeName, DateTime dt)
        {
            SetValue(nodeName, dt.ToString());
        }

        internal void SetValue(string nodeName, bool val)
        {
            // False is stored as empty text, not "0", matching the empty default GetDefaultValue
            // returns for every name except CacheLimitMB and SupportUpdateDCSuite.
            SetValue(nodeName, val ? "1" : "");
        }

        internal void SetValue(string nodeName, string val)
        {
            // Null becomes empty text and other values are trimmed, so " x " and "x" compare equal
            // below and writing the same value again does not set _modified.
            val = val != null ? val.Trim() : "";

            Load(false);
            var node = GetNode(nodeName);
            if (node.InnerText != val)
            {
                node.InnerText = val;
                _modified = true;
            }
        }

        /// <summary>
        /// Returns true without writing when nothing changed, and false if writing fails for any
        /// reason, with the exception swallowed.
        /// </summary>
        internal bool Save()
        {
            //Save to file.
            if (!_modified)
                return true;

            try
            {
                var f = Const.ROOT_STORAGE_DIR + "Config.xml";
                // Strips a leading "file:\" (six characters) so the storage directory becomes a
                // plain path, e.g. "file:\C:\Data\Config.xml" becomes "C:\Data\Config.xml".
                if (f.IndexOf("file:\\") == 0)
                    f = f.Remove(0, 6);
                _doc.Save(f);
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// With forceLoad false this loads only when no document exists yet; DC.Run passes true so
        /// settings are read fresh at startup. A file that is missing or fails to load is replaced
        /// in memory by a new document built from defaults.
        /// </summary>
        internal void Load(bool forceLoad)
        {
            if (_doc != null && !forceLoad)
                return;

            try
            {
                // The only place _modified is reset, after a successful read from file.
                _doc = XmlDocHelp.GetDoc(Const.ROOT_STORAGE_DIR + "Config.xml");
                _modified = false;
                return;
            }
            catch (Exception)
            {
            }

            try
            {
                //Create a new one
                _doc = XmlDocHelp.GetNewDoc();
                // The fallback document is not marked modified here, so Save does not write it
                // unless a later SetValue changes a value.
                var root = XmlDocHelp.AddNewNode(_doc, ROOT_XML_NODE_NAME);

                // Adds one element per field that reflection returns for DCBaseConfig, named after
                // the field and filled from GetDefaultValue; any setting without an element is
                // still added on first access by GetNode.
                var fields = typeof(DCBaseConfig).GetFields();
                foreach (var f in fields)
                {
                    XmlDocHelp.AddNewNode(_doc, f.Name, root, GetDefaultValue(f.Name));
                }
                // Hook for subclasses to add their own elements to the new root; the base version
                // does nothing.
                SetAdditionalNodes(root);
            }
            catch
            {
                // Only a failure while building the default document reaches here; a failed file
                // load is handled silently above.
                VALBERIOMsgBox.ShowWarning("Could not create default configuration.");
            }
        }

        protected virtual void SetAdditionalNodes(XmlNode rootNode)
        {
        }

        /// <summary>
        /// Default text for a new setting element: "100" for CacheLimitMB, "1" for
        /// SupportUpdateDCSuite, empty for every other name, so SupportUpdateDCSuite reads as true
        /// until changed. Subclasses override it to give defaults for their own names.
        /// </summary>
        protected virtual string GetDefaultValue(string val)
        {
            switch (val)
            {
                case CacheLimitMB:
                    return "100";
                case TaskAutoClose:
                    return "";
                case SupportUpdateDCSuite:
                    return "1";
                case UseLegacyCommunication:
                    return "";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Returns the element for a setting, creating it when absent; a null or empty name throws.
        /// A document without a Settings root gets a new root with the element under it; otherwise
        /// the first child with a matching name is returned, and a missing one is appended with its
        /// default value. Uses _doc directly, so callers must call Load first.
        /// </summary>
        private XmlNode GetNode(string nodeName)
        {
            if (string.IsNullOrEmpty(nodeName))
                throw new Exception("Invalid " + RootConst.ACRONYM + " Configuration: Node name is null.");
            XmlNode root = null;
            foreach (XmlNode n in _doc.ChildNodes)
            {
                if (n.Name == ROOT_XML_NODE_NAME)
                {
                    root = n;
                    break;
                }
            }
            if (root == null)
            {
                root = XmlDocHelp.AddNewNode(_doc, ROOT_XML_NODE_NAME);
                return XmlDocHelp.AddNewNode(_doc, nodeName, root, GetDefaultValue(nodeName));
            }
            foreach (XmlNode n in root.ChildNodes)
            {
                if (n.Name == nodeName)
                    return n;
            }
            return XmlDocHelp.AddNewNode(_doc, nodeName, root, GetDefaultValue(nodeName));
        }

        internal virtual bool SupportDCSuiteUpdate()
        {
            // Reads through the global DC.Cfg rather than this instance; DC.Run assigns the
            // instance it creates to that field.
            return DC.Cfg.GetBoolValue(SupportUpdateDCSuite);
        }

        internal virtual bool UseLegacyComm()
        {
            return DC.Cfg.GetBoolValue(UseLegacyCommunication);
        }

        internal virtual System.Drawing.Icon GetNotifyIcon()
        {
            // A third-party icon is returned as is, even when null, with no fallback to the
            // built-in icon; PreFormInit skips the tray icon when it receives null.
            if (_thirdConfig != null)
                return _thirdConfig.GetNotifyIcon();

            return Resources.dcsync;
        }

        internal virtual bool SupportRegistration()
        {
            return false;
        }

        internal bool SupportUpdateCheck()
        {
            if (_thirdConfig != null)
                return _thirdConfig.SupportUpdateCheck();

            // Without a third-party config, update checks run only when Const.VARIATION2 equals
            // "Console".
            return Console.Model.Const.VARIATION2 == "Console";
        }

        internal virtual bool SupportLastLoadedSuite()
        {
            return false;
        }

        internal virtual bool SupportListenerOverrideSavePath()
        {
            return false;
        }

        internal bool SupportDCUplink()
        {
            // True when there is no third-party config; otherwise that config decides.
            return _thirdConfig == null || _thirdConfig.SupportDCUplink();
        }

        public System.Drawing.Image GetLogo()
        {
            // A third-party image takes precedence and a null from it falls back to the built-in
            // resource; GetAboutLogo, GetRegistrationUrl and GetAppStatusBar follow the same
            // pattern.
            if (_thirdConfig != null)
            {
                var img = _thirdConfig.GetLogo();
                if (img != null)
                    return img;
            }
            return Resources.valberio_logo;
        }

        public System.Drawing.Image GetAboutLogo()
        {
            if (_thirdConfig != null)
            {
                var img = _thirdConfig.GetAboutLogo();
                if (img != null)
                    return img;
            }
            return Resources.VALBERIO_logo_about;
        }

        /// <summary>
        /// Null by default; DC.Init assigns whatever this returns to ButtonImages.TwoStateImages.
        /// </summary>
        internal virtual Dictionary<TwoStateBtn, ButtonTwoState> GetButtonImages() { return null; }

        public string GetRegistrationUrl()
        {
            if (_thirdConfig != null)
            {
                string url = _thirdConfig.GetRegistrationUrl();
                if (url != null)
                    return url;
            }
            // Fallback URL whose query string is the lowercased acronym followed by
            // Const.VARIATION2.
            return "http://www.vendor.example/product_registration.asp?" + RootConst.ACRONYM.ToLower() + Const.VARIATION2;
        }

        public System.Drawing.Image GetAppStatusBar()
        {
            if (_thirdConfig != null)
            {
                var img = _thirdConfig.GetAppStatusBar();
                if (img != null)
                    return img;
            }
            return Resources.DCSuite_StatusBar;
        }
    }
}
