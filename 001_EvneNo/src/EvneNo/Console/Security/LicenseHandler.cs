using System;
using System.Text;
using EvneNo.Console.Config;
using EvneNo.Data;
using EvneNo.Unity;

namespace EvneNo.Console.Security
{
    /// <summary>
    /// The licence the product stores in its settings (General.License: the licence file's text)
    /// and what it allows. No stored licence is Missing; a stored one that does not parse is
    /// invalid: either way no permission is granted.
    /// </summary>
    public static class LicenseHandler
    {
        /// <summary>The licence in force, kept in the data cache (when the host has one) for a minute.</summary>
        public static License GetLicense()
        {
            var cache = UnityContainerProvider.Instance.TryResolve<IDataCache>();
            if (cache == null)
            {
                return Parse(GlobalSettings.Current.General.License.Value);
            }
            return cache.GetGlobal(CacheKeys.License, () => new CacheCreationResult<License>(Parse(GlobalSettings.Current.General.License.Value), DateTime.UtcNow.AddMinutes(1)));
        }

        /// <summary>The licence stored in the database, read through <paramref name="db"/>.</summary>
        public static License LoadLicense(IDb db)
        {
            return Parse(new GlobalSettings(new ConsoleSettingsRepository(db)).General.License.Value);
        }

        static License Parse(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return new License(false);
            }
            try
            {
                return License.ParseLicense(new UTF8Encoding(false, true).GetString(data)) ?? License.InvalidLicense();
            }
            catch (Exception exception) when (exception is ArgumentException || exception is FormatException)
            {
                return License.InvalidLicense();
            }
        }
    }
}
