/*
 * Holds installer settings and saves them to, and loads them from, an XML file in the default
 * install directory. Secret values are marked with EncryptedConfigValue, and a reflection pass
 * encrypts them just before Save writes the file, then puts the plain text back. Load and
 * ConvertOldConfig both end in OnDeserialized, which decrypts those values and flags the run as an
 * upgrade. A new instance gets its defaults from the constructor instead. Setting
 * ApplicationConnectionString also refreshes the derived DatabaseName and IntegratedSecurity.
 * Setting StartupArgs fixes IsAdvancedMode at that moment.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Xml.Linq;
using EvneNo.Console.Replication;
using EvneNo.Data;
using EvneNo.Data.Management;
using Microsoft.Web.Administration;
using System.ServiceProcess;
using System.Data.SqlClient;

namespace EvneNo.Console.Config
{
    [DataContract(Namespace = "http://www.evneno.example")]
    public class SetupConfig : NotifyPropertyChanged
    {
        public const string DefaultWebSiteName = "Default Web Site";
        public const string DefaultDatabaseName = "MelvizaMC";
        public const string SetupFolder = "Setup";

        private const string ConfigFileName = "SetupConfig.xml";
        private const string ConsoleSetupMachineKey = "MELVIZAConsoleSetupMachineKey";

        private string installRoot;
        private string webSiteName;
        private bool isUpgrade;
        private string dbDataPath;
        private string dbLogPath;
        private string databasePassword;
        private string adminPassword;        
        private ReplicationNodeType replicationNodeType;
        private string databaseBackupFile;
        private bool storeFilesInDb;
        private ServiceAccount serverServiceAccount;
        private string serverServiceIdentity;
        private string serverServicePassword;
        private ProcessModelIdentityType iisAccount;
        private string iisIdentity;
        private string iisPassword;
        private string applicationConnectionString;
        private string remoteNodeApplicationConnectionString;
        private bool createStartMenuShortcuts;
        private List<string> startupArgs;

        /// <summary>
        /// Location for setup files: the Setup folder inside
        /// SetupConfiguration.DefaultInstallDirectory.
        /// </summary>
        public static string DefaultSetupDirectory
        {
            get
            {
                return Path.Combine(SetupConfiguration.DefaultInstallDirectory, SetupFolder);
            }
        }

        /// <summary>
        /// Every instance saves to this path, because Initialize copies it into FilePath.
        /// </summary>
        public static string ConfigFilePath
        {
            get
            {
                return Path.Combine(SetupConfiguration.DefaultInstallDirectory, ConfigFileName);
            }
        }


        /// <summary>
        /// Any failure is logged and never thrown, including a missing file, unreadable XML or a
        /// bad encrypted value. The caller then gets either null or a fresh instance with
        /// constructor defaults, whose IsUpgrade is false. On success, OnDeserialized runs before
        /// returning, so the secret properties hold plain text.
        /// </summary>
        public static SetupConfig Load(bool returnNullOnFail = false)
        {
            try
            {                
                var config = File.ReadAllText(ConfigFilePath, Encoding.UTF8).GetObjectFromString<SetupConfig>();
                config.OnDeserialized();
                return config;
            }
            catch (Exception ex)
            {
                Log.Current.LogErrorWithContext("Setup config loading failed.", ex);
                return returnNullOnFail ? null : new SetupConfig();
            }
        }

        /// <summary>
        /// Builds a config from an MSBuild-style project file, reading the child elements of its
        /// first PropertyGroup. Each non-empty element whose name matches a public property of this
        /// class is converted with Convert.ChangeType and assigned through that property's setter.
        /// Names that match no property are ignored. Any exception is logged and a default instance
        /// is returned.
        /// </summary>
        public static SetupConfig ConvertOldConfig(string path)
        {            
            try
            {
                var msbn = (XNamespace)"http://schemas.microsoft.com/developer/msbuild/2003"; 
                var doc = XDocument.Load(path);
                var elems = doc.Root.Element(msbn + "PropertyGroup").Elements().ToList();

                var props = GetProperties();

                var cfg = new SetupConfig();

                foreach (var el in elems)
                {
                    var name = el.Name.LocalName;
                    var val = el.Value;

                    if (val.IsNullOrEmpty())
                    {
                        continue;
                    }

                    // Convert.ChangeType cannot turn a string into a Version, so the value goes to
                    // the string wrapper property, which parses it.
                    if (name == "ExistingVersion")
                    {
                        name = "ExistingVersionString";
                    }

                    var p = props.FirstOrDefault(x => x.Name == name);

                    p?.SetValue(cfg, Convert.ChangeType(val, p.PropertyType));
                }

                // These two assignments always run. If the Passphrase or ConsolePassword element
                // is missing, the lookup gives null and the matching password ends up null.
                Func<string, string> getValueByName = name => elems.FirstOrDefault(el => el.Name.LocalName == name)?.Value;
                cfg.DatabasePassword = getValueByName("Passphrase");
                cfg.AdminPassword = getValueByName("ConsolePassword");

                // Runs before the catalog override so the connection string can be decrypted first
                // when the file had EncryptionEnabled set.
                cfg.OnDeserialized();

                // The old file kept the database name apart from the connection string, so it
                // replaces the catalog. For example, catalog "MelvizaMC" plus DatabaseName "Prod"
                // gives Initial Catalog=Prod.
                if (!cfg.ApplicationConnectionString.IsNullOrEmpty())
                {
                    var dbName = getValueByName("DatabaseName");

                    if (!dbName.IsNullOrEmpty())
                    {
                        var csb = cfg.GetConnectionStringBuilder();
                        csb.InitialCatalog = dbName;
                        cfg.ApplicationConnectionString = csb.ToString();
                    }
                }

                return cfg;
            }
            catch (Exception ex)
            {
                Log.Current.LogErrorWithContext("Setup config upgrade failed.", ex);
                return new SetupConfig();
            }
        }

        /// <summary>
        /// Type.GetProperties returns public instance and static properties. Callers filter by
        /// attribute or by name.
        /// </summary>
        private static List<System.Reflection.PropertyInfo> GetProperties()
        {
            return typeof(SetupConfig).GetProperties().ToList();
        }

        /// <summary>
        /// Replaces each non-empty string property that carries EncryptedConfigValue with its
        /// decrypted text, in place. Assigning through the setters means that decrypting
        /// ApplicationConnectionString also re-parses DatabaseName and IntegratedSecurity.
        /// </summary>
        private void Decrypt()
        {
            if (!EncryptionEnabled)
            {
                return;
            }

            foreach (var p in GetProperties())
            {
                if (p.GetCustomAttribute<EncryptedConfigValueAttribute>(true) != null)
                {
                    if (!(p.GetValue(this) is string val) || val.IsNullOrEmpty())
                    {
                        continue;
                    }

                    p.SetValue(this, Decrypt(val));
                }
            }
        }

        /// <summary>
        /// Reverses Encrypt. The input is dash-separated hex as written by BitConverter.ToString.
        /// For example, "48-69" becomes the bytes 0x48 and 0x69, which pass through the RSA decrypt
        /// transform and are decoded as UTF-8.
        /// </summary>
        private static string Decrypt(string stringToDecrypt)
        {
            if (stringToDecrypt.IsNullOrEmpty())
            {
                return null;
            }

            using (RSACryptoServiceProvider rsa = GetRsa())
            {
                byte[] bytes = Array.ConvertAll(stringToDecrypt.Split(new[] { '-' }), s => Convert.ToByte(byte.Parse(s, System.Globalization.NumberStyles.HexNumber)));
                using (MemoryStream ms = new MemoryStream())
                {
                    using (RsaDeCryptoTransform deCrypTransform = new RsaDeCryptoTransform(rsa))
                    {
                        // The CryptoStream must be disposed before ms.ToArray, because disposing
                        // flushes the final block. Reading earlier would return truncated output.
                        using (CryptoStream crypStream = new CryptoStream(ms, deCrypTransform, CryptoStreamMode.Write))
                        {
                            crypStream.Write(bytes, 0, bytes.Length);
                        }
                    }

                    return Encoding.UTF8.GetString(ms.ToArray());
                }
            }
        }

        /// <summary>
        /// Null or empty input gives null. Otherwise the UTF-8 bytes pass through the RSA encrypt
        /// transform, and the result is formatted as uppercase hex pairs joined by dashes, such as
        /// "0A-FF-3C".
        /// </summary>
        private static string Encrypt(string stringToEncrypt)
        {
            if (stringToEncrypt.IsNullOrEmpty())
            {
                return null;
            }

            using (RSACryptoServiceProvider rsa = GetRsa())
            {
                byte[] bytes = Encoding.UTF8.GetBytes(stringToEncrypt);
                using (MemoryStream ms = new MemoryStream())
                {
                    using (RsaEnCryptoTransform encrypTransform = new RsaEnCryptoTransform(rsa))
                    {
                        using (CryptoStream crypStream = new CryptoStream(ms, encrypTransform, CryptoStreamMode.Write))
                        {
                            crypStream.Write(bytes, 0, bytes.Length);
                        }
                    }

                    return BitConverter.ToString(ms.ToArray());
                }
            }
        }

        /// <summary>
        /// A new provider is made on each call from the ConsoleSetupMachineKey name, and callers
        /// dispose it. Encrypt and Decrypt must use the same key name, or saved values can no
        /// longer be read.
        /// </summary>
        private static RSACryptoServiceProvider GetRsa()
        {
            return EncryptionHelper.CreateRsaCryptoServiceProvider(ConsoleSetupMachineKey, null);
        }

        public SetupConfig()
        {
            OnCreate();
        }
        
        public string FilePath { get; private set; }

        /// <summary>
        /// Shared by the constructor path and the load path, so FilePath and ConfigVersion are set
        /// either way.
        /// </summary>
        private void Initialize()
        {
            FilePath = ConfigFilePath;
            ConfigVersion = 1;         
        }
        
        /// <summary>
        /// Defaults for a fresh install: a local integrated-security connection to
        /// DefaultDatabaseName, the default web site, and NetworkService for both the service and
        /// IIS.
        /// </summary>
        private void OnCreate()
        {
            Initialize();
            InstallRoot = SetupConfiguration.DefaultInstallDirectory;
            ApplicationConnectionString = new SqlConnectionStringBuilder
            {
                DataSource = "localhost",
                IntegratedSecurity = true,
                InitialCatalog = DefaultDatabaseName,
            }.ToString();
            CreateStartMenuShortcuts = true;
            WebSiteName = DefaultWebSiteName;
            ServerServiceAccount = ServiceAccount.NetworkService;
            IISAccount = ProcessModelIdentityType.NetworkService;
        }

        /// <summary>
        /// Must run after the properties are populated. Decrypt depends on EncryptionEnabled having
        /// been read from the file.
        /// </summary>
        private void OnDeserialized()
        {            
            Initialize();
            
            Decrypt();

            // After load, database is present
            IsUpgrade = true;
        }
        #region Startup Arguments

        /// <summary>
        /// Startup arguments.
        /// </summary>
        /// <remarks>WARNING: Argument names are case insensitive!</remarks>
        public List<string> StartupArgs
        {
            get
            {
                return this.startupArgs;
            }
            set
            {
                // IsAdvancedMode is computed only here. Set ReplicationNodeType before
                // StartupArgs, because later changes to it do not update IsAdvancedMode. A null
                // value keeps the previous IsAdvancedMode.
                this.startupArgs = value;

                if (value == null)
                {
                    return;
                }

                // WARNING: Be sure to lookup argument names case insensitive as arguments are passed from bats.

                // Use HasStartupArg to check if arguments exists !!!
                IsAdvancedMode = HasStartupArg("advanced") || ReplicationNodeType != ReplicationNodeType.None;
            }
        }

        /// <summary>
        /// Check if startup arguments contains the specified name, WARNING: Argument names are case insensitive!
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool HasStartupArg(string name)
        {
            // Throws until StartupArgs has been set, which keeps a missing argument list apart
            // from an empty one. Matching ignores case, so "Advanced" and "ADVANCED" both match
            // "advanced".
            if (StartupArgs == null)
            {
                throw new ApplicationException("The startup arguments haven't been initialized yet.");
            }

            return StartupArgs.Contains(name, StringComparer.CurrentCultureIgnoreCase);
        }

        public bool IsAdvancedMode { get; private set; }

        #endregion
        #region Persistent Properties

        [DataMember]
        public int ConfigVersion { get; set; }

        [DataMember]
        public bool EncryptionEnabled { get; set; }

        [DataMember]
        public string InstallRoot
        {
            get
            {
                return installRoot;
            }
            set
            {
                ChangeProperty(nameof(InstallRoot), ref installRoot, value);
            }
        }

        [DataMember]
        public string WebSiteName
        {
            get
            {
                return webSiteName;
            }
            set
            {
                ChangeProperty(nameof(WebSiteName), ref webSiteName, value);
            }            
        }

        /// <summary>
        /// This is not a DataMember, so it is not saved. It is false after construction and set to
        /// true by OnDeserialized.
        /// </summary>
        public bool IsUpgrade
        {
            get
            {
                return isUpgrade;
            }
            set
            {
                ChangeProperty(nameof(IsUpgrade), ref isUpgrade, value);
            }
        }

        [DataMember]
        public string DbDataPath
        {
            get
            {
                return dbDataPath;
            }
            set
            {
                ChangeProperty(nameof(DbDataPath), ref dbDataPath, value);
            }
        }

        [DataMember]
        public string DbLogPath
        {
            get
            {
                return dbLogPath;
            }
            set
            {
                ChangeProperty(nameof(DbLogPath), ref dbLogPath, value);
            }
        }

        [DataMember]
        [EncryptedConfigValue]
        public string DatabasePassword
        {
            get
            {
                return databasePassword;
            }
            set
            {
                ChangeProperty(nameof(DatabasePassword), ref databasePassword, value);
            }
        }

        [DataMember]
        [EncryptedConfigValue]
        public string AdminPassword
        {
            get
            {
                return adminPassword;
            }
            set
            {
                ChangeProperty(nameof(AdminPassword), ref adminPassword, value);
            }
        }

        [DataMember]
        public ReplicationNodeType ReplicationNodeType
        {
            get
            {
                return replicationNodeType;
            }
            set
            {
                ChangeProperty(nameof(ReplicationNodeType), ref replicationNodeType, value);
            }
        }

        [DataMember]
        public string DatabaseBackupFile
        {
            get
            {
                return databaseBackupFile;
            }
            set
            {
                ChangeProperty(nameof(DatabaseBackupFile), ref databaseBackupFile, value);
            }
        }

        [DataMember]
        public bool StoreFilesInDb
        {
            get
            {
                return storeFilesInDb;
            }
            set
            {
                ChangeProperty(nameof(StoreFilesInDb), ref storeFilesInDb, value);
            }
        }

        [DataMember]
        public ServiceAccount ServerServiceAccount
        {
            get { return serverServiceAccount; }
            set { ChangeProperty(nameof(ServerServiceAccount), ref serverServiceAccount, value); }
        }

        [DataMember]
        public string ServerServiceIdentity
        {
            get { return serverServiceIdentity; }
            set { ChangeProperty(nameof(ServerServiceIdentity), ref serverServiceIdentity, value); }
        }

        [DataMember]
        [EncryptedConfigValue]
        public string ServerServicePassword
        {
            get { return serverServicePassword; }
            set { ChangeProperty(nameof(ServerServicePassword), ref serverServicePassword, value); }
        }

        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "IIS")]
        [DataMember]
        public ProcessModelIdentityType IISAccount
        {
            get { return iisAccount; }
            set { ChangeProperty(nameof(IISAccount), ref iisAccount, value); }
        }

        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "IIS")]
        [DataMember]
        public string IISIdentity
        {
            get { return iisIdentity; }
            set { ChangeProperty(nameof(IISIdentity), ref iisIdentity, value); }
        }

        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "IIS")]
        [DataMember]
        [EncryptedConfigValue]
        public string IISPassword
        {
            get { return iisPassword; }
            set { ChangeProperty(nameof(IISPassword), ref iisPassword, value); }
        }

        /// <summary>
        /// Compared ignoring case, through the EqualsIgnoreCase extension.
        /// </summary>
        public bool AreIdentitiesTheSame
        {
            get { return ServerServiceIdentity.EqualsIgnoreCase(IISIdentity); }
        }

        /// <summary>
        /// Yields between zero and two names: the service identity first, then the IIS identity
        /// only if it is non-empty and differs from the service identity ignoring case.
        /// </summary>
        public IEnumerable<string> Identities
        {
            get
            {
                if (!ServerServiceIdentity.IsNullOrEmpty())
                {
                    yield return serverServiceIdentity;
                }

                if (!AreIdentitiesTheSame && !IISIdentity.IsNullOrEmpty())
                {
                    yield return IISIdentity;
                }
            }
        }

        [DataMember]
        [EncryptedConfigValue]
        public string ApplicationConnectionString
        {
            get { return applicationConnectionString; }
            set
            {
                // Re-parses only when ChangeProperty returns true for the new value.
                if (ChangeProperty(nameof(ApplicationConnectionString), ref applicationConnectionString, value))
                {
                    // Parse new value.
                    if (!value.IsNullOrEmpty())
                    {
                        SqlConnectionStringBuilder connectionString;
                        try
                        {
                            // The encrypted form seen during Save, or malformed text, fails to
                            // parse. Returning here leaves DatabaseName and IntegratedSecurity
                            // from the last string that did parse.
                            connectionString = GetConnectionStringBuilder();
                        }
                        catch
                        {
                            // Keep previous data.                            
                            return;
                        }

                        DatabaseName = connectionString.InitialCatalog;
                        IntegratedSecurity = connectionString.IntegratedSecurity;
                    }
                }
            }
        }

        /// <summary>
        /// Derived from ApplicationConnectionString and never saved directly.
        /// </summary>
        public string DatabaseName { get; private set; }
        public bool IntegratedSecurity { get; private set; }

        public SqlConnectionStringBuilder GetConnectionStringBuilder()
        {
            return new SqlConnectionStringBuilder(ApplicationConnectionString);
        }

        [DataMember]
        [EncryptedConfigValue]
        public string RemoteNodeApplicationConnectionString
        {
            get { return remoteNodeApplicationConnectionString; }
            set { ChangeProperty(nameof(RemoteNodeApplicationConnectionString), ref remoteNodeApplicationConnectionString, value); }
        }

        public SqlConnectionStringBuilder GetRemoteNodeConnectionStringBuilder()
        {
            return new SqlConnectionStringBuilder(RemoteNodeApplicationConnectionString);
        }
        #endregion Persistent

        /// <summary>
        /// WebSite version. if not null, setup is in upgrade mode.
        /// </summary>
        public Version ExistingVersion { get; set; }

        /// <summary>
        /// The saved form of ExistingVersion. An empty or null value clears the version. Text such
        /// as "1.2.3" is parsed with new Version, which throws on malformed input.
        /// </summary>
        [DataMember(Name = "ExistingVersion")]
        public string ExistingVersionString
        {
            get
            {
                return (ExistingVersion == null) ? null : ExistingVersion.ToString();
            }
            set
            {
                ExistingVersion = string.IsNullOrEmpty(value) ? null : new Version(value);
            }
        }

        [DataMember]
        public bool CreateStartMenuShortcuts
        {
            get
            {
                return createStartMenuShortcuts;
            }
            set
            {
                ChangeProperty(nameof(CreateStartMenuShortcuts), ref createStartMenuShortcuts, value);
            }
        }

        public static List<Table> ExistingTables { get; set; }

        /// <summary>
        /// useDatabase false passes a connection string built by
        /// DbHelper.CreateConnectionStringWithoutDatabase. useDatabasePassword false passes null
        /// instead of DatabasePassword.
        /// </summary>
        public IDb CreateDb(bool useDatabase = true, bool useDatabasePassword = true)
        {
            return DbHelper.CreateDataDbHelper(useDatabase ? ApplicationConnectionString : DbHelper.CreateConnectionStringWithoutDatabase(ApplicationConnectionString), useDatabasePassword ? DatabasePassword : null);
        }

        /// <summary>
        /// Uses the remote connection string but the same local DatabasePassword as CreateDb.
        /// </summary>
        public IDb CreateRemoteDb(bool useDatabase = true, bool useDatabasePassword = true)
        {
            return DbHelper.CreateDataDbHelper(useDatabase ? RemoteNodeApplicationConnectionString : DbHelper.CreateConnectionStringWithoutDatabase(RemoteNodeApplicationConnectionString), useDatabasePassword ? DatabasePassword : null);
        }

        /// <summary>
        /// Asks IIS through ServerManager whether the site named WebSiteName has any https binding.
        /// The name comparison is case-sensitive. It returns false when no name is set, no sites
        /// exist or no site matches.
        /// </summary>
        public bool WebSiteHasHttps()
        {
            if (WebSiteName.IsNullOrEmpty())
            {
                return false;
            }

            using (var sm = new ServerManager())
            {
                if (sm.Sites.Count > 0)
                {
                    var webSite = sm.Sites.FirstOrDefault(s => s.Name == WebSiteName);
                    return webSite != null && webSite.Bindings.Any(b => b.Protocol == Uri.UriSchemeHttps);
                }
            }

            return false;
        }

        /// <summary>
        /// A null encrypt means save encrypted. The chosen flag is stored in EncryptionEnabled and
        /// written with the file, so the next load knows whether to decrypt. Errors are logged and
        /// not thrown.
        /// </summary>
        public void Save(bool? encrypt = null)
        {
            var restore = new List<Pair<System.Reflection.PropertyInfo,string>>();
            
            try
            {
                if (!encrypt.HasValue)
                {
                    // Encrypt in runtime.
                    EncryptionEnabled = true;
                }
                else
                {
                    EncryptionEnabled = encrypt.Value;
                }
                
                Action actuallySave = () => File.WriteAllText(FilePath, this.GetStringFromObject(), Encoding.UTF8);

                if (!EncryptionEnabled)
                {
                    actuallySave();
                    return;
                }

                // Each non-empty secret is swapped for its ciphertext just for serialization, and
                // its plain value is recorded for restoring afterwards.
                foreach (var p in GetProperties())
                {
                    if (p.GetCustomAttribute<EncryptedConfigValueAttribute>(true) != null)
                    {
                        if (!(p.GetValue(this) is string val) || val.IsNullOrEmpty())
                        {
                            continue;
                        }
                        restore.Add(new Pair<System.Reflection.PropertyInfo, string>(p, val));
                        p.SetValue(this, Encrypt(val));
                    }
                }

                actuallySave();
            }
            catch (Exception ex)
            {
                Log.Current.LogErrorWithContext("Setup config save failed.", ex);
            }
            finally
            {
                // Runs even when encryption or writing fails, so the in-memory instance always
                // gets its plain-text secrets back. Restoring ApplicationConnectionString also
                // re-parses its derived values.
                foreach (var val in restore)
                {
                    val.First.SetValue(this, val.Second);
                }
            }
        }

        /// <summary>
        /// Call after deployment. When the node type is None but a remote connection string is set,
        /// the string is cleared and the config is saved again with encryption.
        /// </summary>
        public void AfterDeploy()
        {
            // Standalone node must NOT have remote node connection string.
            if (!RemoteNodeApplicationConnectionString.IsNullOrEmpty() &&
                ReplicationNodeType == ReplicationNodeType.None)
            {
                RemoteNodeApplicationConnectionString = String.Empty;
                Save();
            }
        }
    }
}
