// Stands in for the stored procedures of the library's SQL Server database: each is C# over the
// stand-in's tables, registered under its DbSchema name, taking its arguments by position.
using System;
using System.Collections.Generic;
using System.IO;
using EvneNo.Console.Data;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;

namespace SqlServer
{
    static class Procedures
    {
        public static void Register(IDictionary<string, StoredProcedure> procedures)
        {
            procedures[DbSchema.SpDataInitializeFile] = InitializeFile;
        }

        /// <summary>
        /// Data_InitializeFile(id, fileMode): readies the Files row for the mode. False when the mode
        /// cannot go on: CreateNew of an existing file, or Open, Append, Truncate of a missing one.
        /// </summary>
        static object InitializeFile(IDb db, object[] args)
        {
            var id = (Guid)args[0];
            var mode = (FileMode)Convert.ToInt32(args[1]);
            var count = new SqlSelect(DbSchema.Files);
            count.Fields.Add(new SqlAggregateField("*", SqlAggregationType.Count));
            count.Where.Add(DbSchema.Files.Id, SqlComparisonOperator.Equal, id);
            var exists = db.ExecuteIntScalar(count) > 0;

            if (mode == FileMode.CreateNew && exists || (mode == FileMode.Open || mode == FileMode.Append || mode == FileMode.Truncate) && !exists)
            {
                return false;
            }
            if (!exists)
            {
                var insert = new SqlInsert(DbSchema.Files);
                insert.AddField(DbSchema.Files.Id, id);
                insert.AddField(DbSchema.Files.Data, new byte[0]);
                db.ExecuteNonQuery(insert);
            }
            else if (mode == FileMode.Create || mode == FileMode.Truncate)
            {
                var update = new SqlUpdate(DbSchema.Files);
                update.AddField(DbSchema.Files.Data, new byte[0]);
                update.Where.Add(DbSchema.Files.Id, SqlComparisonOperator.Equal, id);
                db.ExecuteNonQuery(update);
            }
            return true;
        }
    }
}
