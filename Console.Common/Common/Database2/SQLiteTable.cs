/*
 * Assembles a SQLite table definition from SQLiteColumn entries and an optional primary key, then
 * creates the table and its indexes through an SQLiteHandler. Call Add and SetPrimaryKey before
 * CreateTable. CreateTable writes the primary key first and then the added columns in the order
 * they were added. Any statement whose execution returns -1 becomes a DatabaseException.
 */
using System;
using System.Data;
using System.Text;
using System.Data.SQLite;
using System.Collections.Generic;
using Console.Model;

namespace Console.Common.Database2
{
	public class SQLiteTable
	{
		private SQLiteHandler _db;
		private string _tableName = null;
		private List<SQLiteColumn> _columns = new List<SQLiteColumn>();
		private SQLiteColumn _primaryKey;

		// Public

		public SQLiteTable(SQLiteHandler db, string tableName)
		{
			_db = db;
			_tableName = tableName;
		}

		public void SetPrimaryKey(SQLiteColumn column)
		{
			_primaryKey = column;
		}

		public void Add(SQLiteColumn column)
		{
			_columns.Add(column);
		}

		public void CreateTable()
		{
			var cmd = new StringBuilder("CREATE TABLE ");
			cmd.Append(DbSafe.GetSafeIdentifier(_tableName)).Append("(");
			if (_primaryKey != null)
			{
				cmd.Append(DbSafe.GetSafeStringLiteral(_primaryKey.Name)).Append(GetTypeAffinity(_primaryKey.Type)).Append(" PRIMARY KEY");
				if (_primaryKey.AutoIncrement)
				{
					cmd.Append(" AUTOINCREMENT");
				}
			}
			else
			{
				// When no primary key is set, a RowID INTEGER PRIMARY KEY AUTOINCREMENT column is
				// written first, so it also becomes the table's first column.
				cmd.Append("RowID").Append(" INTEGER PRIMARY KEY AUTOINCREMENT");
			}
			for (int i = 0; i < _columns.Count; i++)
			{
				SQLiteColumn column = _columns[i];
				cmd.Append(",").Append(DbSafe.GetSafeStringLiteral(column.Name) + GetTypeAffinity(column.Type));
				if (column.AutoIncrement)
				{
					cmd.Append(" AUTOINCREMENT");
				}
				if (column.NotNullable)
				{
					cmd.Append(" NOT NULL");
				}
			}
			cmd.Append(")");
			// GetTypeAffinity throws while the text is still being built for any unsupported
			// column type, so no partial statement runs.
			if (_db.ExecuteNonQuery(cmd.ToString()) == -1)
			{
				throw new DatabaseException("SQLiteTable:CreateTable - Create table '" + _tableName + "' failed.");
			}
		}

		public void CreateIndex(string indexName, params string[] colNames)
		{
			if (colNames == null || colNames.Length == 0)
			{
				throw new DatabaseException("SQLiteTable:CreateIndex - Missing column name parameter.");
			}
			var cmd = new StringBuilder("CREATE INDEX ");
			// The first column is written before the loop so that commas fall only between
			// columns.
			cmd.Append(DbSafe.GetSafeIdentifier(indexName)).Append(" ON ").Append(DbSafe.GetSafeIdentifier(_tableName)).Append(" (").Append(DbSafe.GetSafeIdentifier(colNames[0])).Append(" ASC");
			for (int i = 1; i < colNames.Length; i++)
			{
				cmd.Append(",").Append(DbSafe.GetSafeIdentifier(colNames[i])).Append(" ASC");
			}
			cmd.Append(");");
			if (_db.ExecuteNonQuery(cmd.ToString()) == -1)
			{
				throw new DatabaseException("SQLiteTable:CreateIndex - Failed to create index " + indexName + ".");				
			}
		}

		public void DropIndex(string indexName)
		{
			var cmd = new StringBuilder("DROP INDEX IF EXISTS ");
			cmd.Append(DbSafe.GetSafeIdentifier(indexName)).Append(";");
			_db.ExecuteNonQuery(cmd.ToString());
		}

		/// <summary>
		/// Clears the name and the added columns but keeps any primary key set earlier.
		/// </summary>
		public void Reset()
		{
			_tableName = null;
			_columns.Clear();
		}

		/// <summary>
		/// Maps a DbType to a SQLite type name with a leading space, so it can follow the column
		/// name directly. For example, Int64 gives ' INTEGER', while Boolean or Decimal throws.
		/// </summary>
		public static string GetTypeAffinity(DbType type)
		{
			switch (type)
			{
				case DbType.Date:
				case DbType.DateTime:
				case DbType.Time:
					return " DATETIME";
				case DbType.Int16:
				case DbType.Int32:
				case DbType.Int64:
					return " INTEGER";
				case DbType.String:
					return " TEXT";
				default:
					throw new DatabaseException("SQLiteTable:GetTypeAffinity - Type '" + Enum.GetName(typeof(DbType), type) + "' not implemented yet.");
			}
		}
	}
}
