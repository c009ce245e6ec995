/*
 * Sets the built-in defaults for web service settings such as client limits, timeouts and the
 * search progress interval. Each setting is a SettingValue passed to the base ServiceConfiguration
 * with the section aggregate.
 */
using EvneNo.Config;
using System.Diagnostics.CodeAnalysis;
using EvneNo.Console.Services;

namespace EvneNo.Console.Config
{    
    [SuppressMessage("Microsoft.Design", "CA1053:StaticHolderTypesShouldNotHaveConstructors", Justification = "SL side only.")]
    public class WebServicesConfiguration : ServiceConfiguration
    {
        public const int DefaultSearchProgressInterval = 300;
        public const string DefaultUploadsFolder = "App_Data";
        public const string DefaultDownloadsFolder = "Downloads";

        public WebServicesConfiguration(ISectionsAggregate aggregate) : base(aggregate)
        {
            MaximumClients = new SettingValue<int>(50);
            MaximumClientsIgnoreRetryCounter = new SettingValue<int>(0);
            MaximumClientsIgnoreTime = new SettingValue<int>(60);
            ManagementServiceTimeout = new SettingValue<int>(90);
            ImportServiceTimeout = new SettingValue<int>(90);
            // These three operations are combined into one flags value.
            MaxClientsExcludedOperations = new SettingValue<ServiceOperations>(ServiceOperations.ManagementReportSearchProgress | ServiceOperations.ManagementClientLog | ServiceOperations.ManagementUpdateClientProfilePassword);
            SearchProgressInterval = new SettingValue<int?>(DefaultSearchProgressInterval);
        }

        public SettingValue<int> MaximumClients { get; }
        public SettingValue<int> MaximumClientsIgnoreRetryCounter { get; }
        public SettingValue<ServiceOperations> MaxClientsExcludedOperations { get; }
        public SettingValue<int> MaximumClientsIgnoreTime { get; }
        public SettingValue<int> ManagementServiceTimeout { get; }
        public SettingValue<int> ImportServiceTimeout { get; }
        public SettingValue<int?> SearchProgressInterval { get; }

        /// <summary>
        /// True only when a value is present and at least 60. The default 300 gives true, while 30
        /// or null gives false.
        /// </summary>
        public bool HasSearchProgressInterval
        {
            get
            {
                if (SearchProgressInterval.HasValue)
                {
                    var val = SearchProgressInterval.Value;

                    return val >= 60;
                }

                return false;
            }
        }

        /// <summary>
        /// Falls back from the current value to the setting's default and then to 300. This returns
        /// a number even when HasSearchProgressInterval is false.
        /// </summary>
        public int GetSearchProgressInterval()
        {
            return SearchProgressInterval.Value ?? SearchProgressInterval.DefaultValue ?? DefaultSearchProgressInterval;
        }
    }
}
