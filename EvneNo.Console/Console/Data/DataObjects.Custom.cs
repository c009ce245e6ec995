/*
 * Keeps an in-memory lookup from name to integer id for one table: it is loaded in full when
 * constructed and grows as new names are requested. The constructor reads every Id and Name row
 * through the given database into a dictionary that ignores case under current-culture rules.
 * GetId checks that dictionary first and, when asked, inserts a missing name and caches the id the
 * insert returns. The indexer always inserts.
 */
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;
using System;
using System.Collections.Generic;
using System.Data;

namespace EvneNo.Console.Data
{

    public class NameToIdMap
    {



        #region Constructor

        public NameToIdMap(DbTableWithNameAndId table, IDb db)
        {
            if (table == null)
            {
                throw new ArgumentNullException("table");
            }
            if (db == null)
            {
                throw new ArgumentNullException("db");
            }

            this.Table = table;
            this.db = db;

            // Build map.
            this.Map = new Dictionary<string, int>(StringComparer.CurrentCultureIgnoreCase);

            // Build query.
            SqlSelect select = new SqlSelect(table);
            select.Fields.Add(new SqlSelectField(table.Id));
            select.Fields.Add(new SqlSelectField(table.Name));

            // Add values to map.
            using (DataRowReader reader = db.CreateReader(select, CommandBehavior.Default))
            {
                while (reader.Read())
                {
                    string name = reader.GetString(1);
                    // Because of the case-insensitive comparer, two rows whose names differ only
                    // by case also throw here, and construction fails with no map.
                    if (this.Map.ContainsKey(name))
                    {
                        throw new ApplicationException("The name has already been added to the collection.");
                    }
                    // Ordinal 0 is Id and ordinal 1 is Name, matching the order the fields were
                    // added to the select.
                    this.Map[name] = reader.GetInt(0);
                }
            }
        }

        #endregion

        #region Public Properties

        public DbTableWithNameAndId Table { get; private set; }
        public Dictionary<string, int> Map { get; private set; }

        #endregion

        #region Private Fields

        private readonly IDb db;

        #endregion

        #region Public Methods

        public int? GetId(string name, bool insertIfMissing)
        {
            int id;
            // A null name makes TryGetValue throw ArgumentNullException rather than return null.
            if (!this.Map.TryGetValue(name, out id))
            {
                if (insertIfMissing)
                {
                    SqlInsert insert = new SqlInsert(this.Table, true);
                    insert.Fields.Add(new SqlInsertField(this.Table.Name, name));
                    // The id stored is the integer scalar the insert returns; caching it means a
                    // second request for the same name skips the database.
                    id = this.db.ExecuteIntScalar(insert);
                    this.Map[name] = id;
                }
                else
                {
                    return null;
                }
            }
            return id;
        }

        #endregion

        #region Public Indexers

        public int this[string name]
        {
            get
            {
                // Insertion is forced, so GetId never takes its null branch here; reading an
                // unknown name adds a row to the table as a side effect.
                return this.GetId(name, true).Value;
            }
        }

        #endregion

    }

}
