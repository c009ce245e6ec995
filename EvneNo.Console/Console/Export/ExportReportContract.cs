/*
 * Service task that carries an export configuration and its destinations. Its task type is chosen
 * from the kind of config: ExportReport for a ReportExportConfig, ExportSql otherwise. The Encrypt
 * and Decrypt overrides pass the password on to the config when there is one. Info builds a
 * readable summary when the base has none. Each constructor sets Version to 1, and
 * UpdateExportConfig uses Version to pick which filters a report config offers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using EvneNo.Console.Reports;
using EvneNo.Console.Reports.Entities;
using EvneNo.Console.ServiceTasks;

namespace EvneNo.Console.Export
{
    /// <summary>
    /// Known types let the serializer restore the concrete config and destination classes held in
    /// Config and Destinations.
    /// </summary>
    [DataContract(Name = "ExportReport", Namespace = "http://schemas.vendor.example")]
    [KnownType(typeof(ReportExportConfig))]
    [KnownType(typeof(SqlExportConfig))]
    [KnownType(typeof(FolderExportDestination))]
    [KnownType(typeof(MailExportDestination))]
    [KnownType(typeof(DiskStorageExportDestination))]
    public class ExportReportContract : ServiceTaskWithInfo
    {
        public ExportReportContract() : base(ServiceTaskTypes.ExportReport)
        {
            Initialize();
        }

        public ExportReportContract(bool exportReport, string info = null) : base(exportReport ? ServiceTaskTypes.ExportReport : ServiceTaskTypes.ExportSql, info)
        {
            Initialize();
        }

        /// <summary>
        /// The task type is picked from the config before the null check, so a null config still
        /// runs the chained constructor, gets type ExportSql, and then throws.
        /// </summary>
        public ExportReportContract(ExportConfig config, string info = null) : this(config is ReportExportConfig, info)
        {
            if (config == null)
            {
                throw new ArgumentNullException(nameof(config), "config is null.");
            }

            Config = config;
            Initialize();
        }

        void Initialize()
        {
            Version = 1;
        }

        public override bool HasDefinition => true;

        protected override void Encrypt(string password)
        {
            Config?.Encrypt(password);
        }

        protected override void Decrypt(string password)
        {
            Config?.Decrypt(password);
        }

        [DataMember]
        [DebugLog]
        public ExportConfig Config { get; private set; }

        [DataMember]
        [DebugLog]
        public List<IExportDestination> Destinations { get; set; }

        [DataMember]
        [DebugLog]
        public int Version { get; set; }

        public void UpdateExportConfig()
        {
            var config = Config as ReportExportConfig;
            if (config == null)
            {
                return;
            }

            // A Version below 1, such as 0, limits the report to location filters; 1 and above
            // allow all filters. Configs that are not report configs are left untouched.
            config.FilterAvailabilities = (Version < 1) ? FilterAvailabilities.LocationFilter : FilterAvailabilities.All;
        }

        public override string Info
        {
            get
            {
                // A non-empty Info from the base wins. Otherwise the summary is the title in
                // single quotes, a space, then the destinations' GetInfo texts joined with ", ",
                // for example 'Weekly' followed by two destination texts.
                if (!StringUtility.IsNullOrEmpty(base.Info))
                {
                    return base.Info;
                }

                var sb = new StringBuilder();
                if (!StringUtility.IsNullOrEmpty(Config.Title))
                {
                    sb.Append("'");
                    sb.Append(Config.Title);
                    sb.Append("'");
                }

                if (!Destinations.IsEmpty())
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(" ");
                    }
                    Destinations.Select(d => d.GetInfo()).Join(", ", sb);
                }

                return sb.ToString();
            }
        }
    }
}
