// Stands in for the procedures the database regeneration calls (DataSetup.Regenerate): the removal
// of code rights no permission names any more, and the two service jobs every console has (one row
// per type in ServiceTasks, created when missing).
using System;
using System.Collections.Generic;
using System.Linq;
using EvneNo.Console.Data;
using EvneNo.Console.Security;
using EvneNo.Console.ServiceTasks;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;

namespace SqlServer
{
    static class SetupProcedures
    {
        public static void Register(IDictionary<string, StoredProcedure> procedures)
        {
            procedures[DbSchema.SpSecRemoveUnusedPermissions] = (db, a) => RemoveUnusedPermissions(db, ((IEnumerable<Guid>)a[0]).ToList());
            procedures[DbSchema.SpConsoleEnsureEndpointsStateUpdateServiceTask] = (db, a) => EnsureServiceTask(db, ServiceTaskTypes.UpdatePolicyStates);
            // Called for its return value (0), not for the job's id.
            procedures[DbSchema.SpConsoleEnsureRunWorkflowRulesServiceJob] = (db, a) => { EnsureServiceTask(db, ServiceTaskTypes.RunWorkflowRules); return 0; };
        }

        static int RemoveUnusedPermissions(IDb db, List<Guid> ids)
        {
            var delete = new SqlDelete(DbSchema.RolesUidPermissions);
            delete.Where.Add(DbSchema.RolesUidPermissions.GetFieldName("Type"), SqlComparisonOperator.Equal, (int)PermissionType.Code);
            delete.Where.Add(DbSchema.RolesUidPermissions.GetFieldName("ElementId"), SqlComparisonOperator.NotIn, ValueMode.Parameter, ids.Select(i => (object)i.ToString()).ToList());
            return db.ExecuteNonQuery(delete);
        }

        /// <summary>The id of the job of the type, added (enabled, with no schedule) when there is none.</summary>
        static Guid EnsureServiceTask(IDb db, ServiceTaskTypes type)
        {
            var select = new SqlSelect(DbSchema.ServiceTasks);
            select.AddField(DbSchema.ServiceTasks.Id);
            select.Where.Add(DbSchema.ServiceTasks.Type, SqlComparisonOperator.Equal, (int)type);
            var id = db.ExecuteNStringScalar(select);
            if (id != null)
                return new Guid(id);
            var created = Guid.NewGuid();
            var insert = new SqlInsert(DbSchema.ServiceTasks);
            insert.AddField(DbSchema.ServiceTasks.Id, created.ToString());
            insert.AddField(DbSchema.ServiceTasks.Type, (int)type);
            insert.AddField(DbSchema.ServiceTasks.Enabled, true);
            insert.AddField(DbSchema.ServiceTasks.Flags, 0);
            insert.AddField(DbSchema.ServiceTasks.Timestamp, DateTime.UtcNow);
            db.ExecuteNonQuery(insert);
            return created;
        }
    }
}
