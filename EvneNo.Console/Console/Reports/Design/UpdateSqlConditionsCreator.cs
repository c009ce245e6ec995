/*
 * Rebuilds filter conditions into an existing SqlSelect. Each condition writes into a scratch
 * select, and AfterConditionsCreation then moves the collected joins into the target select and
 * the where-conditions into the caller's conditions. Calls must run in order:
 * BeforeConditionsCreation, which creates the scratch select, then CreateCondition for each
 * condition, then AfterConditionsCreation. Exists clauses throw NotSupportedException.
 */
using EvneNo.Console.Reports.Filtering;
using EvneNo.Data.SqlBuilder;
using System;

namespace EvneNo.Console.Reports.Design
{
    /// <summary>
    /// Use this encoder when the conditions need to be rebuilt.
    /// </summary>
    internal class UpdateSqlConditionsCreator : IConditionsCreator
    {
        private readonly RuntimeConfig config;
        private readonly SqlSelect sql;
        /// <summary>
        /// Null until BeforeConditionsCreation runs; it is replaced on each call, so each round
        /// starts empty.
        /// </summary>
        private SqlSelect tempSql;

        public UpdateSqlConditionsCreator(RuntimeConfig config, SqlSelect sql)
        {
            if (config == null)
                throw new ArgumentNullException(nameof(config));
            if (sql == null)
                throw new ArgumentNullException(nameof(sql));

            this.config = config;
            this.sql = sql;
        }

        public void BeforeConditionsCreation()
        {
            tempSql = new SqlSelect();
        }

        public void CreateCondition(IFilterCondition condition, FilterGroup parent)
        {
            if (condition == null)
                throw new ArgumentNullException(nameof(condition));

            // Checked after every condition: a condition that added select fields needs extra
            // columns, which this path cannot add, so it throws.
            condition.UpdateSql(config, tempSql);

            if (tempSql.Fields.Count > 0)
                throw new NotSupportedException("Adding inlined filters is not allowed at this point.");
        }

        public void AfterConditionsCreation(SqlConditions currentConditions)
        {
            if (currentConditions == null)
                throw new ArgumentNullException(nameof(currentConditions));

            // Joins go to the target select, but the where-conditions go to currentConditions and
            // not to sql.Where.
            if (tempSql.Joins.Count > 0)
                sql.Joins.AddRange(tempSql.Joins);

            currentConditions.AddRange(tempSql.Where);
        }

        public void UpdateSqlForExistsClause(SqlSelect sqlExists)
        {
            throw new NotSupportedException();
        }
    }
}
