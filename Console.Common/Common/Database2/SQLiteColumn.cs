/*
 * Plain column description read by SQLiteTable.CreateTable, which turns Type into a SQLite type
 * name and the flags into AUTOINCREMENT and NOT NULL.
 */
using System.Data;

namespace Console.Common.Database2
{
	public class SQLiteColumn
	{
		public string Name
		{
			get;
			set;
		}

		public DbType Type
		{
			get;
			set;
		}

		public bool AutoIncrement
		{
			get;
			set;
		}

		public bool NotNullable
		{
			get;
			set;
		}

		/// <summary>
		/// Type defaults to DbType.String, which is rendered as TEXT.
		/// </summary>
		public SQLiteColumn(string colName)
		{
			this.Name = colName;
			this.Type = DbType.String;
		}

		public SQLiteColumn(string colName, DbType type)
		{
			this.Name = colName;
			this.Type = type;
		}

		public SQLiteColumn(string colName, DbType type, bool autoIncrement)
		{
			this.Name = colName;
			this.Type = type;
			this.AutoIncrement = autoIncrement;
		}
	}
}
