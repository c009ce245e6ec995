// Stands in for the procedures of the notifications' recipients: Console_ListNotificationAssociations (the users
// and roles an e-mail notification names, rows of NotificationAssociations: ElementId, Type, their name) and
// Data_GetRecipientsFromSecurityAssociations (the e-mail addresses of the users named, and of the members of the roles named).
using System;
using System.Collections.Generic;
using System.Linq;
using EvneNo;
using EvneNo.Console.Data;
using EvneNo.Console.Security;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;

namespace SqlServer
{
    /// <summary>
    /// Neither procedure runs a query: each returns a SqlSelect for its caller to run.
    /// ListNotificationAssociations left-joins users and roles on ElementId and picks the name by
    /// Type, and Recipients matches users by id or by role membership, keeping distinct non-null
    /// e-mails.
    /// </summary>
    static class WorkflowProcedures
    {
        public static void Register(IDictionary<string, StoredProcedure> procedures)
        {
            procedures[DbSchema.SpConsoleListNotificationAssociations] = (db, a) => ListNotificationAssociations(Convert.ToInt32(a[0]));
            procedures[DbSchema.SpDataGetRecipientsFromSecurityAssociations] = (db, a) => Recipients((IEnumerable<Pair<Guid, int>>)a[0]);
        }

        static ISqlClause ListNotificationAssociations(int notificationId)
        {
            var t = DbSchema.NotificationAssociations;
            var select = new SqlSelect(t);
            select.AddField(t.ElementId);
            select.AddField(t.Type);
            select.AddField("CASE " + t.Type + " WHEN " + (int)SecurityAssociationType.User + " THEN " + DbSchema.SystemUsers.Name + " ELSE " + DbSchema.Roles.Name + " END");
            select.Joins.Add(new SqlJoin(SqlJoinType.Left, DbSchema.SystemUsers, DbSchema.SystemUsers.Id, t.ElementId));
            select.Joins.Add(new SqlJoin(SqlJoinType.Left, DbSchema.Roles, DbSchema.Roles.Id, t.ElementId));
            select.Where.Add(t.NotificationId, SqlComparisonOperator.Equal, notificationId);
            return select;
        }

        static ISqlClause Recipients(IEnumerable<Pair<Guid, int>> associations)
        {
            Func<SecurityAssociationType, List<object>> ids = type => associations.Where(p => p.Second == (int)type).Select(p => (object)p.First.ToString()).ToList();
            var select = new SqlSelect(DbSchema.SystemUsers);
            select.AddField("DISTINCT " + DbSchema.SystemUsers.Email);
            select.Joins.Add(new SqlJoin(SqlJoinType.Left, DbSchema.SystemUsersInRoles, DbSchema.SystemUsersInRoles.UserId, DbSchema.SystemUsers.Id));
            var named = new SqlConditions(SqlLogicalOperator.Or);
            named.Add(DbSchema.SystemUsers.Id, SqlComparisonOperator.In, ValueMode.Parameter, ids(SecurityAssociationType.User));
            named.Add(DbSchema.SystemUsersInRoles.RoleId, SqlComparisonOperator.In, ValueMode.Parameter, ids(SecurityAssociationType.Role));
            select.Where.Add(named);
            select.Where.Add(DbSchema.SystemUsers.Email, SqlComparisonOperator.IsNotNull);
            return select;
        }
    }
}
