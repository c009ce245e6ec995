using System;
using EvneNo.Console.Config;
using EvneNo.Data;
using EvneNo.Unity;

namespace EvneNo.Console.Security
{
    /// <summary>
    /// The licence the product stores in its settings (General.License) and what it allows. No
    /// stored licence is Missing. What is stored is the product's sealed licence, which nothing in
    /// this code base opens or verifies, so a stored licence is always invalid: either way no
    /// permission is granted.
    /// </summary>
    public static class LicenseHandler
    {
        /// <summary>The licence in force, kept in the data cache (when the host has one) for a minute.</summary>
        public static License GetLicense()
        {
            var cache = UnityContainerProvider.Instance.TryResolve<IDataCache>();
            if (cache == null)
            {
                return Read(GlobalSettings.Current.General.License.Value);
            }
            return cache.GetGlobal(CacheKeys.License, () => new CacheCreationResult<License>(Read(GlobalSettings.Current.General.License.Value), DateTime.UtcNow.AddMinutes(1)));
        }

        /// <summary>The licence stored in the database, read through <paramref name="db"/>.</summary>
        public static License LoadLicense(IDb db)
        {
            return Read(new GlobalSettings(new ConsoleSettingsRepository(db)).General.License.Value);
        }

        static License Read(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return new License(false);
            }
            return License.InvalidLicense();
        }
    }
}
