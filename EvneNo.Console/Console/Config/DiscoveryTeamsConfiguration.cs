/*
 * Declares the settings section for the discovery teams process and gives each value its default
 * in the constructor. The defaults are a load range of 10 to 1024, IP matching on, a fallback team
 * size of 10, failure after 7200 seconds (two hours), 3 retries and 30 days of kept success parts.
 * LogDetails is created without an explicit default.
 */
namespace EvneNo.Console.Config
{
    using System;
    using EvneNo.Config;

    /// <summary>
    /// Settings for the discovery teams process.
    /// </summary>
    public class DiscoveryTeamsConfiguration : SettingsSection
    {
        public DiscoveryTeamsConfiguration(ISectionsAggregate aggregate) : base(aggregate, false)
        {
            LoadBalancingMinLoad = new SettingValue<int>(10);
            LoadBalancingMaxLoad = new SettingValue<int>(1024);

            MatchByIP = new SettingValue<bool>(true);
            FallbackTeamSize = new SettingValue<int>(10);
            FallbackSecondsToFail = new SettingValue<int>(7200);
            MaxRetries = new SettingValue<int>(3);
            DaysToKeepSuccessParts = new SettingValue<int>(30);
            LogDetails = new SettingValue<bool>();
        }

        public SettingValue<int> LoadBalancingMinLoad { get; }

        public SettingValue<int> LoadBalancingMaxLoad { get; }

        public SettingValue<bool> MatchByIP { get; }

        public SettingValue<int> FallbackTeamSize { get; }

        public SettingValue<int> FallbackSecondsToFail { get; }

        public SettingValue<int> MaxRetries { get; }

        public SettingValue<int> DaysToKeepSuccessParts { get; }

        public SettingValue<bool> LogDetails { get; }
    }
}
