/*
 * Binds a column to a data Field and turns it into a SQL declaration. It checks the generator's
 * exclusions and registers used tables, then injects declared and designed filters. It wraps the
 * result in a time-series date function when the aggregate asks for one. A row-number special
 * field instead becomes a ROW_NUMBER whose ordering and partitioning come from the report's other
 * columns. Aliases come from the field's full name plus its usage count.
 */
using System;
using EvneNo.Console.Reports.Entities;
using EvneNo.Console.Reports.Filtering;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;
using System.Diagnostics.CodeAnalysis;

namespace EvneNo.Console.Reports.Design
{
    public class FieldColumnConfig : ColumnConfig
    {
        private readonly Field field;

        #region ctor

        public FieldColumnConfig(Field field)
        {
            if (field == null) throw new ArgumentNullException("field");

            this.field = field;
        }

        public FieldColumnConfig(Field field, BaseColumnConfig config)
            : base(config)
        {
            if (field == null) throw new ArgumentNullException("field");

            this.field = field;
        }

        #endregion

        #region props

        public IFilterCondition Filter { get; set; }

        #endregion

        #region get

        public override Field GetField()
        {
            // The custom aggregation field is used only when it exists and the aggregation type is
            // Custom.
            return field.CustomAggregationField != null && AggregationType == AggregationType.Custom
                ? field.CustomAggregationField
                : field;
        }

        #endregion

        #region sql

        protected override SqlSelectField CreateSqlField(SqlGenerator generator)
        {
            if (GetField().SpecialType == SpecialFieldType.RowNumber)
            {
                var field = new SqlRowNumberSelectFieldWrapper();
                bool groupingPartColumnsOnly = true;

                // Columns are scanned in order until the first one with an SQL aggregation. Sorted
                // columns feed ORDER BY, and unsorted ones feed PARTITION BY only until a sorted
                // one appears. For A unsorted, B ascending, C unsorted, the result is PARTITION BY
                // A ORDER BY B, and C is ignored.
                foreach (ColumnConfig col in Report.Columns)
                {
                    if (Aggregation.IsTypeSqlAggregation(col.AggregationType)) break;

                    var configCol = col as FieldColumnConfig;
                    if (configCol == null || configCol.GetField().SpecialType != SpecialFieldType.RowNumber)
                    {
                        if (col.GetDesignedConfig().Sort != ColumnSort.None)
                        {
                            groupingPartColumnsOnly = false;
                            // The wrapper resolves the column's SqlField when rendered, so columns
                            // generated after the row number still work.
                            field.Order.Add(new SqlSelectFieldOrder(new SqlSelectColumnConfigField(col), col.Sort == ColumnSort.Ascending, false));
                        }
                        else if (groupingPartColumnsOnly)
                            field.PartitionBy.Add(new SqlSelectColumnConfigField(col));
                    }
                }

                return field;
            }

            return base.CreateSqlField(generator);
        }

        internal override FieldDeclaration GenerateDeclaration(RuntimeConfig config, SqlGenerator generator)
        {
            var tableField = GetField();

            if (config == null) throw new ArgumentNullException("config");

            // A null generator means the declaration is built for a standalone query such as a
            // series bound. Exclusion checks and table registration are then skipped.
            if (generator != null)
            {
                // process known exclusions

                foreach (var ex in generator.Excludes)
                {
                    if (ex.Element == tableField) throw new ReportDesignException("The field '{0}' is excluded.", tableField.FullName);
                    if (ex.Element == tableField.Entity) throw new ReportDesignException("The entity '{0}' is excluded.", tableField.Entity.Name);
                }

                // add used tables

                if (tableField.Table.IsNullOrEmpty())
                {
                    // The field is part of cte.
                    // Since it's immediate table is set as NULL, any extra joins should be constructed outside the CTE.
                }
                else
                {
                    generator.AddToUsedTables(tableField.Table);
                }
            }

            // declare

            var decl = new FieldDeclaration();

            // For a Field-form filter, the filter is rendered into a scratch select, and exactly
            // one resulting field becomes Inner, overriding the field's own definition. Other
            // forms update MainSql only when a generator exists. The designed filter runs after
            // the declared ones, so its Inner wins.
            Action<IFilterCondition> injectFilter = condition =>
            {
                var definition = condition.Filter;

                if (definition.Form == FilterForm.Field)
                {
                    // handled filters should not have wrappers and should have only one select field

                    var sql = new SqlSelect();
                    condition.UpdateSql(config, sql);

                    if (sql.Fields.Count == 1)
                        decl.Inner = sql.Fields[0].GetProcessedField();
                }
                else
                {
                    if (generator != null)
                        condition.UpdateSql(config, Report.MainSql);
                    // case of generator == null means that the query that return field definition is used not in main query but in CTE generation
                }

                if (generator != null)
                    generator.AddToUsedTables(definition);
            };

            // declared filter

            tableField.Filters.ForEach(f =>
            {
                if (f.Declaration != null)
                    injectFilter(f.CreateConditionFromDeclaration());
            });

            // designed filter

            if (Filter != null)
                injectFilter(Filter);

            // get definition

            var sqlDecl = tableField.GetSqlDefinition(config);
            // The field's own definition fills Inner only when no filter set it.
            if (decl.Inner.IsNullOrEmpty()) decl.Inner = sqlDecl.Inner;
            if (Aggregate != null && Aggregate.IsTimeSeries())
            {
                // The wrappers nest. For Month with a field wrapper X({0}), this gives
                // dbo.func_GetFirstDayOfMonth(X({0})).
                decl.Wrapper = string.Format("{0}({{0}})", DateSeriesReportDefinition.GetDateFunction(Aggregate.GetAsTimeSeries()));
                if (!sqlDecl.Wrapper.IsNullOrEmpty())
                    decl.Wrapper = string.Format(decl.Wrapper, sqlDecl.Wrapper);
            }
            else
                decl.Wrapper = sqlDecl.Wrapper;

            return decl;
        }

        protected override string GenerateAlias(SqlGenerator generator)
        {
            if (generator == null) throw new ArgumentNullException("generator");

            var tableField = GetField();
            // "Search.Start" used a second time becomes "Search_Start2". RegenerateAliases may
            // later replace it with f-style names.
            var alias = tableField.FullName.Replace('.', '_');

            int count = generator.GetFieldUsage(tableField);
            if (count > 1) alias += count;

            return alias;
        }

        #endregion

        #region init

        public override ColumnConfig GetDesignedConfig()
        {
            return this;
        }

        #endregion

        #region wrappers

        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", MessageId = "EvneNo.Data.SqlBuilder.SqlSelectField.set_Alias(System.String)")]
        private class SqlSelectColumnConfigField : SqlSelectField
        {
            private SqlSelectColumnConfigField(SqlSelectColumnConfigField field)
                : base(field)
            {
                if (field == null) throw new ArgumentNullException("field");
                Config = field.Config;
            }

            public SqlSelectColumnConfigField(ColumnConfig config)
                : base(null, null)
            {
                if (config == null) throw new ArgumentNullException("config");
                Config = config;
            }

            public ColumnConfig Config { get; private set; }

            public override bool CanGroup
            {
                get { return Config.SqlField != null && Config.SqlField.CanGroup; }
            }

            public override string GetProcessedField()
            {
                if (Config.SqlField == null) throw new ApplicationException();
                return Config.SqlField.GetProcessedField();
            }

            public override SqlSelectField Clone()
            {
                return new SqlSelectColumnConfigField(this);
            }
        }

        private class SqlRowNumberSelectFieldWrapper : SqlRowNumberSelectField
        {
            public SqlRowNumberSelectFieldWrapper()
                : base(null, "PagingRowNumber")
            {
            }

            /// <summary>
            /// Before rendering, order entries whose column resolved to SqlNullField are dropped.
            /// The cast relies on every entry being a SqlSelectColumnConfigField, as CreateSqlField
            /// adds them.
            /// </summary>
            public override string GetProcessedField()
            {
                Order.RemoveAll(f => ((SqlSelectColumnConfigField)((SqlSelectFieldOrder)f).SqlField).Config.SqlField is SqlNullField);
                return base.GetProcessedField();
            }
        }

        #endregion
    }
}
