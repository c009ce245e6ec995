/*
 * Builds a SQL condition for a boolean column, choosing the clause shape from the operator.
 * HasValue is always true, so this condition is never treated as lacking a value.
 */
using System;
using System.Runtime.Serialization;
using EvneNo.Console.Reports.Entities;
using EvneNo.Data.SqlBuilder;

namespace EvneNo.Console.Reports.Filtering
{
    [DataContract(Name = "Bool", Namespace = "http://schemas.vendor.example")]
    public class BoolFilterCondition : FilterCondition<bool, BoolConditionOperator>
    {
        public BoolFilterCondition()
        { }

        public BoolFilterCondition(Filter filter)
            : base(filter) { }

        public BoolFilterCondition(string name)
            : base(name) { }

        public override bool HasValue
        {
            get { return true; }
        }

        public override ISqlWhereClause CreateCondition(string columnDefinition)
        {
            SqlConditions condition;

            switch (this.Operator)
            {
                // IsFalse is an OR group, so rows where the column is NULL count as false, as well
                // as rows holding false.
                case BoolConditionOperator.IsFalse:
                    condition = new SqlConditions(SqlLogicalOperator.Or, false) { 
                        { columnDefinition, SqlComparisonOperator.IsNull },
                        { columnDefinition, SqlComparisonOperator.Equals, false }
                    };
                    break;
                case BoolConditionOperator.IsTrue:
                    // IsTrue combines a non-null test with equality to true, using SqlConditions
                    // with its default settings rather than the explicit OR group above.
                    condition = new SqlConditions { 
                        { columnDefinition, SqlComparisonOperator.IsNotNull },
                        { columnDefinition, SqlComparisonOperator.Equals, true }
                    };
                    break;
                default:
                    throw new ApplicationException("The bool condition's operator value is invalid.");
            }
            
            return condition;
        }

        /// <summary>
        /// Clone passes a fresh instance built with the parameterless constructor to UpdateCopy and
        /// returns its result.
        /// </summary>
        public override IFilterCondition Clone()
        {
            return this.UpdateCopy(new BoolFilterCondition());
        }
    }
}
