/*
 * Base for filters whose value is a list of T, turning the operator into SQL. The result is IN or
 * NOT IN with the list, or a bare NULL test for IsEmpty and IsNotEmpty. UpdateSql decides where
 * the result lands: as a where clause for the condition and exists forms, or as a CASE field for
 * the field form. It skips the filter when the list is empty under some operators.
 */
using EvneNo.Console.Reports.Entities;
using EvneNo.Data.SqlBuilder;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace EvneNo.Console.Reports.Filtering
{
    [DataContract(Name = "List", Namespace = "http://schemas.vendor.example")]
    public abstract class ListFilterCondition<T> : FilterCondition<IList<T>, ListConditionOperator>, IListFilterCondition
    {
        protected ListFilterCondition()
        {
        }

        protected ListFilterCondition(Filter filter)
            : base(filter)
        {
        }

        protected ListFilterCondition(string name)
            : base(name)
        {
        }

        public override bool HasValue
        {
            get
            {
                // Emptiness tests need no values, so IsEmpty and IsNotEmpty count as having a
                // value even with an empty list.
                return this.Value != null && this.Value.Count > 0
                    || this.Operator == ListConditionOperator.IsEmpty
                    || this.Operator == ListConditionOperator.IsNotEmpty;
            }
        }

        public override IList<T> Value
        {
            // The getter creates an empty list on first read, so Value is never null and UpdateSql
            // can read Count without checking.
            get { return base.Value ?? (base.Value = new List<T>()); }
            set { base.Value = value; }
        }

        IEnumerable IListFilterCondition.Value
        {
            get { return this.Value; }
        }

        public abstract ValueMode ValueMode { get; }

        /// <summary>
        /// Hook for subclasses to rewrite tokens in a raw filter definition; the base returns it
        /// unchanged.
        /// </summary>
        protected virtual string TokensReplacement(RuntimeConfig config, string definition)
        {
            return definition;
        }

        public override void UpdateSql(RuntimeConfig config, SqlSelect sql)
        {
            // An empty list with operator 0 or DoesNotContain adds nothing to the query, so the
            // filter has no effect.
            if (this.Value.Count == 0 && (this.Operator == 0 || this.Operator == ListConditionOperator.DoesNotContain))
            {
                return;
            }

            if (sql == null)
            {
                throw new ArgumentNullException("sql");
            }
            if (this.Filter.Form == FilterForm.Condition || this.Filter.Form == FilterForm.Exists)
            {
                // Without a custom definition, the base class builds the clause; with one, the
                // definition text is added as a raw where clause after token replacement.
                if (this.Filter.Definition.IsNullOrEmpty())
                {
                    base.UpdateSql(config, sql);
                    return;
                }
                sql.Where.Add(new SqlSimpleClause(this.TokensReplacement(config, this.Filter.Definition)));
            }
            else
            {
                if (this.Filter.Form != FilterForm.Field)
                {
                    throw new ApplicationException("The filter form is unexpected.");
                }
                // The field form adds a CASE column that yields the field's declaration when the
                // condition holds, and NULL otherwise.
                SqlCaseSelectField field = new SqlCaseSelectField(string.Empty, true);
                field.AddWhen(this.CreateCondition(this.Filter.GetSqlDefinition(config).Sql), this.Filter.Field.GetDeclaration());
                field.ElseValue = "NULL";
                sql.Fields.Add(field);
            }
        }

        /// <summary>
        /// Any enumerable is cast element by element, so a boxed long in a list with T of int
        /// throws InvalidCastException; a non-enumerable value gives null.
        /// </summary>
        protected override IList<T> TryConvert(object value)
        {
            IEnumerable enumerable = value as IEnumerable;
            if (!(value is IEnumerable))
            {
                return null;
            }
            return enumerable.Cast<T>().ToList();
        }

        public override ISqlWhereClause CreateCondition(string columnDefinition)
        {
            SqlConditions condition;
            SqlComparisonOperator oper;

            switch (this.Operator)
            {
                case ListConditionOperator.Contains:
                    condition = new SqlConditions();
                    oper = SqlComparisonOperator.In;
                    break;
                case ListConditionOperator.DoesNotContain:
                    // DoesNotContain is an OR group, so rows where the column is NULL also pass,
                    // alongside those NOT IN the list.
                    condition = new SqlConditions(SqlLogicalOperator.Or, false) { { columnDefinition, SqlComparisonOperator.IsNull } };
                    oper = SqlComparisonOperator.NotIn;
                    break;
                case ListConditionOperator.IsEmpty:
                    return new SqlCondition(columnDefinition, SqlComparisonOperator.IsNull);
                case ListConditionOperator.IsNotEmpty:
                    return new SqlCondition(columnDefinition, SqlComparisonOperator.IsNotNull); 
                default:
                    throw new ApplicationException("The list condition's operator value is invalid.");
            }

            condition.Add(new SqlCondition(columnDefinition, oper, this.ValueMode, this.Value));

            return condition;
        }
    }
}
