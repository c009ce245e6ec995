/*
 * Holds two boolean settings, debug logging and pausing on console actions, as a settings section
 * built on the given aggregate.
 */
using EvneNo.Config;

namespace EvneNo.Console.Config
{
	public class ServiceConfiguration : SettingsSection
	{
		public ServiceConfiguration(ISectionsAggregate aggregate) : base(aggregate, false)
		{
			DebugLog = new SettingValue<bool>();
			PauseOnConsoleActions = new SettingValue<bool>();
		}

		public SettingValue<bool> DebugLog { get; }

		public SettingValue<bool> PauseOnConsoleActions { get; }
	}
}
