// Stands in for the reports procedure of the library's SQL Server database:
// Reports_GetUsedReportsDefinitions over the Reports and ReportsFolders tables.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using EvneNo.Console.Data;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;

namespace SqlServer
{
    static class ReportsProcedures
    {
        public static void Register(IDictionary<string, StoredProcedure> procedures)
        {
            procedures[DbSchema.SpReportsGetUsedReportsDefinitions] = UsedReportsDefinitions;
        }

        /// <summary>
        /// Reports_GetUsedReportsDefinitions(id, getAllData): the report and every report it uses, at all
        /// levels (the UsedReports list of each), as (Id, Title, Definition, Flags, OwnerId, Folders,
        /// Description, DesignNotes); the last three only with getAllData. Folders lists the report's
        /// folder and its parents, innermost first, as &lt;folders&gt;&lt;folder Title="..."/&gt;...&lt;/folders&gt;.
        /// </summary>
        static object UsedReportsDefinitions(IDb db, object[] args)
        {
            var allData = (bool)args[1];
            var t = DbSchema.Reports;
            var result = new DataTable();
            foreach (var name in new[] { "Id", "Title", "Definition", "Flags", "OwnerId", "Folders", "Description", "DesignNotes" })
                result.Columns.Add(name, name == "Id" || name == "OwnerId" ? typeof(Guid) : name == "Flags" ? typeof(int) : typeof(string));
            var pending = new Queue<Guid>(new[] { (Guid)args[0] });
            var seen = new HashSet<Guid>();
            while (pending.Count > 0)
            {
                var id = pending.Dequeue();
                if (!seen.Add(id))
                    continue;
                var select = new SqlSelect(t);
                foreach (var field in new[] { t.Title, t.Definition, t.Flags, t.OwnerId, t.FolderId, t.UsedReports, t.Description, t.DesignNotes })
                    select.Fields.Add(new SqlSelectField(field));
                select.Where.Add(t.Id, SqlComparisonOperator.Equal, id);
                using (var reader = db.CreateReader(select))
                {
                    if (!reader.Read())
                        continue;
                    var used = reader.GetNString(5);
                    if (used != null)
                        foreach (var report in XElement.Parse(used).Elements())
                            pending.Enqueue(new Guid(report.Attribute("id").Value));
                    result.Rows.Add(id, reader.GetString(0), reader.GetString(1), reader.GetInt(2), (object)reader.GetNGuid(3) ?? DBNull.Value,
                        allData ? Folders(db, reader.GetNGuid(4)) : null, allData ? reader.GetNString(6) : null, allData ? reader.GetNString(7) : null);
                }
            }
            return new DataRowReader(result.CreateDataReader());
        }

        static string Folders(IDb db, Guid? folderId)
        {
            var folders = new XElement("folders");
            var t = DbSchema.ReportsFolders;
            while (folderId != null)
            {
                var select = new SqlSelect(t);
                select.Fields.Add(new SqlSelectField(t.Title));
                select.Fields.Add(new SqlSelectField(t.FolderId));
                select.Where.Add(t.Id, SqlComparisonOperator.Equal, folderId.Value);
                using (var reader = db.CreateReader(select))
                {
                    if (!reader.Read())
                        break;
                    folders.Add(new XElement("folder", new XAttribute("Title", reader.GetString(0))));
                    folderId = reader.GetNGuid(1);
                }
            }
            return folders.ToString(SaveOptions.DisableFormatting);
        }
    }
}
