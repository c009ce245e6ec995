using System;
using EvneNo.Console.Reports.Entities;
using EvneNo.Data.SqlBuilder;
using System.Diagnostics.CodeAnalysis;

namespace EvneNo.Console.Reports.Design
{
    /// <summary>
    /// Base for report columns. Each column holds at most one field in its report's MainSql.
    /// </summary>
    public abstract class ColumnConfig : BaseColumnConfig
    {
        private SqlSelectField sqlField;

        #region ctor

        protected ColumnConfig()
        {
        }

        protected ColumnConfig(BaseColumnConfig config) : base(config)
        {
        }

        #endregion

        #region props

        public Guid Id { get; set; }

        public BaseReportDefinition Report { get; internal set; }

        #endregion

        #region get

        public abstract Field GetField();

        public virtual BaseReportDefinition GetReport()
        {
            return Report;
        }

        #endregion

        #region sql

        internal abstract FieldDeclaration GenerateDeclaration(RuntimeConfig config, SqlGenerator generator);

        protected virtual SqlSelectField CreateSqlField(SqlGenerator generator)
        {
            if (generator == null) throw new ArgumentNullException("generator");

            return GenerateDeclaration(generator.Engine.CurrentConfig, generator).CreateField(Aggregate);
        }

        internal void GenerateSqlField(SqlGenerator generator)
        {
            if (generator == null) throw new ArgumentNullException("generator");

            var field = CreateSqlField(generator);
            var sql = Report.MainSql;
            sql.Fields.Add(field);

            // Any aggregate other than Custom switches the whole query to auto grouping.
            if (Aggregate != null && Aggregate.Type != AggregationType.Custom && !sql.AutoGroup)
            {
                sql.AutoGroup = true;
            }

            field.Alias = GenerateAlias(generator);

            SqlField = field;

            // order if present

            if (Sort != ColumnSort.None)
            {
                AddFieldOrder(sql, Sort == ColumnSort.Ascending);
            }
        }

        /// <summary>
        /// Gets a way to access the SQL field for this column in reports that use this column directly.
        /// </summary>
        /// <remarks>
        /// The <see cref="SqlField"/>, if present, is overwritten to point to this column.
        /// </remarks>
        internal SqlSelectField SqlField
        {
            get
            {
                return sqlField;
            }

            set
            {
                // The field list is replaced only when both the old and new fields are set and the
                // old one is still listed. Otherwise only the reference changes. This requires
                // Report to be set.
                if (sqlField != null && value != null)
                {
                    // replace the field in SQL with the specified
                    SqlSelect sql = Report.MainSql;

                    int index = sql.Fields.IndexOf(sqlField);
                    if (index != -1)
                        sql.ReplaceField(index, value);
                }

                sqlField = value;
            }
        }

        public string Alias
        {
            get
            {
                return SqlField == null ? string.Empty : SqlField.Alias;
            }
        }

        protected abstract string GenerateAlias(SqlGenerator generator);

        /// <summary>
        /// Return the top-most column config in the hierarchy.
        /// </summary>
        /// <returns>The top-most <see cref="ColumnConfig"/> in the hierarchy.</returns>
        public abstract ColumnConfig GetDesignedConfig();

        /// <summary>
        /// Reference to another column for ordering.
        /// </summary>
        public ColumnConfig SortColumn { get; set; }

        /// <summary>
        /// Gets the SQL statement to be used for sorting.
        /// </summary>
        public SqlSelectField GetSortField()
        {
            // Sorting is delegated along the sort-column chain to its last column.
            if (SortColumn != null)
                return SortColumn.GetSortField();

            var sourceField = GetField();

            // A non-aggregated Guid column sorts on its text form, wrapped with an empty alias.
            if (!HasAggregation && sourceField.Type == ColumnType.Guid)
                return new SqlSelectFieldRuntimeWrapper(SqlField, "CONVERT(NVARCHAR(MAX), {0})") { Alias = string.Empty };

            return SqlField;
        }

        internal void AddFieldOrder(SqlSelect sql, bool ascending)
        {
            // A column sorted through another column is treated as hidden, just like a
            // designed-hidden column.
            var hidden = SortColumn != null || GetDesignedConfig().Hidden;
            sql.Order.Add(new SqlSelectFieldOrder(GetSortField(), ascending, !hidden));

            // if can be grouped, group
            if (sql.AutoGroup && hidden && SqlField.CanGroup)
                sql.GroupBy.Add(SqlField.GetProcessedField());
        }

        #endregion

        internal bool Designed { get; set; }

        public string FilterTitle { get; set; }
    }
}
