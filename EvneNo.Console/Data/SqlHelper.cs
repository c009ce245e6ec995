using System;
using System.Data;
using System.Globalization;
using EvneNo.Data.SqlBuilder;

namespace EvneNo.Data
{
    /// <summary>Small pieces of SQL and command helpers.</summary>
    public static partial class SqlHelper
    {
        /// <summary>Joins two selects of a compound statement.</summary>
        public static readonly ISqlClause UnionAll = new SqlSimpleClause("UNION ALL");

        /// <summary>A name in brackets: <c>[name]</c>; a closing bracket in it is doubled.</summary>
        public static string GetSafeName(string name) => "[" + name.Replace("]", "]]") + "]";

        /// <summary><c>[table].[field]</c>.</summary>
        public static string GetFieldName(string table, string field) => GetSafeName(table) + "." + GetSafeName(field);

        /// <summary><c>[table].[field]</c> for a schema field read through another table name or alias.</summary>
        public static string GetFieldName(string table, SqlFieldName field) => GetFieldName(table, field.FieldName);

        /// <summary>A date as the database compares it: <c>yyyy-MM-dd</c>.</summary>
        public static string GetDateString(DateTime date) => date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

        /// <summary>A date and time as the database stores it.</summary>
        public static string GetDateFullString(DateTime date) => date.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture);

        /// <summary>Rows a batched statement handles at once: the host's setting, or 5000.</summary>
        public static int GetBatchSize() => (int?)DbSettingsProvider.Current?.BatchSize ?? 5000;

        /// <summary>How a value goes into a condition (see <see cref="ReportsExtensions.GetValueMode"/>).</summary>
        public static ValueMode GetValueMode(object value) => value.GetValueMode();

        /// <summary>Sets the value of the positional parameter <paramref name="index"/>; null becomes DBNull.</summary>
        public static void SetParameter(IDbCommand command, int index, object value)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }
            ((IDataParameter)command.Parameters[index]).Value = value ?? DBNull.Value;
        }
    }
}
