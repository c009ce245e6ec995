/*
 * Report definition stored as XML through a data contract: row limit, links between columns of
 * different reports, per-report join types, columns, filter and permissions. DeserializeFromXml
 * reads the XML, discards Properties and Permissions, then runs Initialize, which fills missing
 * members and decrypts the filter when the Encrypted flag is set. SerializeToXml stamps the
 * current version, hides Properties and Permissions, encrypts the filter for writing and then puts
 * the plain string values back. GetUsedReports and GetUsedReportsAsXml list the other reports this
 * one references, with the column ids used from each.
 */
using EvneNo.Console.Reports.Design;
using EvneNo.Console.Reports.Entities;
using EvneNo.Console.Reports.Filtering;
using EvneNo.Console.Reports.Serialization;
using EvneNo.Console.Security;
using EvneNo.Client.Common;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;
using EvneNo.Serialization;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace EvneNo.Console.Reports.Serialization
{
    [DataContract(Name = "Report", Namespace = "http://www.vendor.example")]
    public class StoredReport
    {
        public StoredReport()
        {
            CreateDefaults();
        }

        /// <summary>
        /// Only null members are assigned, so values already present are kept; Permissions gets no
        /// default and may stay null.
        /// </summary>
        protected void CreateDefaults()
        {
            if (Properties == null)
                Properties = new ReportProperties();
            if (Links == null)
                Links = new List<ColumnsLink>();
            if (Joins == null)
                Joins = new Dictionary<Guid, SqlJoinType>();
            if (Columns == null)
                Columns = new List<StoredColumnConfig>();
            if (Filter == null)
                Filter = new FilterItemValueGroup();
        }

        [DataMember]
        public uint Top { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public ReportProperties Properties { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public List<ColumnsLink> Links { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public FilterItemValueGroup Filter { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public Dictionary<Guid, SqlJoinType> Joins { get; set; }

        [DataMember]
        public List<StoredColumnConfig> Columns { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public List<RoleUidPermissionItem> Permissions { get; set; }

        /// <summary>
        /// Set only by SerializeToXml; XML without this element reads back as 0, which the wrapper
        /// uses to restrict the filter.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public long Version { get; private set; }

        [SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", MessageId = "flags")]
        public static T DeserializeFromXml<T>(string data, ReportFlags flags)
            where T : StoredReport
        {
            T report = new XmlDataContractSerializer<T>().Read(data);

            if (report != null)
            {
                // Whatever the XML held for these is dropped; Initialize then recreates Properties
                // empty, while Permissions stays null.
                report.Properties = null;
                report.Permissions = null;

                report.Initialize(flags);
            }

            return report;
        }

        [SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", MessageId = "flags")]
        protected virtual void Initialize(ReportFlags flags)
        {
            // DataContractSerializer does not run constructors, and members skipped by
            // EmitDefaultValue come back null, so the defaults must be filled again here.
            CreateDefaults();

            if (flags.HasFlag(ReportFlags.Encrypted))
            {
                Decrypt();
            }
        }

        public void Decrypt(string password = null)
        {
            // Only null is replaced by the database password; an empty string is passed on as is.
            if (password == null)
                password = DbHelper.DatabasePassword;

            // Assumes Filter is set; CreateDefaults ensures this for new and deserialized reports,
            // but a caller may still assign null.
            Filter.Decrypt(password);
        }

        /// <summary>
        /// The filter MUST be decrypted first.
        /// </summary>
        public string SerializeToXml(string password = null)
        {
            if (password == null)
                password = DbHelper.DatabasePassword;

            // Stamped before the try, so the new version remains even if writing fails.
            Version = VersionHelper.ToLong(VersionHelper.GetCurrentVersion(true));

            // NOTE: The DataContractAttribute is very limiting when it comes to configure the XML correctly.
            // Temporarily hide these fields to avoid serializing them.
            List<RoleUidPermissionItem> oldPermissions = Permissions;
            // Both hidden members are restored in the finally block, so they come back on
            // exceptions too.
            Permissions = null;

            var oldProperties = Properties;
            Properties = null;

            try
            {
                foreach (var col in Columns)
                {
                    // Reset on every column and left false after the call returns.
                    col.IsUsed = false;
                }

                Dictionary<FilterItemValue, string> originalValues = null;

                if (Filter != null)
                {
                    // Every string value is captured, keyed by its item, before Encrypt replaces
                    // it, so the in-memory report can be returned to plain text after writing.
                    originalValues = new Dictionary<FilterItemValue, string>();

                    Filter.Process(group =>
                    {
                        foreach (var item in group.Values.OfType<FilterItemValue>())
                        {
                            var value = item.Value as string;

                            if (value != null)
                                originalValues[item] = value;
                        }

                        return true;
                    });

                    // Encrypt the filter
                    Filter.Encrypt(password);
                }

                // Written while the filter values are encrypted and Properties and Permissions are
                // null.
                string data = new XmlDataContractSerializer<StoredReport>().Write(this);

                if (!originalValues.IsEmpty())
                {
                    foreach (var kvp in originalValues)
                        kvp.Key.Value = kvp.Value;
                }

                return data;
            }
            finally
            {
                Permissions = oldPermissions;
                Properties = oldProperties;
            }
        }

        public string GetUsedReportsAsXml()
        {
            // Example: one joined report with no columns gives "<list><report
            // id="…"></report></list>"; with no used reports at all the result is null, not an
            // empty list.
            var usedReports = GetUsedReports();

            if (usedReports.IsEmpty())
                return null;

            var sb = new StringBuilder();

            sb.Append("<list>");

            foreach (var p in usedReports)
            {
                sb.AppendFormat("<report id=\"{0}\">", p.Key);

                if (!p.Value.IsEmpty())
                {
                    foreach (var col in p.Value)
                    {
                        sb.AppendFormat("<column id=\"{0}\"/>", col);
                    }
                }

                sb.Append("</report>");
            }

            sb.Append("</list>");

            // The whole string is lowercased, tag names included; the ids are Guids, so no
            // escaping is needed.
            return sb.ToString().ToLower();
        }

        /// <summary>
        /// Keys are referenced report ids, and the values are the column ids used from each. A
        /// column used by two links appears twice in its list.
        /// </summary>
        public Dictionary<Guid, List<Guid>> GetUsedReports()
        {
            var ret = new Dictionary<Guid, List<Guid>>();

            Action<Guid, Guid> addColumn = (reportId, columnId) =>
            {
                List<Guid> columns;

                if (!ret.TryGetValue(reportId, out columns))
                {
                    columns = new List<Guid>();
                    ret[reportId] = columns;
                }

                columns.Add(columnId);
            };

            if (Joins != null)
            {
                foreach (var join in Joins)
                {
                    // Join entries are created first with empty lists, so a report that is only
                    // joined still appears; later additions append to the same list.
                    ret[join.Key] = new List<Guid>();
                }
            }

            // Find the columns used in joins

            Links?.ForEach(l =>
            {
                // A null ReportId refers to this report itself, so that link end is skipped.
                if (l.From.ReportId != null)
                    addColumn(l.From.ReportId.Value, l.From.ColumnId);
                if (l.To.ReportId != null)
                    addColumn(l.To.ReportId.Value, l.To.ColumnId);
            });

            // Find the columns used in custom columns
            foreach (var c in Columns
                .Where(c => c.Reference != null && c.Reference.IsCustom))
            {
                // new Guid throws when Entity or Field is null or not a Guid string.
                addColumn(new Guid(c.Reference.Entity), new Guid(c.Reference.Field));
            }

            return ret;
        }

        /// <summary>
        /// Checks if the columns in both reports are the same.
        /// </summary>
        public bool AreColumnsTheSame(StoredReport report, ColumnConfigComparisonOptions options = ColumnConfigComparisonOptions.None)
        {
            if (report == null)
                throw new ArgumentNullException(nameof(report));

            // Compares by position, so order matters: [A,B] and [B,A] differ unless AreTheSame
            // matches across the swapped pairs.
            return Columns.Count == report.Columns.Count &&
                !Columns.Where((t, i) => !t.AreTheSame(report.Columns[i], options)).Any();
        }
    }

    [DataContract(Namespace = "http://www.vendor.example")]
    public class ColumnReference : IEquatable<ColumnReference>
    {
        [DataMember]
        public string Entity { get; set; }

        [DataMember]
        public string Field { get; set; }

        [DataMember]
        public bool IsCustom { get; set; }

        public bool Equals(ColumnReference other)
        {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;

            // Plain string == is ordinal and case-sensitive, so Entity strings differing only in
            // case are unequal here.
            return Entity == other.Entity && Field == other.Field && IsCustom == other.IsCustom;
        }
    }

    [DataContract(Namespace = "http://www.vendor.example")]
    public class LinkedColumn
    {
        /// <summary>
        /// Null means the column belongs to the report holding the link; the wrapper resolves it to
        /// itself.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public Guid? ReportId { get; set; }

        [DataMember]
        public Guid ColumnId { get; set; }
    }

    [DataContract(Namespace = "http://www.vendor.example")]
    public class ReportProperties
    {
        [DataMember]
        public string Title { get; set; }

        [DataMember]
        [SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", MessageId = "Flags")]
        public ReportFlags Flags { get; set; }

        [DataMember]
        [SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", MessageId = "Flags")]
        public ReportTuneFlags TuneFlags { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string DesignNotes { get; set; }
    }
}
