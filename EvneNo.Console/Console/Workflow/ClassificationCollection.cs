/*
 * Loads workflow classifications from the database in priority order, optionally led by an entry
 * for "no classification". It then resolves classification names by id. The overlay shape of every
 * loaded item comes from the current global workflow settings, not from its row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EvneNo.Console.Config;
using EvneNo.Console.Data;
using EvneNo.Data.SqlBuilder;
using EvneNo.Data;

namespace EvneNo.Console.Workflow
{
    public class ClassificationCollection : List<Classification>
    {
        public static ClassificationCollection Load(IDb db, bool addNoneClassification = false)
        {
            if (db == null)
                throw new ArgumentNullException("db");
            var sql = new SqlSelect(DbSchema.Classifications);
            sql.AddField(DbSchema.Classifications.Id);
            sql.AddField(DbSchema.Classifications.Name);
            sql.AddField(DbSchema.Classifications.Color);
            sql.Order.Add(new FieldOrder(DbSchema.Classifications.Priority));

            var classifications = new ClassificationCollection();
            // The optional entry is added before reading, so it precedes all priority-ordered
            // rows.
            if (addNoneClassification)
                classifications.Add(new Classification(Classification.NoneClassification.Id, "No classification assigned"));

            using (var reader = db.CreateReader(sql))
            {
                // Fields are read by position in AddField order: id, name, then color.
                while (reader.Read())
                    classifications.Add(new Classification(reader.GetGuid(0), reader.GetString(1)) { ColorValue = reader.GetInt(2), OverlayShape = (OverlayShapeType)GlobalSettings.Current.Workflow.ClassificationOverlayShape });
            }
            return classifications;
        }

        /// <summary>
        /// Linear search that returns the first match. An unknown id yields an empty string rather
        /// than null.
        /// </summary>
        public string GetNameForId(Guid id)
        {
            var c = this.FirstOrDefault(cl => cl.Id == id);
            if (c == null)
                return string.Empty;

            return c.Name;
        }
    }
}
