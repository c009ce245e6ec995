/*
 * Abstract database base that loads a whole table into an in-memory DataTable, sorted by the
 * unique column, and disposes that table on close. Subclasses supply the connection and the file
 * creation.
 */
using System;
using System.Data;
using System.Text;
using System.Data.Common;
using System.Data.SQLite;

namespace Console.Common.Database2
{
	public abstract class DbHandlerBase : DbBase
	{
		private DataTable m_dataTable;

		public DataTable DataTable
		{
			get { return m_dataTable; }
		}

		protected DbHandlerBase() { }

		protected abstract override DbConnection CreateDbConnection(string dbDataSource);

		protected abstract override void CreateDatabase(string dbDataSource);

		protected override void OnClose(bool delDb)
		{
			if (m_dataTable != null)
			{
				m_dataTable.Dispose();
				m_dataTable = null;
			}
			base.OnClose(delDb);
		}

		public void Open(string tableName)
		{
			GetDataTable(this, ref m_dataTable, tableName);
		}

		/// <summary>
		/// Disposes any table passed in and replaces it with a fresh one. The new table is filled
		/// from SELECT * ordered by DbBase.UNIQUE_COLUMN_NAME, and the using block closes the
		/// reader once it is loaded.
		/// </summary>
		public static void GetDataTable(DbHandlerBase db, ref DataTable table, string tableName)
		{
			if (table != null)
			{
				table.Dispose();
			}
			table = new DataTable();
			var sql = new StringBuilder("SELECT * FROM ");
			sql.Append(Model.DbSafe.GetSafeIdentifier(tableName));
			sql.Append(" ORDER BY ");
			sql.Append(DbBase.UNIQUE_COLUMN_NAME);

			using (var reader = db.GetDataReader(sql.ToString()))
			{
				table.Clear();
				table.Load(reader);
			}
		}
	}
}
