/*
 * Collects SQL where clauses for filter conditions in three steps. BeforeConditionsCreation starts
 * a fresh clause list, and CreateCondition asks the subclass to build one clause per condition and
 * keeps any that is not null. AfterConditionsCreation then appends the gathered clauses to the
 * given SqlConditions.
 */
using EvneNo.Data.SqlBuilder;
using System;
using System.Collections.Generic;

namespace EvneNo.Console.Reports.Filtering
{
    public abstract class BaseConditionsCreator : IConditionsCreator
    {
        protected List<ISqlWhereClause> clauses;

        protected abstract ISqlWhereClause CreateConditionInternal(IFilterCondition condition, FilterGroup topParent);

        public virtual void BeforeConditionsCreation()
        {
            // Must run before CreateCondition, which adds to this list; calling it again discards
            // clauses from an earlier pass.
            this.clauses = new List<ISqlWhereClause>();
        }

        public virtual void CreateCondition(IFilterCondition condition, FilterGroup parent)
        {
            ISqlWhereClause clause = this.CreateConditionInternal(condition, parent);
            if (clause != null)
            {
                this.clauses.Add(clause);
            }
        }

        public virtual void AfterConditionsCreation(SqlConditions currentConditions)
        {
            if (currentConditions == null)
            {
                throw new ArgumentNullException("currentConditions");
            }
            currentConditions.AddRange(this.clauses);
        }

        public virtual void UpdateSqlForExistsClause(SqlSelect sqlExists)
        {
            throw new NotSupportedException();
        }
    }
}
