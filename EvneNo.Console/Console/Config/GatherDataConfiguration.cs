/*
 * Declares the settings section for values exchanged during the gather process. CheckInterval is
 * the only value given an explicit default, 60. The request and update timestamps, the host origin
 * and the gather id are created with parameterless SettingValue instances, and the timestamps and
 * id use nullable types.
 */
namespace EvneNo.Console.Config
{
    using System;
    using EvneNo.Config;

    /// <summary>
    /// Config for exchanging data during gather process.
    /// </summary>
    public class GatherDataConfiguration : SettingsSection
    {
        public GatherDataConfiguration(ISectionsAggregate aggregate) : base(aggregate, false)
        {
            RequestTimestamp = new SettingValue<DateTime?>();
            HostOrigin = new SettingValue<string>();
            ProcessUpdate = new SettingValue<DateTime?>();
            CheckInterval = new SettingValue<int>(60);
            GatherId = new SettingValue<Guid?>();
        }

        public SettingValue<DateTime?> RequestTimestamp { get; }

        public SettingValue<string> HostOrigin { get; }

        public SettingValue<DateTime?> ProcessUpdate { get; }

        public SettingValue<int> CheckInterval { get; }

        public SettingValue<Guid?> GatherId { get; }
    }
}
