using System;
using System.Collections.Generic;
using System.Linq;
using EvneNo.Data;
using EvneNo.ClientSettings.Core;
using EvneNo.Console.Policies;
using EvneNo.Console.Services;
using EvneNo.Console.ServiceTasks;
using EvneNo.Scheduling;

namespace EvneNo.Console.Endpoints
{
    /// <summary>The client tasks and the endpoints-state service task (the part that needs the services' ServicesHelper).</summary>
    public static partial class EndpointsDataHandler
    {
        internal static void DataRegenerator(IDb db)
        {
            ExecuteNowEndpointsStateUpdateServiceTask(db);
        }

        /// <summary>
        /// Executes now endpoints state update service task.
        /// </summary>
        /// <param name="db">The database.</param>
        public static void ExecuteNowEndpointsStateUpdateServiceTask(IDb db)
        {
            IDb closeDb;
            using (ServicesHelper.CreateDbHelperIfNeeded(db, ServiceTaskTypes.UpdatePolicyStates, out closeDb))
            {
                Guid id = closeDb.ExecuteStoredProcedureScalar<Guid>("dbo.Console_EnsureEndpointsStateUpdateServiceTask");
                ServicesHelper.SetExecuteNow(closeDb, id);
            }
        }

        /// <summary>
        /// Requests the client task.
        /// </summary>
        /// <param name="db">The database.</param>
        /// <param name="type">The type.</param>
        /// <param name="state">The nodes state.</param>
        /// <param name="config">The configuration.</param>
        /// <param name="endBoundary">The end boundary.</param>
        /// <param name="policyLink">The policy link.</param>
        /// <param name="minClientVersion">the minimum client version required to execute the task</param>
        /// <param name="updatePolicy">Callback for policy update and that must be called before password vault task is requested.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="db"/> is null.</exception>
        /// <exception cref="InformationException">If the task scheduling was unsuccessful.</exception>
        public static void RequestClientTask(IDb db, TaskType type, NodesState state, TaskConfiguration config, DateTime? endBoundary, Guid? policyLink = null, Version minClientVersion = null, Action<Guid> updatePolicy = null)
        {
            AssertionException.IfArgumentNull(db, "db");
            AssertionException.IfArgumentNull(state, "state");

            if (!state.IsValid)
                throw new ApplicationException("The selected nodes could not be determined");

            ServicesHelper.VerifyClientTaskPermission(type);

            // Raises this session's deadlock priority so that scheduling is less likely to be
            // chosen as the deadlock victim.
            db.SetDeadlockPriority(1);

            int endpointId;
            bool isSingleEndpoint = state.NodesType == NodeType.Endpoint && state.Nodes.Count == 1;
            if (isSingleEndpoint)
            {
                // Permission filtering can leave no endpoint, in which case the request is
                // silently dropped.
                List<int> allowedEndpoints = GetEndpointsIdsFromNodesState(db, state, false);
                if (allowedEndpoints.Count == 0)
                    return;

                endpointId = allowedEndpoints[0];
                if (minClientVersion != null)
                {
                    SqlSelect versionSelect = new SqlSelect(DbSchema.Endpoints);
                    versionSelect.AddField(DbSchema.EndpointDetails.ClientVersion);
                    versionSelect.Joins.Add(new SqlJoin(DbSchema.EndpointDetails, DbSchema.Endpoints.RegisteredId, DbSchema.EndpointDetails.RegisteredId));
                    versionSelect.Where.Add(DbSchema.Endpoints.Id, SqlComparisonOperator.Equal, endpointId);
                    versionSelect.Where.Add(DbSchema.Endpoints.RegisteredId, SqlComparisonOperator.IsNotNull);
                    string clientVersion = db.ExecuteNStringScalar(versionSelect);
                    // A single endpoint that is unregistered, reports no version, or runs a client
                    // older than the required one is skipped without an error.
                    if (string.IsNullOrEmpty(clientVersion) || new Version(clientVersion) < minClientVersion)
                        return;
                }

                // remove the existing tasks of the same type
                foreach (Guid existingPolicyId in TasksDataHandler.GetClientTasks(db, type, endpointId).Select(ti => ti.PolicyId))
                    PoliciesDataHandler.RemovePolicy(db, existingPolicyId, false, false);
            }

            // the inline policy has to be created for all tasks
            ClientTask clientTask = new ClientTask()
            {
                Name = EnumUtility.GetNameFromValue(type, false),
                TaskType = type,
                PolicyLink = policyLink,
                ScheduleByDay = new ScheduleByDay() { DaysInterval = 0 },
                Configuration = config,
                EndBoundary = endBoundary
            };

            bool isProfileRequest = state.NodesType != NodeType.Endpoint;
            if (isProfileRequest)
            {
                // we create a new imagined endpoint for the profile inline policy
                SqlInsert insert = new SqlInsert(DbSchema.Endpoints);
                insert.AddField(DbSchema.Endpoints.Name, string.Empty);
                insert.AddSelectId = true;
                endpointId = db.ExecuteIntScalar(insert);
            }
            else
                endpointId = state.Nodes[0];

            Guid? policyId = TasksDataHandler.CreateTask(db, clientTask, string.Format("({0})", clientTask.Name), endpointId, null, DataAssociationType.Endpoint);
            if (!policyId.HasValue)
                throw new InformationException("The task scheduling was unsuccessful.");

            if (updatePolicy != null)
                updatePolicy(policyId.Value);

            if (isSingleEndpoint)
            {
                PolicyRecalculationHandler.SetHasPolicy(db, endpointId);
            }
            else
            {
                // A null list means all endpoints are allowed; the procedure receives that as a
                // separate flag.
                List<int> activeEndpoints = GetEndpointsIdsFromNodesState(db, state, true);
                db.ExecuteStoredProcedure("dbo.Console_RequestClientTask", endpointId, activeEndpoints == null, SqlHelper.ToTable(activeEndpoints, false), isProfileRequest, clientTask.Id, minClientVersion != null ? minClientVersion.ToString() : null);
            }
        }

        /// <summary>
        /// Cancels the client task.
        /// </summary>
        /// <param name="db">The database.</param>
        /// <param name="state">The nodes state.</param>
        /// <param name="type">The task type.</param>
        /// <returns>Response.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="db"/> is null.</exception>
        /// <exception cref="ArgumentNullException">If <paramref name="state"/> is null.</exception>
        public static bool CancelClientTask(IDb db, TaskType type, NodesState state)
        {
            AssertionException.IfArgumentNull(db, "db");
            AssertionException.IfArgumentNull(state, "state");

            ServicesHelper.VerifyClientTaskPermission(type);

            List<int> activeEndpoints = GetEndpointsIdsFromNodesState(db, state);
            // Cancellation uses the same null convention, meaning all endpoints.
            return db.ExecuteStoredProcedureScalar<bool>("dbo.Console_CancelClientTask", type, activeEndpoints == null, SqlHelper.ToTable(activeEndpoints, false));
        }
    }
}
