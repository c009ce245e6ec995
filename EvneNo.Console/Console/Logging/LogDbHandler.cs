/*
 * Stores log items in a SQLite Log table, with a Properties table holding the schema version.
 * LogDbHandler owns an ISQLiteDb opened by Open or by the constructor. It keeps one reusable
 * parameterized insert command and offers delete, read and paged tree queries. TransactionHandler
 * wraps the Safe begin, commit and rollback helpers in a using scope. Reads rebuild parent and
 * child trees from ParentId. Deletes commit first and compact afterwards, and Close commits any
 * open transaction before releasing the command and the database.
 */
namespace EvneNo.Console.Logging {
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Data;
	using System.Diagnostics;
	using System.Linq;
	using System.IO;
	using System.Threading;
	using EvneNo.Console.Properties;
	using EvneNo.Data;
	using EvneNo.Data.SqlBuilder;

	/// <summary>
	/// Begins a serializable transaction only if none is open, so a nested scope joins the outer
	/// one, and the nested scope's Commit commits that shared transaction.
	/// </summary>
	public sealed class TransactionHandler : IDisposable {

		private LogDbHandler handler;

		internal TransactionHandler(LogDbHandler handler) {
			if (handler == null) {
				throw new ArgumentNullException("handler");
			}
			this.handler = handler;

			this.handler.BeginTransactionSafe();
		}

		public void Commit() {
			this.handler.CommitTransactionSafe();
			// Clearing the handler marks the scope as completed, so the later Dispose does
			// nothing.
			this.handler = null;
		}

		public void Dispose() {
			if (this.handler != null) {
				// Reached only when Commit was not called, for example when an exception leaves
				// the using block.
				this.handler.RollbackTransactionSafe();
			}
		}
	}

	public sealed class LogDbHandler : IDisposable {

		public const String TraceFolderName = "trace";
		public const String TraceFileName = "trace.logdb";

		/// <summary>
		/// With no path, Database stays null until Open is called, and the other members use
		/// Database without checking it.
		/// </summary>
		public LogDbHandler(String path = null) {
			// With PublicationOnly, concurrent first uses may each run CreateInsertCommand, but
			// only one result is kept; Close replaces this Lazy after disposing a created command.
			this.insertCommand = new Lazy<IDbCommand>(this.CreateInsertCommand, LazyThreadSafetyMode.PublicationOnly);

			if (!StringUtility.IsNullOrEmpty(path)) {
				this.Open(path, true);
			}
		}

		public ISQLiteDb Database { get; private set; }

		public void Open(String path, Boolean openConnection = true) {
			if (String.IsNullOrEmpty(path)) {
				throw new ArgumentException("path cannot be null or empty.", "path");
			}
			// Closing first commits and releases any previously open database, and resets the
			// cached insert command that was bound to it.
			this.Close();

			this.Database = SQLiteDataHelper.Create(path);
			if (openConnection) {
				this.Database.OpenConnection();
			}
		}

		/// <summary>
		/// Runs the schema script from resources and records CurrentVersion within one serializable
		/// transaction. It calls BeginTransaction directly, not the Safe variant, so it expects no
		/// transaction to be open.
		/// </summary>
		public void CreateStructure() {

			this.Database.BeginTransaction(IsolationLevel.Serializable);

			var sql = new SqlSimpleClause(Resources.LogDatabaseSchema);
			this.Database.ExecuteNonQuery(sql);

			var props = new LogDbProperties {
				Version = LogDbProperties.CurrentVersion
			};
			props.Write(this.Database);

			this.Database.CommitTransaction();
		}

		public LogDbProperties ReadProperties() {

			var result = new LogDbProperties();
			result.Read(this.Database);

			return result;
		}

		/// <summary>
		/// Items with an Id are deleted by Id. Items without one are matched on both timestamp and
		/// message, so every row sharing those two values is removed. All deletes share one
		/// transaction.
		/// </summary>
		public void RemoveLogItems(IEnumerable<LogItem> items) {

			if (items == null) {
				throw new ArgumentNullException("items");
			}

			var deleteByIdSql = new SqlDelete("Log");
			deleteByIdSql.Where.Add("Id", SqlComparisonOperator.Equal, "?");

			using ( var idCmd = this.Database.CreateCommand(deleteByIdSql)) {
				SQLiteDataHelper.AddParameter(idCmd, DbType.Guid);


				var deleteByTimestampSql = new SqlDelete("Log");
				deleteByTimestampSql.Where.Add(LogItem.TimestampColumnName, SqlComparisonOperator.Equal, "?");
				deleteByTimestampSql.Where.Add(LogItem.MessageColumnName, SqlComparisonOperator.Equal, "?");

				using ( var timestampCmd = this.Database.CreateCommand(deleteByTimestampSql)) {
					SQLiteDataHelper.AddParameter(timestampCmd, DbType.DateTime);
					SQLiteDataHelper.AddParameter(timestampCmd, DbType.String);

					using( var scope = this.TransactionScope()) {

						foreach (var item in items) {

							if (item.Id == null) {
								SqlHelper.SetParameter(timestampCmd, 0, item.Timestamp);
								SqlHelper.SetParameter(timestampCmd, 1, item.Message);
								timestampCmd.ExecuteNonQuery();

							} else {
								SqlHelper.SetParameter(idCmd, 0, item.Id.Value);
								idCmd.ExecuteNonQuery();
							}
						}

						scope.Commit();
					}
	
				}
			}

			// Compaction runs only after the scope has committed and both commands are disposed.
			this.Database.Compact();
		}

		public void RemoveOlderThan(DateTime dateTime) {
			var sql = new SqlDelete("Log");
			// The cutoff is converted to UTC before it is compared with stored timestamps.
			sql.Where.Add(LogItem.TimestampColumnName, SqlComparisonOperator.LessThan, ValueMode.Complex, "?");
			using (var cmd = this.Database.CreateCommand(sql)) {
				SQLiteDataHelper.AddParameter(cmd, DbType.DateTime);
				SqlHelper.SetParameter(cmd, 0, dateTime.ToUniversalTime());

				using (var scope = this.TransactionScope()) {
					cmd.ExecuteNonQuery();
					scope.Commit();
				}
			}

			this.Database.Compact();
		}

		public void Clear() {
			var sql = new SqlDelete("Log");
			using (var cmd = this.Database.CreateCommand(sql)) {
				using (var scope = this.TransactionScope()) {
					cmd.ExecuteNonQuery();
					scope.Commit();
				}
			}

			this.Database.Compact();
		}

		/// <summary>
		/// Severity returns every TraceEventType name without querying. Category and Source return
		/// their distinct non-null stored values. Any other column returns an empty list.
		/// </summary>
		public List<String> ReadDistinctValues(String column) {

			if (column == LogItem.SeverityColumnName) {
				return Enum.GetNames(typeof (TraceEventType)).ToList();

			}
			var result = new List<String>();

			if ((column == LogItem.CategoryColumnName) || (column == LogItem.SourceColumnName)) {
				var sql = new SqlSelect("Log") { Distinct = true };
				sql.Fields.Add(column);

				using (var reader = this.Database.CreateReader(sql, CommandBehavior.Default)) {
					while (reader.Read()) {
						if (reader.IsNull(0)) {
							continue;
						}
						result.Add(reader.GetString(0));
					}
				}
			}
			return result;
		}


		/// <summary>
		/// First stores in info.Total the count of top-level rows (ParentId null) that match the
		/// filters. Then it runs the paged recursive query and returns only the top-level items of
		/// the page, with descendants attached to their parents.
		/// </summary>
		public List<LogItem> ReadLogItems(LogDbPagingInfo info) {

			if (info == null) {
				throw new ArgumentNullException("info");
			}

			var relationMap = new Dictionary<Guid, LogItem>();
			var childrenCandidates = new List<LogItem>();
			var parents = new List<LogItem>();
			{
				var sql = new SqlSelect("Log");
				sql.Fields.Add(new SqlAggregateField("*", SqlAggregationType.Count));
				sql.Where.Add("ParentId", SqlComparisonOperator.IsNull);
				LogDbPagingInfo.ApplyFilters(sql, info);

				using (var reader = this.Database.CreateReader(sql, CommandBehavior.Default)) {
					if (reader.Read()) {
						// When no row is read, Total keeps its previous value.
						info.Total = reader.GetInt(0);
					}
				}
			}
			using (var reader = this.Database.CreateReader(BuildPagedLogsQuery(info), CommandBehavior.Default)) {

				while (reader.Read()) {
					// The reader's column order follows createDefaultQuery's field order, which
					// ColumnIndex mirrors.
					var item = new LogItem {
						Timestamp = reader.GetDateTime(0).ToUniversalTime(),
						Id = reader.GetNGuid(1),
						ParentId = reader.GetNGuid(2),
						Category = reader.GetNString(3),
						Severity = (TraceEventType)reader.GetInt(4),
						Message = reader.GetNString(5),
						Source = reader.GetNString(6),
						Data = reader.GetNString(7),
					};
					// TimestampUtc receives the value already converted to UTC above.
					item.TimestampUtc = item.Timestamp;
					if (item.Id.HasValue) {
						relationMap[item.Id.Value] = item;
					}
					if (item.ParentId.HasValue) {
						childrenCandidates.Add(item);
					} else {
						parents.Add(item);
					}
				}
				// Linking happens after every row is read, so a child returned before its parent
				// is still attached. A child whose parent is not in the result is dropped.
				foreach (var item in childrenCandidates) {
					LogItem parentItem;
					if (relationMap.TryGetValue(item.ParentId.Value, out parentItem)) {
						parentItem.Children.Add(item);
					}
				}
			}

			return parents;
		}

		/// <summary>
		/// These are the positions of the insert command's parameters. The unnumbered members
		/// continue from Id = 1, so ParentId is 2 and Data is 7, matching the AddParameter order in
		/// CreateInsertCommand.
		/// </summary>
		private enum ColumnIndex {
			Timestamp = 0,
			Id = 1,
			ParentId,
			Category,
			Severity,
			Message,
			Source,
			Data,
		}

		/// <summary>
		/// Builds "WITH RECURSIVE CTE AS (one filtered, sorted, limited page of top-level rows),
		/// ChildCTE AS (their descendants) SELECT * FROM CTE UNION ALL SELECT * FROM ChildCTE".
		/// Paging limits only the top-level rows, so every descendant of the page is returned
		/// however many there are.
		/// </summary>
		private static SqlStatementCollection BuildPagedLogsQuery(LogDbPagingInfo info) {

			if (info == null) {
				throw new ArgumentNullException("info");
			}

			// A null or empty table defaults to Log, so ("Id", "CTE") gives "CTE.Id" and ("Id",
			// null) gives "Log.Id".
			Func<String, String, String> getFieldName = delegate(String field, String table) {
				if (String.IsNullOrEmpty(table)) {
					table = "Log";
				}
				return String.Format("{0}.{1}", table, field);
			};
			Func<SqlSelect> createDefaultQuery = delegate()
			{
				var sql = new SqlSelect("Log");
				sql.AddField(getFieldName(LogItem.TimestampColumnName, null));
				sql.AddField(getFieldName("Id", null));
				sql.AddField(getFieldName("ParentId", null));
				sql.AddField(getFieldName(LogItem.CategoryColumnName, null));
				sql.AddField(getFieldName(LogItem.SeverityColumnName, null));
				sql.AddField(getFieldName(LogItem.MessageColumnName, null));
				sql.AddField(getFieldName(LogItem.SourceColumnName, null));
				sql.AddField(getFieldName("Data", null));
				return sql;
			};
			Func<Boolean, String, ISqlClause, SqlSimpleClause> wrapStatement =
				delegate(Boolean isFirst, String cteName, ISqlClause sql) {
					// The first clause opens the WITH RECURSIVE list, and each later clause is
					// separated from it by a comma.
					String verb = (isFirst) ? "WITH RECURSIVE" : ",";
					var sb = String.Format("{0} {1} AS ( {2} )", verb, cteName, sql);
					return new SqlSimpleClause(sb);
				};

			var cteName = "CTE";
			var childCteName = "ChildCTE";
			var statements = new SqlStatementCollection(false);

				var firstTableQuery = createDefaultQuery();
					firstTableQuery.Where.Add("ParentId", SqlComparisonOperator.IsNull);
					// The ordering is added before BuildSql, which appends filters and then puts
					// LIMIT after the rendered statement.
					firstTableQuery.Order.Add(new FieldOrder(info.SortField, info.SortAscending));		
				statements.Add(wrapStatement(true, cteName, LogDbPagingInfo.BuildSql(firstTableQuery, info)));

				// Direct children of the page's top-level rows, joining CTE.Id to Log.ParentId.
				var recursiveJoinQuery = createDefaultQuery();
					recursiveJoinQuery.Joins.Add(new SqlJoin(cteName, getFieldName("Id", cteName), getFieldName("ParentId", null)));

				// Rows whose ParentId matches an Id already in ChildCTE. This self-reference makes
				// ChildCTE recursive, reaching grandchildren and deeper levels.
				var recursiveWhereQuery = createDefaultQuery();
					recursiveWhereQuery.From += ", " + childCteName;
					recursiveWhereQuery.Where.Add(getFieldName("ParentId", null), SqlComparisonOperator.Equal, getFieldName("Id", childCteName));

				var recursiveUnion = new SqlStatementCollection(false);
				recursiveUnion.Add(recursiveJoinQuery);
					recursiveUnion.Add(SqlHelper.UnionAll);
					recursiveUnion.Add(recursiveWhereQuery);

				statements.Add(wrapStatement(false, childCteName, recursiveUnion));

				Action<String> addRetrieval = delegate(String tableName) {
					var retrievalSql = new SqlSelect(tableName);
					retrievalSql.Fields.Add("*");
					statements.Add(retrievalSql);
				};
				// The final SELECT combines the page rows with all their descendants into the
				// eight columns ReadLogItems reads.
				addRetrieval(cteName);
				statements.Add(SqlHelper.UnionAll);
				addRetrieval(childCteName);

			return statements;
		}


		/// <summary>
		/// Parameters are added in ColumnIndex order. Detach is called only after all of them are
		/// added, just before the command is returned for the Lazy field to keep.
		/// </summary>
		private IDbCommand CreateInsertCommand() {
			var sql = new SqlInsert("Log");
			sql.AddField(LogItem.TimestampColumnName, ValueMode.Complex, "?");
			sql.AddField("Id", ValueMode.Complex, "?");
			sql.AddField("ParentId", ValueMode.Complex, "?");
			sql.AddField(LogItem.CategoryColumnName, ValueMode.Complex, "?");
			sql.AddField(LogItem.SeverityColumnName, ValueMode.Complex, "?");
			sql.AddField(LogItem.MessageColumnName, ValueMode.Complex, "?");
			sql.AddField(LogItem.SourceColumnName, ValueMode.Complex, "?");
			sql.AddField("Data", ValueMode.Complex, "?");

			using (var disposer = new Disposer<IDbCommand>()) {

				IDbCommand result = disposer.Object = this.Database.CreateCommand(sql); ;

					SQLiteDataHelper.AddParameter(result, DbType.DateTime);
					SQLiteDataHelper.AddParameter(result, DbType.Guid);
					SQLiteDataHelper.AddParameter(result, DbType.Guid);
					SQLiteDataHelper.AddParameter(result, DbType.String);
					SQLiteDataHelper.AddParameter(result, DbType.Int16);
					SQLiteDataHelper.AddParameter(result, DbType.String);
					SQLiteDataHelper.AddParameter(result, DbType.String);
					SQLiteDataHelper.AddParameter(result, DbType.String);

				disposer.Detach();

				return result;
			}
		}

		/// <summary>
		/// One insert command is shared by every Insert call; it is rebuilt lazily after Close.
		/// </summary>
		private Lazy<IDbCommand> insertCommand;

		/// <summary>
		/// Sets all eight parameters on the shared command and executes it within whatever
		/// transaction is open. Severity is stored as its integer value, which ReadLogItems casts
		/// back to TraceEventType.
		/// </summary>
		public void Insert(LogItem item) {
			if (item == null) {
				throw new ArgumentNullException("item");
			}

			this.SetParameter(ColumnIndex.Timestamp, item.Timestamp);
			this.SetParameter(ColumnIndex.Id, item.Id);
			this.SetParameter(ColumnIndex.ParentId, item.ParentId);
			this.SetParameter(ColumnIndex.Category, item.Category);
			this.SetParameter(ColumnIndex.Severity, (Int32)item.Severity);
			this.SetParameter(ColumnIndex.Message, item.Message);
			this.SetParameter(ColumnIndex.Source, item.Source);
			this.SetParameter(ColumnIndex.Data, item.Data);

			this.insertCommand.Value.ExecuteNonQuery();
		}

		private void SetParameter(ColumnIndex index, Object value) {
			SqlHelper.SetParameter(this.insertCommand.Value, (Int32)index, value);
		}

		/// <summary>
		/// Intended for a using block: call Commit on the returned scope, otherwise disposing it
		/// rolls the transaction back.
		/// </summary>
		public TransactionHandler TransactionScope() {
			return new TransactionHandler(this);
		}
		public void BeginTransactionSafe() {
			if (this.Database.Transaction == null) {
				this.Database.BeginTransaction(IsolationLevel.Serializable);
			}
		}
		public void CommitTransactionSafe() {
			if (this.Database.Transaction != null) {
				this.Database.CommitTransaction();
			}
		}
		public void RollbackTransactionSafe() {
			if (this.Database.Transaction != null) {
				this.Database.RollbackTransaction();
			}
		}
		/// <summary>
		/// Commit errors are swallowed so that disposal still happens. A created insert command is
		/// disposed and the Lazy is rebuilt, so a later Open gets a command bound to the new
		/// database.
		/// </summary>
		public void Close() {
			if (this.Database == null) {
				return;
			}
			try {
				this.CommitTransactionSafe();
			} catch {
				// Nothing to do.
			}
			if (this.insertCommand != null && this.insertCommand.IsValueCreated) {
				this.insertCommand.Value.Dispose();
				this.insertCommand = new Lazy<IDbCommand>(this.CreateInsertCommand, LazyThreadSafetyMode.PublicationOnly);
			}

			this.Database.Dispose();
			// After Close, members other than Open and Close need Open to be called again.
			this.Database = null;
		}
		public void Dispose() {
			this.Close();
		}
	}
}
