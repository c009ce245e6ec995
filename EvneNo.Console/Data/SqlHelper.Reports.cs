using EvneNo.Data.SqlBuilder;

namespace EvneNo.Data
{
    public static partial class SqlHelper
    {
        /// <summary>
        /// Opens a batch so that an error ends it. The stand-in (SQLite) stops a batch at its first
        /// error on its own, so the clause is empty there.
        /// </summary>
        public static readonly ISqlClause SetXactAbortOn = new SqlSimpleClause(string.Empty);

        /// <summary>A UTC date column in the local time of the database server.</summary>
        public static string GetLocalDateOffset(string column) => "datetime(" + column + ", 'localtime')";

        /// <summary>An encrypted column decrypted with the database passphrase (the connection's <c>@Passphrase</c> when none is given).</summary>
        public static string GetDecryptField(string field, string passphrase = null, bool asString = false)
        {
            var decrypted = "DECRYPTBYPASSPHRASE(" + (passphrase ?? "@Passphrase") + ", " + field + ")";
            return asString ? "CAST(" + decrypted + " AS TEXT)" : decrypted;
        }
    }

    public static class SqlNameExtensions
    {
        /// <summary><c>[name]</c>.</summary>
        public static string GetSafeName(this string name) => SqlHelper.GetSafeName(name);

        /// <summary><c>[table].[field]</c>, for a table name that may already stand in brackets.</summary>
        public static string GetFieldName(this string table, string field) => (table.StartsWith("[") ? table : SqlHelper.GetSafeName(table)) + "." + SqlHelper.GetSafeName(field);
    }

    /// <summary>
    /// Placeholders in SQL text that the code fills in when it runs: <c>$(NAME)</c>, and ranges
    /// <c>$(NAME:body:NAME)</c> whose body the code turns into SQL.
    /// </summary>
    public static class SqlTokenHandler
    {
        static string Token(string token) => "$(" + token + ")";

        public static bool HasToken(string sql, string token) => sql != null && (sql.Contains(Token(token)) || sql.Contains("$(" + token + ":"));

        public static string Replace(string sql, string token, string value) => sql?.Replace(Token(token), value);

        public static string WrapInRangeToken(string token, string body) => "$(" + token + ":" + body + ":" + token + ")";

        public static string ReplaceRanges(string sql, string token, System.Func<string, string> replace)
        {
            string start = "$(" + token + ":", end = ":" + token + ")";
            for (var i = sql.IndexOf(start, System.StringComparison.Ordinal); i >= 0; i = sql.IndexOf(start, i, System.StringComparison.Ordinal))
            {
                var j = sql.IndexOf(end, i + start.Length, System.StringComparison.Ordinal);
                if (j < 0)
                {
                    break;
                }
                var value = replace(sql.Substring(i + start.Length, j - i - start.Length));
                sql = sql.Substring(0, i) + value + sql.Substring(j + end.Length);
                i += value.Length;
            }
            return sql;
        }
    }
}
