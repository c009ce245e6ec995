// Stands in for the SQL Server database of the library: the SQLite file that the setting
// EvneNo.Database (DbHelper.DatabaseFile) names, its tables created from DbSchema, and the stored
// procedures that the library's jobs call, carried as C# under their DbSchema names; the views
// it reads are SQLite views (Schema).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Data.SQLite;
using System.Reflection;
using EvneNo.Console.Data;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;

namespace SqlServer
{
    public static class Server
    {
        /// <summary>
        /// Creates the database file when it is missing, with a table for each table of DbSchema and
        /// the views of Schema, and registers the procedures with the library.
        /// </summary>
        public static void Start()
        {
            using (var db = DbHelper.Create())
            {
                db.BeginTransaction(System.Data.IsolationLevel.Serializable);
                foreach (var statement in CreateTables())
                {
                    db.ExecuteNonQuery(new SqlSimpleClause(statement));
                }
                db.CommitTransaction();
            }
            Procedures.Register(DbHelper.Procedures);
            SettingsProcedures.Register(DbHelper.Procedures);
            SecurityProcedures.Register(DbHelper.Procedures);
            EndpointsProcedures.Register(DbHelper.Procedures);
            ServicesProcedures.Register(DbHelper.Procedures);
            SetupProcedures.Register(DbHelper.Procedures);
            ReportsProcedures.Register(DbHelper.Procedures);
            ResultsProcedures.Register(DbHelper.Procedures);
            WorkflowProcedures.Register(DbHelper.Procedures);
            ReplicationProcedures.Register(DbHelper.Procedures);
            EndpointsProcedures.RegisterPolicyLists(DbHelper.Procedures);
            PermissionsFunctions.Register(DbHelper.Procedures);
            SQLiteFunction.RegisterFunction(typeof(DataLength));
            SQLiteFunction.RegisterFunction(typeof(DecryptByPassphrase));
            foreach (var function in new[] { typeof(ConvIdentityType), typeof(ConvMatchActions), typeof(ConvWorkflowStatus), typeof(GetCustomTypeName), typeof(MaskMatch) })
            {
                SQLiteFunction.RegisterFunction(function);
            }
            foreach (var function in new[] { typeof(FormatAuditLogInformation), typeof(GetDay), typeof(GetFirstDayOfWeek), typeof(GetFirstDayOfMonth), typeof(GetFirstDayOfYear) })
            {
                SQLiteFunction.RegisterFunction(function);
            }
        }

        /// <summary>
        /// One CREATE TABLE per table name of DbSchema (but the views of Schema), with the columns its classes name. SQLite
        /// needs no column types. A table with an Id takes the Id it is given (a GUID), or its
        /// rowid (an identity) when none is given.
        /// </summary>
        static IEnumerable<string> CreateTables()
        {
            var tables = typeof(DbSchema).GetFields(BindingFlags.Public | BindingFlags.Static)
                .Select(f => f.GetValue(null)).OfType<DbTable>().Where(t => !(t is DbFuncTable) && !Schema.IsView(t.RawTableName))
                .GroupBy(t => t.RawTableName, StringComparer.OrdinalIgnoreCase);
            foreach (var table in tables)
            {
                var name = SqlHelper.GetSafeName(table.Key);
                var columns = table.SelectMany(t => t.Fields).Select(f => f.FieldName).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
                var hasId = table.Any(t => t is DbTableWithId);
                var definitions = columns.Select(c => SqlHelper.GetSafeName(c) + (hasId && c == "Id" ? " PRIMARY KEY" : string.Empty));
                yield return "CREATE TABLE IF NOT EXISTS " + name + " (" + string.Join(", ", definitions) + ")";
                if (hasId)
                {
                    yield return "CREATE TRIGGER IF NOT EXISTS " + SqlHelper.GetSafeName(table.Key + "_Identity") + " AFTER INSERT ON " + name
                        + " WHEN NEW.[Id] IS NULL BEGIN UPDATE " + name + " SET [Id] = NEW.rowid WHERE rowid = NEW.rowid; END";
                }
            }
            foreach (var statement in Schema.Statements())
            {
                yield return statement;
            }
        }
    }
}
