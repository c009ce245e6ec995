using System;
using System.Configuration;
using EvneNo.Unity;
using Unity;

namespace EvneNo.Config
{
    /// <summary>Configuration files and the configurations the host registers.</summary>
    public static class ConfigHelper
    {
        static Lazy<IActiveDirectoryConfiguration> activeDirectory = NewActiveDirectory();

        static Lazy<IActiveDirectoryConfiguration> NewActiveDirectory() =>
            new Lazy<IActiveDirectoryConfiguration>(() => UnityContainerProvider.Instance.TryResolve<IActiveDirectoryConfiguration>());

        /// <summary>The Active Directory configuration registered in the Unity container (null when none), taken once.</summary>
        public static IActiveDirectoryConfiguration GetActiveDirectoryConfiguration() => activeDirectory.Value;

        /// <summary>Opens the configuration file and gives its section (null when the file has none).</summary>
        public static T GetSection<T>(string path, string sectionName, out Configuration config) where T : ConfigurationSection
        {
            config = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = path }, ConfigurationUserLevel.None);
            return GetSection<T>(config, sectionName);
        }

        public static T GetSection<T>(Configuration config, string sectionName) where T : ConfigurationSection
        {
            if (config == null)
            {
                throw new ArgumentNullException(nameof(config));
            }
            return config.GetSection(sectionName) as T;
        }

        /// <summary>Drops the configuration taken from the container.</summary>
        public static void Dispose() => activeDirectory = NewActiveDirectory();
    }
}
