/*
 * Integer filter condition that maps each IntConditionOperator to one SQL comparison against the
 * column, using Value as the operand. Clone builds a fresh instance and copies state through the
 * base UpdateCopy.
 */
using System;
using EvneNo.Console.Reports.Entities;
using EvneNo.Data.SqlBuilder;
using System.Runtime.Serialization;

namespace EvneNo.Console.Reports.Filtering
{
    [DataContract(Name = "Int", Namespace = "http://www.evneno.com")]
    public class IntFilterCondition : FilterCondition<int, IntConditionOperator>
    {
        public IntFilterCondition()
            : base()
        {
        }

        public IntFilterCondition(Filter filter)
            : base(filter)
        {
        }

        public IntFilterCondition(string name)
            : base(name)
        {
        }

        /// <summary>
        /// Because this is always true, FilterGroup.ProcessConditions keeps integer conditions even
        /// when Value is 0, which the base check would treat as unset.
        /// </summary>
        public override bool HasValue
        {
            get
            {
                // No special "HasValue" meaning for integers, since any value can be valid
                return true;
            }
        }

        public override ISqlWhereClause CreateCondition(string columnDefinition)
        {
            SqlComparisonOperator op;
            // Each supported operator maps to exactly one comparison; any other enum value,
            // including one produced by a failed int conversion, throws.
            switch (Operator)
            {
                case IntConditionOperator.Equals:
                    op = SqlComparisonOperator.Equal;
                    break;
                case IntConditionOperator.DoesNotEqual:
                    op = SqlComparisonOperator.NotEqual;
                    break;
                case IntConditionOperator.GreaterOrEqual:
                    op = SqlComparisonOperator.GreaterOrEqual;
                    break;
                case IntConditionOperator.Greater:
                    op = SqlComparisonOperator.Greater;
                    break;
                case IntConditionOperator.LessOrEqual:
                    op = SqlComparisonOperator.LessOrEqual;
                    break;
                case IntConditionOperator.Less:
                    op = SqlComparisonOperator.Less;
                    break;
                case IntConditionOperator.IsEmpty:
                    op = SqlComparisonOperator.IsNull;
                    break;
                case IntConditionOperator.IsNotEmpty:
                    op = SqlComparisonOperator.IsNotNull;
                    break;
                default:
                    throw new ApplicationException("The integer condition's operator value is invalid.");
            }

            // The IsEmpty and IsNotEmpty cases also receive Value here, even though the null
            // checks do not compare against it.
            return new SqlCondition(columnDefinition, op, this.Value);
        }

        public override IFilterCondition Clone()
        {
            return UpdateCopy(new IntFilterCondition());
        }
    }
}
