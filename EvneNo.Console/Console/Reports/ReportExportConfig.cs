/*
 * Holds export settings for one report: serialized id, user, masking, filter and paging
 * parameters, plus an in-memory report and runtime config. BeforeExport must run before
 * GenerateSqls. It loads the report when none was supplied, builds the runtime config from User
 * when needed, normalizes paging and column order, fills ColumnsConfig and applies the filter.
 * GenerateSqls then produces the count and select statements from the prepared report and config.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using EvneNo.Console.Config;
using EvneNo.Console.Export;
using EvneNo.Console.Reports.Design;
using EvneNo.Console.Reports.Entities;
using EvneNo.Console.Reports.Filtering;
using EvneNo.Console.Security;
using EvneNo.Data;

namespace EvneNo.Console.Reports
{
    [DataContract(Namespace = Core.Configuration.Namespace)]
    public class ReportExportConfig : ExportConfig
    {
        /// <summary>
        /// Neither field is a data member, so after deserialization both are null and BeforeExport
        /// rebuilds them from ReportId and User.
        /// </summary>
        private ReportDefinition report;
        private RuntimeConfig config;

        public ReportExportConfig()
        {
            FilterAvailabilities = FilterAvailabilities.RuntimeColumns;
        }

        /// <summary>
        /// Despite the optional default, config is required; report may stay null and is then
        /// loaded in BeforeExport.
        /// </summary>
        public ReportExportConfig(RuntimeConfig config = null, ReportDefinition report = null)
        {
            if (config == null)
                throw new ArgumentNullException("config");

            this.config = config;
            this.report = report;
            FilterAvailabilities = FilterAvailabilities.RuntimeColumns;
        }

        [DataMember]
        [DebugLog]
        public Guid ReportId { get; set; }

        [DataMember]
        [DebugLog]
        public UserInfo User { get; set; }

        [DataMember]
        [DebugLog]
        public bool Mask { get; set; }

        [DataMember]
        public FilterItemValueGroup Filter { get; set; }

        [DataMember]
        [DebugLog]
        public DataRequestParams RequestParams { get; set; }

        public FilterAvailabilities FilterAvailabilities { get; set; }

        public override void BeforeExport()
        {
            if (report == null)
            {
                Engine engine = ReportsHelper.CreateEngine();
                Guid? ownerId;

                using (var db = DbHelper.Create())
                    report = engine.LoadReport(db, ReportId, out ownerId);
            }

            if (config == null)
            {
                if (User == null)
                    throw new ApplicationException("The user config is not set.");

                config = new RuntimeConfig(DataDestination.Export, User);
            }

            // Mask and RequestParams overwrite whatever the supplied config held.
            // EnsureAliasGeneration then replaces a null RequestParams, so the following lines can
            // dereference it safely.
            config.AlwaysMaskData = Mask;
            config.RequestParams = RequestParams;
            config.EnsureAliasGeneration();

            if (config.RequestParams.Order == null)
                config.RequestParams.Order = new FieldOrderCollection();

            if (config.RequestParams.Groups == null)
                config.RequestParams.Groups = new FieldOrderCollection();

            ColumnsConfig.Clear();

            // The stored order is reset to the identity order when it is empty or longer than the
            // report's columns; with three columns it becomes 0, 1, 2. A shorter order is kept as
            // it is.
            if (ColumnsOrder.IsEmpty() || ColumnsOrder.Count > report.Columns.Count)
            {
                ColumnsOrder.Clear();

                for (var i = 0; i < report.Columns.Count; i++)
                    ColumnsOrder.Add(i);
            }

            PrepareColumns();

            if (!Filter.IsEmpty())
                report.SetFilter(Filter, FilterAvailabilities);
        }

        /// <summary>
        /// Hidden columns are skipped, so ColumnsConfig holds only visible columns, in report
        /// order. The field's own processor runs before the format processor.
        /// </summary>
        private void PrepareColumns()
        {
            foreach (var column in report.Columns)
            {
                ColumnConfig designedColumn = column.GetDesignedConfig();

                if (designedColumn.Hidden)
                    continue;

                var field = designedColumn.GetField();
                var processors = new List<IFieldDataProcessor>();
                IFieldDataProcessor fieldProcessor = field.Processor?.CreateDataProcessor();

                if (fieldProcessor != null)
                    processors.Add(fieldProcessor);

                if (!designedColumn.Format.IsNullOrEmpty())
                    processors.Add(new FieldFormatter(designedColumn.Format));

                ColumnsConfig.Add(new ExportColumnConfig
                                  {
                                      Title = designedColumn.Label,
                                      Width = field.Width,
                                      Alignment = field.Align,
                                      Processors = processors
                                  });
            }
        }

        public override Pair<string, string> GenerateSqls()
        {
            // When CalculateTotal is set, the count statement is placed before the select. The
            // pair holds the count first and the select second.
            SqlReportsStatements sql = report.GenerateSql(config, CalculateTotal ? CountSqlPlacement.Prepend : CountSqlPlacement.None, true);

            return new Pair<string, string>(sql.Count.ToString(), sql.Select.ToString());
        }

        public override void Encrypt(string password)
        {
            // Encryption and decryption apply only to the filter values.
            Filter.Encrypt(password);
        }

        public override void Decrypt(string password)
        {
            Filter.Decrypt(password);
        }
    }
}
