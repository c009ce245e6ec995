/*
 * Base class for typed report filter conditions that turn a value and an operator into a SQL WHERE
 * clause over one column. Subclasses supply CreateCondition for a given column expression, and
 * Clone, which goes through UpdateCopy. UpdateSql takes the column definition from the bound
 * Filter, wraps the clause in an EXISTS subquery for the Exists form, and appends it to the
 * caller's SqlSelect. The explicit IFilterCondition members expose Value and Operator as object
 * and int, converting on set and falling back to defaults when conversion fails. The stored name
 * is kept in step with Filter so Name still has a value after the Filter is detached.
 */
using System;
using System.Runtime.Serialization;
using EvneNo.Data.SqlBuilder;
using EvneNo.Console.Security;
using EvneNo.Data;
using System.Diagnostics.CodeAnalysis;
using EvneNo.Console.Reports.Entities;

namespace EvneNo.Console.Reports.Filtering
{
    [DataContract(Name = "Condition", Namespace = "http://www.evneno.com")]
    public abstract class FilterCondition<TValue, TOperator> : IFilterCondition
        where TOperator : struct
    {
        /// <summary>
        /// columnDefinition is SQL text for the column; the protected overload below passes in the
        /// Exists filter's definition when one is set, otherwise the Filter's own.
        /// </summary>
        public abstract ISqlWhereClause CreateCondition(string columnDefinition);

        public abstract IFilterCondition Clone();

        Filter filter;

        string name;

        protected FilterCondition()
        {
        }

        /// <summary>
        /// Used when no Filter is bound, so Name comes only from this stored value.
        /// </summary>
        protected FilterCondition(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            this.name = name;
        }

        protected FilterCondition(Filter filter)
        {
            if (filter == null)
            {
                throw new ArgumentNullException("filter");
            }

            this.Filter = filter;
        }

        [DataMember]
        public virtual TValue Value
        {
            get;
            set;
        }

        [DataMember(EmitDefaultValue = false)]
        public object ExtraValue
        {
            get;
            set;
        }

        /// <summary>
        /// Called only by the object Value setter, when the incoming value is not already a TValue;
        /// any exception it throws is caught there and turns into default(TValue).
        /// </summary>
        protected virtual TValue TryConvert(object value)
        {
            return value.GetValueAsType<TValue>();
        }

        object IFilterCondition.Value
        {
            get
            {
                return Value;
            }

            // Null, a wrong type that cannot be converted, and a failed conversion all end as
            // default(TValue), so HasValue then reports the condition as unset.
            set
            {
                if (value == null)
                {
                    Value = default(TValue);
                }
                else if (value is TValue)
                {
                    Value = (TValue)value;
                }
                else
                {
                    try
                    {
                        Value = TryConvert(value);
                    }
                    catch (Exception)
                    {
                        Value = default(TValue);
                    }
                }
            }
        }

        Type IFilterCondition.ValueType
        {
            get { return typeof(TValue); }
        }

        [DataMember]
        public virtual TOperator Operator
        {
            get;
            set;
        }

        int IFilterCondition.Operator
        {
            // Any conversion failure reads as 0 instead of throwing.
            get
            {
                try
                {
                    return ConversionHelper.GetValueAsType<int>(Operator);
                }
                catch (Exception)
                {
                    return 0;
                }
            }

            // An int that cannot be converted to TOperator sets the operator to
            // default(TOperator).
            set
            {
                try
                {
                    Operator = ConversionHelper.GetValueAsType<TOperator>(value);
                }
                catch (Exception)
                {
                    Operator = default(TOperator);
                }
            }
        }

        public virtual bool HasValue
        {
            // A value equal to default(TValue), such as 0 for int or null for a reference type,
            // counts as unset, and FilterGroup.ProcessConditions removes such conditions.
            get
            {
                return !Object.Equals(Value, default(TValue));
            }
        }

        public Filter Filter
        {
            get
            {
                return filter;
            }

            // Copying the filter's name here lets Name keep its value after FilterGroup.ClearItems
            // sets Filter to null.
            set
            {
                if (value != null)
                {
                    name = value.Name;
                }

                filter = value;
            }
        }

        [DataMember(EmitDefaultValue = false)]
        public string Name
        {
            get
            {
                // A bound Filter takes priority over the stored name.
                return Filter == null ? name : Filter.Name;
            }

            private set
            {
                name = value;
            }
        }

        public virtual void UpdateSql(RuntimeConfig config, SqlSelect sql)
        {
            if (sql == null)
            {
                throw new ArgumentNullException("sql");
            }

            // Filter must be bound before this call; the Field form is rejected before any SQL is
            // built.
            if (Filter.Form == FilterForm.Field)
            {
                throw new NotSupportedException("The field filter type is unsupported.");
            }

            var condition = CreateCondition(config);

            // Use FilterForm.Exists only if the field creates several requests, otherwise
            // just deal with the property as a simple one 
            if (Filter.Form == FilterForm.Exists)
            {
                var existsFilter = filter.Exists;
                // The subquery correlates on existsFilter.Field equal to the outer filter's SQL
                // definition, inserted verbatim, and then also applies this condition, so the
                // outer row matches when at least one related row passes the condition.
                SqlSelect exists = new SqlSelect(existsFilter.Table);
                exists.AddField("*");
                exists.Where.Add(existsFilter.Field.GetDeclaration(), SqlComparisonOperator.Equal, ValueMode.Verbatim, Filter.GetSqlDefinition(config).Sql);

                exists.Where.Add(condition);
                condition = new SqlCondition(exists.ToString(), SqlComparisonOperator.Exists);
            }

            sql.Where.Add(condition);
        }

        protected ISqlWhereClause CreateCondition(RuntimeConfig config)
        {
            // With an Exists filter, the condition is written against that filter's column, which
            // the EXISTS subquery in UpdateSql then correlates with the outer query.
            var actualFilter = Filter.Exists ?? Filter;
            return CreateCondition(actualFilter.GetSqlDefinition(config).Sql);
        }

        /// <summary>
        /// Copies Filter, which also brings along its name, plus Operator and Value onto the new
        /// instance and returns it, so Clone overrides only need to create the right subclass.
        /// </summary>
        protected IFilterCondition UpdateCopy(FilterCondition<TValue, TOperator> condition)
        {
            if (condition == null)
            {
                throw new ArgumentNullException("condition");
            }

            condition.Filter = Filter;
            condition.Operator = Operator;
            condition.Value = Value;

            return condition;
        }
    }
}
