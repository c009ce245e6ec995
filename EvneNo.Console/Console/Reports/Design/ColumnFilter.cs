/*
 * Adapts a report column into a filter whose title, field and type come from the column, and whose
 * SQL declaration is produced by the column itself. One constructor wraps an existing Filter and
 * only overrides its title. The other builds a new condition-form filter named after the column's
 * Id.
 */
using EvneNo.Console.Reports.Entities;
using System;

namespace EvneNo.Console.Reports.Design
{
    public class ColumnFilter : Filter
    {
        /// <summary>
        /// The title is replaced only when the designed config has a non-empty FilterTitle;
        /// otherwise the title taken from filter is kept.
        /// </summary>
        public ColumnFilter(ColumnConfig column, Filter filter)
            : base(filter)
        {
            if (column == null)
                throw new ArgumentNullException(nameof(column));

            ColumnConfig = column;

            var designed = column.GetDesignedConfig();

            if (!string.IsNullOrEmpty(designed.FilterTitle))
                Title = designed.FilterTitle;
        }

        public ColumnFilter(ColumnConfig column)
        {
            if (column == null)
                throw new ArgumentNullException(nameof(column));

            // Type is read straight from Field, so GetField must return a non-null field here.
            Field = column.GetField();
            Type = Field.Type;

            ColumnConfig = column;
            Name = column.Id.ToString();

            var designed = column.GetDesignedConfig();

            // Uses the designed Label when FilterTitle is null or empty.
            Title = string.IsNullOrEmpty(designed.FilterTitle) ? designed.Label : designed.FilterTitle;
            Form = FilterForm.Condition;
        }

        public ColumnConfig ColumnConfig { get; set; }

        public override string GetFieldDeclaration(RuntimeConfig config)
        {
            return GetSqlDefinition(config).Sql;
        }

        /// <summary>
        /// GetFieldDeclaration also goes through here, so both calls depend on the column's
        /// GenerateDeclaration, with null passed as its second argument.
        /// </summary>
        public override FieldDeclaration GetSqlDefinition(RuntimeConfig config)
        {
            return ColumnConfig.GenerateDeclaration(config, null);
        }

        /// <summary>
        /// True when a Definition exists, the form is Field, Table or Column is unset, or both
        /// equal Field's table and column ignoring case; Field is read only in the last clause.
        /// </summary>
        public bool FilterMatchesField =>
            !string.IsNullOrEmpty(Definition) ||
            Form == FilterForm.Field ||
            (string.IsNullOrEmpty(Table) || string.IsNullOrEmpty(Column)) ||
            (StringUtility.EqualsIgnoreCase(Table, Field.Table) && StringUtility.EqualsOrdinalIgnoreCase(Column, Field.Column));
    }
}
