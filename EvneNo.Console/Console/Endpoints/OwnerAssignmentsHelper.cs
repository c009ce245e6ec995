using System;
using System.Collections.Generic;
using System.Linq;
using EvneNo.Console.Data;
using EvneNo.Console.Security;
using EvneNo.Data.SqlBuilder;

namespace EvneNo.Console.Endpoints
{
    /// <summary>
    /// The owner/assignee restriction of match locations: a user sees the locations whose file
    /// owner is the user, and those assigned to the user or to one of the user's roles.
    /// </summary>
    public static class OwnerAssignmentsHelper
    {
        /// <summary>The ids a location may be assigned to for the user: the user's own and its roles'.</summary>
        public static List<Guid> GetOwnerAssignmentGuids(Guid? userId)
        {
            var result = new List<Guid>();
            if (userId == null)
            {
                return result;
            }
            result.Add(userId.Value);
            using (var membership = new MembershipHelper())
            {
                result.AddRange(membership.GetUserRoles(userId).Select(r => r.Id));
            }
            return result;
        }

        /// <summary>The condition on a match location id field that keeps the user's owned or assigned locations.</summary>
        public static SqlConditions BuildSqlConditions(Guid? userId, string matchLocationIdField)
        {
            var userName = userId == null ? null : ServicesRegistry.SystemUsersService.GetUser(userId)?.Name;
            return BuildSqlConditions(userName, GetOwnerAssignmentGuids(userId), matchLocationIdField);
        }

        public static SqlConditions BuildSqlConditions(string userName, List<Guid> assignmentGuids, string matchLocationIdField)
        {
            var conditions = new SqlConditions(SqlLogicalOperator.Or);

            var owned = new SqlSelect(DbSchema.MatchLocationDetails);
            owned.AddField("*");
            owned.Where.Add(DbSchema.MatchLocationDetails.MatchLocationId, SqlComparisonOperator.Equal, ValueMode.Field, matchLocationIdField);
            owned.Where.Add(DbSchema.MatchLocationDetails.FileOwner, SqlComparisonOperator.Equal, userName);
            conditions.Add(owned.ToString(), SqlComparisonOperator.Exists);

            if (!assignmentGuids.IsEmpty())
            {
                var assigned = new SqlSelect(DbSchema.MatchLocationsAssignments);
                assigned.AddField("*");
                assigned.Where.Add(DbSchema.MatchLocationsAssignments.MatchLocationId, SqlComparisonOperator.Equal, ValueMode.Field, matchLocationIdField);
                assigned.Where.Add(DbSchema.MatchLocationsAssignments.ElementId, SqlComparisonOperator.In, assignmentGuids);
                conditions.Add(assigned.ToString(), SqlComparisonOperator.Exists);
            }
            return conditions;
        }
    }
}
