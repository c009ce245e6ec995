using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using EvneNo.Data.SqlBuilder;

namespace EvneNo.Data
{
    /// <summary>
    /// The server's table-valued functions in a statement's text (<c>FROM dbo.name(...)</c>, <c>JOIN dbo.name(...)</c>).
    /// SQLite has none: a function the database carries as a <see cref="StoredProcedure"/> is called with the
    /// arguments of the text, and its result, a clause whose rows are the function's rows, takes the call's place
    /// as a subquery.
    /// </summary>
    static class TableFunctions
    {
        static readonly Regex Call = new Regex(@"\b(?:FROM|JOIN)\s+(dbo\.\w+)\s*\(", RegexOptions.IgnoreCase);

        public static string Expand(IDb db, SqlRender render, string text, IDictionary<string, StoredProcedure> procedures)
        {
            if (procedures == null || procedures.Count == 0)
            {
                return text;
            }
            for (var match = Call.Match(text); match.Success; match = Call.Match(text, match.Index + 1))
            {
                StoredProcedure function;
                if (!procedures.TryGetValue(match.Groups[1].Value, out function))
                {
                    continue;
                }
                var open = match.Index + match.Length - 1;
                int close;
                var args = SplitArguments(text, open, out close);
                var result = function(db, args.Select(a => Argument(a, render)).ToArray()) as ISqlClause;
                if (result == null)
                {
                    continue;
                }
                var start = match.Groups[1].Index;
                text = text.Substring(0, start) + "(" + render.Text(result) + ")" + text.Substring(close + 1);
            }
            return text;
        }

        /// <summary>The arguments between the parenthesis at <paramref name="open"/> and its closing one, split at the commas outside quotes and parentheses.</summary>
        static List<string> SplitArguments(string text, int open, out int close)
        {
            var args = new List<string>();
            var current = new StringBuilder();
            var depth = 0;
            var quoted = false;
            for (close = open + 1; close < text.Length; close++)
            {
                var c = text[close];
                if (c == '\'')
                {
                    quoted = !quoted;
                }
                else if (!quoted && c == '(')
                {
                    depth++;
                }
                else if (!quoted && c == ')')
                {
                    if (depth-- == 0)
                    {
                        break;
                    }
                }
                else if (!quoted && depth == 0 && c == ',')
                {
                    args.Add(current.ToString().Trim());
                    current.Clear();
                    continue;
                }
                current.Append(c);
            }
            if (current.Length > 0 || args.Count > 0)
            {
                args.Add(current.ToString().Trim());
            }
            return args;
        }

        /// <summary>An argument as its value: a parameter's value, a literal, or SQL text (a table or field name) as it stands.</summary>
        internal static object Argument(string arg, SqlRender render)
        {
            if (arg.StartsWith("@", StringComparison.Ordinal) && render.Parameters != null)
            {
                return render.Parameters.FirstOrDefault(p => p.Key == arg).Value;
            }
            if (arg.Equals("NULL", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            if (arg.StartsWith("N'", StringComparison.OrdinalIgnoreCase))
            {
                arg = arg.Substring(1);
            }
            if (arg.Length > 1 && arg[0] == '\'' && arg[arg.Length - 1] == '\'')
            {
                return arg.Substring(1, arg.Length - 2).Replace("''", "'");
            }
            long number;
            return long.TryParse(arg, NumberStyles.Integer, CultureInfo.InvariantCulture, out number) ? (object)number : arg;
        }
    }
}
