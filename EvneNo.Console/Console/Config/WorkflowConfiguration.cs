using System;
using System.Security.Permissions;
using EvneNo.Config;
using EvneNo.Console.Workflow;

namespace EvneNo.Console.Config
{
	public class WorkflowConfiguration : SettingsSection
	{
		/// <summary>
		/// The defaults set here apply until a stored value replaces them.
		/// </summary>
		public WorkflowConfiguration(ISectionsAggregate aggregate) : base(aggregate, false)
		{
			ImmediateRulesExecution = new SettingValue<bool>(true);
			NotifyRuleOwnerOnError = new SettingValue<bool>();
			MultipleEmailNotificationsSubject = new SettingValue<string>("Multiple Notifications");
			EnterpriseOid = new SettingValue<uint[]>(new uint[] { 1, 3, 6, 1 });
			Mib = new SettingValue<byte[]>();
			// Default of 3 retries for sending a custom action.
			MaxSendRetries = new SettingValue<int>(3);
			AskForIgnoreReason = new SettingValue<bool>(true);
			AllowCustomIgnoreReason = new SettingValue<bool>(true);
			// The type name is fully qualified because the ClassifyMode property hides the enum
			// type inside this class.
			ClassifyMode = new SettingValue<EvneNo.Console.Workflow.ClassifyMode>(EvneNo.Console.Workflow.ClassifyMode.Merge);
			DisplayClassificationIcons = new SettingValue<bool>(true);
			ClassificationOverlayShape = new SettingValue<OverlayShapeType>(OverlayShapeType.Circle);
			// An empty subject and an empty message are the defaults for repeat notifications.
			RepeatNotificationSubject = new SettingValue<string>(string.Empty);
			RepeatNotificationMessage = new SettingValue<string>(string.Empty);
		}

		public SettingValue<bool> ImmediateRulesExecution { get; }

		/// <summary>
		/// Gets or sets a flag indicating whether the rule owner needs to be notified in case of an error on the rule execution or sending the actions.
		/// </summary>
		public SettingValue<bool> NotifyRuleOwnerOnError { get; }

		/// <summary>
		/// Gets or sets the subject for consolidation notifications.
		/// </summary>
		public SettingValue<string> MultipleEmailNotificationsSubject { get; }

		/// <summary>
		/// Gets or sets the IANA Enterprise Number.
		/// </summary>
		public SettingValue<uint[]> EnterpriseOid { get; }

		/// <summary>
		/// Gets or sets the Service MIB.
		/// </summary>
		public SettingValue<byte[]> Mib { get; }

		/// <summary>
		/// Gets or sets the maximum number of retries for a custom action to get sent.
		/// </summary>
		public SettingValue<int> MaxSendRetries { get; }

		/// <summary>
		/// Gets or sets a flag indicating whether to ask for Ignore reason on history note.
		/// </summary>
		public SettingValue<bool> AskForIgnoreReason { get; }

		/// <summary>
		/// Gets or sets a flag indicating whether to allow custom ignore reasons.
		/// </summary>
		public SettingValue<bool> AllowCustomIgnoreReason { get; }

		public SettingValue<ClassifyMode> ClassifyMode { get; }

		public SettingValue<bool> DisplayClassificationIcons { get; }

		public SettingValue<OverlayShapeType> ClassificationOverlayShape { get; set; }

		public SettingValue<string> RepeatNotificationSubject { get; set; }


		public SettingValue<string> RepeatNotificationMessage { get; set; }
	}
}
