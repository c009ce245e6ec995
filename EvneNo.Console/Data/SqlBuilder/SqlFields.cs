/*
 * Models column names, SELECT-list expressions, aggregates, ORDER BY items and function calls. A
 * SqlFieldName becomes name text through SqlHelper. A SqlSelectField and its subclasses write an
 * expression, plus an optional alias, through a SqlRender. Aggregates report CanGroup false, so an
 * automatic GROUP BY skips them. SqlFuncCall keeps a value mode for each argument, so the render
 * either writes the argument as SQL text or turns it into a parameter or literal.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvneNo.Data.SqlBuilder
{
    /// <summary>A column of a schema table: <c>[Table].[Field]</c>.</summary>
    public class SqlFieldName
    {
        public SqlFieldName(DbTable table, string fieldName)
        {
            Table = table;
            FieldName = fieldName;
        }

        public DbTable Table { get; }

        public string TableName => Table?.TableName;

        public string FieldName { get; }

        /// <summary>
        /// With no table, only the field name is made safe; otherwise the helper builds a qualified
        /// name from the table's raw name.
        /// </summary>
        public override string ToString() => Table == null ? SqlHelper.GetSafeName(FieldName) : SqlHelper.GetFieldName(Table.RawTableName, FieldName);

        /// <summary>
        /// A null field converts to a null string instead of throwing.
        /// </summary>
        public static implicit operator string(SqlFieldName field) => field?.ToString();
    }

    /// <summary>An expression of a SELECT list with its alias.</summary>
    public class SqlSelectField : SqlPart
    {
        public SqlSelectField(string field)
            : this(field, null)
        {
        }

        public SqlSelectField(string field, string alias)
        {
            Field = field;
            Alias = alias;
        }

        protected SqlSelectField(SqlSelectField other)
            : this(other.Field, other.Alias)
        {
        }

        public string Field { get; set; }

        public string Alias { get; set; }

        /// <summary>False for aggregates, which an automatic GROUP BY leaves out.</summary>
        public virtual bool CanGroup => true;

        /// <summary>A copy of the field of the same kind (a case, a function call, ...).</summary>
        public virtual SqlSelectField Clone() => (SqlSelectField)MemberwiseClone();

        /// <summary>The expression without its alias.</summary>
        public virtual string GetProcessedField() => Field;

        /// <summary>
        /// Subclasses that need the render, for example to add parameters, override this; the
        /// default ignores the render.
        /// </summary>
        protected virtual string GetProcessedField(SqlRender render) => GetProcessedField();

        public override string Render(SqlRender render)
        {
            var field = GetProcessedField(render);
            // The alias is added only when it is not empty; for example, Field "COUNT(*)" with
            // Alias "n" gives "COUNT(*) AS " plus the safe form of n.
            return string.IsNullOrEmpty(Alias) ? field : field + " AS " + SqlHelper.GetSafeName(Alias);
        }

        public static implicit operator SqlSelectField(string field) => new SqlSelectField(field);

        /// <summary>
        /// Goes through the string conversion, so a null SqlFieldName gives a field with a null
        /// Field.
        /// </summary>
        public static implicit operator SqlSelectField(SqlFieldName field) => new SqlSelectField(field);
    }

    /// <summary><c>COUNT(*)</c>, <c>SUM([T].[F])</c>, <c>COUNT(DISTINCT x)</c> ...</summary>
    public class SqlAggregateField : SqlSelectField
    {
        public SqlAggregateField(string field, SqlAggregationType aggregationType, string alias = null)
            : base(field, alias)
        {
            AggregationType = aggregationType;
        }

        public SqlAggregationType AggregationType { get; set; }

        public bool Distinct { get; set; }

        public override bool CanGroup => false;

        /// <summary>
        /// The copy keeps the field, aggregation type, alias and Distinct.
        /// </summary>
        public override SqlSelectField Clone() => new SqlAggregateField(Field, AggregationType, Alias) { Distinct = Distinct };

        /// <summary>
        /// The enum name in upper case is the function name; for example, Sum with Distinct over
        /// "[T].[F]" gives "SUM(DISTINCT [T].[F])".
        /// </summary>
        public override string GetProcessedField() => AggregationType.ToString().ToUpperInvariant() + "(" + (Distinct ? "DISTINCT " : string.Empty) + Field + ")";
    }

    /// <summary>A column of an ORDER BY.</summary>
    public class FieldOrder
    {
        public FieldOrder(string field, bool ascending = true)
        {
            Field = field;
            Ascending = ascending;
        }

        public string Field { get; set; }

        public bool Ascending { get; set; }

        /// <summary>
        /// For example, "Name" with Ascending false gives "Name DESC".
        /// </summary>
        public override string ToString() => Field + (Ascending ? " ASC" : " DESC");
    }

    /// <summary>A call of a function: <c>name(a, b)</c>; each argument keeps its value mode.</summary>
    public class SqlFuncCall : SqlPart, ISqlClause
    {
        public SqlFuncCall(string name, params object[] values)
            : this(name, ValueMode.Value, values)
        {
        }

        public SqlFuncCall(string name, ValueMode valueMode, params object[] values)
        {
            Name = name;
            // A null params array becomes one null argument, so new SqlFuncCall("f", null) renders
            // "f(NULL)", because a null value is always written as a literal.
            Values = (values ?? new object[] { null }).Select(v => new Pair<object, ValueMode>(v, valueMode)).ToList();
        }

        public SqlFuncCall(DbFuncTable function, params object[] values)
            : this(function.FuncName, values)
        {
        }

        public string Name { get; set; }

        /// <summary>The arguments: First the value, Second its mode.</summary>
        public List<Pair<object, ValueMode>> Values { get; }

        public override string Render(SqlRender render) => Name + "(" + string.Join(", ", Values.Select(v => render.Item(v.First, v.Second))) + ")";
    }
}
