/*
 * Loads the reports metadata definition and builds ReportDefinition trees from stored report rows.
 * LoadDefinition deserializes the configured definition XML, falls back to the embedded resource,
 * and initializes the result. The Engine then keeps that definition for field and filter lookups.
 * LoadReport reads the requested report and its linked reports through LoadLinkedReports, inside a
 * transaction that it owns only if none was already open. It then orders the reports so each comes
 * after the reports it uses, and has each one generate its definition against a shared id map.
 * Reset replaces CurrentConfig with the config of the given report.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;

using EvneNo.Console.Config;
using EvneNo.Console.Properties;
using EvneNo.Console.Reports.Design;
using EvneNo.Console.Reports.Entities;
using EvneNo.Console.Reports.Serialization;
using EvneNo.Data;
using EvneNo.Serialization;

namespace EvneNo.Console.Reports
{
    /// <summary>
    /// Wraps one Definition. ReportsHelper.CreateEngine builds instances from the cached
    /// definition; the parameterless constructor builds them from a fresh LoadDefinition call.
    /// </summary>
    [XmlType(TypeName = "Definition")]
    public sealed class Engine
    {
        /// <summary>
        /// Throws ArgumentNullException through the other constructor when neither the configured
        /// nor the embedded definition deserializes, because LoadDefinition then returns null.
        /// </summary>
        public Engine()
            : this(LoadDefinition())
        {
        }

        public static Definition LoadDefinition()
        {
            Definition definition = Serializer.Deserialize<Definition>(GlobalSettings.Current.Reports.Definition.Value);

            // A null result from the configured value triggers the fallback to the embedded
            // Entities resource.
            if (definition == null)
                definition = Serializer.Deserialize<Definition>(Resources.Entities);

            // Null is returned only when both sources fail, and Initialize runs only on a
            // definition that was deserialized.
            if (definition == null)
                return null;

            definition.Initialize();

            return definition;
        }

        public Engine(Definition definition)
        {
            if (definition == null)
                throw new ArgumentNullException("definition");

            Definition = definition;
        }

        #region Essential members

        public Definition Definition { get; }

        internal RuntimeConfig CurrentConfig { get; private set; }

        #endregion

        #region Reset

        internal void Reset(ReportDefinition currentReport)
        {
            // A null report clears the config rather than throwing.
            CurrentConfig = currentReport?.Config;
        }

        #endregion

        #region Report loading/deserialization

        /// <summary>
        /// Holds one row's values so that XML deserialization runs only after the reader has been
        /// disposed.
        /// </summary>
        private class ReportData
        {
            public ReportData(Guid id, string definition, string folders)
            {
                Id = id;
                Definition = definition;
                Folders = folders;
                Properties = new ReportProperties();
            }

            public Guid Id { get; }

            public string Definition { get; }

            public ReportProperties Properties { get; }

            public string Folders { get; }
        }

        /// <summary>
        /// Reads one row per report returned by the stored procedure for the id, which covers the
        /// requested report and those it links to. It then deserializes each XML definition into a
        /// StoredReportWrapper and skips rows whose result is null. Column layout: 0 id, 1 title, 2
        /// definition XML, 3 flags, 4 owner id; when getAllData is true, also 5 folders XML, 6
        /// description and 7 design notes. ownerId stays null if no row carries the requested id.
        /// </summary>
        public static List<StoredReportWrapper> LoadLinkedReports(IDb db, Guid id, bool getAllData, out Guid? ownerId)
        {
            if (db == null)
                throw new ArgumentNullException("db");

            var reportsData = new List<ReportData>();
            ownerId = null;

            using (var reader = db.CreateReader("dbo.Reports_GetUsedReportsDefinitions", id, getAllData))
            {
                while (reader.Read())
                {
                    Guid reportId = reader.GetGuid(0);

                    var reportData = new ReportData(reportId, reader.GetString(2), getAllData ? reader.GetNString(5) : null)
                                     {
                                         Properties =
                                         {
                                             Title = reader.GetString(1),
                                             Flags = (ReportFlags)reader.GetInt(3)
                                         }
                                     };

                    reportsData.Add(reportData);

                    // Only the row of the requested report supplies the owner id.
                    if (reportId == id)
                        ownerId = reader.GetNGuid(4);

                    // Description and design notes are read only in full mode; folders were
                    // already left null when not in full mode.
                    if (!getAllData)
                        continue;

                    reportData.Properties.Description = reader.GetNString(6);
                    reportData.Properties.DesignNotes = reader.GetNString(7);
                }
            }

            var result = new List<StoredReportWrapper>();

            foreach (ReportData data in reportsData)
            {
                var report = StoredReport.DeserializeFromXml<StoredReportWrapper>(data.Definition, data.Properties.Flags);

                if (report == null)
                    continue;

                if (!data.Folders.IsNullOrEmpty())
                {
                    // Each child element's Title attribute becomes a folder name, and the list is
                    // then reversed, so children A, B, C give C, B, A.
                    report.Folders = XElement.Parse(data.Folders).Elements().Select(f => f.Attribute("Title").Value).ToList();
                    report.Folders.Reverse();
                }

                report.Id = data.Id;
                report.Properties = data.Properties;
                result.Add(report);
            }

            return result;
        }

        /// <summary>
        /// Loads a <see cref="ReportDefinition"/> from a Transact-SQL (T-SQL) statement and a list of statements used by a selected statement.
        /// <br/>Includes Linked Reports for all levels.
        /// </summary>
        /// <param name="db">The connection to a data source.</param>
        /// <param name="id">The id of the statement to load.</param>
        /// <param name="ownerId">Outputs the owner id from the database, if the <paramref name="id"/> was found.</param>
        /// <returns>The root <see cref="ReportDefinition"/> associated to the <paramref name="id"/> required.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="db"/> is a <c>null</c> reference.</exception>
        public ReportDefinition LoadReport(IDb db, Guid id, out Guid? ownerId)
        {
            if (db == null)
                throw new ArgumentNullException("db");

            bool startedTransaction;

            // Only a transaction opened here is committed or rolled back here; a transaction the
            // caller already opened is left for the caller to finish.
            if (db.Transaction == null)
            {
                db.BeginTransaction(IsolationLevel.ReadCommitted, false);
                startedTransaction = true;
            }
            else
            {
                startedTransaction = false;
            }

            List<StoredReportWrapper> reports;

            try
            {
                reports = LoadLinkedReports(db, id, false, out ownerId);
            }
            catch
            {
                if (startedTransaction)
                {
                    try
                    {
                        // A failure during rollback is swallowed so that the original exception is
                        // the one rethrown.
                        db.RollbackTransaction();
                    }
                    catch
                    {
                    }
                }

                throw;
            }

            if (startedTransaction)
                db.CommitTransaction(true);

            // Map of used reports by id.
            var reportsMap = new StoredReportsMap();

            // The map is filled before the ordering loop empties the reports list, so generation
            // can still look up any loaded report by id.
            reports.ForEach(r => reportsMap[r.Id] = r);
            var allReports = new List<StoredReportWrapper>();

            // Prepare definitions.
            while (reports.Count > 0)
            {
                // Each pass moves one report that uses none of the other remaining reports, so
                // dependencies land first in allReports. Example: A uses B and B uses nothing; B
                // is taken in the first pass and A in the second. A report listing itself is not
                // blocked, because its own index is excluded. If a pass finds no candidate, the
                // rest reference each other and the method throws.
                bool found = false;

                for (int i = 0; i < reports.Count; i++)
                {
                    StoredReportWrapper firstReport = reports[i];

                    if (firstReport.UsedReports.Count == 0 ||
                        !reports.Where((t, j) => i != j).Any(secondReport => firstReport.UsedReports.Contains(secondReport.Id)))
                    {
                        allReports.Add(firstReport);
                        reports.Remove(firstReport);
                        found = true;
                        break;
                    }
                }
                if (!found)
                    throw new ReportDesignException("A circular reference was found in reports' dependencies.");
            }

            // Prepare reports.
            allReports.ForEach(r => r.GenerateDefinition(this, reportsMap));

            StoredReportWrapper main = reportsMap[id];
            ReportDefinition result = main.Definition;

            // A report that generated no definition fails here instead of being returned as null.
            if (result == null)
                throw new ReportDesignException("The report could not be constructed.");

            // The temp-table setting comes only from the stored flags of the main report, not from
            // linked reports.
            result.UseTempTable = main.Properties.Flags.HasFlag(ReportFlags.UseTempTables);
            result.PropagateCustomAggregations();

            return result;
        }

        #endregion
        #region Definition items retrieval

        /// <summary>
        /// Retrieves a field of the definition by its unique name.
        /// </summary>
        /// <param name="name">The unique name of the field to retrieve.</param>
        /// <returns>The field retrieved or <c>null</c> when it was not found.  </returns>
        public Field FindField(string name)
        {
            return Definition.FindField(name);
        }

        /// <summary>
        /// Retrieves a filter of the definition by its unique name.
        /// </summary>
        /// <param name="name">The unique name of the filter to retrieve.</param>
        /// <returns>The filter retrieved or <c>null</c> when it was not found.  </returns>
        public Filter FindFilter(string name)
        {
            return Definition.FindFilter(name);
        }

        #endregion
    }
}
