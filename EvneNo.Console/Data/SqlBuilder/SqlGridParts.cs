using System.Collections.Generic;
using System.Linq;

namespace EvneNo.Data.SqlBuilder
{
    /// <summary><c>CASE WHEN conditions THEN 1 ELSE 0 END</c>: a flag computed per row.</summary>
    public class SqlBoolCaseSelectField : SqlCaseSelectField
    {
        public SqlBoolCaseSelectField(string alias, bool canGroup)
            : base(alias, canGroup)
        {
            ElseValue = "0";
        }

        public void AddWhen(ISqlWhereClause condition) => AddWhen(condition, "1");
    }

    /// <summary>
    /// The rows a DELETE removes, written to a table (the OUTPUT of the server). Here the rows the DELETE is about to
    /// remove are copied to <see cref="TargetTable"/> just before it.
    /// </summary>
    public class SqlOutput
    {
        public List<string> Fields { get; } = new List<string>();

        public SqlTable TargetTable { get; set; }

        /// <summary>Adds a column of the removed (deleted) rows; the target table has a column of the same name.</summary>
        public void AddField(string name, bool deleted) => Fields.Add(name);
    }

    /// <summary><c>EXEC name @p = value, ...</c>: a procedure run as one of a batch's statements.</summary>
    public class SqlProcCall : SqlPart, ISqlClause
    {
        readonly List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();

        public SqlProcCall(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public void AddParameter(string name, object value) => parameters.Add(new KeyValuePair<string, object>(name, value));

        public override string Render(SqlRender render) =>
            "EXEC " + Name + string.Join(",", parameters.Select(p => " " + p.Key + " = " + render.Value(p.Value)));
    }
}
