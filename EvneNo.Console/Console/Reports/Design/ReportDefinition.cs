namespace EvneNo.Console.Reports.Design
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Linq;
	using EvneNo.Console.Config;
	using EvneNo.Console.Endpoints;
	using EvneNo.Console.Reports.Entities;
	using EvneNo.Console.Reports.Filtering;
	using EvneNo.Console.Security;
	using EvneNo.Data;
	using EvneNo.Data.SqlBuilder;

	/// <summary>
	/// An entity that defines a report object in the report generator.
	/// </summary>
	public class ReportDefinition : BaseReportDefinition
	{
		#region Fields

		private bool inSeries;
		private ReportDefinition parent;
		private ReportDefinition pagingReport;
		private Pair<NamedElementCollection<Filter>, FilterAvailabilities?> cachedFilters;
		private RuntimeConfig configuration;

		#endregion

		#region Constructors

		public ReportDefinition( Engine engine )
			: base( engine )
		{
			this.Initialize();
		} // ReportDefinition

		#endregion

		#region Private methods

		private void Initialize()
		{
			this.JoinTypes = new Dictionary<BaseReportDefinition, SqlJoinType>();
			this.ReportsLinks = new List<ReportsLink>();
		} // Initialize

		#endregion

		#region Properties

		public Dictionary<BaseReportDefinition, SqlJoinType> JoinTypes { get; private set; }
		public List<ReportsLink> ReportsLinks { get; private set; }

		/// <summary>
		/// Gets or sets maximum specified number of rows that this report object can return when it is generated using 
		/// the SELECT TOP SQL syntax. Zero (0) means that this functionality is not used, and there is no limitation.
		/// </summary>
		public uint Top { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether to use DISTINCT SQL syntax when generating the query for this report.
		/// </summary>
		/// <value>
		/// 	<c>true</c> to use the DISTINCT SQL syntax; otherwise, <c>false</c>.
		/// </value>
		public bool Distinct { get; set; }

		/// <summary>
		/// Gets a value indicating whether the report is configured to display a maximum specified number of rows.
		/// </summary>
		public bool IsTop
		{
			get { return this.Top != 0; }
		} // IsTop

		internal override RuntimeConfig Config
		{
			get { return IsMainReport ? this.configuration : this.parent.Config; }
		} // Config

		private bool IsMainReport
		{
			get { return this.parent == null; }
		} // IsMainReport

		#endregion

		#region BaseReportDefinition overrides

		/// <summary>
		/// Collects filters from the entities behind this report's own field columns only; a field
		/// or entity listed in any Exclude contributes nothing.
		/// </summary>
		public override NamedElementCollection<Filter> GetFilters()
		{
			List<Exclude> excludes = this.GetExcludes();
			return
				RemoveLowPriorityFilters(
					this.Columns
						.OfType<FieldColumnConfig>().Select( 
							c => c.GetField() ).Where( f => excludes.All( e => e.Element != f ) ) // Get all fields
						.Select( f => f.Entity ).Distinct().Where( en => excludes.All( e => e.Element != en ) ) // Get all entities
						.SelectMany( e => e.GetFilters() ).ToList() );
		} // GetFilters

		#region GetAllFilters

		public NamedElementCollection<Filter> GetAllFilters( FilterAvailabilities? purpose = FilterAvailabilities.RuntimeColumns )
		{
			// Build a collection of filters that could be used in this report and its dependent reports 
			// for the specified purpose.

			if( this.cachedFilters != null && this.cachedFilters.Second == purpose )
			{
				return this.cachedFilters.First;
			}

			this.PropagateCustomAggregations();

			var filters = new List<Filter>();
			// A filter is accepted only if applicable to the purpose and not already present by
			// reference; same-named filters are deduplicated separately below.
			var filterAdded = new Func<Filter, bool>( f => f.IsApplicable( purpose ) && !filters.Contains( f ) );

			// Retrieve all fields' filters 

			if( !purpose.HasValue || purpose.Value.HasFlag( FilterAvailabilities.Columns ) )
			{
				foreach( var columnConfig in this.Columns )
				{
					var add = false;
					var aggregatesColumns = false;
					var hasCountAggregation = false;

					var config = columnConfig;
					// Walks the chain of referenced columns down to the source field; any
					// aggregation on the way marks the column as aggregated, and a Count anywhere
					// stops the walk.
					do
					{
						if( !aggregatesColumns && config.HasAggregation )
						{
							aggregatesColumns = true;
						}

						if( config.AggregationType == AggregationType.Count )
						{
							hasCountAggregation = true; 
							break;
						}

						var refConfig = config as RefColumnConfig;
						if( refConfig == null )
						{
							break;
						}

						config = refConfig.Column;

					} while( true );

					// A counted column is always filtered as an integer, whatever the source
					// field's type.
					if( hasCountAggregation )
					{
						var filter = new ColumnFilter( columnConfig ) { Type = ColumnType.Int };

						if( columnConfig.AggregationType == AggregationType.Count 
							&& filter.Title == columnConfig.GetField().Title )
						{
							filter.Title = filter.Title + " (Count)";
						}
						
						filters.Add( filter );
					}
					else if( aggregatesColumns )
					{
						add = true;
					}
					else
					{
						// Filter the original Filter collection taking into account the purpose of filtering

						var fieldFilters = columnConfig.GetField().Filters.Where( filterAdded ).ToList();
						if( fieldFilters.Count > 0 )
						{
							foreach( var fieldFilter in fieldFilters )
							{
								// See if a filter is already added

								if( !filters.Any( f => f.Name == fieldFilter.Name ) )
								{
									filters.Add( new ColumnFilter( columnConfig, fieldFilter ) );
								}
							}
						}
						else
						{
							add = true;
						}
					}

					// A generic column filter is added when the column has no usable field filter,
					// or unconditionally when AllColumnFilters is requested.
					if( add || ( purpose.HasValue && purpose.Value.HasFlag( FilterAvailabilities.AllColumnFilters ) ) )
					{
						filters.Add( new ColumnFilter( columnConfig ) );
					}
				}
			}

			// Report-level filters are gathered breadth-first over linked reports. Nothing marks
			// visited reports, so a report reachable by two paths is visited twice; the
			// filterAdded check prevents duplicate filters. A cycle of links would never end.
			if( !purpose.HasValue || !purpose.Value.HasFlag( FilterAvailabilities.Columns ) )
			{
				var queue = new Queue<BaseReportDefinition>();
				queue.Enqueue( this );

				do
				{
					// Retrieve the filters each report provides

					var report = queue.Dequeue();
					report.GetLinkedReports().ForEach( queue.Enqueue );
					
					filters.AddRange( report.GetFilters().Where( filterAdded ) );
				}
				while( queue.Count > 0 );
			}

			this.cachedFilters = new Pair<NamedElementCollection<Filter>, FilterAvailabilities?>( RemoveLowPriorityFilters( filters ), purpose );
			return this.cachedFilters.First;
		} // GetAllFilters

		/// <summary>
		/// Within a group only the filters with the lowest Priority value survive; e.g. priorities
		/// 1 and 3 in group "G" leave only 1. Filters tied at the lowest value are all kept.
		/// </summary>
		private static NamedElementCollection<Filter> RemoveLowPriorityFilters( IEnumerable<Filter> list )
		{
			var ret = new NamedElementCollection<Filter>( list );
			ret.RemoveAll( f => f.IsInGroup && ret.Any( g => g != f && g.IsInGroup && g.Priority < f.Priority && g.Group == f.Group ) );

			return ret;
		} // RemoveLowPriorityFilters

		#endregion

		public override List<BaseReportDefinition> GetLinkedReports()
		{
			// Retrieve all connected reports. It can be directly linked reports, or a report 
			// from which the current report uses a column.

			var ret = new List<BaseReportDefinition>();
			var addReport = new Action<BaseReportDefinition>(
				report =>
				{
					// A link or reference column without a report is a design error and stops
					// generation at once.
					if( report == null ) throw new ApplicationException( "The linked report is not set." );
					if( report != this && !ret.Contains( report ) )
					{
						ret.Add( report );
					}
				} );

			foreach( var link in this.ReportsLinks )
			{
				addReport( link.First.Report );
				addReport( link.Second.Report );
			}
			foreach( var columnConfig in this.Columns.OfType<RefColumnConfig>() )
			{
				addReport( columnConfig.Column.Report );
			}

			return ret;
		} // GetLinkedReports

		#endregion

		#region GetExcludes

		/// <summary>
		/// Builds and returns a list of elements specified as excluded. This list is based on the columns and filters that are added to the report.
		/// </summary>
		/// <returns></returns>
		internal List<Exclude> GetExcludes()
		{
			var excludes = this.Columns.OfType<FieldColumnConfig>().SelectMany( c => c.GetField().Excludes ).ToList();
			excludes.AddRange( this.Filter.Conditions.SelectMany( c => c.Filter.Field.Excludes ) );

			return excludes.Distinct().ToList();
		} // GetExcludes

		#endregion

		#region GenerateSql

		public SqlReportsStatements GenerateSql( RuntimeConfig config, CountSqlPlacement countSqlPlacement = CountSqlPlacement.Separate, bool handleLocationsPermissions = true  )
		{
			if( config == null ) throw new System.ArgumentNullException( "config" );
			// A definition is single-use: the stored configuration doubles as the "already
			// generated" marker and is never cleared, so a second call always throws.
			if( this.configuration != null ) throw new ReportDesignException( "The report has already been generated." );

			this.Filter = this.Filter ?? new FilterGroup();
			this.configuration = config;
			// Creation data is reset both before and after generation so table references and
			// other per-run state never leak between runs that share the configuration.
			config.ResetCreationData();

			this.PropagateCustomAggregations();
			this.HandlePermissions();

			if( handleLocationsPermissions )
			{
				this.HandleLocationsPermissions( config.User.Id );
			}

			// The engine is bound to this report for the duration of generation and unbound at the
			// end; an exception in between leaves it bound.
			this.Engine.Reset( this );
			var result = this.Generate( null );

			var statements = result.GetStatements();
			var ret = new SqlReportsStatements { InsufficientPermissions = result.InsufficientPermissions };
			// A count statement is produced whenever paging is on, even when the caller asked for
			// no count placement.
			var needCount = config.HasPaging || countSqlPlacement != CountSqlPlacement.None;

			// The select text is captured before GenerateCountStatement runs, because that call
			// changes statements.Main in place into the count statement.
			var selectSql = statements.Main.ToString();
			SqlStatementCollection countSql;

			if( needCount )
			{
				statements.GenerateCountStatement( config.HasPaging );
				countSql = statements.Main;
			}
			else
			{
				countSql = null;
			}

			// Builds one batch: XACT_ABORT first, then the leading statements, the given SQL
			// parts, and the finalizing statements. A ";" is added only where another part
			// follows, so a batch never ends with a stray separator.
			var mergeStatements = new Func<string, string, SqlSimpleClause>(
				( first, second ) =>
				{
					var collection = new SqlStatementCollection( false ) { SqlHelper.SetXactAbortOn };
					var endStatement = new Action( () => collection.Add( new Statement<string>( ";" ) ) );
					var hasLeading = statements.Leading.Count > 0;
					var hasFinalizing = statements.Finalizing.Count > 0;

					if( hasLeading )
					{
						collection.Add( statements.Leading );
					}
					if( !first.IsNullOrEmpty() )
					{
						collection.Add( new SqlSimpleClause( first ) );
						if( !second.IsNullOrEmpty() || hasFinalizing )
						{
							endStatement();
						}
					}
					if( !second.IsNullOrEmpty() )
					{
						collection.Add( new SqlSimpleClause( second ) );
						if( hasFinalizing )
						{
							endStatement();
						}
					}
					if( hasFinalizing )
					{
						collection.Add( statements.Finalizing );
					}

					return new SqlSimpleClause( collection.ToString().Trim() );
				} );

			switch( countSqlPlacement )
			{
				case CountSqlPlacement.Separate:
					ret.Select = mergeStatements( selectSql, null );
					// With no paging and no count requested, the count is left null here and
					// becomes an empty clause below.
					ret.Count = needCount ? mergeStatements( countSql.ToString(), null ) : null;
					break;

				case CountSqlPlacement.BeforeSelect:
					// BeforeSelect and AfterSelect read countSql directly; with no paging,
					// CountSqlPlacement.None falls to the default case and throws before this
					// could dereference a null.
					ret.Select = mergeStatements( countSql.ToString(), selectSql );
					break;

				case CountSqlPlacement.AfterSelect:
					if( config.HasPaging )
					{
						countSql = config.RequestParams.WrapCountSql( countSql );
					}
					ret.Select = mergeStatements( selectSql, countSql.ToString() );
					break;

				default:
					throw new System.ArgumentOutOfRangeException( "countSqlPlacement" );
			}
			// Callers always receive a non-null Count, an empty clause when no separate count
			// statement was produced.
			if( ret.Count == null )
			{
				ret.Count = new SqlSimpleClause( String.Empty );
			}

			this.Engine.Reset( null );
			config.ResetCreationData();

			return ret;
		} // GenerateSql

		#endregion

		#region Handle permissions

		private void HandlePermissions()
		{
			// At this time, let's handle permissions only at the main report.
			if( !this.IsMainReport )
			{
				return;
			}
			// Do not filter data for admins.
			if( this.configuration.User.Permissions.CheckTag( 0 ) != 0 )
			{
				return;
			}

			// For each permission group the filter with the lowest Priority value is used; if the
			// report offers no filter of that group, no restriction is added for it.
			Action<string> addPermissionsFilter = permissionsGroup =>
			{
				var filter = this.GetAllFilters( FilterAvailabilities.Never )
					.OrderBy( f => f.Priority ).FirstOrDefault( f => f.Group == permissionsGroup );

				if( filter == null )
				{
					return;
				}

				// SQL is: FROM ... WHERE ... [Location] IN (1,2,3)
				this.CreateCondition<IntListFilterCondition>( filter.Name ).Operator =
					ListConditionOperator.IsNotEmpty;
			};

			addPermissionsFilter( "Permissions" ); // Filter by permitted Endpoints.
			addPermissionsFilter( "TagPermissions" ); // Filter by permitted Tags.
			addPermissionsFilter( "TopTagPermissions" );
		} // HandlePermissions

		private void HandleLocationsPermissions( Guid? userId )
		{
			if( !this.IsMainReport )
			{
				return;
			}

			// Assigning locations to location owners is not available and Owner Assignment is "Restricted" - 
			// should not handle Location permissions.
			if( !userId.HasValue ||
				(OwnerAssigneeRestrictionType)GlobalSettings.Current.Endpoints.OwnerAssignmentRestriction != OwnerAssigneeRestrictionType.View )
			{
				return;
			}

			// The admin check is made after the filter lookup, so it is skipped entirely for
			// reports that offer no location filter.
			var filter = this.GetAllFilters( FilterAvailabilities.Never )
				.OrderBy( f => f.Priority ).FirstOrDefault( f => f.Group == "LocationsPermissions" );

			if( filter == null )
			{
				return;
			}

			// Admins can see all Endpoints.
			if( ServicesRegistry.AuthProvider.IsUserInAdminRole( userId.Value ) )
			{
				return;
			}

			this.CreateCondition<IntListFilterCondition>( filter.Name ).Operator = ListConditionOperator.IsNotEmpty;
		} // HandleLocationsPermissions

		#endregion

		#region Generate

		internal override GenerationResult Generate( ReportDefinition parentReport )
		{
			// Linked reports reach Generate without passing through GenerateSql, so the filter is
			// defaulted here as well.
			this.Filter = this.Filter ?? new FilterGroup(); // Never NULL on design stage
			var originalUseTempTable = this.UseTempTable;
			this.TempTableUsed = false;
			// Read before parent is overwritten: true only when this report was already attached
			// to the same parent, which stops a temp table from being used for it.
			var directlyLinkedReport = this.parent != null && this.parent == parentReport;
			this.parent = parentReport;
			this.PropagateCustomAggregations();

			var result = new GenerationResult();

			// This should be the first statement in all SQL.
			if( this.IsMainReport )
			{
				if( this.configuration.UseLocalTimes )
				{
					result.Add( SqlGenerator.GenerateLocalTimeInitStatement() );
				}

				// Columns that need extra queries find the current result through the
				// configuration, so this must be set before any column SQL is generated.
				this.configuration.CurrentResult = result; // Used when columns creates additional queries
				this.AddSortColumns();
			}

			FilterGroup extractedFilter = null;
			this.HandleSeries();
			this.PrepareStructure();

			if( this.UseTempTable && ( this.IsMainReport || directlyLinkedReport ) )
			{
				this.UseTempTable = false;
			}

			// Non-greedy reports keep only conditions on their own filters, or on a filter of the
			// same group, which is substituted. Every condition but a substituted one is passed
			// down to linked reports in extractedFilter, so permission conditions reach them too.
			if( this.FilterPolicy != FilterPolicy.Greedy )
			{
				if( this.Filter.Groups.Count > 0 || this.Filter.LogicalOperator != SqlLogicalOperator.And )
				{
					throw new System.NotSupportedException( "The nested filter groups and OR filters are not supported." );
				}

				if( this.Filter.Conditions.Count > 0 )
				{
					var filters = this.GetFilters();
					// ToDictionary throws if two of this report's filters share a group.
					var groups = filters.Where( f => f.IsInGroup ).ToDictionary( f => f.Group, f => f );
					var conditions = new List<IFilterCondition>( this.Filter.Conditions );

					extractedFilter = new FilterGroup();
					this.Filter.Conditions.Clear();

					foreach( var condition in conditions )
					{
						Filter groupFilter;
						if( filters.Contains( condition.Filter ) )
						{
							this.Filter.Conditions.Add( condition );
						}
						else if( condition.Filter.IsInGroup && groups.TryGetValue( condition.Filter.Group, out groupFilter ) )
						{
							var newCondition = condition.Clone();
							newCondition.Filter = groupFilter;
							this.Filter.Conditions.Add( newCondition );
							continue;
						}

						extractedFilter.Conditions.Add( condition );
					}
				}
			}

			if( !this.ColumnFilter.IsEmpty() )
			{
				// Filter items refer to designed column configs; they are re-pointed at the
				// current columns, which may have been replaced by references in PrepareStructure.
				var designedColumns = this.Columns.ToDictionary( c => c.GetDesignedConfig(), c => c );
				foreach( var filter in this.ColumnFilter.GetAllValues<ColumnFilterItemValue>().Select( f => f.Filter ).Distinct() )
				{
					filter.ColumnConfig = designedColumns[filter.ColumnConfig];
				}

				var columnFilter = this.ColumnFilter.GetFilter( itemValue => ( (ColumnFilterItemValue)itemValue ).CreateCondition() );
				// The column filter is nested when no plain conditions exist; otherwise it
				// is combined with the existing filter into a new group.
				if( this.Filter.Conditions.Count == 0 )
				{
					this.Filter.Groups.Add( columnFilter );
				}
				else
				{
					var combinedFilter = new FilterGroup();
					combinedFilter.Add( this.Filter );
					combinedFilter.Add( columnFilter );
					this.Filter = combinedFilter;
				}
			}
			
			var reports = this.GetLinkedReports();
			if( reports.Count > 0 )
			{
				foreach( var report in reports )
				{
					if( !report.IsGenerated )
					{
						var reportDef = report as ReportDefinition;
						// The caller's original temp-table choice is handed on only to reports
						// that are not its own children.
						if( originalUseTempTable )
						{
							if( reportDef == null || reportDef.parent != this )
							{
								report.UseTempTable = originalUseTempTable;
							}
						}

						// A linked report gets its own copy of the moved conditions unless it
						// rejects filters; Reject is set once a report has applied a filter, so
						// conditions are not applied twice.
						if( extractedFilter != null && report.FilterPolicy != FilterPolicy.Reject )
						{
							report.Filter = extractedFilter.Clone();
						}
						
						result.Add( report.Generate( this ) );
						this.TempTableUsed |= report.TempTableUsed;
					}
				}
				result.Add( new SqlGenerator( this.Engine, this ).Generate() );

				// When the main report is another report, the FROM clause selects from that
				// report's table and this report's own source joins after it.
				var mainReport = this.DetermineMainReport( false );
				if( mainReport != this )
				{
					this.MainSql.From = mainReport.TableName;
				}

				this.InjectPaging();
				this.JoinReports( mainReport );
			}
			else
			{
				result.Add( new SqlGenerator( this.Engine, this ).Generate() );
			}

			this.TuneFinalSql( result );

			// After a filter has been applied here, later parents may no longer push conditions
			// into this report.
			if( this.Filter.IsSet )
			{
				this.FilterPolicy = FilterPolicy.Reject;
			}

			this.IsGenerated = true;
			if( !this.TempTableUsed )
			{
				this.TempTableUsed = !this.tempTableName.IsNullOrEmpty();
			}

			return result;
		} // Generate

		#region Inner methods

		internal BaseReportDefinition DetermineMainReport(bool useBaseReport)
		{
			// The main report is the report that has not specified join condition with other reports as a right part, 
			// and all other reports are joined with this report. It is almost always just the report that uses columns
			// of its own tables, but it is not the case for the recursive report object when the Parent Tag ID field is used.

			BaseReportDefinition mainReport;
			// Any own field column makes this report the main one; otherwise the main report is
			// chosen from the links.
			if( this.Columns.OfType<FieldColumnConfig>().Any() )
			{
				mainReport = this;
			}
			else
			{
				mainReport = null;

				var notLinked = new List<BaseReportDefinition>();
				Action<ColumnConfig> checkRelationFunc = columnConfig =>
				{
					var report = columnConfig.GetReport();

					SqlJoinType joinType;
					// Only reports absent from JoinTypes count as unlinked. With useBaseReport
					// false, each is replaced by the ancestor whose parent is this report, or the
					// root.
					if( !this.JoinTypes.TryGetValue( report, out joinType ) )
					{
						var reportToUse = report;
						if( !useBaseReport )
						{
							var rep = report;
							while( true )
							{
								var r = rep as ReportDefinition;
								if( r == null )
								{
									break;
								}
								if( r.parent == this || r.parent == null)
								{
									reportToUse = r;
									break;
								}
								rep = r.parent;
							};
						}

						notLinked.Add( reportToUse );
						return;
					}

					if( joinType == SqlJoinType.None && mainReport == null )
					{
						mainReport = report;
					}
				};

				foreach( var link in this.ReportsLinks )
				{
					checkRelationFunc( link.First );		// FieldColumnConfig
					checkRelationFunc( link.Second );	// RefColumnConfig
				}

				// Exactly one distinct unlinked report means it is the one all others join to;
				// otherwise the first report marked with join type None is used.
				if( notLinked.Distinct().Count() == 1 )
				{
					mainReport = notLinked[0];
				}
				else if( mainReport == null )
				{
					// This is a relation based on the other report. For example the root of recursive report definition.
					// In such a case the recursive child-report relates to the main report as well.
					var recursiveRelationColumn = this.Columns.OfType<RefColumnConfig>().FirstOrDefault();
					if( recursiveRelationColumn != null )
					{
						mainReport = recursiveRelationColumn.Column.Report;
					}
				}
			}
			if( mainReport != null )
			{
				return mainReport;
			}

			throw new ReportDesignException( "The main report could not be determined." );
		} // DetermineMainReport

		/// <summary>
		/// Breadth-first over the links starting at the main report; each report not yet joined
		/// gets one JOIN whose conditions come from its links to already joined reports.
		/// </summary>
		private void JoinReports( BaseReportDefinition mainReport )
		{
			var reports = new List<BaseReportDefinition> { mainReport };
			var queue = new Queue<BaseReportDefinition>();
			queue.Enqueue( mainReport );

			if( mainReport != this )
			{
				queue.Enqueue( this );
				reports.Add( this );
			}

			do
			{
				// Find all reports that are related to the current report.
				var report = queue.Dequeue();
				var relatedLinks = new List<ReportsLink>();
				foreach( var link in this.ReportsLinks )
				{
					if( link.First.Report == report )
					{
						relatedLinks.Add( link );
					}
					else if( link.Second.Report == report )
					{
						// Links are reversed as needed so First always belongs to the report being
						// joined.
						relatedLinks.Add( new ReportsLink( link.Second, link.First ) );
					}
				}

				// Check all these relations;
				// if some of them are not checked, they will be checked later.
				var uncheckedLinks = new List<ReportsLink>();
				foreach( var link in relatedLinks )
				{
					var relatedReport = link.Second.Report;
					if( reports.Contains( relatedReport ) )
					{
						uncheckedLinks.Add( link );
						continue;
					}
					queue.Enqueue( relatedReport );
				}

				// Join the reports manually.
				if( !reports.Contains( report ) )
				{
					SqlJoinType joinType;
					if( !this.JoinTypes.TryGetValue( report, out joinType ) )
					{
						joinType = SqlJoinType.None;
					}

					var join = new SqlJoin( joinType, report.TableName );
					foreach( var link in uncheckedLinks )
					{
						var relatedReport =
							( link.Second.Report == this )
								? link.Second.SqlField.Field
								: SqlHelper.GetFieldName( link.Second.Report.TableName, link.Second.SqlField.Alias );

						join.Conditions.Add(
							SqlHelper.GetFieldName( report.TableName, link.First.SqlField.Alias ), SqlComparisonOperator.Equals, ValueMode.ConstantName, relatedReport );
					}
					this.MainSql.Joins.Add( join );
					reports.Add( report );
				}
			}
			while( queue.Count > 0 );
		} // JoinReports

		/// <summary>
		/// After columns are replaced by references, the parent's links and ref columns are
		/// re-pointed so they name the new columns. Columns not found in the map are kept
		/// unchanged.
		/// </summary>
		private void ReplaceColumnsRefs( Dictionary<ColumnConfig, ColumnConfig> dict )
		{
			Func<ColumnConfig, ColumnConfig> getNewColumnConfig = config =>
			{
				if( config == null )
				{
					return null;
				}

				ColumnConfig newConfig;
				return dict.TryGetValue( config, out newConfig ) ? newConfig : config;
			};

			if( this.parent != null )
			{
				foreach( var link in this.parent.ReportsLinks )
				{
					link.First = getNewColumnConfig( link.First );
					link.Second = getNewColumnConfig( link.Second );
				}
				foreach( var config in this.parent.Columns.OfType<RefColumnConfig>() )
				{
					config.Column = getNewColumnConfig( config.Column );
				}
			}

			foreach( var refColumnConfig in this.Columns.OfType<RefColumnConfig>() )
			{
				refColumnConfig.SortColumn = getNewColumnConfig( refColumnConfig.Column.SortColumn );
			}
		} // ReplaceColumnsRefs

		/// <summary>
		/// For a column whose field has a sort field, adds a hidden sort column next to the source
		/// column and, walking back up the reference chain, a hidden reference to it in each
		/// enclosing report. The chain stops at the first aggregated level.
		/// </summary>
		private void AddSortColumns()
		{
			foreach( var originalColumnConfig in this.Columns.ToList() )
			{
				if( originalColumnConfig.GetField().SortField != null && originalColumnConfig.SortColumn == null )
				{
					var refStack = new Stack<ColumnConfig>();
					var config = originalColumnConfig;

					while( true )
					{
						var refConfig = config as RefColumnConfig;
						if( refConfig == null )
						{
							break;
						}

						refStack.Push( refConfig );
						config = refConfig.Column;
					}

					var fieldColumn = config as FieldColumnConfig;
					var field = fieldColumn == null ? null : fieldColumn.GetField();

					if( field != null && field.SortField != null && !config.HasAggregation && config.SortColumn == null )
					{
						var report = config.Report;
						var pos = report.Columns.IndexOf( config );
						if( pos != -1 )
						{
							ColumnConfig sortColumn = new FieldColumnConfig( field.SortField ) { Report = report, Hidden = true, Designed = true };
							report.Columns.Insert( pos, sortColumn );
							config.SortColumn = sortColumn;

							while( refStack.Count > 0 )
							{
								config = refStack.Pop();
								if( report != config.Report && config.SortColumn == null )
								{
									if( config.HasAggregation )
									{
										break;
									}

									report = config.Report;
									pos = report.Columns.IndexOf( config );
									if( pos != -1 )
									{
										sortColumn = new RefColumnConfig( sortColumn ) { Report = report, Hidden = true };
										report.Columns.Insert( pos, sortColumn );
										config.SortColumn = sortColumn;
									}
								}
							}
						}
					}
				}
			}
		} // AddSortColumns

		/// <summary>
		/// The outermost custom aggregation on a reference chain is copied to the source field
		/// column, unless that column already has its own aggregation.
		/// </summary>
		internal void PropagateCustomAggregations()
		{
			// Find every Column that has "free" sub-columns, and inherit its custom aggregation (if any).

			foreach( var columnConfig in this.Columns )
			{
				Aggregation aggregation = null;

				var config = columnConfig;
				do
				{
					if( aggregation == null &&
						config.Aggregate != null &&
						config.Aggregate.Type == AggregationType.Custom )
					{
						aggregation = new Aggregation( config.Aggregate );
					}

					var refConfig = config as RefColumnConfig;
					if( refConfig == null )
					{
						break;
					}

					config = refConfig.Column;

				} while( true );

				if( aggregation != null )
				{
					var fieldConfig = config as FieldColumnConfig;

					if( fieldConfig != null &&
						fieldConfig.Aggregate == null )
					{
						fieldConfig.Aggregate = aggregation;
					}
				}
			}
		} // PropagateCustomAggregations

		/// <summary>
		/// Re-entry is blocked by inSeries on the inner report, which would otherwise split itself
		/// again.
		/// </summary>
		private void HandleSeries()
		{
			if( this.inSeries )
			{
				return;
			}

			var seriesDataColumn =
				this.Columns.FirstOrDefault(
					c => c.Aggregate != null &&
					c.Aggregate.IsTimeSeries( false ) );

			if( seriesDataColumn == null )
			{
				return;
			}
			if( this.IsTop )
			{
				throw new ReportDesignException(
					"When a report is configured to display a maximum specified number of rows, " +
					"then no column can be aggregated by day, week, or month.  Please remove the aggregation." );
			}

			// Field columns move into origReport; this report keeps references to them and
			// right-outer-joins origReport to the date series, so dates without data still produce
			// rows.
			var origReport = new ReportDefinition( this.Engine ) { inSeries = true, UseTempTable = this.UseTempTable };
			this.UseTempTable = false;

			var newReport = new DateSeriesReportDefinition( this.Engine, origReport );
			var dateSeriesColumn = newReport.Columns[0];

			var prevColumns = this.Columns.ToList();
			this.Columns.Clear();
			
			var newColumnsDict = new Dictionary<ColumnConfig, ColumnConfig>();
			foreach( var columnConfig in prevColumns )
			{
				if( columnConfig is FieldColumnConfig )
				{
					// Move columns to the original report the series of which is generated for.
					origReport.AddColumn( columnConfig );

					ColumnConfig newColumn;
					if( columnConfig == seriesDataColumn )
					{
						newColumn = this.AddColumnRef( dateSeriesColumn );
						( (SimpleColumnConfig)dateSeriesColumn ).DesignConfig = columnConfig;
					}
					else
					{
						newColumn = this.AddColumnRef( columnConfig );
					}

					newColumnsDict[columnConfig] = newColumn;
				}
				else
				{
					this.Columns.Add( columnConfig );
				}

				this.ReplaceColumnsRefs( newColumnsDict );
			}

			this.JoinTypes[origReport] = SqlJoinType.RightOuterJoin; // Right OUTER to display all series record.
			this.ReportsLinks.Add( new ReportsLink( seriesDataColumn, dateSeriesColumn ) );

			if( this.Filter.IsSet )
			{
				// Move date filters.
				var dateFilters = this.Filter.Conditions.Where( c => seriesDataColumn.GetField().Filters.Contains( c.Filter ) ).ToList();
				if( dateFilters.Count > 0 )
				{
					var newFilter = new Filter { Type = ColumnType.Date, Form = FilterForm.Condition, Definition = dateSeriesColumn.GetField().GetDeclaration() };
					dateFilters.ForEach( c => c.Filter = newFilter );
					newReport.Filter.Conditions.AddRange( dateFilters );
					this.Filter.Conditions.RemoveAll( dateFilters.Contains );
				}
				
				// With a greedy policy the remaining filter goes to origReport, which now holds
				// the source columns.
				if( this.FilterPolicy == FilterPolicy.Greedy )
				{
					origReport.FilterPolicy = FilterPolicy.Greedy;
					origReport.Filter = this.Filter;
					this.Filter = new FilterGroup();
				}
			}
		} // HandleSeries

		private void ConvertToTempTable( GenerationResult result )
		{
			// The table name is made unique per run by appending the configuration's next table
			// reference. The drop statement goes both before and after the batch, so a table left
			// by an earlier run cannot block creation.
			this.tempTableName = SqlTempTable.GetTableName( "t", false ) + this.Engine.CurrentConfig.GetNextTableRef();
			
			var dropScript = SqlTempTable.GetDropStatement( this.tempTableName );
			result.Add( new Statement<string>( dropScript, StatementPlacement.Begin ) );

			this.MainSql.IntoTable = this.tempTableName;
			result.Add( new Statement<string>( dropScript, StatementPlacement.End ) );

			this.RegenerateAliases();
		} // ConvertToTempTable

		private void TuneFinalSql( GenerationResult result )
		{
			this.MainSql.Distinct = this.Distinct;

			if( !this.IsMainReport )
			{
				// Remove hidden fields when distinct statement is required
				if( this.Distinct )
				{
					// Fields are removed from the end so indexes stay valid; this assumes
					// MainSql.Fields matches Columns position for position.
					for( int i = this.Columns.Count - 1; i >= 0; i-- )
					{
						var column = this.Columns[i];
						if( column.GetDesignedConfig().Hidden )
						{
							this.MainSql.Fields.RemoveAt( i );
						}
					}
				}

				if( this.UseTempTable )
				{
					this.ConvertToTempTable( result );
				}
				else
				{
					this.ConvertToCte();
				}
			}
			else
			{
				if( this.configuration.HasSort )
				{
					// Requested sorts go first, the designed order follows and acts as a tiebreak.
					var origOrder = this.MainSql.Order.ToList();
					this.MainSql.Order.Clear();

					// The requested sort is added first; the original order follows it.

					foreach( var sort in this.configuration.RequestParams.Order )
					{
						var col = this.Columns.FirstOrDefault( c => c.Alias == sort.Field );
						if( col == null )
						{
							throw new ReportDesignException( "The sort field '{0}' was not found in the columns collection", sort.Field );
						}

						col.AddFieldOrder( this.MainSql, sort.Ascending );
					}

					this.MainSql.Order.AddRange( origOrder );
				}

				for( int i = this.Columns.Count - 1; i >= 0; i-- )
				{
					var col = this.Columns[i];
					var dCol = col.GetDesignedConfig();
					if( dCol.Hidden )
					{
						// Remove field if hidden
						this.MainSql.Fields.RemoveAt( i );
					}
					else if( !dCol.GetDesignedConfig().GetField().CheckPermission( this.configuration.User.Permissions ) )
					{
						// Replace with NULL field if user has no required permission
						col.SqlField = new SqlNullField( col.SqlField.Alias );
						dCol.Aggregate = null;

						if( !result.InsufficientPermissions )
						{
							result.InsufficientPermissions = true;
						}
					}
				}
			}

			// If count(...) or something else is null and a int value is appended, 
			// the operation is invalid if the variable is a null value.  Therefore, we need to wrap all 
			// integer fields in an ISNULL(field, 0) function to make sure the value is never null.
			foreach( var intField in ( this.pagingReport ?? this ).Columns.Where( c => c.GetField().Type == ColumnType.Int && 
				Aggregation.IsTypeSqlAggregation( c.AggregationType ) && !( c.SqlField is SqlIsNullRuntimeWrapper ) ) )
			{
				intField.SqlField = new SqlIsNullRuntimeWrapper( intField.SqlField );
			}
		} // TuneFinalSql

		/// <summary>
		/// Moves all columns, links and join types to a new child report, which becomes a CTE, and
		/// leaves this report selecting references to them.
		/// </summary>
		private ReportDefinition MoveToCte()
		{
			var newMainReport = new ReportDefinition( this.Engine )
			{
				parent = this,
				ReportsLinks = this.ReportsLinks,
				JoinTypes = this.JoinTypes,
			};
			this.ReportsLinks = new List<ReportsLink>();
			this.JoinTypes = new Dictionary<BaseReportDefinition, SqlJoinType>();

			var prevColumns = this.Columns.ToList();
			this.Columns.Clear();

			var dict = new Dictionary<ColumnConfig, ColumnConfig>();
			foreach( var columnConfig in prevColumns )
			{
				newMainReport.AddColumn( columnConfig );

				var refColumn = this.AddColumnRef( columnConfig );
				dict[columnConfig] = refColumn;
			}

			this.ReplaceColumnsRefs( dict );

			if( this.UseTempTable )
			{
				newMainReport.UseTempTable = true;
			}

			return newMainReport;
		} // MoveToCte

		private void PrepareStructure()
		{
			// Check if any of the columns filter focuses on a lasted child table relating columns and doesn't refer to cells themselves
			// To avoid JOIN rows from outer tables we have to re-define column in order to avoid joins
			// FIELD ColumnDB = RelatedColumnDB-1 -\   -> TABLE     T1 -> FIELD  ColumnDB -\   --> TABLE     T2 -> FIELD  ColumnDB = RelatedColumnDB-2 ...
			//                                     |                                         |
			//                                    PK                                        FK
			if( !this.ColumnFilter.IsEmpty() )
			{
				foreach( var filter in this.ColumnFilter.GetAllValues<ColumnFilterItemValue>().Select( f => f.Filter ).Distinct() )
				{
					if( !filter.FilterMatchesField )
					{
						// Generate report/column graph
						var reports = new List<BaseReportDefinition>();
						var config = filter.ColumnConfig;

						while( true )
						{
							reports.Add( config.Report );
							var refColumnConfig = config as RefColumnConfig;
							if( refColumnConfig == null )
							{
								break;
							}

							config = refColumnConfig.Column;
						};

						reports.Reverse();

						// Define columns for every report
						config = null;
						foreach( var report in reports )
						{
							if( config == null )
							{
								config = new FieldColumnConfig( new Field { Table = filter.Table, Column = filter.Column, Type = filter.Type, Name = filter.Column, Entity = new Entity { Name = filter.Table } } );
							}
							else
							{
								// Add the lowest column source
								config = new RefColumnConfig( config );
							}

							config.Report = report;
							report.Columns.Add( config );
						}
						// Update report/column config related to the filter source
						config.Designed = true;
						config.Hidden = true;
						filter.ColumnConfig = config;
					}
				}

			}

			// Move to temp table or CTE to execute paging
			if( this.IsMainReport && this.configuration.HasPaging )
			{
				this.pagingReport = this.MoveToCte();
				this.pagingReport.ColumnFilter = this.ColumnFilter;
				this.pagingReport.Top = this.Top;
				this.Top = 0;
				this.ColumnFilter = new FilterItemValueGroup();
			}
			// Move to CTE to execute post-SQL filtering
			else if( !this.ColumnFilter.IsEmpty() )
			{
				var cteReport = this.MoveToCte();
				// A greedy filter applies to the source columns, which are now in the CTE.
				if( this.FilterPolicy == FilterPolicy.Greedy )
				{
					cteReport.FilterPolicy = FilterPolicy.Greedy;
					cteReport.Filter = this.Filter;
					this.Filter = new FilterGroup();
				}
				
				foreach( var column in this.Columns )
				{
					column.Sort = column.GetDesignedConfig().Sort;
				}
			}
		} // PrepareStructure

		/// <summary>
		/// Numbers rows in the paging report by the requested order, then the designed sorts,
		/// falling back to the first column ascending; the outer query filters and orders by that
		/// number.
		/// </summary>
		private void InjectPaging()
		{
			if( this.pagingReport == null )
			{
				return;
			}

			var newOrder = new List<FieldOrder>();


			var pagingColumns = this.pagingReport.Columns;
			foreach( var sort in this.configuration.RequestParams.Order )
			{
				var column = this.Columns.FirstOrDefault( c => c.Alias == sort.Field );
				if( column != null )
				{
					newOrder.Add( new FieldOrder( ( (RefColumnConfig)column ).Column.GetSortField().GetProcessedField(), sort.Ascending ) );
				}
			}

			newOrder.AddRange( pagingColumns.Where( c => c.Sort != 0 ).Select( c => new FieldOrder( c.GetSortField().GetProcessedField(), c.Sort == ColumnSort.Ascending ) ) );

			if( newOrder.Count == 0 && pagingColumns.Count > 0 )
			{
				newOrder.Add( new FieldOrder( pagingColumns[0].GetSortField().GetProcessedField(), true ) );
			}

			var pagingAlias = BaseReportDefinition.GetFieldAlias( this.pagingReport.MainSql.Fields.Count );
			this.pagingReport.MainSql.Fields.Add( new SqlRowNumberSelectField( newOrder, pagingAlias ) );
			// The request order is cleared because it is now part of ROW_NUMBER and must not be
			// applied again.
			this.configuration.RequestParams.Order.Clear();

			var requestParams = this.configuration.RequestParams;
			var pagingField = SqlHelper.GetFieldName( this.pagingReport.TableName, pagingAlias );
			if( requestParams.IsPaging )
			{
				this.MainSql.Where.Add( PagingInfo.CreateCondition( requestParams, pagingField ) );
			}

			this.MainSql.Order.Add( new FieldOrder( pagingField, true ) );
		} // InjectPaging

		#endregion

		#endregion

		#region Get/Create filters methods

		public List<Filtering.FilterItem> GetFilterConfig( IDb db, UserInfo user, List<Filter> availableFilters = null )
		{
			return Entities.Filter.GetFilterConfig( db, availableFilters != null ? availableFilters.ToList() : this.GetAllFilters(), user, null, null );
		} // GetFilterConfig

		/// <summary>
		/// Applies the specified filter configuration to the current report.
		/// </summary>
		/// <param name="filter"></param>
		/// <param name="availabilities">If null don't filter by availability, otherwise use it as an additional filter</param>
		public void SetFilter( FilterItemValueGroup filter, FilterAvailabilities? availabilities = FilterAvailabilities.RuntimeColumns )
		{
			// Apply the filter to the current report, and all child reports and widgets that belong to this report
			if( filter.IsEmpty() )
			{
				return;
			}

			this.SetFilter( filter, this.GetAllFilters( availabilities ) );
		} // SetFilter

		/// <summary>
		/// Applies the specified filter configuration to the current report.
		/// </summary>
		/// <param name="filter">Filter to be applied.</param>
		/// <param name="availableFilters">Collection of available filters.</param>
		public void SetFilter( FilterItemValueGroup filter, List<Filter> availableFilters )
		{
			if( filter == null || filter.IsEmpty() || availableFilters.IsEmpty() )
			{
				return;
			}

			var result = filter.BuildFilter( availableFilters );
			if( result != null )
			{
				this.SetFilters( result.First, result.Second );
			}
		} // SetFilter

		public void SetFilters( FilterGroup filter, FilterItemValueGroup columnFilter )
		{
			// A new filter either replaces an unset one or is combined with the existing one into
			// a new group; a null or unset new filter leaves the current one unchanged.
			if( this.Filter == null || !this.Filter.IsSet )
			{
				this.Filter = filter;
			}
			else if( filter != null && filter.IsSet )
			{
				var newFilter = new FilterGroup();
				newFilter.Add( this.Filter );
				newFilter.Add( filter );

				this.Filter = newFilter;
			}

			if( this.ColumnFilter.IsEmpty() )
			{
				this.ColumnFilter = columnFilter;
			}
			else
			{
				if( !columnFilter.IsEmpty() )
				{
					var newFilter = new FilterItemValueGroup();
					newFilter.Values.Add( this.ColumnFilter );
					newFilter.Values.Add( columnFilter );
					this.ColumnFilter = newFilter;
				}
			}
		} // SetFilters

		public IFilterCondition CreateCondition( string filterName )
		{
			var condition = this.Engine.Definition.FindFilter( filterName ).CreateEmptyCondition();
			this.Filter.Add( condition );

			return condition;
		} // CreateCondition

		/// <summary>
		/// Creates a filter condition for a report of the specified type, and links the filter to the current report.
		/// </summary>
		/// <typeparam name="T">Condition type to be created.</typeparam>
		/// <param name="filterName">Report filter name the condition is created for.</param>
		/// <returns>FilterCondition object that is linked to the filter and to the report.</returns>
		public T CreateCondition<T>( string filterName ) where T : class, IFilterCondition
		{
			var condition = this.CreateCondition( filterName );
			return condition as T;
		} // CreateCondition<T>

		#endregion
	} // ReportDefinition
} // EvneNo.Console.Reports.Design
