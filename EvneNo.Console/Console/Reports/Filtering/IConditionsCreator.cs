using EvneNo.Data.SqlBuilder;

namespace EvneNo.Console.Reports.Filtering
{
    /// <summary>Defines filtering conditions creator.</summary>
    public interface IConditionsCreator
    {
        /// <summary>Performs initialization needed before calling <c>CreateCondition</c> method.</summary>
        void BeforeConditionsCreation();

        /// <summary>Creates conditions for all provided filter conditions.</summary>
        /// <param name="condition">Condition to process.</param>
        /// <param name="parent">Parent filter group.</param>
        void CreateCondition(IFilterCondition condition, FilterGroup parent);

        /// <summary>Does additional work on the overall SQL conditions after all filtering conditions are created.</summary>
        /// <param name="currentConditions">Currently processed SQL conditions.</param>
        void AfterConditionsCreation(SqlConditions currentConditions);

        /// <summary>Updates SQL for the EXISTS clause.</summary>
        /// <param name="sqlExists">SQL EXISTS clause.</param>
        void UpdateSqlForExistsClause(SqlSelect sqlExists);
    }
}
