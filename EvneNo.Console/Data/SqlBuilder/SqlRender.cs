using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace EvneNo.Data.SqlBuilder
{
    /// <summary>A statement or a piece of one; ToString() gives its SQL text.</summary>
    public interface ISqlClause
    {
    }

    /// <summary>A condition that can stand in a WHERE or ON part.</summary>
    public interface ISqlWhereClause
    {
    }

    /// <summary>A join of a SELECT, UPDATE or DELETE.</summary>
    public interface ISqlJoin
    {
    }

    /// <summary>
    /// Turns the builder's pieces into text. Rendered for a command (IDb), every value becomes a
    /// parameter of that command; rendered by ToString(), for callers that put statements
    /// together as text, a value becomes an escaped literal.
    /// </summary>
    public sealed class SqlRender
    {
        internal SqlRender(bool withParameters)
        {
            if (withParameters)
            {
                Parameters = new List<KeyValuePair<string, object>>();
            }
        }

        /// <summary>The parameters collected so far; null when values are written as literals.</summary>
        public List<KeyValuePair<string, object>> Parameters { get; }

        /// <summary>The names of the tables and aliases each SELECT being written reads from, innermost last.</summary>
        readonly Stack<HashSet<string>> sources = new Stack<HashSet<string>>();

        /// <summary>The text of a clause, a field or any other piece.</summary>
        public string Text(object piece)
        {
            var select = piece as SqlSelect;
            if (select != null)
            {
                sources.Push(GetSourceNames(select));
                try
                {
                    return select.Render(this);
                }
                finally
                {
                    sources.Pop();
                }
            }
            var part = piece as SqlPart;
            return part != null ? part.Render(this) : piece?.ToString() ?? string.Empty;
        }

        /// <summary>
        /// True for a compared value that is SQL, not data: <c>?</c>, SQLite's positional parameter that the
        /// caller binds, and <c>name.column</c> where name is a table or alias the statement reads from.
        /// </summary>
        public bool IsSqlName(object value)
        {
            var text = value as string;
            if (text == "?")
            {
                return true;
            }
            var match = text == null ? null : Regex.Match(text, @"^([A-Za-z_]\w*)\.[A-Za-z_]\w*$");
            return match != null && match.Success && sources.Any(names => names.Contains(match.Groups[1].Value));
        }

        static HashSet<string> GetSourceNames(SqlSelect select)
        {
            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var source in (select.From ?? string.Empty).Split(','))
            {
                var words = source.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length > 0)
                {
                    names.Add(words[0]);
                    names.Add(words[words.Length - 1]);
                }
            }
            if (!string.IsNullOrEmpty(select.FromAlias))
            {
                names.Add(select.FromAlias);
            }
            foreach (var join in select.Joins.OfType<SqlJoin>())
            {
                names.Add(join.TableName);
                if (!string.IsNullOrEmpty(join.TableAlias))
                {
                    names.Add(join.TableAlias);
                }
            }
            return names;
        }

        /// <summary>A value: a parameter name, or the value as an SQL literal.</summary>
        public string Value(object value)
        {
            if (value is SqlFieldName || value is SqlPart || value is ISqlClause)
            {
                return value is SqlSelect ? "(" + Text(value) + ")" : Text(value);
            }
            if (value is Enum)
            {
                value = Convert.ToInt64(value, CultureInfo.InvariantCulture);
            }
            if (Parameters == null || value == null || value is DBNull)
            {
                return Literal(value);
            }
            var name = "@p" + Parameters.Count.ToString(CultureInfo.InvariantCulture);
            Parameters.Add(new KeyValuePair<string, object>(name, value));
            return name;
        }

        /// <summary>The values of a list, each as <see cref="Value"/>, separated by commas.</summary>
        public string Values(IEnumerable<object> values, ValueMode mode) => string.Join(", ", values.Select(v => Item(v, mode)));

        /// <summary>A value in the given mode: SQL text as it stands, or a value.</summary>
        public string Item(object value, ValueMode mode) => IsVerbatim(mode) ? Text(value) : Value(value);

        /// <summary>Modes whose values are SQL text (fields, expressions, placeholders), not data.</summary>
        public static bool IsVerbatim(ValueMode mode)
        {
            switch (mode)
            {
                case ValueMode.Complex:
                case ValueMode.Constant:
                case ValueMode.ConstantName:
                case ValueMode.AsFields:
                case ValueMode.Field:
                case ValueMode.Verbatim:
                case ValueMode.Raw:
                case ValueMode.PropertyValue:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>A value written as an SQL literal; quotes in strings are doubled.</summary>
        public static string Literal(object value)
        {
            if (value == null || value is DBNull)
            {
                return "NULL";
            }
            if (value is bool)
            {
                return (bool)value ? "1" : "0";
            }
            if (value is Enum)
            {
                return Convert.ToInt64(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
            }
            if (value is DateTime)
            {
                return Quote(((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture));
            }
            if (value is byte[])
            {
                return "X'" + BitConverter.ToString((byte[])value).Replace("-", string.Empty) + "'";
            }
            if (value is IFormattable && !(value is Guid))
            {
                return ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture);
            }
            return Quote(value.ToString());
        }

        static string Quote(string s) => "'" + s.Replace("'", "''") + "'";

        /// <summary>The items of a value that may be a list; a string is one value.</summary>
        public static List<object> Flatten(object value)
        {
            var list = new List<object>();
            if (value is IEnumerable && !(value is string) && !(value is byte[]))
            {
                foreach (var item in (IEnumerable)value)
                {
                    list.AddRange(Flatten(item));
                }
            }
            else
            {
                list.Add(value);
            }
            return list;
        }
    }

    /// <summary>The base of the builder's pieces: they render with or without parameters.</summary>
    public abstract class SqlPart
    {
        /// <summary>The SQL of this piece, with values as parameters of <paramref name="render"/> when it collects them.</summary>
        public abstract string Render(SqlRender render);

        /// <summary>The SQL of this piece with values as literals.</summary>
        public override string ToString() => new SqlRender(false).Text(this);
    }

    /// <summary>SQL text given as it stands.</summary>
    public class SqlSimpleClause : SqlPart, ISqlClause, ISqlWhereClause
    {
        public SqlSimpleClause(string sql)
        {
            Sql = sql;
        }

        public string Sql { get; set; }

        public override string Render(SqlRender render) => Sql;
    }
}
