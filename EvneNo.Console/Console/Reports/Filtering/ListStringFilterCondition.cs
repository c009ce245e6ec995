/*
 * Filter condition on a single string value that reuses the list operators. Contains becomes
 * equality, DoesNotContain becomes inequality or NULL, and IsEmpty or IsNotEmpty become NULL
 * tests.
 */
using EvneNo.Console.Reports.Entities;
using EvneNo.Data.SqlBuilder;
using System;
using System.Runtime.Serialization;

namespace EvneNo.Console.Reports.Filtering
{
    [DataContract(Name = "ListString", Namespace = "http://schemas.vendor.example")]
    public sealed class ListStringFilterCondition : FilterCondition<string, ListConditionOperator>
    {
        public ListStringFilterCondition()
        {
        }

        public ListStringFilterCondition(string name) : base(name)
        {
        }
        
        public ListStringFilterCondition(Filter filter)
            : base(filter)
        {
            // Only the Filter-based constructor defaults the operator to Contains; the other
            // constructors leave the operator at its default value.
            this.Operator = ListConditionOperator.Contains;
        }
        
        public override bool HasValue
        {
            get
            {
                // A null or empty string counts as no value unless the operator tests for
                // emptiness, which needs none.
                return !this.Value.IsNullOrEmpty() || this.Operator == ListConditionOperator.IsEmpty || this.Operator == ListConditionOperator.IsNotEmpty;
            }
        }

        public override ISqlWhereClause CreateCondition(string columnDefinition)
        {
            SqlConditions condition;
            SqlComparisonOperator oper;

            switch (this.Operator)
            {
                case ListConditionOperator.Contains:
                    condition = new SqlConditions();
                    oper = SqlComparisonOperator.Equals;
                    break;
                case ListConditionOperator.DoesNotContain:
                    // The OR group lets NULL columns match too, so a column holding NULL satisfies
                    // DoesNotContain for any string.
                    condition = new SqlConditions(SqlLogicalOperator.Or, false) { { columnDefinition, SqlComparisonOperator.IsNull } };
                    oper = SqlComparisonOperator.NotEquals;
                    break;
                case ListConditionOperator.IsEmpty:
                    return new SqlCondition(columnDefinition, SqlComparisonOperator.IsNull);
                case ListConditionOperator.IsNotEmpty:
                    return new SqlCondition(columnDefinition, SqlComparisonOperator.IsNotNull);
                default:
                    throw new ApplicationException("The list string condition's operator value is invalid.");
            }

            condition.Add(new SqlCondition(columnDefinition, oper, ValueMode.Simple, this.Value));

            return condition;
        }

        /// <summary>
        /// Clone passes a fresh instance, built with the parameterless constructor, to UpdateCopy
        /// and returns its result.
        /// </summary>
        public override IFilterCondition Clone()
        {
            return this.UpdateCopy(new ListStringFilterCondition());
        }
    }
}
