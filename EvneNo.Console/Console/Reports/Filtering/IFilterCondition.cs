using EvneNo.Console.Reports.Entities;
using EvneNo.Data.SqlBuilder;
using System;

namespace EvneNo.Console.Reports.Filtering
{
    /// <summary>Defines a filter condition.</summary>
    public interface IFilterCondition
    {
        /// <summary>Gets value indicating whether condition has a value.</summary>
        /// <remarks>Should be implemented in derived class.</remarks>
        bool HasValue { get; }

        /// <summary>Gets or sets filter item parent.</summary>
        /// <remarks>Should be implemented in a derived class.</remarks>
        Filter Filter { get; set; }

        /// <summary>Gets condition name.</summary>
        /// <remarks>Should be implemented in a derived class.</remarks>
        string Name { get; }

        /// <summary>Gets or sets conditions value.</summary>
        /// <remarks>Should be implemented in a derived class.</remarks>
        object Value { get; set; }

        /// <summary>Gets or sets conditions extra value.</summary>
        /// <remarks>Should be implemented in a derived class.</remarks>
        object ExtraValue { get; set; }

        /// <summary>Gets or sets condition operator.</summary>
        /// <notes>Should be implemented in a derived class.</notes>
        int Operator { get; set; }

        /// <summary>Gets type of condition value.</summary>
        Type ValueType { get; }

        /// <summary>Makes a copy of the current condition.</summary>
        /// <returns>Copy of the current condition.</returns>
        IFilterCondition Clone();

        /// <summary>Updates current SQL based on condition.</summary>
        /// <param name="config">Configuration for determining values to use.</param>
        /// <param name="sql">SQL to update, must not be null.</param>
        void UpdateSql(RuntimeConfig config, SqlSelect sql);

        /// <summary>Creates the where condition based on the current condition.</summary>
        /// <param name="columnDefinition">Entity field.</param>
        ISqlWhereClause CreateCondition(string columnDefinition);
    }
}
