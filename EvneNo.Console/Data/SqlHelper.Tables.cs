using System.Collections.Generic;
using System.Data;
using System.Linq;
using EvneNo.Data.SqlBuilder;

namespace EvneNo.Data
{
    public static partial class SqlHelper
    {
        /// <summary>
        /// The values as a table-valued parameter of a stored procedure: the procedures of the
        /// stand-in server take it as a list. With <paramref name="distinct"/> each value once.
        /// </summary>
        public static List<T> ToTable<T>(this IEnumerable<T> values, bool distinct) => (distinct ? values.Distinct() : values).ToList();

        /// <summary>The values (rows of the table type) as a table-valued parameter of a stored procedure.</summary>
        public static SqlDataTable<T> ToTable<T>(this IEnumerable<T> values, DbTableType type) => new SqlDataTable<T>(values);

        /// <summary>The ids as a table a batch declares and fills (<see cref="SqlTableValues{T}.CreateStatements"/>).</summary>
        public static SqlTableValues<T> ToTable<T>(this IEnumerable<T> values) => new SqlTableValues<T>(values.Distinct());
    }

    /// <summary>A table-valued parameter: rows of a table type.</summary>
    public interface ISqlDataTable : System.Collections.IEnumerable
    {
    }

    public class SqlDataTable<T> : List<T>, ISqlDataTable
    {
        public SqlDataTable(IEnumerable<T> rows) : base(rows)
        {
        }
    }

    /// <summary>Values that a batch puts into a table of its own.</summary>
    public class SqlTableValues<T> : List<T>
    {
        public SqlTableValues(IEnumerable<T> values) : base(values)
        {
        }

        /// <summary>Adds to the statements the table (an Id column) and the inserts of the values; gives the table.</summary>
        public SqlTableVariable CreateStatements(string name, SqlStatementCollection statements)
        {
            var table = new SqlTableVariable(name);
            table.Add(new SqlTableColumn("Id", typeof(T) == typeof(System.Guid) ? SqlDbType.UniqueIdentifier : SqlDbType.Int) { PrimaryKey = true });
            statements.Add(table);
            foreach (var value in this)
            {
                var insert = new SqlInsert(table);
                insert.AddField("Id", value);
                statements.Add(insert);
            }
            return table;
        }
    }
}
