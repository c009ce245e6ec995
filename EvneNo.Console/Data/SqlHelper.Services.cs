using System;
using System.Data.SqlClient;
using System.Linq;
using EvneNo.Data.SqlBuilder;

namespace EvneNo.Data
{
    /// <summary>The kinds of object the database catalog holds.</summary>
    public enum DbObjectType
    {
        Any,
        Table,
        View,
    }

    public static partial class SqlHelper
    {
        /// <summary>Errors that go away when the statement runs again: deadlock victim, lock timeout, command timeout.</summary>
        public static bool IsSafeError(SqlException exception) =>
            exception != null && exception.Errors.Cast<SqlError>().Any(e => e.Number == 1205 || e.Number == 1222 || e.Number == -2);

        /// <summary>Whether the database holds a table or view of the name.</summary>
        public static bool ObjectExists(IDb db, string name, DbObjectType type = DbObjectType.Any)
        {
            var sql = new SqlSelect("sqlite_master");
            sql.AddField("COUNT(*)");
            sql.Where.Add("name", SqlComparisonOperator.Equal, name);
            if (type != DbObjectType.Any)
            {
                sql.Where.Add("type", SqlComparisonOperator.Equal, type.ToString().ToLowerInvariant());
            }
            return db.ExecuteIntScalar(sql) > 0;
        }

        /// <summary>A column of a catalog table, not bracketed: <c>sys.columns.name</c>.</summary>
        public static string GetUnsafeFieldName(string table, string field) => table + "." + field;

        /// <summary>The column as text, under the alias.</summary>
        public static string GetConvertToNVarCharField(string column, string alias) => "CONVERT(nvarchar(max), " + GetSafeName(column) + ") AS " + GetSafeName(alias);
    }

    public static class StringProcessors
    {
        /// <summary>Text to stand inside an SQL string literal: its quotes doubled.</summary>
        public static string EscapeForSql(string value) => value?.Replace("'", "''");
    }

    public static partial class DataHelper
    {
        /// <summary>Whether the login holds the server permission.</summary>
        public static bool HasPermission(IDb db, string permission)
        {
            var sql = new SqlSelect((string)null);
            sql.Fields.Add(new SqlSelectFuncField(new SqlFuncCall("HAS_PERMS_BY_NAME", null, null, permission), false));
            return db.ExecuteNIntScalar(sql) == 1;
        }
    }

    /// <summary>
    /// Query notifications of the database. Nothing in the library starts one, so Stop finds none
    /// running.
    /// </summary>
    public static class SqlDependencyHelper
    {
        public static void Stop()
        {
        }
    }
}

namespace EvneNo.Data.SqlBuilder
{
    /// <summary>Opens a common table expression: <c>WITH alias AS (</c>, or <c>, alias AS (</c> after the first.</summary>
    public class CteBeginStatement : SqlPart, ISqlClause
    {
        public CteBeginStatement(string alias, bool first)
        {
            Alias = alias;
            First = first;
        }

        public string Alias { get; }

        public bool First { get; }

        public override string Render(SqlRender render) => (First ? "WITH " : ", ") + Alias + " AS (";
    }

    /// <summary>Closes the common table expression that <see cref="CteBeginStatement"/> opened.</summary>
    public class CteEndStatement : SqlPart, ISqlClause
    {
        public override string Render(SqlRender render) => ")";
    }

    /// <summary>A function call as a selected field; an aliased one is named after the function.</summary>
    public class SqlSelectFuncField : SqlSelectField
    {
        public SqlSelectFuncField(SqlFuncCall call, bool alias)
            : base(null, alias ? call.Name.Split('.').Last().Replace("func_", string.Empty) : null)
        {
            Call = call;
        }

        public SqlFuncCall Call { get; }

        protected override string GetProcessedField(SqlRender render) => render.Text(Call);

        public override string GetProcessedField() => Call.ToString();

        public override string ToString() => GetProcessedField();
    }
}
