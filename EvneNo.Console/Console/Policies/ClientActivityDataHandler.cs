using System;
using System.Data.SqlClient;
using EvneNo.Console.Config;
using EvneNo.Console.Data;
using EvneNo.Data;

namespace EvneNo.Console.Policies
{
    /// <summary>
    /// Provides helper methods for handling Client Activity Data.
    /// </summary>
    public static class ClientActivityDataHandler
    {
        /// <summary>
        /// Adds an entry of <see cref="ClientActivityState.TaskExecuted"/> for the specified <paramref name="taskId"/> executed on the specified <paramref name="endpointId"/>
        /// and returns the result as a <see cref="ManagementCallResult"/>.
        /// </summary>
        /// <param name="db">The database.</param>
        /// <param name="endpointId">The endpoint identifier.</param>
        /// <param name="taskId">The task identifier.</param>
        public static ManagementCallResult AddTaskExecutedState(IDb db, Guid endpointId, Guid taskId)
        {
            return AddClientActivityEntry(db, endpointId, ClientActivityState.TaskExecuted, taskId: taskId);
        }

        /// <summary>
        /// Adds a new entry into the <b>Data_ClientActivity</b> table for the specified <paramref name="endpointId"/> with the specified
        /// <paramref name="state"/> and returns the result as a <see cref="ManagementCallResult"/>.
        /// </summary>
        /// <param name="db">The database.</param>
        /// <param name="endpointId">The endpoint identifier.</param>
        /// <param name="state">The state.</param>
        /// <param name="timestamp">The timestamp.</param>
        /// <param name="taskId">The task identifier.</param>
        /// <param name="code">The code.</param>
        /// <param name="remoteSearchContextId">The remote search context identifier.</param>
        /// <param name="information">The information.</param>
        /// <param name="unique">if set to <c>true</c> only add if this is not a duplicated entry.</param>
        /// <param name="setLockTimeout">if set to <c>true</c> [set lock timeout].</param>
        /// <returns>A <see cref="ManagementCallResult"/> indicating a successful execution or an error code.</returns>
        /// <exception cref="System.ArgumentNullException">db</exception>
        public static ManagementCallResult AddClientActivityEntry(IDb                                db, Guid                    endpointId,  
                                                                  ClientActivityState              state,
                                                                  DateTime?                        timestamp             = null,
                                                                  Guid?                            taskId                = null,
                                                                  ClientActivityCode               code                  = ClientActivityCode.None,
                                                                  Guid?                            remoteSearchContextId = null,
                                                                  string                           information           = null,
                                                                  bool                             unique                = false,
                                                                  bool                             setLockTimeout        = false)
        {
            // The null check runs before the settings lookup, so a null db always throws, even
            // when the entry would have been skipped.
            if (db == null)
                throw new ArgumentNullException("db");

            // Settings are read once per call, so the history flag and the limit passed below come
            // from the same snapshot.
            var endpoints = GlobalSettings.Current.Endpoints;

            // Nothing to do?
            if (!endpoints.KeepClientStateHistory.Value && !taskId.HasValue)
                return ManagementCallResult.Success;

            // The stored procedure's integer result is cast directly to ManagementCallResult, so
            // its return codes must stay aligned with that enum's values. A missing timestamp
            // becomes the current UTC time here, not at the database, so callers that batch
            // entries get the time of this call. MaxClientStateHistory is passed on every call,
            // letting the procedure apply the configured history limit.
            return (ManagementCallResult)db.ExecuteStoredProcedureIntScalar("dbo.Data_AddClientActivityEntry",
                                                                            endpointId, state, timestamp ?? DateTime.UtcNow, taskId, code, remoteSearchContextId, information, unique, setLockTimeout, endpoints.MaxClientStateHistory.Value);
        }
    }
}
