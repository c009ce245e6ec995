// Stands in for the server's parameterized statements: SQL text whose {0}, {1}, ... are values,
// each sent as a parameter of the command (a list as its items, a clause as its own text).
using System.Collections;
using System.Globalization;
using System.Linq;
using EvneNo.Data.SqlBuilder;

namespace SqlServer
{
    class SqlText : SqlPart, ISqlClause, ISqlWhereClause
    {
        readonly string format;
        readonly object[] values;

        public SqlText(string format, params object[] values)
        {
            this.format = format;
            this.values = values;
        }

        public override string Render(SqlRender render) => string.Format(CultureInfo.InvariantCulture, format, values.Select(v => (object)Value(render, v)).ToArray());

        static string Value(SqlRender render, object value)
        {
            if (value is IEnumerable list && !(value is string) && !(value is byte[]))
            {
                var items = list.Cast<object>().Select(render.Value).ToList();
                return items.Count == 0 ? "NULL" : string.Join(", ", items);
            }
            return render.Value(value);
        }
    }
}
