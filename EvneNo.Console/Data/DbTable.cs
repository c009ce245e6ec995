using System.Collections.Generic;
using EvneNo.Data.SqlBuilder;
using Microsoft.SqlServer.Server;

namespace EvneNo.Data
{
    /// <summary>A table or view of the database schema: its name and the columns it names.</summary>
    public abstract class DbTable
    {
        /// <summary>The name of the table in the database.</summary>
        public abstract string RawTableName { get; }

        /// <summary>The name as it stands in SQL: <c>[Name]</c>.</summary>
        public virtual string TableName => SqlHelper.GetSafeName(RawTableName);

        /// <summary>The columns the schema class has named, in the order it named them.</summary>
        public List<SqlFieldName> Fields { get; } = new List<SqlFieldName>();

        public SqlFieldName GetFieldName(string name)
        {
            var field = new SqlFieldName(this, name);
            Fields.Add(field);
            return field;
        }

        public string GetWithAlias(string alias) => TableName + " " + alias;

        public override string ToString() => TableName;
    }

    /// <summary>A table with an <c>Id</c> key column.</summary>
    public abstract class DbTableWithId : DbTable
    {
        protected DbTableWithId()
        {
            Id = GetFieldName("Id");
        }

        public SqlFieldName Id { get; }
    }

    /// <summary>A table-valued function: its rows are read from <see cref="FuncName"/>.</summary>
    public abstract class DbFuncTable : DbTable
    {
        public abstract string FuncName { get; }
    }

    /// <summary>A table type: the columns, in order, of the rows a table-valued parameter carries.</summary>
    public abstract class DbTableType
    {
        protected List<SqlMetaData> columns = new List<SqlMetaData>();

        public abstract string TypeName { get; }

        public IList<SqlMetaData> Columns => columns;
    }
}
