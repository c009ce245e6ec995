/*
 * Wraps a SQLite database file and keeps four reusable parameterized commands: one insert, one
 * update and two selects. Each Set* method builds or rebuilds its command's SQL from table and
 * column names passed through DbSafe. The matching Insert, Update or Select call only fills in
 * parameter values and executes, so a Set* call must come first. Schema helpers check tables and
 * columns, count rows, and build or drop indexes and tables. OnClose disposes the cached commands
 * so that the next Set* call creates new ones.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using Console.Model;

namespace Console.Common.Database2
{
	public class SQLiteHandler : DbBase
	{
		/// <summary>
		/// Each cached command is created from m_connection on the first matching Set* call and
		/// kept until OnClose.
		/// </summary>
		private DbCommand m_insertCommand;
		private DbCommand m_updateCommand;
		private DbCommand m_selectCommand1;
		private DbCommand m_selectCommand2;

		// Public

		public SQLiteHandler() { }

		public SQLiteHandler(string dataSource)
		{
			this.DataSource = dataSource;
		}

		protected override DbConnection CreateDbConnection(string dbDataSource)
		{
			return new SQLiteConnection("Data Source = " + dbDataSource);
		}

		protected override void CreateDatabase(string dbDataSource)
		{
			SQLiteConnection.CreateFile(dbDataSource);
		}

		/// <summary>
		/// With no columns given, this is just the base existence check. Otherwise the table's
		/// columns must match the list exactly, in both name and order.
		/// </summary>
		public bool TableExists(string tableName, params string[] columns)
		{
			if (!base.TableExists(tableName))
			{
				return false;
			}		
			//Add check to make sure table has all the required columns
			if (columns == null || columns.Length == 0)
			{
				return true;
			}
			return !this.ColumnsAreDifferent(tableName, columns);
		}

		/// <summary>
		/// Compares by position with ordinal string equality, so [A,B] against a table with columns
		/// B,A or a,b reports different, as does any count mismatch. A null list counts as zero
		/// columns. For a table made by SQLiteTable without a primary key, the list must start with
		/// RowID.
		/// </summary>
		public bool ColumnsAreDifferent(string tableName, params string[] columns)
		{
			int length = (columns != null) ? columns.Length : 0;
			List<string> dbColumns = this.GetColumnNames(tableName);
			if (dbColumns.Count != length)
			{
				return true;
			}
			for (int i = 0; i < length; i++)
			{
				if (columns[i] != dbColumns[i])
				{
					return true;
				}
			}
			return false;
		}

		public int DeleteTable(string tableName)
		{
			var sql = new StringBuilder("DROP TABLE IF EXISTS ");
			sql.Append(DbSafe.GetSafeIdentifier(tableName));
			return this.ExecuteNonQuery(sql.ToString());
		}

		public int GetRowCount(string tableName)
		{
			var sql = new StringBuilder("SELECT count(*) FROM ");
			sql.Append(DbSafe.GetSafeIdentifier(tableName));
			var count = this.ExecuteScalar(sql.ToString());
			// A null scalar result is reported as 0 rows.
			return (count != null) ? Convert.ToInt32(count) : 0;
		}

		/// <summary>
		/// EXISTS over a LIMIT 1 subquery yields 1 or 0, so the query stops at the first row
		/// instead of counting all of them. The scalar is compared as text.
		/// </summary>
		public bool HasRows(string tableName)
		{
			var sql = new StringBuilder("SELECT EXISTS (select 1 from ");
			sql.Append(DbSafe.GetSafeIdentifier(tableName)).Append(" LIMIT 1)");
			var result = this.ExecuteScalar(sql.ToString()).ToString();
			return (result == "1");
		}

		/// <summary>
		/// SetSelectCommand or SetSelectCmd must have run first. The only parameter, at index 0,
		/// takes the match value, and the returned reader is left open for the caller.
		/// </summary>
		public DbDataReader Select(string value)
		{
			m_selectCommand1.Parameters[0].Value = value;
			return m_selectCommand1.ExecuteReader();
		}

		/// <summary>
		/// Same as Select, but uses the second cached command, which is set by SetSelectCommand2 or
		/// SetSelectCmd2.
		/// </summary>
		public DbDataReader Select2(string value)
		{
			m_selectCommand2.Parameters[0].Value = value;
			return m_selectCommand2.ExecuteReader();
		}

		/// <summary>
		/// Runs select command 1 as a scalar. It returns true only when a first row exists and its
		/// first selected value is not NULL, so a matching row whose first column is NULL gives
		/// false.
		/// </summary>
		public bool SelectHasRows(string value)
		{
			m_selectCommand1.Parameters[0].Value = value;
			var ret = this.ExecuteScalar(m_selectCommand1);
			return ret != null && (ret != System.DBNull.Value);
		}

		public void SetSelectCommand(string sql, string matchParameterName)
		{
			SetSelectCommand(ref m_selectCommand1, sql, matchParameterName);
		}

		public void SetSelectCommand2(string sql, string matchParameterName)
		{
			SetSelectCommand(ref m_selectCommand2, sql, matchParameterName);
		}

		/// <summary>
		/// Reuses the command if it exists, clearing the old parameters before the new text is set,
		/// in the same order the update command needs. The caller's SQL gets exactly one string
		/// parameter, named matchParameterName.
		/// </summary>
		private void SetSelectCommand(ref DbCommand cmd, string sql, string matchParameterName)
		{
			if (cmd == null)
			{
				cmd = m_connection.CreateCommand();
			}
			else
			{
				cmd.Parameters.Clear();
			}
			var matchpart = cmd.CreateParameter();
			matchpart.ParameterName = matchParameterName;
			matchpart.DbType = System.Data.DbType.String;
			cmd.Parameters.Add(matchpart);
			cmd.CommandText = sql;
		}

		public void SetSelectCmd(string tableName, List<string> columns, string matchColumn)
		{
			SetSelectCmd(ref m_selectCommand1, tableName, columns, matchColumn);
		}

		public void SetSelectCmd2(string tableName, List<string> columns, string matchColumn)
		{
			SetSelectCmd(ref m_selectCommand2, tableName, columns, matchColumn);
		}

		private void SetSelectCmd(ref DbCommand cmd, string tableName, List<string> columns, string matchColumn)
		{
			if (tableName == null || tableName.Length == 0 || matchColumn == null || matchColumn.Length == 0)
			{
				throw new Exception("SetSelectCommand - Invalid parameters");
			}

			if (cmd == null)
			{
				cmd = m_connection.CreateCommand();
			}
			else
			{
				cmd.Parameters.Clear();
			}
			var sql = new StringBuilder("SELECT ");
			bool selectAllColumns = (columns != null && columns.Count > 0);
			if (!selectAllColumns)
			{
				sql.Append(DbSafe.GetSafeIdentifier(matchColumn));
			}
			var sql2 = new StringBuilder(" FROM ");
			sql2.Append(DbSafe.GetSafeIdentifier(tableName))
				.Append(" WHERE ")
				.Append(DbSafe.GetSafeIdentifier(matchColumn))
				.Append(" = @col");
			var matchpart = cmd.CreateParameter();
			matchpart.ParameterName = "@col";
			matchpart.DbType = System.Data.DbType.String;
			cmd.Parameters.Add(matchpart);
			if (selectAllColumns)
			{
				for (int i = 0; i < columns.Count; i++)
				{
					sql.Append(DbSafe.GetSafeIdentifier(columns[i])).Append(",");
				}
				// Removes the trailing comma after the last column.
				sql.Length--;
			}
			sql.Append(sql2);
			cmd.CommandText = sql.ToString();
		}

		public void CreateIndex(string tableName, string indexName, string colName)
		{
			CreateIndex(tableName, indexName, new string[] { colName });
		}

		/// <summary>
		/// Every column is indexed ascending and separated by commas, so columns [A,B] give (A
		/// ASC,B ASC).
		/// </summary>
		public void CreateIndex(string tableName, string indexName, string[] colNames)
		{
			var sql = new StringBuilder();
			sql.Append("CREATE INDEX ")
				.Append(DbSafe.GetSafeIdentifier(indexName))
				.Append(" ON ")
				.Append(DbSafe.GetSafeIdentifier(tableName))
				.Append(" (");
			for (int i = 0; i < colNames.Length; i++)
			{
				if (i != 0)
				{
					sql.Append(",");
				}
				sql.Append(DbSafe.GetSafeIdentifier(colNames[i])).Append(" ASC");
			}
			sql.Append(");");
			this.ExecuteNonQuery(sql.ToString());
		}

		/// <summary>
		/// Removes all indexes by deleting their rows from sqlite_master while writable_schema is
		/// on. VACUUM then rebuilds the file, and the integrity check runs last, all within one
		/// command text.
		/// </summary>
		public void DropAllIndexes()
		{
			var sql = new StringBuilder();
			sql.Append("PRAGMA writable_schema = 1;")
				.Append("delete from sqlite_master where type = 'index';")
				.Append("PRAGMA writable_schema = 0;")
				.Append("VACUUM;")
				.Append("PRAGMA INTEGRITY_CHECK;");
			this.ExecuteNonQuery(sql.ToString());
		}

		public void SetInsertCommand(string tableName, string[] columns)
		{
			if (tableName == null || tableName.Length == 0 || columns == null || columns.Length == 0)
			{
				throw new Exception("SetInsertCommand - Invalid parameters");
			}
			if (m_insertCommand == null)
			{
				m_insertCommand = m_connection.CreateCommand();
			}
			else
			{
				m_insertCommand.Parameters.Clear();
			}
			var sql = new StringBuilder("INSERT INTO ");
			sql.Append(DbSafe.GetSafeIdentifier(tableName)).Append(" (").Append(DbSafe.GetSafeIdentifier(columns[0]));
			var colname = "@col1";
			var sql2 = new StringBuilder(" VALUES(");
			sql2.Append(colname);
			AddParam(m_insertCommand, colname);
			for (int i = 1; i < columns.Length; i++)
			{
				sql.Append(",").Append(DbSafe.GetSafeIdentifier(columns[i]));
				colname = "@col" + (i + 1).ToString();
				sql2.Append(",").Append(colname);
				AddParam(m_insertCommand, colname);
			}
			sql.Append(")").Append(sql2).Append(")");
			m_insertCommand.CommandText = sql.ToString();
		}

		/// <summary>
		/// Fills parameters by position, so values needs one entry per column given to
		/// SetInsertCommand.
		/// </summary>
		public void SetInsertParams(string[] values)
		{
			if (m_insertCommand == null)
			{
				throw new ApplicationException("SetInsertParams - Insert command is not set.");
			}
			if (values.Length != m_insertCommand.Parameters.Count)
			{
				throw new ApplicationException("Insert - invalid values length");
			}
			for (int i = 0; i < values.Length; i++)
			{
				m_insertCommand.Parameters[i].Value = values[i];
			}
		}

		/// <summary>
		/// Sets only the parameter at index and leaves the others with their earlier values. This
		/// lets one changing column be inserted repeatedly after a single SetInsertParams call.
		/// </summary>
		public int Insert(string value, int index)
		{
			m_insertCommand.Parameters[index].Value = value;
			return this.ExecuteNonQuery(m_insertCommand);
		}

		public int Insert(string[] values)
		{
			this.SetInsertParams(values);
			return this.ExecuteNonQuery(m_insertCommand);
		}

		public void SetUpdateCommand(string tableName, string[] columns, string matchColumn)
		{
			if (tableName == null || tableName.Length == 0 || columns == null || columns.Length == 0)
			{
				throw new Exception("SetUpdateCommand - Invalid parameters");
			}
			if (m_updateCommand == null)
			{
				m_updateCommand = m_connection.CreateCommand();
			}
			else
			{
				//NOTE: Parameters MUST be cleared BEFORE the CommandText is set, otherwise you get SQLite.SQLiteException
				//i.e. m_updateCommand.CommandText = null; m_updateCommand.Parameters.Clear(); works
				//     m_updateCommand.CommandText = null; Subsequent Parameters.Clear() fails!
				m_updateCommand.Parameters.Clear();
			}
			var sql = new StringBuilder("UPDATE ");
			sql.Append(DbSafe.GetSafeIdentifier(tableName)).Append(" SET ");
			var colname = "@col0";
			AddParam(m_updateCommand, colname);
			for (int i = 0; i < columns.Length; i++)
			{
				if (i > 0)
				{
					sql.Append(",");
				}
				sql.Append(DbSafe.GetSafeIdentifier(columns[i])).Append("=");
				colname = "@col" + (i + 1).ToString();
				sql.Append(colname);
				AddParam(m_updateCommand, colname);
			}
			sql.Append(" WHERE ")
				.Append(DbSafe.GetSafeIdentifier(matchColumn))
				.Append("=@col0");
			m_updateCommand.CommandText = sql.ToString();
		}

		/// <summary>
		/// The values fill parameters 1..n in column order and matchValue goes to parameter 0. So
		/// values must have exactly one entry per column given to SetUpdateCommand.
		/// </summary>
		public int Update(string[] values, string matchValue)
		{
			if ((values.Length + 1) != m_updateCommand.Parameters.Count)
			{
				throw new Exception("Update - invalid values length");
			}
			m_updateCommand.Parameters[0].Value = matchValue;
			for (int i = 0; i < values.Length; i++)
			{
				m_updateCommand.Parameters[i + 1].Value = values[i];
			}
			return this.ExecuteNonQuery(m_updateCommand);
		}

		/// <summary>
		/// LIMIT 1 is used only to read the reader's field names, which come back in the table's
		/// column order.
		/// </summary>
		public List<string> GetColumnNames(string tablename)
		{
			var columns = new List<string>();
			var sql = new StringBuilder("SELECT * FROM ");
			sql.Append(DbSafe.GetSafeIdentifier(tablename)).Append(" LIMIT 1");
			var reader = this.GetDataReader(sql.ToString());
			for (int i = 0; i < reader.FieldCount; i++)
			{
				columns.Add(reader.GetName(i));
			}
			reader.Close();
			return columns;
		}

		// Protected

		protected override void OnClose(bool delDb)
		{
			// Disposes each cached command before base.OnClose and nulls the field, so later Set*
			// calls create new commands rather than reusing disposed ones.
			if (m_insertCommand != null)
			{
				m_insertCommand.Dispose();
				m_insertCommand = null;
			}
			if (m_updateCommand != null)
			{
				m_updateCommand.Dispose();
				m_updateCommand = null;
			}
			if (m_selectCommand1 != null)
			{
				m_selectCommand1.Dispose();
				m_selectCommand1 = null;
			}
			if (m_selectCommand2 != null)
			{
				m_selectCommand2.Dispose();
				m_selectCommand2 = null;
			}
			base.OnClose(delDb);
		}
	}
}
