/*
 * Builds a CTE that selects a single Date column from a series database function. The function is
 * chosen by the time-series granularity of the column and is bounded by min and max date
 * variables. Generate first emits a DECLARE/SET statement placed at the start of the batch, which
 * computes those bounds from SearchDetails or from the original report's FROM and joins. It then
 * installs the series select, applies the filter and converts the select to a CTE. The variable
 * names and CTE alias take counters from the engine's current config. Generation is refused
 * without a parent report.
 */
using System;
using EvneNo.Console.Data;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;
using System.Diagnostics.CodeAnalysis;
using EvneNo.Console.Reports.Entities;

namespace EvneNo.Console.Reports.Design
{
    internal class DateSeriesReportDefinition : BaseReportDefinition
    {
        #region params

        private const string MinDateParam = "@SeriesMinDate";
        private const string MaxDateParam = "@SeriesMaxDate";

        #endregion

        #region funcs

        /// <summary>
        /// Maps a granularity to the function used to wrap dates; FieldColumnConfig uses it too.
        /// Month gives "dbo.func_GetFirstDayOfMonth", so a wrapper becomes
        /// dbo.func_GetFirstDayOfMonth({0}). Any other value gives an empty string.
        /// </summary>
        public static string GetDateFunction(TimeSeriesType seriesType)
        {
            switch (seriesType)
            {
                case TimeSeriesType.Day:
                    return "dbo.func_GetDay";
                case TimeSeriesType.Week:
                    return "dbo.func_GetFirstDayOfWeek";
                case TimeSeriesType.Month:
                    return "dbo.func_GetFirstDayOfMonth";
                case TimeSeriesType.Year:
                    return "dbo.func_GetFirstDayOfYear";
            }

            return string.Empty;
        }

        #endregion

        #region fields

        /// <summary>
        /// Serves both as the Field definition of the single column and as the column selected from
        /// the series function.
        /// </summary>
        private const string SeriesDateField = "Date";

        private readonly ReportDefinition originalReport;
        private readonly SimpleColumnConfig column;

        #endregion

        #region init

        public DateSeriesReportDefinition(Engine engine, ReportDefinition originalReport)
            : base(engine)
        {
            this.originalReport = originalReport;

            column = new SimpleColumnConfig(new Field { Type = ColumnType.Date, Definition = SeriesDateField });
            AddColumn(column);
            FilterPolicy = FilterPolicy.Reject;
        }

        #endregion

        #region sql

        internal override GenerationResult Generate(ReportDefinition parentReport)
        {
            if (parentReport == null)
                throw new ApplicationException("The series CTE should not be generated as a standalone report.");

            // The granularity comes from the aggregate of the column's design config; any type
            // outside the four cases throws below.
            var config = column.DesignConfig;

            var seriesType = config.Aggregate.GetAsTimeSeries();

            string funcName;
            switch (seriesType)
            {
                case TimeSeriesType.Day:
                    funcName = "dbo.func_GetDaysSeries";
                    break;
                case TimeSeriesType.Week:
                    funcName = "dbo.func_GetWeeksSeries";
                    break;
                case TimeSeriesType.Month:
                    funcName = "dbo.func_GetMonthsSeries";
                    break;
                case TimeSeriesType.Year:
                    funcName = "dbo.func_GetYearsSeries";
                    break;
                default:
                    throw new ReportDesignException("Unrecognized Time Series option.");
            }

            // get min and max dates

            var orig = originalReport.MainSql;

            GenerationResult result = new GenerationResult();
            var dateFunction = GetDateFunction(seriesType);

            SqlSelect minDateQuery;
            // Aggregates SearchStart with Min or Max and wraps it in the date function. The
            // doubled braces leave {0} as the slot for the aggregate, and with UseLocalTimes the
            // local-time wrapper sits inside the call.
            Func<SqlAggregationType, SqlSelectField> createIntervalField = type =>
            {
                var field = new SqlAggregateField(DbSchema.SearchDetails.SearchStart, type);
                return Engine.CurrentConfig.UseLocalTimes ? new SqlSelectFieldRuntimeWrapper(field, $"{dateFunction}({SqlGenerator.GetLocalTimeWrapper()})") : new SqlSelectFieldRuntimeWrapper(field, $"{dateFunction}({{0}})");
            };

            // With linked reports or more than three joins, the lower bound comes straight from
            // SearchDetails. Otherwise it is the Min of the column's declaration over the original
            // FROM and joins, declared with a null generator.
            if (originalReport.ReportsLinks.Count > 0 || orig.Joins.Count > 3)
            {
                minDateQuery = new SqlSelect(DbSchema.SearchDetails);
                minDateQuery.Fields.Add(createIntervalField(SqlAggregationType.Min));
            }
            else
            {
                minDateQuery = new SqlSelect(orig.From);
                minDateQuery.Fields.Add(config.GenerateDeclaration(Engine.CurrentConfig, null).CreateField(new Aggregation(AggregationType.Min)));
                minDateQuery.Joins.AddRange(orig.Joins);
            }

            // The upper bound always comes from SearchDetails, whatever the branch above.
            SqlSelect maxDateQuery = new SqlSelect(DbSchema.SearchDetails);
            maxDateQuery.Fields.Add(createIntervalField(SqlAggregationType.Max));

            // Index 2 gives @SeriesMinDate2 and @SeriesMaxDate2.
            var index = Engine.CurrentConfig.GetNextSeriesRef();
            string minDateParam = MinDateParam + index;
            string maxDateParam = MaxDateParam + index;

            // In SQL Server datetime arithmetic, "+ 1" moves the upper bound one day past the
            // latest bucket start.
            string sqlDeclareDates =
                $@"DECLARE {minDateParam} datetime, {maxDateParam} datetime
SET {minDateParam} = ({minDateQuery})
SET {maxDateParam} = ({maxDateQuery}) + 1;";

            // Placement Begin puts the variables ahead of every statement that reads them.
            result.Add(new Statement<string>(sqlDeclareDates, StatementPlacement.Begin));

            // The select has no fields, so ChangeSql skips the count check; the Date field is
            // attached next.
            ChangeSql(new SqlSelect(string.Format("{0}({1},{2})", funcName, minDateParam, maxDateParam)));

            // The column has no field yet, so the setter replaces nothing and just records the new
            // field.
            column.SqlField = MainSql.AddField(SeriesDateField.GetSafeName());
            result.Add(new SqlSelectStatement(MainSql, StatementPlacement.AsProvided));

            // The filter applies before ConvertToCte, which then renames the field to f1 and
            // assigns the alias TableName returns.
            ApplyFilter();
            ConvertToCte();

            IsGenerated = true;

            return result;
        }

        #endregion
    }
}
