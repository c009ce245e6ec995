/*
 * Builds and runs the SQL behind a paged data grid, a data export and a scheduled data purge,
 * scoped to the endpoints or tags the user may see, while concrete subclasses supply the columns,
 * filters, table hierarchy and purge statements. GetRows and Export both go through
 * GenerateSqlData. It first adds endpoint-permission joins and user filter conditions in
 * CreateFilterConditionsAndJoins. It then either collects matching main-table ids into a temp
 * table with ordering and paging, or queries the main table directly for partial tree data. Column
 * config, filter config, filter map, table hierarchy, permissions and MinEndpointPermissions are
 * each computed once on first use and cached, so Nodes, PartialDataConfig and the user must be set
 * before the first query. GetRows may then run a second batch of grouped summary queries and
 * passes rows through data processors; AddGlobalFilter and the purge methods turn a global node,
 * date or search filter into filter conditions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using EvneNo.Config;
using EvneNo.Console.Config;
using EvneNo.Console.Data;
using EvneNo.Console.DataFiltering;
using EvneNo.Console.Export;
using EvneNo.Console.Reports;
using EvneNo.Console.Reports.Entities;
using EvneNo.Console.Reports.Data;
using EvneNo.Console.Reports.Filtering;
using EvneNo.Console.Security;
using EvneNo.Console.ServiceTasks;
using EvneNo.Console.Services;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;
using Unity;

namespace EvneNo.Console.Endpoints
{
	/// <summary>
	/// Paging values (Start, Limit, IsPaging) come from PagingData, and the IFilterInfoProvider
	/// members let FilterInfoProviderHelper resolve filter ids to SQL fields and tables while
	/// building filter conditions.
	/// </summary>
	public abstract class DataGridState : PagingData, IFilterInfoProvider
	{
		/// <summary>
		/// Caches endpoint permissions and safe tag nodes for this instance, so the first lookup is
		/// reused even if Nodes is replaced afterwards.
		/// </summary>
		private readonly DataCache dataCache;
		/// <summary>
		/// Column names that IsColumnActive treats as inactive; filled only by UpdateColumnsToHide
		/// and never cleared.
		/// </summary>
		private readonly List<String> columnsToHide;

		/// <summary>
		/// True only while the private GetPurgeSqls runs; it is passed as isPurging when tag or
		/// endpoint filter conditions are built.
		/// </summary>
		private bool generatingPurgeSqlStatements;

		private PermissionInfoCollection permissions;
		private UserInfo user;
		private NodesState nodes;

		private List<DataColumnConfig> dataColumnsConfig;
		private Dictionary<string, DataColumnConfig> dataColumnsConfigMap;
		private List<FilterConfigInfo> filterConfig;
		private SqlTableInfoHierarchy tablesHierarchy;
		private Dictionary<string, SqlFieldName> filterMap;
		
		protected DataGridState(DataDestination destination, UserSettings settings, UserInfo user)
		{
			this.Destination = destination;
			
			this.Settings = settings ?? new UserSettings();
			this.user = user;
			Order = new FieldOrderCollection();
			Filter = null;
			
			this.Count = 0;
			nodes = new NodesState();
			// The cache keeps a back reference and reads Nodes, Destination and User lazily, so
			// those values are taken when it is first queried, not at construction.
			this.dataCache = new DataCache(this);
			this.columnsToHide = new List<string>();
		}

		protected bool IsHistoryFilter { get; set; }
		
		/// <summary>
		/// Loaded from User on first access and kept for the life of the instance.
		/// </summary>
		private PermissionInfoCollection Permissions
		{
			get { return permissions ?? (permissions = this.User.GetPermissions()); }
		}

		public FilterGroup Filter { get; set; }
		
		public FieldOrderCollection Order { get; }

		public PartialDataConfig PartialDataConfig { get; set; }

		public bool HasPartialDataConfig
		{
			get
			{
				return this.PartialDataConfig != null;
			}
		}

		protected UserSettings Settings { get; private set; }

		public UserInfo User
		{
			get
			{
				// When no user was given to the constructor, one is created with permissions
				// initialized and cached here.
				return user ?? (this.user = UserInfo.Create(UserInfoInitializeModes.Permissions));
			}
		}

		protected DataDestination Destination { get; }

		public int Count { get; internal set; }
		
		public NodesState Nodes
		{ 
			get
			{
				return nodes;
			}
			set
			{
				// Assigning null stores an empty NodesState, so the setter never leaves nodes
				// null.
				nodes = value ?? new NodesState();
			}
		}

		/// <summary>
		/// Stays null until CalculateMinEndpointPermissions runs; GetRows reads .Value only after
		/// GenerateSqlData has computed it.
		/// </summary>
		public EndpointPermissions? MinEndpointPermissions { get; set; }

		public bool CanExport
		{
			get
			{
				// Export is refused until permissions are known and include the Export flag.
				if (MinEndpointPermissions.HasValue)
					return MinEndpointPermissions.Value.HasFlag(EndpointPermissions.Export);
				
				return false;
			}
		}

		protected List<DataColumnConfig> DataColumnsConfig
		{
			get
			{
				if (dataColumnsConfig != null)
					return dataColumnsConfig;
				
				// Permissions are computed before the subclass creates its columns, so
				// CreateDataColumnsConfig always runs with MinEndpointPermissions already set.
				CalculateMinEndpointPermissions();

				return dataColumnsConfig = CreateDataColumnsConfig();
			}
		}

		protected Dictionary<string, DataColumnConfig> DataColumnsConfigMap
		{
			// Lookup is case-insensitive under the current culture; two columns with the same name
			// make ToDictionary throw.
			get { return dataColumnsConfigMap ?? (dataColumnsConfigMap = this.DataColumnsConfig.ToDictionary(c => c.Name, c => c, StringComparer.CurrentCultureIgnoreCase)); }
		}

		public List<FilterConfigInfo> FilterConfig
		{
			get { return filterConfig ?? (filterConfig = this.CreateFilterConfig()); }
		}

		internal virtual List<IDataProcessor> CreateProcessors()
		{
			// The default returns no processors; GetRows and Export treat null as having nothing
			// to process.
			return null;
		}

		SqlTableInfoHierarchy IFilterInfoProvider.CreateTablesHierarchy()
		{
			return this.TablesHierarchy;
		}

		public SqlTableInfoHierarchy TablesHierarchy
		{
			get
			{
				if (tablesHierarchy != null)
					return tablesHierarchy;

				var list = this.CreateTablesHierarchy();

				// With LoadParentRows the main table is the table of the main column; otherwise it
				// is the primary-key table of the single entry without a parent, and Single throws
				// if there is none or more than one.
				var main = this.HasPartialDataConfig && this.PartialDataConfig.LoadParentRows
					? this.DataColumnsConfigMap[this.PartialDataConfig.MainColumn].Field.Table
					: list.Single(i => !i.HasParent).PrimaryKey.Table;

				return tablesHierarchy = new SqlTableInfoHierarchy(main, list);
			}
		}
		
		protected abstract List<DataColumnConfig> CreateDataColumnsConfig();
		protected abstract List<FilterConfigInfo> CreateFilterConfig();
		protected abstract List<SqlTableInfo> CreateTablesHierarchy();
		protected abstract GlobalFilterIds GetGlobalFilterIds();
		protected abstract Dictionary<string, SqlFieldName> CreateFilterMap();
		public abstract Pair<ISqlWhereClause, SqlFieldName> ProcessFilterSql(IFilterCondition condition, ISqlWhereClause clause, SqlStatementCollection statements);

		protected virtual void InitializeFilter()
		{
			this.Filter?.CleanUp();
		}
		
		/// <summary>
		/// addCountFirst places a count over the collected ids right after they are inserted,
		/// before the main select; otherwise a grid count is appended after the main select and
		/// only when paging. Leading statements come before both.
		/// </summary>
		private SqlData GenerateSqlData(IDb db, SummaryState summary = null, bool addCountFirst = false)
		{
			// The subclass hook runs first; the base version calls CleanUp on the filter before
			// conditions are built from it.
			InitializeFilter();
			
			var ret = new SqlData();

			this.CreateFilterConditionsAndJoins(db, ret);
			var main = this.TablesHierarchy.MainTable;
			var sql = new SqlSelect(main);

			DbTableWithId mainWithId;

			// An id column on the main table is needed unless partial data loads parent rows
			// without using the main table id.
			if (!this.HasPartialDataConfig || this.PartialDataConfig.MasterColumns.UseMainTableId || !this.PartialDataConfig.LoadParentRows)
			{
				mainWithId = main as DbTableWithId;

				if (mainWithId == null)
					throw new ApplicationException();

				// Grid results get the main id as the first column, aliased Id.
				if (this.Destination == DataDestination.Datagrid)
					sql.Fields.Insert(0, new SqlSelectField(mainWithId.Id, "Id"));
			}
			else
			{
				mainWithId = null;
			}

			var activeColumns = this.DataColumnsConfig.Where(this.IsColumnActive).ToList();

			// With partial data, sort entries for columns that are not selected are dropped, so
			// the result is only sorted on active columns.
			if (this.HasPartialDataConfig)
				this.Order.RemoveAll(o => !activeColumns.Any(c => c.Name == o.Field));


			ret.MainTable = main.TableName;
			sql.Fields.AddRange(activeColumns.Select(c => c.GetSelectField()));
			
			// Adds joins for every table the active columns read; it runs after the filter joins
			// are in place.
			Action updateJoins =
				() =>
					{
						this.TablesHierarchy.AddJoins(sql.Joins, activeColumns.SelectMany(c => c.GetNeededTables()).ToList());
					};

			// Only for parent-row loading: when the main column's table is left-outer joined to
			// its parent, inner joins to that parent table become right outer joins, so
			// parent-table rows are kept even without a matching child row.
			Action<SqlSelect> updateJoins2 =
				(sql2) =>
					{
						if (!this.HasPartialDataConfig || !this.PartialDataConfig.LoadParentRows)
							return;

						var config = this.DataColumnsConfigMap[this.PartialDataConfig.MainColumn];
						var join = this.TablesHierarchy.List.FirstOrDefault(i => i.HasParent && i.ParentJoin.ChildJoinType == SqlJoinType.LeftOuter && i.TableName == config.Field.TableName);

						if (join == null || join.ParentJoin.ChildJoinType != SqlJoinType.LeftOuter)
							return;

						foreach (var j in sql2.Joins.OfType<SqlJoin>())
						{
							if (j.Type == SqlJoinType.InnerJoin && j.TableName == join.ParentJoin.Parent.TableName)
								j.Type = SqlJoinType.RightOuter;
						}
					};
			
			SqlStatementCollection sqlSelectCountStatements = null;

			// Id temp-table path: matching main ids are first inserted into Indexes, then the main
			// select starts from Indexes and joins the main table on Id.
			if (!this.HasPartialDataConfig || this.PartialDataConfig.MasterColumns.UseMainTableId)
			{
				var select = new SqlSelect(main);
				var idField = mainWithId.Id;
				select.AddField(idField, idField.FieldName);
				ret.AddJoinsAndConditions(select);

				var temp = new SqlTempTable("Indexes");
				temp.Add(new SqlTableColumn("Id", SqlDbType.Int) { PrimaryKey = true });

				var insert = new SqlInsert(temp.TableName);
				insert.AddField("Id");
				insert.TableSource = select;

				ret.Statements.Add(temp);
				ret.Statements.Add(insert);
				
				// Builds a COUNT over the given id column, DISTINCT when partial data is used;
				// with addJoins it reuses the filter joins and conditions against the main table,
				// otherwise it counts the temp table rows directly.
				Action<string, string, bool> addCount = (tableName, idColumnn, addJoins) =>
					{
						sqlSelectCountStatements = new SqlStatementCollection(true);
						var selectCount = new SqlSelect(tableName);
						selectCount.Fields.Add(new SqlAggregateField(idColumnn, SqlAggregationType.Count) { Distinct = this.HasPartialDataConfig  });

						if (addJoins)
						{
							ret.AddJoinsAndConditions(selectCount);						
							updateJoins2(selectCount);
						}
						
						sqlSelectCountStatements.Add(selectCount);
					};

				// Counting the temp table first yields the total before the rows, as requested by
				// Export when a total is needed.
				if (addCountFirst)
				{
					addCount(temp.TableName, "Id", false);
					ret.Statements.AddRange(sqlSelectCountStatements);
				}

				sql.From = temp.GetWithAlias();
				sql.Joins.Add(new SqlJoin(ret.MainTable, SqlHelper.GetFieldName(temp.Name, "Id"), idField));

				bool addPagingInfo = false;

				if (!this.HasPartialDataConfig || this.PartialDataConfig.LoadParentRows)
				{
					bool needDistinct;

					if (this.HasPartialDataConfig)
					{
						// When tree summaries add aggregations, the id select is grouped and a
						// Count column is carried through the temp table into the result; without
						// aggregations a DISTINCT select is used instead.
						needDistinct = this.InsertTreeSummaryAggregations(select, summary);

						if (needDistinct)
						{
							select.AutoGroup = true;
							temp.Add(new SqlTableColumn("Count", SqlDbType.Int));
							insert.AddField("Count", null);
							sql.AddField(SqlHelper.GetFieldName(temp.Name, "Count"), "Count");
						}
						else
						{
							select.Distinct = true;
						}
					}
					else
					{
						needDistinct = false;
					}

					// Sorting and paging apply to the id select, and the main id is appended as a
					// sort key unless the order already contains it.
					this.AddOrderAndPagingInfo(select, idField, true);

					if (select.IsPaging)
					{
						// The paging wrapper must re-expose every field of the inner select plus
						// PagingRowNumber so the insert can read them.
						foreach (var field in select.Fields)
						{
							select.Paging.AddField(field.Alias);
						}

						select.Paging.AddField("PagingRowNumber");
						addPagingInfo = true;
					}

					// In a grouped select the sort fields are added to GROUP BY as well.
					if (needDistinct && this.Order.Count > 0)
					{
						select.GroupBy.AddRange(this.Order.Select(o => o.Field));
					}

					// For the grid, the count is a separate select on the main table with the same
					// joins and conditions, unless it was already added first.
					if (this.Destination == DataDestination.Datagrid && !addCountFirst)
					{
						addCount(main.TableName, idField, true);
					}
				}
				
				// An unpaged but ordered select keeps its order as a ROW_NUMBER value (DENSE_RANK
				// when DISTINCT, so duplicates share a rank) and drops ORDER BY; the number is
				// then stored in RowNumber.
				if (!select.IsPaging && !select.Order.IsEmpty())
				{
					var rankingField = new SqlRowNumberSelectField(select.Order.ToList(), "PagingRowNumber");

					if (select.Distinct)
						rankingField.RankingFunction = "DENSE_RANK";

					select.Fields.Add(rankingField);
					select.Order.Clear();
					addPagingInfo = true;
				}

				// RowNumber becomes part of the temp table key and the main select orders by it,
				// so rows come back in the order the id select ranked them.
				if (addPagingInfo)
				{
					var rowNumberColumn = new SqlTableColumn("RowNumber", SqlDbType.Int) { PrimaryKey = true };
					temp.Add(rowNumberColumn);
					insert.AddField("RowNumber");
					sql.Order.Add(new FieldOrder(rowNumberColumn.FullName));
				}
				
				updateJoins();
			}
			else
			{
				// Direct path for partial data without the main table id: joins and conditions go
				// straight onto the main select.
				ret.AddJoinsAndConditions(sql);
				updateJoins();

				if (this.PartialDataConfig.LoadParentRows)
				{
					// Parent rows are grouped, with optional summary sums.
					sql.AutoGroup = true;
					this.InsertTreeSummaryAggregations(sql, summary);

					if (this.Destination == DataDestination.Datagrid)
					{
						// For the grid the number of groups is counted by putting a
						// constant-per-group select into the CTE RowsToCountData and counting its
						// rows.
						var select = new SqlSelect(main);
						select.AddField("1", "A");
						select.Where.AddRange(sql.Where);
						select.Joins.AddRange(sql.Joins);
						select.GroupBy.AddRange(sql.GetFieldsToGroup());

						select.Cte = new CteInfo("RowsToCountData");
						var countSelect = new SqlSelect("RowsToCountData");
						countSelect.Fields.Add(new SqlAggregateField("*", SqlAggregationType.Count));
						updateJoins2(select);

						var countStatements = new SqlStatementCollection(false);
						countStatements.Add(select);
						countStatements.Add(countSelect);

						sqlSelectCountStatements = countStatements;
					}

					// Parent rows fall back to sorting on the mapped main column.
					this.AddOrderAndPagingInfo(sql, this.GetMappedField(this.PartialDataConfig.MainColumn, null, true));
				}
			}

			// Applied to the main select on every path; the lambda returns at once unless parent
			// rows are loaded.
			updateJoins2(sql);

			if (this.HasPartialDataConfig && !this.PartialDataConfig.LoadParentRows)
				this.AddOrderAndPagingInfo(sql, activeColumns.First().Name);
			
			ret.Statements.Add(sql);

			// The count is appended only when paging and not already placed first; otherwise
			// GetRows uses the number of rows read as the total.
			if (sqlSelectCountStatements != null && !addCountFirst && this.IsPaging)
			{
				ret.Statements.Add(this.WrapCountSql(sqlSelectCountStatements));
			}

			return ret;
		}
		
		/// <summary>
		/// A column is inactive without permission, when exporting without export config, or when
		/// hidden by the user's grid configuration; with partial data it must also match the row
		/// level.
		/// </summary>
		protected bool IsColumnActive(DataColumnConfig config)
		{
			if (config == null)
				throw new ArgumentNullException("config");

			if (!config.HasPermission(this.Permissions) || this.Destination == DataDestination.Export && !config.HasExportConfig)
				return false;
			
			if (this.columnsToHide.Contains(config.Name))
				return false;

			if (!this.HasPartialDataConfig)
				return true;

			var c = this.PartialDataConfig.MasterColumns;

			if (c.ColumnsToAlwaysLoad != null && c.ColumnsToAlwaysLoad.Contains(config.Name))
				return true;

			// For partial data, master columns load only with parent rows and other columns only
			// with child rows. For example, LoadParentRows true and a column not in Columns gives
			// true != false, so the column is skipped; ColumnsToAlwaysLoad bypasses this rule.
			if (this.PartialDataConfig.LoadParentRows != c.Columns.Contains(config.Name))
				return false;
			
			return true;
		}
		
		private bool InsertTreeSummaryAggregations(SqlSelect sql, SummaryState summary)
		{
			// Returns false without adding anything when there is no summary, no summary field, or
			// the precalculate-on-tree setting is off; otherwise it returns whether any SUM was
			// added.
			if (summary == null || summary.SummaryFields.IsEmpty() || !ServicesRegistry.UserSettings.Results.PrecalculateSummariesOnTree.Value)
				return false;
			
			var tablesNeeded = new List<string>();
			var result = this.InsertSummaryAggregations(sql, summary.SummaryFields, tablesNeeded);
			this.TablesHierarchy.AddJoins(sql.Joins, tablesNeeded);
			return result;
		}
		
		protected void EnsureMinEndpointPermissions()
		{
			if (this.MinEndpointPermissions.HasValue)
				return;
			
			// Without valid nodes, every safe tag id for the user and destination is used, so
			// permissions are computed over all visible tags.
			if (!this.Nodes.IsValid)
			{
				var list = ServicesRegistry.TagsHierarchy.GetSafeIds(this.Permissions, null, this.Destination);
				this.Nodes = new NodesState(list, NodeType.SimpleTag);
			}
			
			this.CalculateMinEndpointPermissions();
		}
		
		private void CalculateMinEndpointPermissions(IDb db = null)
		{
			if (this.MinEndpointPermissions.HasValue)
				return;
			
			// All endpoints use the permissions checked for tag 0; an empty selection gives None;
			// otherwise the minimum of each endpoint's permissions from the cache is taken.
			if (this.nodes.IsAllEndpoints)
			{
				this.MinEndpointPermissions = this.Permissions.CheckTag(0);

				return;
			}

			if (this.nodes == null || !this.nodes.HasNodes)
			{
				this.MinEndpointPermissions = EndpointPermissions.None;
				return;
			}

			var ids = dataCache.GetEndpointsPermissions(db);
			this.MinEndpointPermissions = PermissionInfoCollection.GetMinimalEndpointPermissions<EndpointPermissionsInfo>(ids, item => item.Permissions);
		}

		/// <summary>
		/// Fills SqlData with the endpoint restriction, the partial-data parent key condition and
		/// the user filter; the joins and conditions gathered here are later shared by the id,
		/// count and summary selects.
		/// </summary>
		private void CreateFilterConditionsAndJoins(IDb db, SqlData sqlData)
		{
			var toJoin = new List<string>();
			SqlJoin join = null;
			SqlCondition condition = null;

			this.CalculateMinEndpointPermissions(db);
			
			if (!this.nodes.IsAllEndpoints && nodes != null && nodes.HasNodes)
			{
				var isTag = this.nodes.NodesType != NodeType.Endpoint;

				List<int> ids = this.dataCache.GetEndpointsPermissions(db)
				                    .Select(info => info.Id)
				                    .ToList();

				// The endpoint restriction is added only if the minimal permissions include the
				// flag the destination needs; otherwise the node selection is cleared and no
				// endpoint join or condition is added here.
				if (this.MinEndpointPermissions.Value.HasFlag(EndpointsDataHandler.GetPermissionsByDestination(this.Destination)))
				{
					// More than 10 ids, or an active endpoints list filter, use generated
					// allowed-endpoint statements plus a join; fewer use a parameterized IN list,
					// for example 4 ids give an IN condition with those 4 values.
					if (ids.Count > 10 || EndpointsDataHandler.HasEndpointsListFilter())
					{
						var statements = EndpointsDataHandler.GenerateAllowedEndpointsSqlData(isTag ? this.dataCache.TagsSafeNodes : ids, this.EndpointIdColumn, this.Destination, isTag, null, null, true);
						sqlData.LeadingStatements.AddRange(statements.Statements);
						join = statements.Join;
					}
					else
					{
						condition = new SqlCondition(this.EndpointIdColumn, SqlComparisonOperator.InList, ValueMode.Parameter, ids);
					}

					// When the main table is not the endpoint table, allowed endpoint ids go into
					// the SecondaryIndexes temp table, and the main query joins that table on the
					// foreign key of the endpoint table's parent join.
					if (!this.HasPartialDataConfig && this.TablesHierarchy.MainTable.TableName != this.EndpointIdColumn.TableName)
					{
						var temp = new SqlTempTable("SecondaryIndexes");
						temp.Add(new SqlTableColumn("Id", SqlDbType.Int) { PrimaryKey = true });

						sqlData.LeadingStatements.Add(temp);

						var insert = new SqlInsert(temp.TableName);
						insert.AddField("Id");
						
						var endpointIdTable = (DbTableWithId)this.EndpointIdColumn.Table;

						var idsQuery = new SqlSelect(endpointIdTable);
						idsQuery.AddField(endpointIdTable.Id);

						if (join != null)
						{
							idsQuery.Joins.Add(join);
						}
						else if (condition != null)
						{
							idsQuery.Where.Add(condition);
							// The IN condition now lives inside the id query, so it is cleared and
							// not added to the outer conditions too.
							condition = null;
						}
						
						insert.TableSource = idsQuery;
						
						sqlData.LeadingStatements.Add(insert);

						// First throws if the endpoint table has no parent in the hierarchy, and
						// the cast fails if that parent join is not a simple join.
						var table = (SqlSimpleJoinInfo)this.TablesHierarchy.List.First(t => t.TableName == endpointIdTable.TableName && t.HasParent).ParentJoin;
						join = new SqlJoin(temp.GetWithAlias(), SqlHelper.GetFieldName(temp.Name, "Id"), table.ForeignKey);

						toJoin.AddUnique(table.ForeignKey.TableName);
					}
					else
					{
						toJoin.AddUnique(this.EndpointIdColumn.TableName);
					}
				}
				else
				{
					this.nodes.ClearNodes();
				}
			}
			
			// Endpoint-related tables are joined before the filter joins; toJoin is then cleared
			// and reused for the later steps.
			this.TablesHierarchy.AddJoins(sqlData.Joins, toJoin);

			if (join != null)
				sqlData.Joins.Add(join);
			
			if (condition != null)
				sqlData.Conditions.Add(condition);

			toJoin.Clear();

			// Child-row loading limits rows to the requested parent: a null ParentKey selects rows
			// whose key IS NULL, any other value selects equality, as a string parameter for
			// string keys.
			if (this.HasPartialDataConfig && !this.PartialDataConfig.LoadParentRows)
			{
				var config = this.DataColumnsConfigMap[this.PartialDataConfig.MainColumn];
				config.AddNeededTables(toJoin);

				string field;

				if (this.PartialDataConfig.MasterColumns.UseMainTableId)
				{
					var table = config.Field.Table as DbTableWithId;

					// Using the main table id requires the column's table to have an Id, an int
					// parent key and a non-empty key; otherwise an ApplicationException is thrown.
					if (table == null || this.PartialDataConfig.ParentKeyType != ColumnType.Int || this.PartialDataConfig.ParentKey.IsNullOrEmpty())
						throw new ApplicationException();

					field = table.Id;
				}
				else
				{
					field = config.GetField();
				}

				if (this.PartialDataConfig.ParentKey == null)
				{
					sqlData.Conditions.Add(new SqlCondition(field, SqlComparisonOperator.IsNull));
				}
				else
				{
					sqlData.Conditions.Add(new SqlCondition(field, SqlComparisonOperator.Equals, this.PartialDataConfig.ParentKeyType == ColumnType.String ? ValueMode.StringParameter : ValueMode.Parameter, this.PartialDataConfig.ParentKey));
				}
			}

			// User filter conditions; statements they need are added to the leading statements and
			// each table they join is added once.
			var filterSql = FilterInfoProviderHelper.BuildFilterConditions(this, this.Filter, sqlData.LeadingStatements);
			
			if (filterSql != null)
			{
				sqlData.Conditions.Add(filterSql.First);
				// ReSharper disable once LoopCanBeConvertedToQuery
				// Resharper's suggestion ruins the code readability.
				foreach (var j in filterSql.Second)
					toJoin.AddUnique(j.TableName);
			}

			this.TablesHierarchy.AddJoins(sqlData.Joins, toJoin);
			// Leading statements are copied into Statements here, so they precede the statements
			// GenerateSqlData appends afterwards.
			sqlData.CopyLeadingStatements();
		}

		private void AddOrderAndPagingInfo(SqlSelect sql, string fallbackSortField, bool alwaysAddSortField = false)
		{
			var tablesNeeded = new List<string>();
			// The Order entries are rewritten in place from column names to sort expressions, and
			// the tables those expressions read are gathered for joining.
			this.Order.UpdateFields(f => this.GetMappedField(f, tablesNeeded, true));
			this.Order.AddToList(sql.Order);
			
			// The | binds tighter than &&, so the fallback is added when there is no user order or
			// alwaysAddSortField is set, and only if it is not already sorted on, compared
			// case-insensitively. For example, an empty Order with fallback Id gives ORDER BY Id.
			if (!fallbackSortField.IsNullOrEmpty() && ((this.Order.Count == 0) | alwaysAddSortField && !sql.Order.Any(f => f.Field.EqualsIgnoreCase(fallbackSortField))))
				sql.Order.Add(new FieldOrder(fallbackSortField));
				
			if (this.IsPaging)
				sql.SetPagingInfo(this);
				
			this.TablesHierarchy.AddJoins(sql.Joins, tablesNeeded);
		}
		
		/// <summary>
		/// Runs inside a read-uncommitted transaction; Count is reset first and then set from the
		/// count result or the number of rows read.
		/// </summary>
		public IList<RowNamedValues> GetRows(SummaryState summary, Guid? cancellationToken = default(Guid?))
		{
			this.Count = 0;
			IList<RowNamedValues> ret = new List<RowNamedValues>();

			using (var db = DbHelper.Create())
			{
				db.BeginTransaction(IsolationLevel.ReadUncommitted);

				try
				{
					var sqlData = this.GenerateSqlData(db, summary);
					// GenerateSqlData has computed the permissions, so Value is set; without the
					// View flag an empty list is returned before any query runs.
					var cachedMinPermissions = this.MinEndpointPermissions.Value;

					if (!cachedMinPermissions.HasFlag(EndpointPermissions.View))
					{
						return ret;
					}

					List<IDataProcessor> processors = this.CreateProcessors();

					if (processors != null)
					{
						// Processors are initialized once before any row is read, and initialized
						// again after they have processed summary values.
						foreach (var p in processors)
							p.Initialize();
					}

					SqlStatementCollection sql = sqlData.Statements;

					using (var disposer = CancellableDatabaseQueries.RegisterReader(db.CreateReader(sql), cancellationToken))
					{
						var reader = disposer.Object;
						
						try
						{
							List<string> columnNames = new List<string>();

							// Column names are read once and used as keys for every row.
							int columnsCount = reader.Reader.FieldCount;

							for (int i = 0; i < columnsCount; ++i)
							{
								columnNames.Add(reader.Reader.GetName(i));
							}

							while (reader.Read())
							{
								RowNamedValues values = new RowNamedValues();

								for (int i = 0; i < columnsCount; ++i)
								{
									values[columnNames[i]] = reader.GetNValue(i);
								}

								ret.Add(values);
							}

							// A second result set holds the total count when a count query was
							// appended; otherwise the total is the number of rows read. For
							// example, a page of 50 rows with a count of 1234 sets Count to 1234.
							this.Count = reader.NextResult() && reader.Read() ? reader.GetInt(0) : ret.Count;
							
							// An empty result or a start past the total returns before summaries
							// and processors are applied.
							if (this.Count == 0 || this.Start > this.Count)
							{
								return ret;
							}
						}
						catch (DbException)
						{
							disposer.HandleException();
							throw;
						}
					}

					// Totals for groups cut by the page edges: the first row's group values are
					// captured when this is not the first page, and the last row's when more rows
					// follow.
					if (!this.HasPartialDataConfig && summary != null && summary.IsActive && ret.Count > 0)
					{
						// Save group by fields names so that we can pass the list around more easily
						var activeGroups = new GroupValuesSets();
						summary.GroupBy.ForEach(activeGroups.AddSet);

						// Save the first and last values from the bottom of the grid
						if (this.Start > 0)
							activeGroups.AddValues(ret[0]);

						if (this.Start + this.Limit < this.Count)
							activeGroups.AddValues(ret[ret.Count - 1]);

						SqlStatementCollection tempSelectStatements = new SqlStatementCollection(true);
						tempSelectStatements.AddRange(sqlData.LeadingStatements);
						Queue<GroupValuesSets> groupSetsQueue = new Queue<GroupValuesSets>();
						
						// Build sql queries to fetch total sums for each fetched group
						while (activeGroups.HasValues)
						{
							activeGroups.CleanValues();
							
							var select = new SqlSelect(sqlData.MainTable);
							sqlData.AddJoinsAndConditions(select);

							this.AddSummarySql(select, summary.SummaryFields, activeGroups);
							tempSelectStatements.Add(select);

							// The clone keeps this level's sets and values in the queue, because
							// RemoveLast changes activeGroups for the next pass.
							groupSetsQueue.Enqueue(activeGroups.Clone());
							activeGroups.RemoveLast();
						}

						// The queued selects return one result set each, in the order they were
						// enqueued, so each result set is matched to the next dequeued level.
						if (groupSetsQueue.Count > 0)
						{
							// Execute prepared sql queries	
							using (var disposer = CancellableDatabaseQueries.RegisterReader(db.CreateReader(tempSelectStatements), cancellationToken))
							{
								var reader = disposer.Object;
								
								try
								{
									while (groupSetsQueue.Count > 0)
									{
										Dictionary<string, int> columns = new Dictionary<string, int>();

										// Summary field ordinals are looked up from each result
										// set's schema by column name.
										using (var schema = reader.Reader.GetSchemaTable())
										{
											for (int i = 0; i < schema.Rows.Count; ++i)
											{
												var columnName = (string) schema.Rows[i]["ColumnName"];
												if (summary.SummaryFields.Contains(columnName))
													columns[columnName] = i;
											}
										}

										GroupValuesSets currentGroup = groupSetsQueue.Dequeue();
										
										// Assign total columns to each group
										while (reader.Read())
										{
											// Group values are read from the leading ordinals,
											// because AddSummarySql selects the group fields
											// before the SUM fields.
											SummaryValues currentSummary = summary.AddGroup(currentGroup.Select((t, i) => reader.GetNValue(i)).ToList());

											foreach (string s in summary.SummaryFields)
											{
												int index;
												if (columns.TryGetValue(s, out index))
													currentSummary.Summaries[s] = reader.GetNValue(index);
											}
										}

										// Reading stops when no further result set is returned.
										if (reader.NextResult() == false)
											break;
									}
								}
								catch (DbException)
								{
									disposer.HandleException();
									throw;
								}
							}
						}

						// Convert encoded values back
						if (processors != null && summary.HasSummaries)
						{
							RowNamedValues values = new RowNamedValues();

							foreach (var o in summary.Values)
							{
								for (int j = 0; j < o.GroupsValues.Count(); ++j)
								{
									values[summary.GroupBy[j]] = o.GroupsValues[j];
								}

								foreach (var p in processors)
								{
									p.Process(values);
								}

								for (int j = 0; j < o.GroupsValues.Count(); ++j)
								{
									o.GroupsValues[j] = values[summary.GroupBy[j]];
								}
							}

							foreach (var p in processors)
								p.Initialize();
						}
					}

					if (processors != null)
					{
						// Convert encoded values back
						foreach (var row in ret)
						{
							foreach (var p in processors)
							{
								p.Process(row);
							}
						}
					}
				}
				catch
				{
					// Any failure stops the transaction from committing on dispose, and the
					// exception is rethrown.
					db.CommitOnDispose = false;
					throw;
				}
			}

			return ret;
		}
		
		/// <summary>
		/// Throws KeyNotFoundException for an unknown column name; adds the column's tables when a
		/// list is given and returns its sort or select expression.
		/// </summary>
		private string GetMappedField(string field, List<string> tablesNeeded, bool forSorting)
		{
			var c = this.DataColumnsConfigMap[field];
			
			if (tablesNeeded != null)
				c.AddNeededTables(tablesNeeded);

			return c.GetField(forSorting);
		}

		/// <summary>
		/// Selects the group fields followed by SUMs, grouped automatically, filtered by an OR of
		/// one AND group per captured row. For example, a Country set with values US and DE gives
		/// (Country = US) OR (Country = DE) and one total row per country.
		/// </summary>
		private void AddSummarySql(SqlSelect sql, ICollection<string> summaryFields, GroupValuesSets groupsValuesSets)
		{
			if (groupsValuesSets.IsEmpty())
				throw new ArgumentException("groupBy is null or empty.", "groupsValuesSets");

			if (summaryFields == null || summaryFields.Count == 0)
				throw new ArgumentException("The summary fields list is empty.", "summaryFields");

			var c = new SqlConditions(SqlLogicalOperator.Or);
			sql.Where.Add(c);

			sql.AutoGroup = true;
			
			var tablesNeeded = new List<string>();

			foreach (var groupValue in groupsValuesSets)
			{
				sql.AddField(this.GetMappedField(groupValue.Name, tablesNeeded, false));
			}

			this.InsertSummaryAggregations(sql, summaryFields, tablesNeeded);

			for (int i = 0; i < groupsValuesSets.ValuesCount; ++i)
			{
				var g = new SqlConditions(SqlLogicalOperator.And);

				// ReSharper disable once LoopCanBeConvertedToQuery
				// Resharper's suggestion ruins the code readability.
				foreach (var groupValue in groupsValuesSets)
				{
					var name = this.DataColumnsConfigMap[groupValue.Name].GetField();
					var value = groupValue.Value[i];
					object v;

					// DateTime values are compared as date strings, null or DBNull as IS NULL,
					// strings as string parameters and anything else as plain parameters.
					if (value is DateTime)
					{
						v = SqlHelper.GetDateString((DateTime)value);
					}
					else
					{
						// ReSharper disable once MergeIntoPattern
						if (value == null || value == DBNull.Value)
						{
							g.Add(name, SqlComparisonOperator.IsNull);
							continue;
						}

						v = value;
					}


					g.Add(name, SqlComparisonOperator.Equals, v is string ? ValueMode.StringParameter : ValueMode.Parameter, v);
				}

				c.Add(g);
			}

			this.TablesHierarchy.AddJoins(sql.Joins, tablesNeeded);
		}

		/// <summary>
		/// Adds a SUM aliased by the field name for each summary field the user may see, skipping
		/// the rest; a field whose alias is already selected throws.
		/// </summary>
		private bool InsertSummaryAggregations(SqlSelect sql, IEnumerable<string> summaryFields, List<string> tablesNeeded)
		{
			var res = false;

			foreach (var field in summaryFields)
			{
				var config = this.DataColumnsConfigMap[field];

				if (!config.HasPermission(this.Permissions))
					continue;

				if (sql.Fields.Any(f => f.Alias == field))
					throw new ApplicationException();

				if (!res)
					res = true;
				
				config.AddNeededTables(tablesNeeded);
				sql.Fields.Add(new SqlAggregateField(config.GetField(), SqlAggregationType.Sum, field));
			}

			return res;
		}
		
		/// <summary>
		/// Returns null when the column has no list filter.
		/// </summary>
		public List<NameValuePair<Object>> GetDistinctValues(string field)
		{
			var listFilterId = this.DataColumnsConfigMap[field].ListFilterId;

			if (listFilterId.IsNullOrEmpty())
				return null;

			return FilterInfoProviderHelper.GetDistinctValues(this, listFilterId, this.User);
		}
		
		/// <summary>
		/// Returns null when no filter config matches the column's filter id or the user lacks its
		/// permission.
		/// </summary>
		public FilterItem GetMappedFilterItem(string field, bool isListFilter)
		{
			var c = this.DataColumnsConfigMap[field];
			var itemId = isListFilter ? c.ListFilterId : c.FilterId;
			var filterInfo = this.FilterConfig.FirstOrDefault(f => f.Item.Id == itemId);

			if (filterInfo == null || filterInfo.HasPermission(Permissions) == false)
				return null;

			return filterInfo.Item;
		}

		public void InitializeIsHistoryFilter(GlobalFilter globalFilter)
		{
			this.IsHistoryFilter = globalFilter != null && globalFilter.HasSearches;
		}

		/// <summary>
		/// Adds global node, date and search conditions to the given group, or to Filter, which is
		/// created when missing. An existing filter is kept as a subgroup, so A OR B becomes (A OR
		/// B) AND (global conditions).
		/// </summary>
		public void AddGlobalFilter(GlobalFilter globalFilter, FilterGroup filter = null, List<FilterItem> filterItems = null, bool purgeFilter = false)
		{
			if (globalFilter == null)
				return;
				
			var filterIds = this.GetGlobalFilterIds();
				
			// Nothing is added unless purging or the global filter has a date range or searches.
			if (!purgeFilter && !globalFilter.HasDateRange && !globalFilter.HasSearches)
				return;

			if (filter == null)
			{
				if (this.Filter == null)
					this.Filter = new FilterGroup();

				filter = this.Filter;
			}
			
			if (filter.IsSet)
			{
				var subGroup1 = new FilterGroup(filter.LogicalOperator, false);
				subGroup1.Conditions.AddRange(filter.Conditions);
				subGroup1.Groups.AddRange(filter.Groups);
				filter.Conditions.Clear();
				filter.Groups.Clear();
				filter.Groups.Add(subGroup1);
				filter.LogicalOperator = SqlLogicalOperator.And;
				var subGroup2 = new FilterGroup();
				filter.Add(subGroup2);
				filter = subGroup2;
			}

			if (filterItems == null)
				filterItems = FilterInfoProviderHelper.GetFilterConfig(this, null, this.User, FilterDestination.Data);

			// For purges, the selected endpoints or tags become a Contains condition on the
			// matching filter item; First throws if that item is not in filterItems.
			if (purgeFilter && globalFilter.Nodes.IsValid)
			{
				if (globalFilter.Nodes.NodesType == NodeType.Endpoint)
				{
					var endpointsFilter = filterItems.First(i => i.Id == filterIds.Endpoints);
					var editFilter = endpointsFilter.CreateCondition();
					editFilter.Operator = (int)ListConditionOperator.Contains;
					editFilter.Value = globalFilter.NodesIds;
					filter.Conditions.Add(editFilter);
				}
				else if (globalFilter.Nodes.IsTagType())
				{
					var filterItem = filterItems.First(i => i.Id == filterIds.Tags);
					var editFilter = filterItem.CreateCondition();
					editFilter.Operator = (int)ListConditionOperator.Contains;
					editFilter.Value = globalFilter.NodesIds;
					filter.Conditions.Add(editFilter);
				}
			}

			if (globalFilter.HasDateRange)
			{
				var dateRangeFilter = filterItems.First(i => i.Id == filterIds.DateId);
				var editFilter = dateRangeFilter.CreateCondition();
				filter.Conditions.Add(editFilter);

				var operator_ = globalFilter.Range.Operator.Value;

				// The On range becomes two inclusive conditions, start ≤ date and date ≤ end.
				if (operator_ == DateConditionOperator.On)
				{
					editFilter.Operator = (int)DateConditionOperator.OnOrAfter;
					editFilter.Value = globalFilter.Range.StartDate;

					var editFilter2 = dateRangeFilter.CreateCondition();
					editFilter2.Operator = (int)DateConditionOperator.OnOrBefore;
					editFilter2.Value = globalFilter.Range.EndDate;
					filter.Conditions.Add(editFilter2);

				}
				else
				{
					editFilter.Operator = (int)operator_;

					// Before and After take StartDate; other operators keep only the operator.
					if (operator_ == DateConditionOperator.Before || operator_ == DateConditionOperator.After)
						editFilter.Value = globalFilter.Range.StartDate;
				}
			}

			if (globalFilter.HasSearches)
			{
				this.IsHistoryFilter = true;
				var subGroup = new FilterGroup();
				var searchFilter = filterItems.First(i => i.Id == filterIds.SearchId);
				
				if (globalFilter.HasMultipleSearches())
				{
					var endpointFilter = filterItems.First(i => i.Id == filterIds.EndpointId);

					globalFilter.AddMultipleSearchesFilter(subGroup, () => (IntFilterCondition)endpointFilter.CreateCondition(),
						() => (IntFilterCondition)searchFilter.CreateCondition());
				}
				else
				{
					globalFilter.AddSingleSearchFilter(subGroup, (IntFilterCondition)searchFilter.CreateCondition());
				}

				filter.Add(subGroup);
			}
			else 
			{
				this.IsHistoryFilter = false;
			}
		}

		/// <summary>
		/// Replaces Filter with the given group, marks the statements as nested, and sets the WHERE
		/// clause and joins from it; a filter that yields no conditions leaves sql and joins
		/// untouched.
		/// </summary>
		protected void PrepareSqlForPurge(FilterGroup filter, SqlClauseWithWhere sql, List<ISqlJoin> joins, SqlStatementCollection statements) 
		{
			if (sql == null) 
				throw new ArgumentNullException("sql");

			if (joins == null)
				throw new ArgumentNullException("joins");

			if (statements == null)
				throw new ArgumentNullException("statements");

			statements.Nested = true;
			this.Filter = filter;
			var conditions = FilterInfoProviderHelper.BuildFilterConditionsAndJoins(this, this.Filter, statements);
			if (conditions != null) 
			{
				sql.Where = conditions.First;
				joins.AddRange(conditions.Second);
			}
		}

		public void ScheduleDataPurge(ServiceSchedule schedule, FilterGroup filter, GlobalFilter globalFilter)
		{
			// The contract carries the generated purge statements and no user.
			this.ScheduleDataPurge(schedule, null,
				contract =>
					{
						contract.SetStatements(this.GetPurgeSqls(filter, globalFilter, null));
						contract.User = null;
					});
		}

		public void ScheduleDataPurge(ServiceSchedule schedule, PurgeDataTaskOptions taskOptions)
		{
			this.ScheduleDataPurge(schedule, taskOptions, null);
		}

		private void ScheduleDataPurge(ServiceSchedule schedule, PurgeDataTaskOptions taskOptions, Action<PurgeDataContract> action)
		{
			// A new contract is built when there is no schedule, the schedule is new, there are no
			// options, or the options are editable; otherwise the schedule is re-queued with its
			// type and existing options.
			if (schedule == null || schedule.IsNew || taskOptions == null || taskOptions.CanEdit)
			{
				var contract = this.CreatePurgeDataContract(taskOptions);
				action?.Invoke(contract);
				ServicesHelper.Schedule(contract, schedule);
			}
			else
			{
				ServicesHelper.Schedule(new ServiceTaskWithInfo(schedule.Type, taskOptions), schedule);
			}
		}

		public SqlStatementCollection GetPurgeSqls(PurgeDataTaskOptions taskOptions)
		{
			if (taskOptions == null)
				throw new ArgumentNullException("taskOptions");

			// The purge filter is built with the purging filter config; valid Nodes are passed on
			// as a node-only global filter.
			var filterGroup = taskOptions.Filter?.BuildFilter(FilterInfoProviderHelper.GetFilterConfig(this, null, this.User, FilterDestination.Purging));

			return this.GetPurgeSqls(filterGroup, this.Nodes.IsValid
				? new GlobalFilter
					{
						Nodes = this.Nodes
					}
				: null, taskOptions);
		}

		private SqlStatementCollection GetPurgeSqls(FilterGroup filterGroup, GlobalFilter globalFilter, PurgeDataTaskOptions taskOptions)
		{
			if (filterGroup != null)
			{
				// A given group that is empty after cleanup throws, since the purge would have no
				// condition; a null group becomes an empty group and is passed on.
				if (!filterGroup.IsSetAfterCleanUp())
					throw new InformationException("This service job is invalid. It would remove all data.");
			}
			else
			{
				filterGroup = new FilterGroup();
			}

			// The flag is set before permissions are ensured and always reset in finally, even
			// when generation throws.
			this.generatingPurgeSqlStatements = true;

			this.EnsureMinEndpointPermissions();

			try
			{
				DateFilterCondition.SetUseMnemonics(filterGroup);
				return this.GetPurgeSqlsInternal(filterGroup, globalFilter, taskOptions);
			}
			finally
			{
				this.generatingPurgeSqlStatements = false;
			}
		}

		public ExportResult Export(SqlExportConfig config, ExportInfo info, ExportRequestParams requestParams, Action<DataGridState> filterCreator)
		{
			if (config == null)
				throw new ArgumentNullException("config");

			if (info == null)
				throw new ArgumentNullException("info");

			if (requestParams == null)
				throw new ArgumentNullException("requestParams");

			if (filterCreator == null)
				throw new ArgumentNullException("filterCreator");

			using (var helper = DbHelper.Create())
			{
				var range = info.Range;

				// All clears paging and applies no filter; Visible uses the request paging and
				// filter; Filtered uses the filter without paging; any other range returns null.
				switch (range)
				{
					case DataRange.All:
						this.SetPagingParams();
						break;
					case DataRange.Visible:
						this.SetPagingParams(requestParams);
						filterCreator(this);
						break;
					case DataRange.Filtered:
						this.SetPagingParams();
						filterCreator(this);
						break;
					default:
						return null;
				}

				if (info.IsScheduled)
				{
					DateFilterCondition.SetUseMnemonics(this.Filter);
				}

				// The request's sort is appended after any existing order.
				this.Order.AddRange(requestParams.GetSort());

				helper.OpenConnection();

				// Only the SQL text is built here, with the total placed first when requested;
				// Exporter runs it later.
				config.Sql = this.GenerateSqlData(helper, null, info.CalculateTotal).Statements.ToString();

				List<int> toRemove = null;

				// Indexes of inactive columns are collected, then ColumnsOrder drops them and
				// shifts the remaining indexes down once for each removed index below them. For
				// example, with column 1 inactive, [4, 1, 0] becomes [3, 0].
				for (int i = 0; i < this.DataColumnsConfig.Count; ++i)
				{
					if (this.IsColumnActive(this.DataColumnsConfig[i]) == false)
					{
						if (toRemove == null)
							toRemove = new List<int>();

						toRemove.Add(i);
					}
				}

				if (toRemove != null)
				{
					for (int i = requestParams.ColumnsOrder.Count - 1; i >= 0; --i)
					{
						int index = requestParams.ColumnsOrder[i];

						if (toRemove.Contains(index))
						{
							requestParams.ColumnsOrder.Remove(index);
						}
						else
						{
							foreach (var item in toRemove)
							{
								if (requestParams.ColumnsOrder[i] > item)
									--index;
							}

							requestParams.ColumnsOrder[i] = index;
						}
					}
				}

				// The SQL is built before the export check, and nothing is exported without the
				// Export permission.
				if (this.CanExport)
				{
					config.Processors = this.CreateProcessors();
				}
				else
				{
					return null;
				}

				// Export columns are those with export config and permission, in config order.
				config.ColumnsConfig.AddRange(this.DataColumnsConfig.Where(c => c.HasExportConfig && c.HasPermission(this.Permissions)).Select(c => c.ExportConfig).ToList());
			}

			// Runs after the connection is disposed, using the SQL text stored in config.
			return Exporter.Export(config, info, requestParams);
		}

		public Dictionary<string, SqlFieldName> FilterMap
		{
			get { return filterMap ?? (filterMap = CreateFilterMap()); }
		}

		SqlFieldName IFilterInfoProvider.GetFilterInfo(string id)
		{
			// Throws KeyNotFoundException for a filter id the subclass map does not contain.
			return this.FilterMap[id];
		}

		protected abstract SqlStatementCollection GetPurgeSqlsInternal(FilterGroup filter, GlobalFilter globalFilter, PurgeDataTaskOptions taskOptions);
		protected abstract SqlFieldName EndpointIdColumn { get; }

		protected abstract PurgeDataContract CreatePurgeDataContract(PurgeDataTaskOptions taskOptions);

		protected Pair<ISqlWhereClause, SqlFieldName> CreateTagsEndpointsFilterCondition(IFilterCondition condition, SqlFieldName field, SqlStatementCollection statements)
		{
			return CreateTagsEndpointsFilterCondition(condition, field, statements, this.Destination, this.User, this.generatingPurgeSqlStatements);
		}

		/// <summary>
		/// Turns a tag or endpoint list condition into allowed-endpoint SQL: the safe ids use the
		/// condition's values only for Contains and DoesNotContain, the generated statements are
		/// inserted at the front of the collection, and the condition is built for the operator.
		/// </summary>
		internal static Pair<ISqlWhereClause, SqlFieldName> CreateTagsEndpointsFilterCondition(IFilterCondition condition, SqlFieldName field, SqlStatementCollection statements, DataDestination destination, UserInfo user, bool isPurging = false)
		{
			if (user == null)
				throw new ArgumentNullException("user");
			
			// ReSharper disable once MergeConditionalExpression
			// Resharper's version suggestion ruins the code readability.
			var filter = condition as IntListFilterCondition;
			
			// Only IntListFilterCondition is accepted; any other condition type throws.
			if (filter == null)
				throw new ApplicationException("The filter condition has an invalid type.");

			var op = filter.Operator;
			var safeIds = ServicesRegistry.TagsHierarchy.GetSafeIds(user.Permissions, op == ListConditionOperator.Contains || op == ListConditionOperator.DoesNotContain ? filter.Value : null, destination);
			var sqlData = EndpointsDataHandler.GenerateAllowedEndpointsSqlData(safeIds, field, destination, true, user, null, isPurging);
			statements.Insert(0, sqlData.Statements);

            return new Pair<ISqlWhereClause, SqlFieldName>(sqlData.CreateCondition(op), field);
		}

		protected virtual List<Pair<string, string[]>> GetColumnsToHideConfig()
		{
			return null;
		}

		/// <summary>
		/// For each configured column the user has hidden in this grid configuration, hides that
		/// column and its dependent columns; names accumulate across calls.
		/// </summary>
		public void UpdateColumnsToHide(string configurationKey)
		{
			var hideConfig = this.GetColumnsToHideConfig();

			if (hideConfig.IsEmpty())
				return;

			var gridConfiguration = ServicesRegistry.UserSettings.UI.GridConfigurations.Get(configurationKey, false, false);

			if (gridConfiguration?.Value == null || gridConfiguration.Value.Hidden.IsEmpty())
				return;

			foreach (var pair in hideConfig)
			{
				if (!gridConfiguration.Value.Hidden.Contains(pair.First))
					continue;

				this.columnsToHide.AddUnique(pair.First);

				if (!pair.Second.IsEmpty())
				{
					foreach (var column in pair.Second)
						this.columnsToHide.AddUnique(column);
				}
			}
		}

		/// <summary>
		/// Filter item ids that AddGlobalFilter looks up for nodes, dates and searches.
		/// </summary>
		protected class GlobalFilterIds
		{
			public string Tags { get; set; }
			public string Endpoints { get; set; }
			public string DateId { get; set; }
			public string EndpointId { get; set; }
			public string SearchId { get; set; }
		}

		/// <summary>
		/// Statements holds the final batch, LeadingStatements the setup statements it starts with,
		/// while Joins and Conditions are shared by the id, count and summary selects.
		/// </summary>
		private class SqlData
		{
			public SqlData()
			{
				this.Statements = new SqlStatementCollection(true);
				this.LeadingStatements = new SqlStatementCollection(true);
				this.Joins = new List<ISqlJoin>();
				this.Conditions = new SqlConditions { Top = false };
			}

			public SqlStatementCollection Statements { get; }
			public SqlStatementCollection LeadingStatements { get; }
			public string MainTable { get; set; }
			public List<ISqlJoin> Joins { get; }
			public SqlConditions Conditions { get; }

			public void AddJoinsAndConditions(SqlSelect sql)
			{
				sql.Joins.AddRange(this.Joins);
				sql.Where.AddRange(this.Conditions);
			}

			public void CopyLeadingStatements()
			{
				this.Statements.AddRange(this.LeadingStatements);
			}
		}

		/// <summary>
		/// One entry per group-by column, each holding a value list; the i-th values across all
		/// entries form one captured row, and ValuesCount is the number of captured rows.
		/// </summary>
		private class GroupValuesSets : List<NameValuePair<List<Object>>>
		{
			public int ValuesCount { get; private set; }

			public bool HasValues
			{
				get
				{
					return this.Count > 0 && this.ValuesCount > 0;
				}
			}
			
			public void AddSet(String groupBy)
			{
				this.Add(new NameValuePair<List<Object>>(groupBy, new List<Object>()));
			}

			public void AddValues(RowNamedValues row)
			{
				this.ForEach(g => g.Value.Add(row[g.Name]));
				this.ValuesCount++;
			}

			/// <summary>
			/// Compares each captured row with every later row and marks the first later row equal
			/// on all sets, for example when the first and last grid rows share a group.
			/// </summary>
			public void CleanValues()
			{
				var toRemove = new List<int>();

				for (int i = 0; i < this.ValuesCount; ++i)
				{
					for (int j = i + 1; j < this.ValuesCount; j++)
					{
						if (this.All(set => Object.Equals(set.Value[i], set.Value[j])))
						{
							toRemove.Add(j);
							break;
						}
					}
				}

				for (int i = toRemove.Count - 1; i >= 0; i--)
				{
					this.ForEach(s => s.Value.RemoveAt(i));
					this.ValuesCount--;
				}
			}

			public GroupValuesSets Clone()
			{
				GroupValuesSets clone = new GroupValuesSets();
				clone.ValuesCount = this.ValuesCount;

				foreach (var set in this)
				{
					clone.Add(new NameValuePair<List<Object>>(set.Name, new List<Object>(set.Value)));
				}

				return clone;
			}

			/// <summary>
			/// Removes the last group-by column, so the next summary pass groups one level coarser.
			/// </summary>
			public void RemoveLast()
			{
				this.RemoveAt(this.Count - 1);
			}
		}

		/// <summary>
		/// Name is the result alias and lookup key, Field the base column, Definition an optional
		/// custom select expression and SortField an optional sort override.
		/// </summary>
		protected class DataColumnConfig : ProtectedConfig
		{
			public DataColumnConfig(String name, SqlFieldName field, String filterId = null, String listFilterId = null, Permission? permission = null, SqlSelectField definition = null, string sortField = null)
				: base(permission)
			{
				if (String.IsNullOrEmpty(name))
					throw new ArgumentException("name cannot be null or empty.", "name");

				if (field == null)
					throw new ArgumentNullException("field");
				
				this.Name = name;
				this.Field = field;
				this.FilterId = filterId;
				this.ListFilterId = listFilterId;
				this.Definition = definition;
				this.SortField = sortField;
			}

			public SqlFieldName Field { get; }
			public string SortField { get; }

			public String Name { get; set; }
			public String FilterId { get; }
			public String ListFilterId { get; }
			public SqlSelectField Definition { get; }
			public ExportColumnConfig ExportConfig { get; set; }

			private List<DbTable> extraTablesNeeded;

			public List<DbTable> ExtraTablesNeeded
			{
				get { return extraTablesNeeded ?? (extraTablesNeeded = new List<DbTable>()); }
			}

			/// <summary>
			/// Yields the field's table first, then any extra tables, without creating the extra
			/// list.
			/// </summary>
			public IEnumerable<string> GetNeededTables()
			{
				yield return this.Field.TableName;

				if (extraTablesNeeded != null)
				{
					foreach (var table in extraTablesNeeded)
						yield return table.TableName;
				}
			}

			public void AddNeededTables(List<string> tablesNeeded)
			{
				foreach (var table in GetNeededTables())
				{
					tablesNeeded.AddUnique(table);
				}
			}

			public bool HasExportConfig
			{
				get
				{
					return this.ExportConfig != null;
				}
			}

			private SqlSelectField CloneDefinition(bool addAlias)
			{
				// The definition is cloned so that setting the alias does not change the shared
				// definition.
				var def = this.Definition.Clone();
				def.Alias = addAlias ? this.Name : string.Empty;
				return def;
			}

			public SqlSelectField GetSelectField()
			{
				if (this.Definition != null)
					return this.CloneDefinition(true);

				return new SqlSelectField(this.Field, this.Name);
			}

			/// <summary>
			/// Order of precedence: SortField when sorting, then the definition expression without
			/// alias, then the plain field name.
			/// </summary>
			public string GetField(bool forSorting = false)
			{
				if (forSorting && this.SortField != null)
					return this.SortField;

				if (this.Definition != null)
					return this.CloneDefinition(false).ToString();

				return this.Field;
			}
		}

		private class DataCache
		{
			private readonly DataGridState state;
			private EndpointsPermissionsInfoCollection endpointsPermissions;
			private List<int> tagsSafeNodes;

			public DataCache(DataGridState state)
			{
				if (state == null)
					throw new ArgumentNullException("state");

				this.state = state;
			}

			public List<int> TagsSafeNodes
			{
				get
				{
					return tagsSafeNodes ?? (tagsSafeNodes = this.state.Nodes.GetSafeNodes(this.state.Destination, this.state.User));
				}
			}

			/// <summary>
			/// Uses the given connection, or opens its own and disposes it after the query; the
			/// result is cached for later calls.
			/// </summary>
			public EndpointsPermissionsInfoCollection GetEndpointsPermissions(IDb db)
			{
				if (endpointsPermissions != null)
					return endpointsPermissions;

				var isTag = this.state.Nodes.NodesType != NodeType.Endpoint;

				using (var disposer = new Disposer<IDb>())
				{
					if (db == null)
					{
						db = disposer.Object = DbHelper.Create();
						db.OpenConnection();
					}

					endpointsPermissions = ServicesRegistry.PermissionsProvider.GetEndpointsPermissions(
						db,
						isTag ? TagsSafeNodes : this.state.Nodes.Nodes,
						isTag,
						this.state.User);
				}

				return endpointsPermissions;
			}
		}
	}
}
