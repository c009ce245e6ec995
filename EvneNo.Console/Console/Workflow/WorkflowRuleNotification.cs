/*
 * Links notifications to a workflow rule for loading and saving. Loading hands the shared
 * BaseNotification loader a processor with three hooks: one widens the select with the link
 * table's event type and repeat flag, joins it on notification id and filters by rule id; one
 * reads those two columns into a RuleNotificationDefinition; one builds the result from the
 * notification and that definition. Saving turns items into definition rows instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using EvneNo.Console.Data;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;

namespace EvneNo.Console.Workflow
{
	[DataContract(Namespace = DataContracts.Namespace)]
	public class WorkflowRuleNotification
	{
		#region [ Properties ]

		[DataMember]
		public BaseNotification Notification { get; set; }

		[DataMember]
		public WorkflowRuleNotificationEventType EventType { get; set; }

		[DataMember]
		public Boolean Repeating { get; set; }

		#endregion

		#region [ LoadNotifications ]

		public static List<WorkflowRuleNotification> LoadNotifications(IDb db, Guid ruleId)
		{
			var processor = new NotificationsLoadProcessor(ruleId);
			return BaseNotification.LoadNotifications<WorkflowRuleNotification, RuleNotificationDefinition>(db, processor);
		}

		#endregion
		#region [ ToSqlDataTable ]

		/// <summary>
		/// Each item becomes a RuleNotificationDefinition carrying its event type and repeat flag,
		/// then a row of the notifications table type.
		/// </summary>
		public static ISqlDataTable ToSqlDataTable(IEnumerable<WorkflowRuleNotification> notifications)
		{
			if (notifications == null)
			{
				throw new ArgumentNullException(nameof(notifications));
			}

			return SqlHelper.ToTable(
				notifications.Select(n => new RuleNotificationDefinition(n)),
				DbSchema.NotificationsTableType);
		}

		#endregion

		#region [ NotificationsLoadProcessor ]

		private class NotificationsLoadProcessor : INotificationsLoadProcessor<WorkflowRuleNotification, RuleNotificationDefinition>
		{
			private readonly Guid ruleId;

			public NotificationsLoadProcessor(Guid ruleId)
			{
				this.ruleId = ruleId;
			}

			public void UpdateDefinition(RuleNotificationDefinition definition, DataRowReader reader)
			{
				if (definition == null)
				{
					throw new ArgumentNullException(nameof(definition));
				}
				if (reader == null)
				{
					throw new ArgumentNullException(nameof(reader));
				}

				// Ordinals 3 and 4 must match where the two fields added in UpdateSql land in the
				// select; the event type is stored as a byte.
				definition.EventType = (WorkflowRuleNotificationEventType)reader.GetByte(3);
				definition.Repeating = reader.GetBool(4);
			}

			public WorkflowRuleNotification CreateResult(BaseNotification notification, RuleNotificationDefinition definition)
			{
				if (definition == null)
				{
					throw new ArgumentNullException(nameof(definition));
				}

				return new WorkflowRuleNotification
				{
					Notification = notification,
					EventType = definition.EventType,
					Repeating = definition.Repeating
				};
			}

			public void UpdateSql(SqlSelect sql)
			{
				if (sql == null)
				{
					throw new ArgumentNullException(nameof(sql));
				}

				sql.AddField(DbSchema.WorkflowRuleNotifications.EventType);
				sql.AddField(DbSchema.WorkflowRuleNotifications.Repeating);

				// The join on notification id limits rows to notifications linked to a rule, and
				// the where clause keeps this rule's links only, compared as the id's string form.
				sql.Joins.Add(new SqlJoin(
					DbSchema.WorkflowRuleNotifications, 
					DbSchema.WorkflowRuleNotifications.NotificationId, 
					DbSchema.Notifications.Id
				));

				sql.Where.Add(DbSchema.WorkflowRuleNotifications.WorkflowRuleId, SqlComparisonOperator.Equal, this.ruleId.ToString());
			}
		}

		#endregion
		#region [ RuleNotificationDefinition ]

		/// <summary>
		/// Carries the rule-specific event type and repeat flag alongside the base notification
		/// definition, for both loading and saving.
		/// </summary>
		private class RuleNotificationDefinition : NotificationDefinition
		{
			#region [ Constructors ]

			public RuleNotificationDefinition()
			{
			}

			public RuleNotificationDefinition(WorkflowRuleNotification notification) :
				base(notification.ValidateNull().Notification)
			{
				if (notification == null)
				{
					throw new ArgumentNullException(nameof(notification));
				}

				this.EventType = notification.EventType;
				this.Repeating = notification.Repeating;
			}

			#endregion

			#region [ Properties ]

			public WorkflowRuleNotificationEventType EventType { get; set; }

			public Boolean Repeating { get; set; }

			#endregion
		}

		#endregion
	}
}
