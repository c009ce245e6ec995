/*
 * Holds the paging, sorting and filter state for log queries and turns it into SQL clauses. Page
 * is 1-based, and OffSet derives from it the row offset used both in the LIMIT clause and in
 * StatusText. ApplyFilters appends the filter conditions; BuildSql does the same and then appends
 * LIMIT. Reset restores the defaults and raises OnReset.
 */
namespace EvneNo.Console.Logging {

	using EvneNo.Data.SqlBuilder;
	using System;
	using System.Collections.Generic;

	public sealed class LogDbPagingInfo {

		public event EventHandler<EventArgs> OnReset;

		public LogDbPagingInfo() {

			this.Filters = new List<SqlConditions>();
			this.SetDefaults();

			this.PageSize = DefaultPageSize;
		}

		public const int DefaultPageSize = 100;

		public Int32 Page { get; set; }

		public Int32 PageSize { get; set; }

		public Int32 Total { get; set; }

		public String SortField { get; set; }

		public Boolean SortAscending { get; set; }

		public List<SqlConditions> Filters { get; set; }

		private Int32 OffSet {
			get {
				// For example, Page 3 with PageSize 100 gives offset 200.
				return ((this.Page - 1) * this.PageSize);
			}
		}
		public void Reset() {
			this.SetDefaults();
			this.OnReset.Call(this, new EventArgs());
		}
		public String StatusText {
			get {
				if (this.Total <= 0) {
					return "There are no items to display";
				}
				// For example, Page 3, PageSize 100 and Total 250 give "Displaying 201 - 250 of
				// 250".
				var firstItemPosition = this.OffSet + 1;
				var lastItemPosition = this.OffSet + this.PageSize;
				if (lastItemPosition > this.Total) {
					lastItemPosition = this.Total;
				}
				return String.Format("Displaying {0} - {1} of {2}", firstItemPosition, lastItemPosition, this.Total);
			}
		}
		private void SetDefaults() {
			this.Page = 1;
			this.Total = 0;
			this.SetDefaultSort();
			this.Filters.Clear();
		}
		public void SetDefaultSort() {
			this.SortField = LogItem.TimestampColumnName;
			this.SortAscending = false;
		}

		internal static SqlSimpleClause BuildSql(SqlSelect sql, LogDbPagingInfo info) {
			if (sql == null) {
				throw new ArgumentNullException("sql");
			}
			if (info == null) {
				throw new ArgumentNullException("info");
			}
			ApplyFilters(sql, info);
			// SQLite's "LIMIT offset, count" form takes the offset first.
			return new SqlSimpleClause(String.Format("{0} LIMIT {1}, {2}", sql, info.OffSet, info.PageSize));
		}
		internal static void ApplyFilters(SqlSelect sql, LogDbPagingInfo info) {
			if (sql == null) {
				throw new ArgumentNullException("sql");
			}
			if (info == null) {
				throw new ArgumentNullException("info");
			}
			if (info.Filters.IsEmpty()) {
				return;
			}
			foreach (var filter in info.Filters) {
				// Top is set only on the first filter added to a Where that is empty at that
				// moment. The filter objects themselves are modified each time they are applied.
				filter.Top = sql.Where.IsEmpty();
				sql.Where.Add(filter);
			}
		}
	}
}
