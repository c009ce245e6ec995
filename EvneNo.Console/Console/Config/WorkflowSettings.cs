/*
 * Holds the sort order of workflow nodes, which defaults to rule name, and a string list filter,
 * as a settings section built on the given aggregate.
 */
using System.Diagnostics.CodeAnalysis;
using EvneNo.Config;
using EvneNo.Console.Workflow;

namespace EvneNo.Console.Config
{
	public class WorkflowSettings : SettingsSection
	{
		public WorkflowSettings(ISectionsAggregate aggregate) : base(aggregate, false)
		{
			SortType = new SettingValue<WorkflowNodesSortType>(WorkflowNodesSortType.RuleName);
			ListFilter = new SettingValue<string>();
		}

		public SettingValue<WorkflowNodesSortType> SortType { get; }

		public SettingValue<string> ListFilter { get; }
	}
}
