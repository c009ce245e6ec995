using System.Collections.Generic;
using System.Linq;

namespace EvneNo.Data.SqlBuilder
{
    /// <summary><c>ROW_NUMBER() OVER (PARTITION BY ... ORDER BY ...)</c>, or another ranking function.</summary>
    public class SqlRowNumberSelectField : SqlSelectField
    {
        public SqlRowNumberSelectField(List<FieldOrder> order, string alias)
            : base(null, alias)
        {
            Order = order ?? new List<FieldOrder>();
        }

        public List<FieldOrder> Order { get; }

        public List<SqlSelectField> PartitionBy { get; } = new List<SqlSelectField>();

        public string RankingFunction { get; set; } = "ROW_NUMBER";

        public override bool CanGroup => false;

        public override string GetProcessedField()
        {
            var partition = PartitionBy.Count > 0 ? "PARTITION BY " + string.Join(", ", PartitionBy.Select(f => f.GetProcessedField())) + " " : string.Empty;
            // A ranking function needs an order; without one the rows are numbered as they come.
            var order = Order.Count > 0 ? string.Join(", ", Order) : "(SELECT NULL)";
            return RankingFunction + "() OVER (" + partition + "ORDER BY " + order + ")";
        }
    }

    /// <summary>An order by a select field: by its alias when the field is selected, else by its expression.</summary>
    public class SqlSelectFieldOrder : FieldOrder
    {
        readonly bool byAlias;

        public SqlSelectFieldOrder(SqlSelectField field, bool ascending, bool byAlias)
            : base(null, ascending)
        {
            SqlField = field;
            this.byAlias = byAlias;
        }

        public SqlSelectField SqlField { get; }

        public override string ToString()
        {
            // The expression is read at render time: a column's field may be made after the order.
            var field = byAlias && !string.IsNullOrEmpty(SqlField.Alias) ? SqlHelper.GetSafeName(SqlField.Alias) : SqlField.GetProcessedField();
            return field + (Ascending ? " ASC" : " DESC");
        }
    }

    /// <summary>A field put into an expression when it is rendered: <c>string.Format(format, field)</c>.</summary>
    public class SqlSelectFieldRuntimeWrapper : SqlSelectField
    {
        public SqlSelectFieldRuntimeWrapper(SqlSelectField field, string format)
            : base(null, field.Alias)
        {
            Inner = field;
            Format = format;
        }

        public SqlSelectField Inner { get; }

        public string Format { get; }

        public override bool CanGroup => Inner.CanGroup;

        public override SqlSelectField Clone() => new SqlSelectFieldRuntimeWrapper(Inner.Clone(), Format) { Alias = Alias };

        public override string GetProcessedField() => string.Format(Format, Inner.GetProcessedField());
    }

    /// <summary>A field that is never NULL: <c>IFNULL(field, 0)</c>.</summary>
    public class SqlIsNullRuntimeWrapper : SqlSelectFieldRuntimeWrapper
    {
        public SqlIsNullRuntimeWrapper(SqlSelectField field)
            : base(field, "IFNULL({0}, 0)")
        {
        }
    }

    /// <summary><c>NULL AS alias</c>.</summary>
    public class SqlNullField : SqlSelectField
    {
        public SqlNullField(string alias)
            : base("NULL", alias)
        {
        }

        public override bool CanGroup => false;

        public override SqlSelectField Clone() => new SqlNullField(Alias);
    }

    /// <summary><c>CASE WHEN condition THEN value ... ELSE value END</c>.</summary>
    public class SqlCaseSelectField : SqlSelectField
    {
        readonly List<KeyValuePair<ISqlWhereClause, string>> whens = new List<KeyValuePair<ISqlWhereClause, string>>();

        public SqlCaseSelectField()
            : this(null, true)
        {
        }

        public SqlCaseSelectField(string alias, bool canGroup)
            : base(null, alias)
        {
            groupable = canGroup;
        }

        readonly bool groupable;

        public override bool CanGroup => groupable;

        public string ElseValue { get; set; }

        public void AddWhen(ISqlWhereClause condition, string value) => whens.Add(new KeyValuePair<ISqlWhereClause, string>(condition, value));

        public void AddWhen(string field, SqlComparisonOperator comparisonOperator, string value) => AddWhen(new SqlCondition(field, comparisonOperator), value);

        public void AddWhen(string field, SqlComparisonOperator comparisonOperator, ValueMode valueMode, object operand, string value) => AddWhen(new SqlCondition(field, comparisonOperator, valueMode, operand), value);

        public override string GetProcessedField() => "CASE" + string.Concat(whens.Select(w => " WHEN " + w.Key + " THEN " + w.Value))
            + (ElseValue != null ? " ELSE " + ElseValue : string.Empty) + " END";
    }
}
