/*
 * Builds a report's main SELECT. Each column adds its field and records the tables it needs, and
 * filter conditions add theirs. The tables are then put in engine order and linked by a path
 * search over the allowed joins. Generate must run first, because it creates the usage
 * dictionaries, usedTables and allowedJoins that AddToUsedTables, GetFieldUsage and the join
 * search read. FindJoins walks JoinSearchNode trees depth-first and keeps the path that brings in
 * the fewest unused tables. GenerateJoins then drops joins that nothing needs. It also supplies
 * local-time SQL helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EvneNo.Console.Reports.Design;
using EvneNo.Console.Reports.Entities;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;

namespace EvneNo.Console.Reports
{
	public class SqlGenerator
	{
		private const string LocalTimeVariableName = "@LocalTimeDiff";

		private readonly ReportDefinition definition;

		private List<string> usedTables;
		private List<Join> allowedJoins;

		private Dictionary<Field, int> usedFields;
		private Dictionary<BaseReportDefinition, int> usedReports;

		internal List<Exclude> Excludes { get; private set; }

		internal Engine Engine { get; }

		internal SqlGenerator(Engine engine, ReportDefinition definition)
		{
			if (engine == null)
				throw new ArgumentNullException("engine");
			if (definition == null)
				throw new ArgumentNullException("definition");

			// Throws as soon as a second time-series column is seen, so at most one is allowed.
			bool found = false;
			foreach (ColumnConfig column in definition.Columns.Where(c => c.Aggregate != null && c.Aggregate.IsTimeSeries(false))) {
				if (!found)
					found = true;
				else
					throw new ReportDesignException("Only one column can be selected for time series.");
			}

			Engine = engine;
			this.definition = definition;
		}

		public void AddToUsedTables(string table)
		{
			usedTables.AddUnique(table);
		}

		public void AddToUsedTables(Filter filter)
		{
			if (filter == null)
				throw new ArgumentNullException("filter");

			if (filter is ColumnFilter)
				return;

			// A filter with no Definition contributes its own Table; otherwise it contributes its
			// Field's table. ColumnFilters add nothing.
			AddToUsedTables(StringUtility.IsNullOrEmpty(filter.Definition) ? filter.Table : filter.Field.Table);
		}

		public int GetFieldUsage(Field field)
		{
			return GetDataUsage(usedFields, field);
		}

		public int GetReportUsage(BaseReportDefinition def)
		{
			return GetDataUsage(usedReports, def);
		}

		private static int GetDataUsage<T>(IDictionary<T, int> dict, T data)
		{
			// Returns the new per-key count: 1 on the first call for a key, 2 on the second, and
			// so on.
			dict.TryGetValue(data, out int value);
			return dict[data] = ++value;
		}

		internal SqlSelectStatement Generate()
		{
			if (definition.Columns.Count == 0)
				return null;

			usedFields = new Dictionary<Field, int>();
			usedReports = new Dictionary<BaseReportDefinition, int>();

			var sql = new SqlSelect();
			definition.ChangeSql(sql);
			sql.Top = definition.Top;

			Excludes = definition.GetExcludes();

			// Joins named by an exclude are removed before any path search.
			allowedJoins = Engine.Definition.Joins.Where(j => Excludes.All(e => e.Element != j)).ToList();

			usedTables = new List<string>();
			foreach (ColumnConfig column in definition.Columns)
				column.GenerateSqlField(this);

			// A TOP query needs at least one ordering entry to be meaningful.
			if (sql.IsTop && sql.Order.Count == 0)
				throw new ReportDesignException("There is no sorting defined for the TOP records query.");

			if (definition.Filter.IsSet) {
				definition.Filter.CleanUp();

				foreach (Filter filter in definition.Filter.GetAllConditions().Select(c => c.Filter))
					AddToUsedTables(filter);
			}

			// Orders tables as the engine lists them, so the earliest listed table becomes the
			// FROM candidate.
			SortTables(usedTables);

			string table;
			foreach (JoinInfo info in GenerateJoins(out table)) {
				sql.Joins.Add(info.CreateJoin(Engine.Definition.Tables, Engine.CurrentConfig));
			}

			sql.From = table;

			definition.ApplyFilter();

			return new SqlSelectStatement(sql);
		}

		private void SortTables(List<string> tables)
		{
			if (tables.Count == 0)
				return;

			// Keeps only used names, in engine order. Used [Orders, Customers] with engine order
			// Customers, Orders becomes [Customers, Orders].
			var list = Engine.Definition.Tables.Where(t => tables.Contains(t.Name)).Select(t => t.Name).ToList();
			tables.Clear();
			tables.AddRange(list);
		}

		private IEnumerable<JoinInfo> GenerateJoins(out string mainTable)
		{
			List<JoinInfo> usedJoins = new List<JoinInfo>();

			// With no tables, FROM is empty and there are no joins.
			if (usedTables.Count == 0) {
				mainTable = string.Empty;
				return usedJoins;
			}

			bool first = true;

			// At most two passes. Tables picked up along join paths may sort ahead of the first
			// table. In that case, the second pass restarts from the full joined set so the
			// earliest table becomes FROM.
			for (;;) {
				mainTable = null;

				var joinedTables = new List<string>();
				var tempTables = usedTables.ToList();

				do {
					string tableToJoin = tempTables[0];
					tempTables.RemoveAt(0);

					if (mainTable == null) {
						joinedTables.Add(tableToJoin);
						mainTable = tableToJoin;
					}
					else {
						// Tries the most recently joined table first and works back to the main
						// table. Only the main table (i == 0) skips the IsJoinAllowed check.
						int i = joinedTables.Count - 1;
						for (; i >= 0; i--) {
							var joins = FindJoins(joinedTables[i], tableToJoin, i == 0);
							if (joins != null) {
								// Drops path steps whose join is already used or whose table is
								// already joined.
								joins = joins.Where(fj => usedJoins.All(j => j.Join != fj.Join) && !joinedTables.Contains(fj.Table)).ToList();

								joinedTables.Add(tableToJoin);

								usedJoins.AddRange(joins);
								foreach (JoinInfo info2 in joins) {
									var j = info2.Join;
									joinedTables.AddUnique(j.PrimaryTable);
									// Tables reached as path intermediates are taken off the
									// pending list so they are not joined again.
									tempTables.Remove(j.PrimaryTable);
									joinedTables.AddUnique(j.ForeignTable);
									tempTables.Remove(j.ForeignTable);
								}
								break;
							}
						}
						if (i < 0)
							throw new ReportDesignException("The table '{0}' could not be joined.", tableToJoin);
					}
				} while (tempTables.Count > 0);

				if (first) {
					first = false;
					SortTables(joinedTables);

					if (joinedTables[0] == mainTable)
						break;

					usedTables = joinedTables;
					usedJoins.Clear();
				}
				else
					break;
			}

			bool joinsWereRemoved;

			// A join to a table outside usedTables is dropped when no other join touches that
			// table. This repeats, because one removal can leave another join unreferenced.
			do {
				joinsWereRemoved = false;
				for (int i = usedJoins.Count - 1; i >= 0; i--) {
					var join = usedJoins[i];

					if (!usedTables.Contains(join.Table)) {

						bool joinFound = false;
						for (int j = 0; j < usedJoins.Count; j++) {
							if (j != i) {
								var otherJoin = usedJoins[j];

								if (otherJoin.Join.PrimaryTable == join.Table || otherJoin.Join.ForeignTable == join.Table) {
									joinFound = true;
									break;
								}
							}
						}

						if (!joinFound) {
							joinsWereRemoved = true;
							usedJoins.RemoveAt(i);
						}
					}
				}
			} while (joinsWereRemoved);
			
			return usedJoins;
		}

		/// <summary>
		/// Counts join ends outside usedTables. A path A–X–B with X unused scores 2, because both
		/// joins touch X.
		/// </summary>
		private int RateJoins(IEnumerable<JoinInfo> joins)
		{
			int num = 0;
			foreach (JoinInfo join in joins) {
				if (!usedTables.Contains(join.Join.PrimaryTable))
					num++;

				if (!usedTables.Contains(join.Join.ForeignTable))
					num++;
			}

			return num;
		}

		private List<JoinInfo> FindJoins(string joinedTable, string tableToJoin, bool mainTable)
		{
			if (!mainTable && !Engine.Definition.IsJoinAllowed(joinedTable, tableToJoin))
				return null;

			// A root node with a placeholder Join whose PrimaryTable is the start table. It has no
			// Parent, so HasJoin never counts it.
			var parent = new JoinSearchNode(null, new Join { PrimaryTable = joinedTable }, true);
			var list = new List<List<JoinInfo>>();
			
			for (;;) {
				foreach (Join join in allowedJoins) {
					// Refusing a join already on the path from the root prevents cycles.
					if (!parent.HasJoin(join)) {
						string table = parent.Table;
						JoinSearchNode node;

						// The node's Table is the far end: coming from the primary side leads to
						// ForeignTable, and vice versa.
						if (join.PrimaryTable == table)
							node = new JoinSearchNode(parent, join, false);

						else if (join.ForeignTable == table)
							node = new JoinSearchNode(parent, join, true);

						else
							continue;

						// On reaching the target, the path is collected from leaf to root (root
						// excluded), reversed and stored. The empty leaf then lets backtracking
						// continue.
						if (node.Table == tableToJoin) {
							parent.Nodes.Add(node);
							parent = node;

							var list2 = new List<JoinInfo>();

							while (parent.Parent != null) {
								list2.Add(parent);
								parent = parent.Parent;
							}

							list2.Reverse();
							list.Add(list2);

							parent = node;
							break;
						}

						// Only tables that may join the target are expanded further.
						if (Engine.Definition.IsJoinAllowed(node.Table, tableToJoin))
							parent.Nodes.Add(node);
					}
				}

				bool hasNext = false;

				// Backtracks by taking the current node's next unvisited child, or climbing to its
				// parent. Climbing past the root ends the search.
				do {
					var node = parent.GetNext();
					
					if (node != null) {
						parent = node;
						hasNext = true;
						break;
					}

					parent = parent.Parent;

				} while (parent != null);

				if (!hasNext)
					break;
			}

			if (list.Count == 0)
				return null;

			// On equal ratings, the earlier-found path wins, since only strictly lower ratings
			// replace it.
			var best = list[0];
			int bestRating = RateJoins(best);

			for (int i = 1; i < list.Count; i++) {
				var candidate = list[i];
				int rating = RateJoins(candidate);
				if (rating < bestRating) {
					best = candidate;
					bestRating = rating;
				}
			}

			return best;
		}

		/// <summary>
		/// Declares the variable as local time minus UTC time, with Begin placement so it precedes
		/// the query.
		/// </summary>
		internal static IStatement GenerateLocalTimeInitStatement()
		{
			return new Statement<string>($"DECLARE {LocalTimeVariableName} datetime;" +
				$"SET {LocalTimeVariableName} = ({"GETDATE()"} - {"GETUTCDATE()"});", StatementPlacement.Begin);
		}

		internal static string GetLocalTimeWrapper()
		{
			// Doubled braces leave a {0} slot: formatting with "t.Created" gives "((t.Created) +
			// @LocalTimeDiff)".
			return $"(({{0}}) + {LocalTimeVariableName})";
		}

		/// <summary>
		/// Renders a join with a custom ON text. Left and Right become OUTER joins; any other type
		/// becomes INNER.
		/// </summary>
		private class DefinedJoin : ISqlJoin
		{
			private readonly string table;
			private readonly Join join;

			public DefinedJoin(string table, Join join)
			{
				this.table = table;
				this.join = join;
			}

			public override string ToString()
			{
				var builder = new StringBuilder();

				switch (join.Type) {
					case SqlJoinType.Left:
						builder.Append("LEFT OUTER");
						break;

					case SqlJoinType.Right:
						builder.Append("RIGHT OUTER");
						break;

					default:
						builder.Append("INNER");
						break;
				}

				builder.Append(" JOIN ");
				builder.Append(table);
				builder.Append(" ON (");
				builder.Append(join.Definition);
				builder.Append(")");

				return builder.ToString();
			}
		}

		private class JoinInfo
		{
			private readonly bool primary;

			protected JoinInfo(Join join, bool primary)
			{
				if (join == null)
					throw new ArgumentNullException("join");

				Join = join;
				this.primary = primary;
			}

			public Join Join { get; }

			public ISqlJoin CreateJoin(NamedElementCollection<Table> tables, RuntimeConfig config)
			{
				// A table with a Definition is inlined, with user tokens replaced and its name
				// used as alias. Otherwise the safe name is used without an alias.
				var table = tables.FirstOrDefault(t => !StringUtility.IsNullOrEmpty(t.Definition) && t.Name == Table);

				string definition, alias;

				if (table == null) {
					definition = SqlHelper.GetSafeName(Table);
					alias = null;
				}
				else {
					definition = ValuesList.ReplaceUserTokens(table.Definition, config?.User);
					alias = SqlHelper.GetSafeName(Table);
				}

				// Without a join Definition, the join matches primary and foreign key fields; with
				// one, DefinedJoin uses the given ON text.
				return StringUtility.IsNullOrEmpty(Join.Definition) ?
					new SqlJoin(Join.Type, definition, SqlHelper.GetFieldName(Join.PrimaryTable, Join.PrimaryKey), SqlHelper.GetFieldName(Join.ForeignTable, Join.ForeignKey)) { TableAlias = alias } :
					(ISqlJoin)new DefinedJoin(alias == null ? definition : definition + " " + alias, Join);
			}

			/// <summary>
			/// The primary flag chooses which end of the join this entry stands for.
			/// </summary>
			public string Table => primary ? Join.PrimaryTable : Join.ForeignTable;
		}

		private class JoinSearchNode : JoinInfo
		{
			/// <summary>
			/// Position of the next child GetNext hands out. It only advances, so each child is
			/// visited once.
			/// </summary>
			private int currentIndex;

			public JoinSearchNode(JoinSearchNode parent, Join join, bool primary) : base(join, primary)
			{
				Parent = parent;

				Nodes = new List<JoinSearchNode>();
				currentIndex = 0;
			}

			public List<JoinSearchNode> Nodes { get; }

			public JoinSearchNode Parent { get; }

			public JoinSearchNode GetNext()
			{
				if (Nodes.Count > currentIndex)
					return Nodes[currentIndex++];

				return null;
			}

			public bool HasJoin(Join join)
			{
				var node = this;

				while (node.Parent != null) {
					if (node.Join == join)
						return true;
					node = node.Parent;
				}

				return false;
			}
		}
	}
}
