/*
 * Reads another column's output by its alias from the table or CTE of that column's report. The
 * declaration is built from the referenced report's TableName and the column's alias, so that
 * report must have MainSql and the column must have a SqlField. The aggregation type and designed
 * config fall back to the referenced column unless this column sets its own or is marked Designed.
 */
using System;
using EvneNo.Console.Reports.Entities;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;

namespace EvneNo.Console.Reports.Design
{
    public class RefColumnConfig : ColumnConfig
    {
        #region ctor

        public RefColumnConfig()
        {
        }

        public RefColumnConfig(ColumnConfig column)
        {
            if (column == null) throw new ArgumentNullException("column", "column is null.");

            Column = column;
        }

        public RefColumnConfig(ColumnConfig column, BaseColumnConfig config)
            : base(config)
        {
            if (column == null) throw new ArgumentNullException("column", "column is null.");

            Column = column;
        }

        #endregion

        #region props

        public ColumnConfig Column { get; internal set; }

        #endregion

        #region get

        public override Field GetField()
        {
            return Column.GetField();
        }

        public override BaseReportDefinition GetReport()
        {
            return Column.GetReport();
        }

        #endregion

        public override AggregationType AggregationType
        {
            // None defers to the referenced column; any other value overrides it.
            get =>
                base.AggregationType == AggregationType.None ? Column.AggregationType : base.AggregationType;
        }

        internal override FieldDeclaration GenerateDeclaration(RuntimeConfig config, SqlGenerator generator)
        {
            // A column in CTE "t3" with alias "f2" yields a declaration built by GetFieldName from
            // "t3" and "f2".
            return new FieldDeclaration(Column.Report.TableName.GetFieldName(Column.SqlField.Alias));
        }

        protected override string GenerateAlias(SqlGenerator generator)
        {
            if (generator == null) throw new ArgumentNullException("generator");

            BaseReportDefinition report = Column.Report;

            // A leading '#' is stripped from temp table names before the usage count is appended:
            // CTE "t3" with usage n gives "t3_fn".
            return (report.UseTempTable ? report.TableName.TrimStart('#') : report.TableName) +
                "_f" + generator.GetReportUsage(report);
        }

        #region init

        public override ColumnConfig GetDesignedConfig()
        {
            // Recurses through chains of references until it reaches a designed or non-reference
            // config.
            return Designed ? this : Column.GetDesignedConfig();
        }

        #endregion
    }
}
