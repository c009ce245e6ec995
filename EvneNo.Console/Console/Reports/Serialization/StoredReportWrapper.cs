/*
 * Adds an id and folders to the stored report and turns it into a runtime ReportDefinition.
 * Initialize records the ids of referenced reports and creates an empty column map.
 * GenerateDefinition then builds columns, join types, links and the filter, resolving other
 * reports through a StoredReportsMap whose referenced entries must already have their own
 * definitions generated. ChangeReportId rewrites references to one report id in joins, links and
 * custom columns.
 */
using EvneNo.Console.Reports.Design;
using EvneNo.Console.Reports.Entities;
using EvneNo.Data.SqlBuilder;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace EvneNo.Console.Reports.Serialization
{
    /// <summary>
    /// This is a wrapper for the serialized report that is actually stored in the database.
    /// This wrapper also holds uncommon properties about the report which includes its ID
    /// and its location, virtual or real.
    /// </summary>
    [DataContract(Name = "Report", Namespace = "http://www.vendor.example")]
    public class StoredReportWrapper : StoredReport
    {
        [DataMember]
        public Guid Id { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public List<string> Folders { get; set; }

        /// <summary>
        /// Maps stored column ids to generated columns; filled by GenerateColumns and created only
        /// in Initialize, so it is null on an instance that was not deserialized.
        /// </summary>
        private Dictionary<Guid, ColumnConfig> columnsMap;

        /// <summary>
        /// Captured once at load; ChangeReportId does not update it.
        /// </summary>
        internal List<Guid> UsedReports { get; private set; }
        
        /// <summary>
        /// This will be null until it is generated via GenerateDefinition.
        /// </summary>
        internal ReportDefinition Definition { get; private set; }

        private ColumnConfig FindColumn(Guid columnId)
        {
            ColumnConfig col;

            if (!columnsMap.TryGetValue(columnId, out col))
                throw new ReportDesignException("The referenced column '{0}' was not found in the report '{1}'.", columnId, Properties.Title);
            
            return col;
        }

        protected override void Initialize(ReportFlags flags)
        {
            base.Initialize(flags);

            UsedReports = GetUsedReports().Select(p => p.Key).ToList();
            columnsMap = new Dictionary<Guid, ColumnConfig>();
        }

        internal void GenerateDefinition(Engine engine, StoredReportsMap reportsMap)
        {
            // Replaced on every call, so earlier definitions are discarded.
            Definition = new ReportDefinition(engine)
            {
                Top = Top
            };

            // Columns must exist before links are resolved, because findColumn looks them up in
            // columnsMap.
            GenerateColumns(engine, reportsMap);

            foreach (var pair in Joins)
            {
                // FindReport throws for an unknown id; a null Definition means the joined report
                // was not generated before this one.
                var report = reportsMap.FindReport(pair.Key).Definition;

                if (report == null)
                    throw new ApplicationException($"The '{pair.Key}' report hasn't been generated yet.");

                Definition.JoinTypes[report] = pair.Value;
            }

            Func<LinkedColumn, ColumnConfig> findColumn = link =>
            {
                // A null ReportId resolves to this report.
                var report = link.ReportId.HasValue ? reportsMap.FindReport(link.ReportId.Value) : this;

                return report.FindColumn(link.ColumnId);
            };

            var linkedReports = new List<Guid>();

            foreach (var link in Links)
            {
                Definition.ReportsLinks.Add(new ReportsLink(findColumn(link.From), findColumn(link.To)));

                // These linked reports are used to check that custom columns belong to one of these.

                if (link.From.ReportId != null)
                    linkedReports.Add(link.From.ReportId.Value);
                if (link.To.ReportId != null)
                    linkedReports.Add(link.To.ReportId.Value);
            }

            var main = Definition.DetermineMainReport(true);

            // Include the main report.

            linkedReports.Add(reportsMap.First(p => p.Value.Definition == main).Key);
            linkedReports = linkedReports.Distinct().ToList();

            // A custom column must come from a linked report or from the main report. Example:
            // with only a link to R1, a custom column from R2 throws unless R2 is the main report.
            foreach (var col in Columns)
            {
                if (!col.Reference.IsCustom)
                    continue;

                var entity = new Guid(col.Reference.Entity);

                if (linkedReports.Contains(entity))
                    continue;

                var report = reportsMap.FindReport(entity);

                if (report.Definition != main)
                    throw new ReportDesignException("A column from the report '{0}' has been selected, but no relationship to that report has been specified.  Create a relationship to the report '{0}'.", report.Properties.Title);
            }

            // This is a special case to handle older filters.  In the past we did not allow for
            // custom values or have comparison operators that compared 2 fields.  This means that
            // we can set some base restrictions.

            Definition.SetFilter(
                Filter,
                Version < 1 ? FilterAvailabilities.Server : FilterAvailabilities.Custom);
        }

        private void GenerateColumns(Engine engine, StoredReportsMap reportsMap)
        {
            foreach (var col in Columns)
            {
                ColumnConfig newCol;

                // For custom columns, Entity holds a report id and Field a column id in that
                // report, whose columnsMap must already be filled.
                if (col.Reference.IsCustom)
                {
                    var entity = new Guid(col.Reference.Entity);

                    newCol = new RefColumnConfig(
                        reportsMap.FindReport(entity).FindColumn(new Guid(col.Reference.Field)),
                        col);
                }
                else
                {
                    // For other columns, Entity and Field are names looked up in the engine's
                    // entity definitions.
                    newCol = new FieldColumnConfig(
                        engine.Definition.Entities.Find(col.Reference.Entity, true).Fields.Find(col.Reference.Field, true),
                        col);
                }

                // The stored id is kept so links and lookups by column id still resolve.
                newCol.Id = col.Id;

                Definition.AddColumn(newCol);

                newCol.Designed = true;
                // The indexer overwrites, so a duplicate column id keeps the last column.
                columnsMap[col.Id] = newCol;
            }
        }

        /// <summary>
        /// Returns true when any reference changed. Definition and UsedReports are left as they
        /// were.
        /// </summary>
        public bool ChangeReportId(Guid oldId, Guid newId)
        {
            var changed = false;

            if (!Joins.IsEmpty())
            {
                SqlJoinType jt;

                if (Joins.TryGetValue(oldId, out jt))
                {
                    Joins.Remove(oldId);
                    // If newId is already a key, its join type is overwritten with the one from
                    // oldId.
                    Joins[newId] = jt;
                    changed = true;
                }
            }

            if (!Links.IsEmpty())
            {
                foreach (var cl in Links)
                {
                    if (cl.From.ReportId == oldId)
                    {
                        cl.From.ReportId = newId;
                        changed = true;
                    }

                    if (cl.To.ReportId == oldId)
                    {
                        cl.To.ReportId = newId;
                        changed = true;
                    }
                }
            }

            if (!Columns.IsEmpty())
            {
                var reportIdStrLowered = oldId.ToString().ToLower();
                var newIdStr = newId.ToString();

                foreach (var col in Columns)
                {
                    var reference = col.Reference;

                    // Compared after lowercasing both sides, so any letter case in Entity matches;
                    // the new value is written in Guid's default format.
                    if (reference.IsCustom && reference.Entity != null && reference.Entity.ToLower() == reportIdStrLowered)
                    {
                        reference.Entity = newIdStr;
                        changed = true;
                    }
                }
            }

            return changed;
        }
    }
}
