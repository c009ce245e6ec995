/*
 * Turns a string filter's operator and value into a SQL WHERE fragment. The operator picks a
 * comparison, where the wildcards go around the escaped value, and whether the condition must be
 * combined with a NULL check. Negated operators get wrapped in an OR with IS NULL so rows whose
 * column is NULL still match. When CanBeEmpty is true, IsNotEmpty is instead wrapped in an AND
 * with IS NOT NULL.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using EvneNo.Data.SqlBuilder;

namespace EvneNo.Console.Reports.Filtering
{
    /// <summary>
    /// Defines vestiges of SQL WHERE clause representing the string conditions.
    /// </summary>
    [DataContract(Name = "String", Namespace = ReportService.Namespace)]
    public sealed class StringFilterCondition : FilterCondition<String, StringConditionOperator>
    {
        /// <summary>
        /// Marked as flags so Both is Begin and End together, and each end can be tested separately
        /// with HasFlag when the LIKE pattern is built.
        /// </summary>
        [Flags]
        private enum WildcardPlacement
        {
            None = 0x00,
            Begin = 0x01,
            End = 0x02,
            Both = (Begin | End)
        }

        /// <summary>
        /// Gets or sets whether filter should additionally check whether
        /// column can be empty even when other conditions fail.
        /// </summary>
        /// <value>
        /// <c>true</c> if column can be empty; otherwise, <c>false</c>.
        /// </value>
        public bool CanBeEmpty { get; set; } = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="StringFilterCondition"/> class.
        /// </summary>
        public StringFilterCondition()
        {
        }

        /// <summary>
        /// Copy the filter-referenced values
        /// </summary>
        public StringFilterCondition(EvneNo.Console.Reports.Entities.Filter filter)
            : base(filter)
        {
            // Conditions created from a filter default to a substring match; the other
            // constructors leave Operator at its default.
            Operator = StringConditionOperator.Contains;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StringFilterCondition"/> class.
        /// </summary>
        /// <param name="name">Name</param>
        public StringFilterCondition(string name)
            : base(name)
        {
        }

        /// <summary>
        /// Gets a value indicating whether filter condition has a value assigned to it.
        /// </summary>
        /// <value><c>true</c> if has value; otherwise, <c>false</c>.</value>
        public override Boolean HasValue
        {
            // The two emptiness operators need no operand, so they count as having a value even
            // when Value is null or empty.
            get { return ((Operator == StringConditionOperator.IsEmpty)
                        || (Operator == StringConditionOperator.IsNotEmpty)
                        || !StringUtility.IsNullOrEmpty(Value)); }
        }

        /// <summary>
        /// Creates a vestige of a WHERE clause representing this condition.
        /// </summary>
        /// <param name="columnDefinition">Definition of column against which condition is applied</param>
        /// <returns>SQL Vestige</returns>
        public override ISqlWhereClause CreateCondition(String columnDefinition)
        {
            // These starting values are always replaced: every case sets all three, and the
            // default case throws.
            var comparison = SqlComparisonOperator.Equal;
            var placement = WildcardPlacement.None;
            var not = false;

            switch (Operator)
            {
                case StringConditionOperator.Equals:
                    comparison = SqlComparisonOperator.Equal;
                    placement = WildcardPlacement.None;
                    break;
                // Setting not makes the result (column IS NULL OR column <> value), so rows with a
                // NULL column are also returned.
                case StringConditionOperator.DoesNotEqual:
                    comparison = SqlComparisonOperator.NotEqual;
                    placement = WildcardPlacement.None;
                    not = true;
                    break;
                case StringConditionOperator.Contains: // ...<value>... ==> %value%
                    comparison = SqlComparisonOperator.Like;
                    placement = WildcardPlacement.Both;
                    break;
                case StringConditionOperator.DoesNotContain:
                    comparison = SqlComparisonOperator.NotLike;
                    placement = WildcardPlacement.Both;
                    not = true;
                    break;
                case StringConditionOperator.BeginsWith: // <value>... ==> value%
                    comparison = SqlComparisonOperator.Like;
                    placement = WildcardPlacement.End;
                    break;
                case StringConditionOperator.DoesNotBeginWith:
                    comparison = SqlComparisonOperator.NotLike;
                    placement = WildcardPlacement.End;
                    not = true;
                    break;
                case StringConditionOperator.EndsWith: // ...<value> ==> %value
                    comparison = SqlComparisonOperator.Like;
                    placement = WildcardPlacement.Begin;
                    break;
                case StringConditionOperator.DoesNotEndWith:
                    comparison = SqlComparisonOperator.NotLike;
                    placement = WildcardPlacement.Begin;
                    not = true;
                    break;
                // With CanBeEmpty, IsEmpty becomes (column IS NULL OR column = ''); without it, it
                // is just column IS NULL, returned directly because not stays false.
                case StringConditionOperator.IsEmpty:
                    if (CanBeEmpty)
                    {
                        comparison = SqlComparisonOperator.Equal;
                        not = true;
                    }
                    else
                    {
                        comparison = SqlComparisonOperator.IsNull;
                    }
                    placement = WildcardPlacement.None;
                    break;
                // With CanBeEmpty, IsNotEmpty becomes (column IS NOT NULL AND column <> '');
                // otherwise it is a bare IS NOT NULL test.
                case StringConditionOperator.IsNotEmpty:
                    if (CanBeEmpty)
                    {
                        comparison = SqlComparisonOperator.NotEqual;
                        not = true;
                    }
                    else
                    {
                        comparison = SqlComparisonOperator.IsNotNull;
                    }
                    placement = WildcardPlacement.None;
                    break;
                default:
                    throw new ApplicationException("The string condition's operator value is invalid.");
            }

            string valueString;

            // Every operator except the two emptiness tests builds a pattern, including Equals and
            // DoesNotEqual, which have no wildcards.
            if ((Operator != StringConditionOperator.IsEmpty)
                && (Operator != StringConditionOperator.IsNotEmpty))
            {
                var sb = new StringBuilder();
                if (placement.HasFlag(WildcardPlacement.Begin))
                {
                    sb.Append("%");
                }
                sb.Append(SqlCondition.EscapeLikeFilter(Value, '\u007F'));
                if (placement.HasFlag(WildcardPlacement.End))
                {
                    sb.Append("%");
                }
                valueString = sb.ToString();
            }
            else
            {
                // The emptiness operators compare against an empty string; the IS NULL and IS NOT
                // NULL forms also get this value.
                valueString = String.Empty;
            }

            // Positive operators return this single condition unchanged.
            var condition = new SqlCondition(columnDefinition, comparison, valueString);
            if (!not)
            {
                return condition;
            }

            SqlConditions conditions;
            // Only IsNotEmpty reaches here with an AND; every other negated case pairs the
            // condition with IS NULL under OR.
            if (Operator == StringConditionOperator.IsNotEmpty)
            {
                conditions = new SqlConditions(SqlLogicalOperator.And, false)
                { { columnDefinition, SqlComparisonOperator.IsNotNull } };
            }
            else
            {
                conditions = new SqlConditions(SqlLogicalOperator.Or, false)
                { { columnDefinition, SqlComparisonOperator.IsNull } };
            }

            // The main comparison is added after the NULL test, so the NULL test comes first in
            // the group.
            conditions.Add(condition);

            return conditions;
        }

        /// <summary>
        /// Creates a copy of this condition.
        /// </summary>
        /// <returns>a copy.</returns>
        public override IFilterCondition Clone()
        {
            // Only CanBeEmpty is set here; everything else in the copy is left to UpdateCopy from
            // the base class.
            var clone =
                new StringFilterCondition
                {
                    CanBeEmpty = CanBeEmpty,
                };

            return UpdateCopy(clone);
        }
    }
}
