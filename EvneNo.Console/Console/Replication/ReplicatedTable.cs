/*
 * Describes a replicated table by its raw name and primary key columns, and builds WHERE
 * conditions that match rows by key. LoadTables reflects over DbSchema's public fields to collect
 * plain tables, and drops an exclusion list and tables missing from the database. It then reads
 * each remaining table's primary key columns from sys.indexes, failing if a table has none.
 * UpdateSqlWhere turns one or more key value arrays, ordered like PrimaryKey, into an equality, an
 * IN set or an OR of AND groups.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EvneNo.Console.Data;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;

namespace EvneNo.Console.Replication
{
    internal class ReplicatedTable
    {
        public static List<ReplicatedTable> LoadTables(IDb db)
        {
            if (db == null)
            {
                throw new ArgumentNullException(nameof(db));
            }

            List<ReplicatedTable> defaultTables = new List<ReplicatedTable>();

            // Tables never replicated; their names are compared case-insensitively below.
            List<string> excludedTables = new List<DbTable>
            {
                DbSchema.Files,
                DbSchema.ExtraFilesData,
                DbSchema.Uploads,
                DbSchema.ReplicationSettings,
                DbSchema.ServiceTasks
            }.Select(t => t.RawTableName).ToList();

            Type tableType = typeof(DbTable);
            Type funcTableType = typeof(DbFuncTable);

            foreach (var field in typeof(DbSchema).GetFields())
            {
                // IsSubclassOf is strict, so fields typed exactly as DbTable are skipped, along
                // with function tables and types whose name ends in View.
                if (field.FieldType.IsSubclassOf(tableType) &&
                    !field.FieldType.IsSubclassOf(funcTableType) &&
                    !field.FieldType.Name.EndsWith("View"))
                {
                    string tableName = ((DbTable)field.GetValue(null)).RawTableName;

                    if (!excludedTables.Contains(tableName, StringComparer.CurrentCultureIgnoreCase))
                    {
                        defaultTables.Add(new ReplicatedTable(tableName));
                    }
                }
            }

            // Loops over a copy so tables can be removed inside the loop. A table absent from the
            // database is dropped; any other must have a primary key, or loading fails.
            foreach (ReplicatedTable table in defaultTables.ToList())
            {
                if (!SqlHelper.ObjectExists(db, table.RawName, DbObjectType.Table))
                {
                    defaultTables.Remove(table);
                }
                else
                {
                    // Matches the primary key index columns by OBJECT_NAME against the raw name,
                    // which is escaped because it sits inside an N'...' literal.
                    const string selectPrimaryKeyColumnsSqlTemplate =
@"SELECT COL_NAME(columns.OBJECT_ID, columns.column_id)
FROM sys.indexes AS indexes INNER JOIN 
sys.index_columns AS columns ON  indexes.OBJECT_ID = columns.OBJECT_ID
AND indexes.index_id = columns.index_id
WHERE indexes.is_primary_key = 1 
AND OBJECT_NAME(columns.OBJECT_ID) = N'{0}'";

                    string selectPrimaryKeyColumnsSql = string.Format(
                        selectPrimaryKeyColumnsSqlTemplate, StringProcessors.EscapeForSql(table.RawName));

                    using (DataRowReader reader = db.CreateReader(new SqlSimpleClause(
                        selectPrimaryKeyColumnsSql), CommandBehavior.Default))
                    {
                        while (reader.Read())
                        {
                            // Names are stored in SqlHelper.GetSafeName form, the same form the
                            // Name property uses.
                            table.PrimaryKey.Add(SqlHelper.GetSafeName(reader.GetString(0)));
                        }
                    }

                    if (table.PrimaryKey.Count == 0)
                    {
                        throw new ApplicationException(string.Format("The table {0} doesn't have any primary key columns.", table.RawName));
                    }
                }
            }

            return defaultTables;
        }

        public ReplicatedTable(string rawName)
        {
            if (string.IsNullOrEmpty(rawName))
            {
                throw new ArgumentException("name cannot be null or empty.", nameof(rawName));
            }

            RawName = rawName;
            PrimaryKey = new List<string>();
        }

        public string RawName { get; }

        public string Name => SqlHelper.GetSafeName(RawName);

        public List<string> PrimaryKey { get; }

        public string ConflictTable { get; set; }

        public void UpdateSqlWhere(SqlClauseWithWhere clause, object[] key)
        {
            UpdateSqlWhere(clause, new List<object[]> { key });
        }

        /// <summary>
        /// Adds conditions to the clause's Where matching the rows with the given keys, each
        /// listing values in PrimaryKey order. Null or empty keys leave the clause unchanged; every
        /// key must have the same nonzero length, equal to the PrimaryKey count.
        /// </summary>
        public void UpdateSqlWhere(SqlClauseWithWhere clause, IList<object[]> keys)
        {
            if (clause == null)
            {
                throw new ArgumentNullException(nameof(clause));
            }

            if (keys == null || keys.Count == 0)
            {
                return;
            }

            int keyLength = keys[0].Length;

            if (keyLength == 0)
            {
                throw new ApplicationException(string.Format("The key length cannot be zero (table: {0}).", RawName));
            }

            if (keyLength != PrimaryKey.Count)
            {
                throw new ApplicationException(string.Format("The key length is invalid ({0}) for the {1} table.", keyLength, RawName));
            }

            for (int i = 1; i < keys.Count; i++)
            {
                if (keys[i].Length != keyLength)
                {
                    throw new ApplicationException(string.Format("All key lengths must be equal (table: {0}).", RawName));
                }
            }

            SqlConditions whereConditions = clause.Where;

            // With one key column, one key gives column = value and several give column IN
            // (values); the first key's value mode serves them all.
            if (keyLength == 1)
            {
                object keyValue = keys[0][0];
                ValueMode valueMode = SqlHelper.GetValueMode(keyValue);
                string columnName = PrimaryKey[0];

                if (keys.Count == 1)
                {
                    whereConditions.Add(columnName, SqlComparisonOperator.Equal, valueMode, keyValue);
                }
                else
                {
                    whereConditions.Add(columnName, SqlComparisonOperator.InSet, valueMode, keys.Select(k => k[0]).ToList());
                }

                return;
            }

            // For composite keys, one OR group holds an AND group per key; for example, PrimaryKey
            // [A, B] with keys [1, x] and [2, y] gives (A = 1 AND B = x) OR (A = 2 AND B = y).
            SqlConditions orConditions = new SqlConditions(SqlLogicalOperator.Or, false);
            whereConditions.Add(orConditions);

            // Value modes per column come from the first key only and are reused for every key.
            ValueMode[] valueModes = new ValueMode[keyLength];
            for (int i = 0; i < keyLength; i++)
            {
                valueModes[i] = SqlHelper.GetValueMode(keys[0][i]);
            }

            foreach (object[] key in keys)
            {
                SqlConditions andConditions = new SqlConditions(false);

                for (int i = 0; i < keyLength; i++)
                {
                    andConditions.Add(PrimaryKey[i], SqlComparisonOperator.Equal, valueModes[i], key[i]);
                }

                orConditions.Add(andConditions);
            }
        }
    }
}
