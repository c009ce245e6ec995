using System;
using System.Collections.Generic;
using System.Linq;
using EvneNo.Console.Config;
using EvneNo.Console.Data;
using EvneNo.Console.DataFiltering;
using EvneNo.Console.Export;
using EvneNo.Console.Reports;
using EvneNo.Console.Reports.Filtering;
using EvneNo.Console.Security;
using EvneNo.Console.ServiceTasks;
using EvneNo.Data.SqlBuilder;

namespace EvneNo.Console.Endpoints
{
	/// <summary>
	/// Grid state management for the log grid.
	/// </summary>
	public class LogGridState : DataGridState
	{
		#region Constructor

		/// <summary>
		/// Settings and user are passed as null.
		/// </summary>
		public LogGridState( DataDestination destination )
			: this(destination, null, null)
		{
		}

		public LogGridState( DataDestination destination, UserSettings settings, UserInfo user )
			: base(destination, settings, user)
		{
		}

		#endregion // Constructor

		#region Base class overrides

		/// <summary>
		/// Creates the hierarchy of tables.
		/// </summary>
		/// <returns>SqlTableInfo indicating the hierarchy of tables (multiple roots are supported).</returns>
		protected override List<SqlTableInfo> CreateTablesHierarchy()
		{
			// Created first because the joined tables reference it as their parent through
			// LogData's foreign key columns.
			var mainTable = new SqlTableInfo(DbSchema.LogData.Id);

			return new List<SqlTableInfo>
			{
				mainTable,
				new SqlTableInfo(DbSchema.Endpoints.Id, mainTable, DbSchema.LogData.EndpointId),
				new SqlTableInfo(DbSchema.Users.Id, mainTable, DbSchema.LogData.UserId),
				new SqlTableInfo(DbSchema.LogTypes.Id, mainTable, DbSchema.LogData.LogTypeId)
			};
		}

		/// <summary>
		/// Gets the identifier of the column which specifies the endpoint ID associated with a row.
		/// </summary>
		protected override SqlFieldName EndpointIdColumn
		{
			get { return DbSchema.LogData.EndpointId; }
		}

		/// <summary>
		/// Creates the configuration for the columns in the grid's data table.
		/// </summary>
		/// <returns>List of DataColumnConfig objects specifying the column configuration.</returns>
		protected override List<DataColumnConfig> CreateDataColumnsConfig()
		{
			return new List<DataColumnConfig>
			{
				new DataColumnConfig("Timestamp", DbSchema.LogData.Timestamp, 
					LogFilterId.Timestamp.ToString(), null, Permission.TimestampLogColumn)
				{
					// The title reflects DisplayLocalTime when the columns are created, so it
					// agrees with whether CreateProcessors converts timestamps to local time.
					ExportConfig = new ExportColumnConfig(
						UIHelper.AddGmtToDateColumnTitle(Settings.Data.DisplayLocalTime, "Date/Time"),
						width: 12)
				},

				new DataColumnConfig("Endpoint", DbSchema.Endpoints.Name, LogFilterId.EndpointName.ToString(),
					LogFilterId.Endpoints.ToString(), Permission.EndpointLogColumn)
				{
					ExportConfig = new ExportColumnConfig("Endpoint", width: 12)
				},

				new DataColumnConfig("User", DbSchema.Users.Name, LogFilterId.UserName.ToString(),
					LogFilterId.Users.ToString(), Permission.UserLogColumn)
				{
					ExportConfig = new ExportColumnConfig("User", width: 12)
				},

				new DataColumnConfig("LogType", DbSchema.LogTypes.Name, LogFilterId.LogTypeName.ToString(),
					LogFilterId.LogType.ToString(), Permission.LogTypeLogColumn)
				{
					ExportConfig = new ExportColumnConfig("Message Type", width: 20)
				},

				new DataColumnConfig("Message", DbSchema.LogData.Message, 
					LogFilterId.Message.ToString(), null, Permission.MessageLogColumn)
				{
					ExportConfig = new ExportColumnConfig("Message", width: 41)
				}
			};
		}

		/// <summary>
		/// Creates the list of filter conditions which customize the data filtering UI.
		/// </summary>
		/// <returns>List of FilterConfigInfo objects supported by the UI.</returns>
		protected override List<FilterConfigInfo> CreateFilterConfig()
		{
			// The Tags filter has no permission argument. LogTypeName stays configured though
			// hidden because the LogType column uses it as its filter ID.
			return new List<FilterConfigInfo>
			{
				new FilterConfigInfo(new FilterItem(FilterItemType.Date, LogFilterId.Timestamp, "Date/Time"),
					Permission.TimestampLogColumn),

				new FilterConfigInfo(new FilterItem(FilterItemType.String, LogFilterId.UserName, "User Name"),
					Permission.UserLogColumn),
				FilterConfigInfo.FromDbTable(LogFilterId.Users, "Users", DbSchema.Users,
					Permission.UserLogColumn),

				FilterConfigInfo.FromDbTable(LogFilterId.Tags, "Tags", DbSchema.Tags),

				new FilterConfigInfo(new FilterItem(FilterItemType.String, LogFilterId.EndpointName, "Endpoint Name"),
					Permission.EndpointLogColumn),
				FilterConfigInfo.FromDbTable(LogFilterId.Endpoints, "Endpoints", DbSchema.Endpoints,
					Permission.EndpointLogColumn),

				FilterConfigInfo.FromDbTable(LogFilterId.LogType, "Message Type", DbSchema.LogTypes,
					Permission.LogTypeLogColumn),
				new FilterConfigInfo(new FilterItem(FilterItemType.String, LogFilterId.LogTypeName, "Log Type Name"),
					Permission.LogTypeLogColumn)
				{
					Hidden = true
				},

				new FilterConfigInfo(new FilterItem(FilterItemType.String, LogFilterId.Message, "Message"),
					Permission.MessageLogColumn)
			};
		}

		/// <summary>
		/// Processes a filter criterion for log report. The criterion either specify
		/// conditions on some database columns, or is a custom condition.
		/// Override this method to process custom conditions.
		/// </summary>
		/// <param name="condition">Filter criterion to process.</param>
		/// <param name="clause">Where clause object to add the filtering condition to when needed.</param>
		/// <param name="statements">Statements collection the filtering statements are added to.</param>
		/// <returns>Pair of where clause object and a field name. If the condition is not the Tags condition, then the return value is a pair of clause value and null.
		/// Otherwise, the return value is the result of the tags/endpoints filter condition.</returns>
		public override Pair<ISqlWhereClause, SqlFieldName> ProcessFilterSql(IFilterCondition condition, 
			ISqlWhereClause clause, SqlStatementCollection statements)
		{
			// A null condition throws instead of being passed through.
			if (condition == null)
				throw new ArgumentNullException("condition");

			// Any other condition returns the clause unchanged with a null field name, leaving it
			// to the column mapping in CreateFilterMap.
			if (condition.Name != LogFilterId.Tags.ToString())
			{
				// Only Tags filter is supported.
				return new Pair<ISqlWhereClause, SqlFieldName>(clause, null);
			}

			// Tags are matched through the log row's endpoint, which is why the filter map also
			// sends Tags to LogData.EndpointId.
			return CreateTagsEndpointsFilterCondition(condition, DbSchema.LogData.EndpointId, statements);
		}

		/// <summary>
		/// Creates the mapping between filtering column IDs and the corresponding column identifiers used by the grid.
		/// Every column used in filter conditions must have an entry in the returned dictionary.
		/// </summary>
		/// <returns>Dictionary mapping the filtering column ID to the corresponding data column identifier used by the grid.</returns>
		protected override Dictionary<string, SqlFieldName> CreateFilterMap()
		{
			// Keyed by the enum so that a duplicate entry throws when the dictionary is built.
			// Tags and Endpoints both map to the endpoint ID column.
			var map = new Dictionary<LogFilterId, SqlFieldName>
			{
				{LogFilterId.Timestamp, DbSchema.LogData.Timestamp},
				{LogFilterId.UserName, DbSchema.Users.Name},
				{LogFilterId.Users, DbSchema.LogData.UserId},
				{LogFilterId.Tags, DbSchema.LogData.EndpointId},
				{LogFilterId.EndpointName, DbSchema.Endpoints.Name},
				{LogFilterId.Endpoints, DbSchema.LogData.EndpointId},
				{LogFilterId.LogType, DbSchema.LogData.LogTypeId},
				{LogFilterId.LogTypeName, DbSchema.LogTypes.Name},
				{LogFilterId.Message, DbSchema.LogData.Message}
			};

			// String keys must equal LogFilterId names, since the column and filter configs refer
			// to filters by LogFilterId.ToString().
			return map.ToDictionary(p => p.Key.ToString(), p => p.Value);
		}

		/// <summary>
		/// Creates the list of data processors.
		/// </summary>
		/// <returns>New instance of list of data processors.</returns>
		internal override List<IDataProcessor> CreateProcessors()
		{
			// "Timestamp" must match the data column name in CreateDataColumnsConfig. Null is
			// returned, not an empty list, when no conversion applies.
			if (Settings.Data.DisplayLocalTime && ServicesRegistry.Authorization.Check(Permission.TimestampLogColumn))
			{
				// Don't convert to local time if user doesn't have permission to view timestamps.
				return new List<IDataProcessor>
				{
					new LocalTimeDataProcessor("Timestamp")
				};
			}

			return null;
		}

		/// <summary>
		/// Gets the values of ids defining the global filter.
		/// </summary>
		/// <returns>Global filter id's to use when auto-populating the global pane.</returns>
		protected override GlobalFilterIds GetGlobalFilterIds()
		{
			// Only endpoints and tags feed the global pane. Both IDs need entries in
			// CreateFilterMap.
			return new GlobalFilterIds
			{
				Endpoints = LogFilterId.Endpoints.ToString(),
				Tags = LogFilterId.Tags.ToString()
			};
		}

		/// <summary>
		/// Gets the SQL statements needed to purge the data returned by the grid.
		/// This method is called within transaction created by the caller, hence this
		/// method must not create new transactions.
		/// </summary>
		/// <param name="filter">Filter to apply on deleted data.</param>
		/// <param name="globalFilter">Global filter settings.</param>
		/// <param name="taskOptions">Purge options.</param>
		/// <returns>List of SQL statements needed to execute the purging.</returns>
		protected override SqlStatementCollection GetPurgeSqlsInternal(FilterGroup filter,
			GlobalFilter globalFilter, PurgeDataTaskOptions taskOptions)
		{
			// The delete targets the log table alone; joins needed by the filter are added to its
			// Joins collection by PrepareSqlForPurge below.
			var deleteCommand = new SqlDelete(DbSchema.LogData);
			deleteCommand.SetBatchSize(0);

			// The global endpoint and tag selection is applied to the filter before
			// PrepareSqlForPurge reads it. Moving this call after it would let the purge skip that
			// selection.
			AddGlobalFilter(globalFilter, filter, null, true);

			// The grid's SQL and filter may need different tables to perform the operation (such as 'Tags' table for filter),
			// and the PrepareSqlForPurge method ensures that the resulting SQL uses the appropriate FROM clause.

			var statements = new SqlStatementCollection(true);
			PrepareSqlForPurge(filter, deleteCommand, deleteCommand.Joins, statements);

			// The delete is added after the statements PrepareSqlForPurge put in the collection,
			// so those statements come first.
			statements.Add(deleteCommand);
			return statements;
		}

		/// <summary>
		/// Creates the purge contract used when initiating the purge operation for the query.
		/// </summary>
		/// <param name="taskOptions">Options for the task.</param>
		/// <returns>Purge contract.</returns>
		protected override PurgeDataContract CreatePurgeDataContract(PurgeDataTaskOptions taskOptions)
		{
			// The contract selects the PurgeLogs task type, with the caller's options passed
			// through unchanged.
			return new PurgeDataContract(ServiceTaskTypes.PurgeLogs, taskOptions);
		}

		#endregion // Base class overrides
	}
}
