using System;
using System.IO;
using EvneNo.Config;
using EvneNo.Console.Endpoints;
using EvneNo.Console.ServiceTasks;

namespace EvneNo.Console.Config
{
	/// <summary>
	/// Where the console is installed and which version set up its database.
	/// </summary>
	public class SetupConfiguration : SettingsSection
	{
		/// <summary>
		/// The install folder of the setup files; the host may point it elsewhere.
		/// </summary>
		public static string DefaultInstallDirectory { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "EvneNo", "Console");

		public SetupConfiguration(ISectionsAggregate aggregate) : base(aggregate, false)
		{
			ServicesPath = new SettingValue<string>();
			ConsolePath = new SettingValue<string>();
			Version = new SettingValue<string>();
			Revision = new SettingValue<int>();
			Initialized = new SettingValue<bool>();
			Date = new SettingValue<DateTime?>();
		}

		public SettingValue<string> ServicesPath { get; }

		public SettingValue<string> ConsolePath { get; }

		public SettingValue<string> Version { get; }

		public SettingValue<int> Revision { get; }

		public SettingValue<bool> Initialized { get; }

		/// <summary>
		/// The time (UTC) the console was first initialized.
		/// </summary>
		public SettingValue<DateTime?> Date { get; }
	}

	/// <summary>
	/// The mail server that notifications and exports are sent through.
	/// </summary>
	public class SmtpConfiguration : SettingsSection
	{
		public SmtpConfiguration(ISectionsAggregate aggregate) : base(aggregate, false)
		{
			Server = new SettingValue<string>();
			Port = new SettingValue<int>(25);
			From = new SettingValue<string>();
		}

		public SettingValue<string> Server { get; }

		public SettingValue<int> Port { get; }

		public SettingValue<string> From { get; }

		public bool IsValid => !Server.Value.IsNullOrWhiteSpace() && !From.Value.IsNullOrWhiteSpace() && Port > 0;

		/// <summary>Sends the message from the configured sender through the configured server.</summary>
		public bool SendMailMessage(EvneNo.Mail.MailMessage message)
		{
			if (message == null) { throw new ArgumentNullException(nameof(message)); }

			message.From = new System.Net.Mail.MailAddress(From.Value);
			using (var client = new System.Net.Mail.SmtpClient(Server.Value, Port.Value))
			{
				client.Send(message);
			}

			return true;
		}
	}

	public class EndpointsConfiguration : SettingsSection
	{
		public EndpointsConfiguration(ISectionsAggregate aggregate) : base(aggregate, false)
		{
			AutoNameUpdate = new SettingValue<bool>(true);
			InheritDynamicTagsPermissions = new SettingValue<bool>();
			KeepClientStateHistory = new SettingValue<bool>(true);
			MaxClientStateHistory = new SettingValue<int>(100);
			OwnerAssignmentRestriction = new SettingValue<OwnerAssigneeRestrictionType>(OwnerAssigneeRestrictionType.None);
		}

		public SettingValue<bool> AutoNameUpdate { get; }

		public SettingValue<bool> InheritDynamicTagsPermissions { get; }

		public SettingValue<bool> KeepClientStateHistory { get; }

		public SettingValue<int> MaxClientStateHistory { get; }

		public SettingValue<OwnerAssigneeRestrictionType> OwnerAssignmentRestriction { get; }
	}

	/// <summary>
	/// The background service: the task types a data node runs, and how long a console action is
	/// waited for (seconds).
	/// </summary>
	public class ServerServiceConfiguration : ServiceConfiguration
	{
		public ServerServiceConfiguration(ISectionsAggregate aggregate) : base(aggregate)
		{
			ConsoleActionsWaitTimeout = new SettingValue<int>(60);
			DataNodeTaskTypes = new SettingValue<ServiceTaskTypes>(ServiceTaskTypes.None);
		}

		public SettingValue<int> ConsoleActionsWaitTimeout { get; }

		public SettingValue<ServiceTaskTypes> DataNodeTaskTypes { get; }
	}

	public class ConsoleConfiguration : ServiceConfiguration
	{
		public ConsoleConfiguration(ISectionsAggregate aggregate) : base(aggregate)
		{
			Url = new SettingValue<string>();
			WriteSeparatorInstructionInCsv = new SettingValue<bool>(true);
		}

		/// <summary>
		/// The address of the web console, which download links start with.
		/// </summary>
		public SettingValue<string> Url { get; }

		public SettingValue<bool> WriteSeparatorInstructionInCsv { get; }
	}

	public class ReportsSettings : SettingsSection
	{
		public ReportsSettings(ISectionsAggregate aggregate) : base(aggregate, false)
		{
		}
	}

	public class PoliciesSettings : SettingsSection
	{
		public PoliciesSettings(ISectionsAggregate aggregate) : base(aggregate, false)
		{
		}
	}

	public class DashboardSettings : SettingsSection
	{
		public DashboardSettings(ISectionsAggregate aggregate) : base(aggregate, false)
		{
		}
	}
}
