/*
 * Builds the WHERE text of a query from a tree: SqlCondition renders one comparison and
 * SqlConditions joins its children with AND or OR. Rendering runs through a SqlRender, which turns
 * values into SQL text, detects field names and renders nested clauses such as subqueries. A group
 * renders each child, drops children whose text is blank, and parenthesizes only where precedence
 * could change, so nesting groups gives the intended grouping. Conditions stay editable after they
 * are added, and SetValues can change both their values and their operator before rendering.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace EvneNo.Data.SqlBuilder
{
    /// <summary>One comparison: <c>field op value</c>, <c>field IN (...)</c>, <c>EXISTS (...)</c>, <c>field IS NULL</c>.</summary>
    public class SqlCondition : SqlPart, ISqlWhereClause
    {
        /// <summary>
        /// The values are cleared so an IS NULL, IS NOT NULL or EXISTS test made without a value
        /// carries none. Value then renders NULL.
        /// </summary>
        public SqlCondition(string field, SqlComparisonOperator comparisonOperator)
            : this(field, comparisonOperator, ValueMode.Value, null)
        {
            Values.Clear();
        }

        public SqlCondition(string field, SqlComparisonOperator comparisonOperator, object value)
            : this(field, comparisonOperator, ValueMode.Value, value)
        {
        }

        public SqlCondition(string field, SqlComparisonOperator comparisonOperator, ValueMode valueMode, object value)
        {
            Field = field;
            ComparisonOperator = comparisonOperator;
            ValueMode = valueMode;
            // Values holds what SqlRender.Flatten makes of the value. IN and NOT IN render the
            // whole list, and the other operators read only Values[0].
            Values = SqlRender.Flatten(value);
        }

        public string Field { get; set; }

        public SqlComparisonOperator ComparisonOperator { get; set; }

        public ValueMode ValueMode { get; set; }

        public List<object> Values { get; private set; }

        /// <summary>The ESCAPE character of a LIKE condition; none when null.</summary>
        public char? EscapeChar { get; set; }

        /// <summary>Gives the condition its values; a null test so given them becomes a test for those values (IN).</summary>
        public void SetValues(object value)
        {
            Values = SqlRender.Flatten(value);
            // A condition made as Add("Status", IsNull) and given values later renders as Status
            // IN (...).
            if (ComparisonOperator == SqlComparisonOperator.IsNull || ComparisonOperator == SqlComparisonOperator.IsNotNull)
            {
                ComparisonOperator = SqlComparisonOperator.In;
            }
        }

        /// <summary>True for the characters LIKE treats as wildcards.</summary>
        public static bool IsSpecialLikeCharacter(char c) => c == '%' || c == '_' || c == '[' || c == ']';

        /// <summary>A LIKE pattern that matches text containing <paramref name="filter"/> anywhere.</summary>
        public static string GetFilterMatchAny(string filter, char escapeChar) => "%" + EscapeLikeFilter(filter, escapeChar) + "%";

        /// <summary>Puts <paramref name="escapeChar"/> before each LIKE wildcard of <paramref name="filter"/>.</summary>
        public static string EscapeLikeFilter(string filter, char escapeChar)
        {
            // A null filter stays null, so GetFilterMatchAny then yields "%%".
            if (filter == null)
            {
                return null;
            }
            var chars = new List<char>();
            foreach (var c in filter)
            {
                // The escape character itself is escaped too: with '\', the filter "50%_a\b"
                // becomes "50\%\_a\\b".
                if (IsSpecialLikeCharacter(c) || c == escapeChar)
                {
                    chars.Add(escapeChar);
                }
                chars.Add(c);
            }
            return new string(chars.ToArray());
        }

        /// <summary>
        /// The value is a long, so the text holds only digits and a sign. For example ("Flags", 4)
        /// gives "(Flags &amp; 4)".
        /// </summary>
        public static string GetBinaryAnd(string field, long value) => "(" + field + " & " + value + ")";

        public static string GetBinaryOr(string field, long value) => "(" + field + " | " + value + ")";

        public override string Render(SqlRender render)
        {
            switch (ComparisonOperator)
            {
                case SqlComparisonOperator.IsNull:
                    return Field + " IS NULL";
                case SqlComparisonOperator.IsNotNull:
                    return Field + " IS NOT NULL";
                case SqlComparisonOperator.Exists:
                case SqlComparisonOperator.NotExists:
                    // A subquery given as a value is rendered from Values[0]. Without one, Field
                    // holds the subquery text itself.
                    var query = Values.Count > 0 ? render.Text(Values[0]) : Field;
                    return (ComparisonOperator == SqlComparisonOperator.NotExists ? "NOT " : string.Empty) + "EXISTS (" + query + ")";
                case SqlComparisonOperator.In:
                case SqlComparisonOperator.NotIn:
                    // A single clause value is a subquery, as in Id IN (SELECT ...). Otherwise the
                    // values render as a list.
                    var list = Values.Count == 1 && Values[0] is ISqlClause ? render.Text(Values[0]) : render.Values(Values, ValueMode);
                    if (list.Length == 0)
                    {
                        // An empty list matches nothing (and, negated, everything).
                        return ComparisonOperator == SqlComparisonOperator.In ? "1 = 0" : "1 = 1";
                    }
                    return Field + (ComparisonOperator == SqlComparisonOperator.NotIn ? " NOT IN (" : " IN (") + list + ")";
                case SqlComparisonOperator.Like:
                case SqlComparisonOperator.NotLike:
                    // The escape character must match the one passed to EscapeLikeFilter for the
                    // pattern.
                    return Field + (ComparisonOperator == SqlComparisonOperator.NotLike ? " NOT LIKE " : " LIKE ") + Value(render)
                        + (EscapeChar.HasValue ? " ESCAPE " + SqlRender.Literal(EscapeChar.Value.ToString()) : string.Empty);
                default:
                    // Equal, and any operator that Operator does not list, renders as "=".
                    return Field + " " + Operator(ComparisonOperator) + " " + Value(render);
            }
        }

        /// <summary>
        /// In Value mode, a value that the render recognizes as an SQL name is written verbatim. So
        /// a comparison between two fields stays a field reference rather than becoming a literal.
        /// </summary>
        string Value(SqlRender render) =>
            Values.Count == 0 ? "NULL" : render.Item(Values[0], ValueMode == ValueMode.Value && render.IsSqlName(Values[0]) ? ValueMode.Verbatim : ValueMode);

        static string Operator(SqlComparisonOperator op)
        {
            switch (op)
            {
                case SqlComparisonOperator.NotEqual: return "<>";
                case SqlComparisonOperator.Less: return "<";
                case SqlComparisonOperator.LessOrEqual: return "<=";
                case SqlComparisonOperator.Greater: return ">";
                case SqlComparisonOperator.GreaterOrEqual: return ">=";
                default: return "=";
            }
        }
    }

    /// <summary>Conditions joined by AND or OR; a nested group is put in parentheses.</summary>
    public class SqlConditions : SqlPart, ISqlWhereClause, IEnumerable<ISqlWhereClause>
    {
        readonly List<ISqlWhereClause> items = new List<ISqlWhereClause>();

        /// <summary>
        /// The parameterless constructor makes a nested AND group, not a top group.
        /// </summary>
        public SqlConditions()
            : this(SqlLogicalOperator.And)
        {
        }

        /// <summary>Conditions joined by AND, or by OR when <paramref name="and"/> is false.</summary>
        public SqlConditions(bool top = false, bool and = true)
            : this(and ? SqlLogicalOperator.And : SqlLogicalOperator.Or, top)
        {
        }

        /// <summary>
        /// Aggregate only chooses the joining word: anything but Or joins with AND.
        /// </summary>
        public SqlConditions(SqlLogicalOperator aggregate, bool top = false)
        {
            Aggregate = aggregate;
            Top = top;
        }

        public SqlLogicalOperator Aggregate { get; set; }

        /// <summary>A top group stands without parentheses where it is the only condition.</summary>
        public bool Top { get; set; }

        public int Count => items.Count;

        public void Add(ISqlWhereClause clause) => items.Add(clause);

        public SqlCondition Add(string field, object value) => Add(field, SqlComparisonOperator.Equal, ValueMode.Value, value);

        public SqlCondition Add(string field, SqlComparisonOperator comparisonOperator)
        {
            var condition = new SqlCondition(field, comparisonOperator);
            items.Add(condition);
            return condition;
        }

        public SqlCondition Add(string field, SqlComparisonOperator comparisonOperator, object value) => Add(field, comparisonOperator, ValueMode.Value, value);

        public SqlCondition Add(string field, SqlComparisonOperator comparisonOperator, ValueMode valueMode, object value)
        {
            var condition = new SqlCondition(field, comparisonOperator, valueMode, value);
            items.Add(condition);
            return condition;
        }

        public void AddRange(IEnumerable<ISqlWhereClause> clauses) => items.AddRange(clauses);

        public void Clear() => items.Clear();

        public IEnumerator<ISqlWhereClause> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();

        /// <summary>
        /// An empty group renders as empty text, and its parent skips it. An AND group holding A
        /// and an OR group of B and C renders "A AND (B OR C)".
        /// </summary>
        public override string Render(SqlRender render)
        {
            var parts = new List<string>();
            foreach (var item in items)
            {
                var text = render.Text(item);
                // Skipping blank parts keeps the output from getting empty parentheses or a
                // dangling AND.
                if (string.IsNullOrWhiteSpace(text))
                {
                    continue;
                }
                var group = item as SqlConditions;
                // A nested group is wrapped when it has more than one item, unless it is Top and
                // the only item here. A group of one needs no parentheses. A SqlCondition is never
                // wrapped, and any other clause always is, because its text may hold its own
                // operators.
                if (group != null ? group.Count > 1 && (!group.Top || items.Count > 1) : !(item is SqlCondition))
                {
                    text = "(" + text + ")";
                }
                parts.Add(text);
            }
            return string.Join(Aggregate == SqlLogicalOperator.Or ? " OR " : " AND ", parts);
        }
    }
}
