/*
 * Defines serializable settings values for endpoint views: a partial-load column config, a node
 * selection and a date-range filter. NodesState normalizes its list and type on every assignment,
 * so deserialized data never leaves a null list or an undefined type. Its GetSafeNodes resolves
 * which node ids a user may access. DateRange turns its operator and dates into a SQL where clause
 * and wraps the field for local time when the user setting asks for it.
 */
#region Usings
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using EvneNo.Console.Reports;
using EvneNo.Console.Reports.Entities;
using EvneNo.Console.Reports.Filtering;
using EvneNo.Console.Security;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;
using EvneNo.Config;
#endregion

#pragma warning disable 3009
namespace EvneNo.Console.Endpoints
{
	[DataContract(Namespace = "http://www.evneno.com")]
	[GenerateTypeScript("EndpointsClassesAuto", "Endpoints", null, false)]
	public class PartialDataConfig
	{
		/// <summary>
		/// The parameterless constructor leaves MasterColumns null, so MainColumn must not be read
		/// until MasterColumns is assigned.
		/// </summary>
		public PartialDataConfig()
		{
		}

		public PartialDataConfig(ColumnsToLoadConfig masterColumns)
		{
			if (masterColumns == null)
				throw new ArgumentNullException(nameof(masterColumns));

			MasterColumns = masterColumns;
		}

		[DataMember]
		public ColumnsToLoadConfig MasterColumns { get; set; }

		[DataMember]
		public string ParentKey { get; set; }

		[DataMember]
		public ColumnType? ParentKeyType { get; set; }

		/// <summary>
		/// Any ParentKeyType value, even the enum's default, makes this false.
		/// </summary>
		[GenerateTypeScript(false)]
		public bool LoadParentRows => !ParentKeyType.HasValue;

		[GenerateTypeScript(false)]
		public string MainColumn => MasterColumns.MainColumn;
	}

	[DataContract(Namespace = "http://www.evneno.com")]
	[GenerateTypeScript(false)]
	public class NodesState : ISettingObjectValue, ICloneable<NodesState>
	{
		public static bool IsTagType(NodeType type)
		{
			return type == NodeType.SimpleTag || type == NodeType.DynamicTag;
		}

		/// <summary>
		/// Starts empty with an Invalid type, so IsValid stays false until a type is assigned.
		/// </summary>
		public NodesState()
		{
			Nodes = new List<int>();
			NodesType = NodeType.Invalid;
		}

		public NodesState(List<int> nodes, NodeType type)
		{
			Nodes = nodes;
			NodesType = type;
		}

		/// <summary>
		/// Copies the node list, so later changes to the new state do not reach the source state.
		/// </summary>
		public NodesState(NodesState state)
		{
			if (state == null)
				throw new ArgumentNullException(nameof(state));

			Nodes = state.Nodes.ToList();
			NodesType = state.NodesType;
		}

		/// <summary>
		/// A state without nodes counts as a default setting value, whatever its type.
		/// </summary>
		bool ISettingObjectValue.IsDefault => !HasNodes;

		private List<int> nodes;

		[DataMember]
		public List<int> Nodes
		{
			get { return nodes; }
			// Null, for instance from deserialization, is replaced with an empty list, so Nodes is
			// never null.
			set { nodes = value ?? new List<int>(); }
		}

		[DataMember]
		public NodeType NodesType
		{
			get { return nodesType; }
			// Values outside the enum, such as an unknown number sent by a client, collapse to
			// Invalid.
			set { nodesType = EnumUtility.IsDefined(value) ? value : NodeType.Invalid; }
		}

		private NodeType nodesType;

		[GenerateTypeScript(false)]
		public bool IsValid => NodesType != NodeType.Invalid;

		[GenerateTypeScript(false)]
		public bool HasNodes => !Nodes.IsEmpty();

		[GenerateTypeScript(false)]
		public bool IsAllEndpoints => NodesType == NodeType.AllEndpoints;

		public void ClearNodes()
		{
			Nodes.Clear();
		}

		[GenerateTypeScript(false)]
		public int FirstNode => HasNodes ? Nodes[0] : throw new InvalidOperationException("The nodes collection is empty.");

		public bool IsTagType()
		{
			return IsTagType(NodesType);
		}

		public NodesState Clone()
		{
			var cloned = new NodesState()
			{
				NodesType = NodesType
			};

			if (Nodes != null)
				cloned.Nodes = new List<int>(Nodes);

			return cloned;
		}

		/// <summary>
		/// For all endpoints, returns a one-item list: 0 when the user's permission on tag 0
		/// includes the destination's flag, otherwise -1. For tag types, the tags hierarchy filters
		/// the ids. For other types, the stored list itself is returned unfiltered and not copied.
		/// </summary>
		public List<int> GetSafeNodes(DataDestination destination = DataDestination.View, UserInfo user = null)
		{
			List<int> nodes;

			var permissions = user.GetPermissions();

			if (IsAllEndpoints)
			{
				nodes = new List<int>() { permissions.CheckTag(0).HasFlag(EndpointsDataHandler.GetPermissionsByDestination(destination)) ? 0 : -1 };
			}
			else if (IsTagType())
			{
				// тут переданы "корректные" id
				nodes = ServicesRegistry.TagsHierarchy.GetSafeIds(permissions, Nodes, destination);
			}
			else
			{
				// тут могут быть любые id. 
				nodes = this.nodes;
			}

			return nodes;
		}
	}

	[DataContract(Namespace = "http://www.evneno.com")]
	[GenerateTypeScript("EndpointsClassesAuto", "Endpoints", null, true)]
	public class DateRange : ISettingObjectValue, ICloneable<DateRange>
	{
		[DataMember]
		public DateTime StartDate { get; set; }

		[DataMember]
		public DateTime EndDate { get; set; }

		[DataMember]
		public DateConditionOperator? Operator { get; set; }

		bool ISettingObjectValue.IsDefault => Operator == null || Operator == DateConditionOperator.Empty;

		public DateRange Clone() => new DateRange()
		{
			Operator = Operator,
			StartDate = StartDate,
			EndDate = EndDate
		};

		/// <summary>
		/// Returns null when no operator is set. On, Before and After are built here. Any other
		/// operator goes to DateFilterCondition, which receives only the operator and none of the
		/// dates.
		/// </summary>
		public ISqlWhereClause GetCondition(string field)
		{
			if (Operator == null)
				return null;

			if (ServicesRegistry.UserSettings.Data.DisplayLocalTime)
				field = SqlHelper.GetLocalDateOffset(field);

			switch (Operator)
			{
				// Covers whole days as a half-open range: with start and end both on day D, a row
				// matches from D inclusive up to D+1 exclusive.
				case DateConditionOperator.On:
					return new SqlConditions(SqlLogicalOperator.And)
					{
                        new SqlCondition(field,SqlComparisonOperator.MoreOrEqual, SqlHelper.GetDateString(StartDate)), 
                        new SqlCondition(field,SqlComparisonOperator.Less, SqlHelper.GetDateString(EndDate.AddDays(1)))
                    };
				case DateConditionOperator.Before:
                    return new SqlCondition(field,SqlComparisonOperator.Less, SqlHelper.GetDateString(StartDate));
				case DateConditionOperator.After:
                    // Compares against StartDate plus one day, so with start day D the condition
                    // is field >= D+1 and day D itself is left out.
                    return new SqlCondition(field,SqlComparisonOperator.MoreOrEqual, SqlHelper.GetDateString(StartDate.AddDays(1)));
			}

			var condition = new DateFilterCondition{Operator = Operator.Value};
			return condition.CreateCondition(field);
		}
	}
}
#pragma warning restore 3009
