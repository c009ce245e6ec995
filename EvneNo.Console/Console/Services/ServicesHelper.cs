/*
 * Helpers for the console's service layer: starting Windows services and waiting for them to run,
 * filtering service task types by the current user's permissions, and writing service task rows to
 * the ServiceTasks table. In a replicated setup a task belongs either to this node's database or
 * to a remote one, so ShouldStoreTaskLocally and the CreateDbHelper overloads choose the
 * connection before any write. The transaction-owning Schedule overload follows that choice, opens
 * a serializable transaction and hands the connection to the core Schedule, which inserts or
 * updates the row and then writes an audit entry. Permission checks read the authorization object
 * from ServicesRegistry on every call.
 */
namespace EvneNo.Console.Services
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.ServiceProcess;
    using System.Threading;

    using EvneNo.Data;
    using EvneNo.Data.SqlBuilder;

    using Config;
    using Replication;
    using ServiceTasks;

#region ServicesHelper

    public static class ServicesHelper
    {
#region Constants

        /// <summary>
        /// Upper bound on status polls in StartService; together with the check inside the loop, a
        /// service that never reaches Running fails after 29 polls.
        /// </summary>
        public const Int32 RetriesToWaitForStatus = 30;
        /// <summary>
        /// Used both as the WaitForStatus timeout after Start and as the sleep between polls, so a
        /// poll that issues Start can take about 4 seconds.
        /// </summary>
        public const Int32 MillisecondsToWait = 2000;
        /// <summary>
        /// Default service name for GetServiceController and StartService(String).
        /// </summary>
        public const String ServerServiceName = "MelvizaServerService";

        [SuppressMessage( "Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "IIS" )]
        public const String IISServiceName = "W3SVC";

#endregion

#region Public Properties

        /// <summary>
        /// Returns the same array instance held in indirectTaskTypes, not a copy.
        /// </summary>
        public static ServiceTaskTypes[] IndirectTaskTypes { [System.Diagnostics.DebuggerStepThrough] get { return indirectTaskTypes; } }

#endregion

#region Public Static Methods

        /// <summary>
        /// Extension on IDb that passes the lock type's enum name, the acquire flag and the timeout
        /// to the dbo.Data_Lock stored procedure and returns the Boolean scalar it produces.
        /// </summary>
        public static Boolean Lock( this IDb db, DataLockType lockType, Boolean acquire = true, Int32 lockTimeout = 0 )
        {
            if( db == null )
            {
                throw new ArgumentNullException( "db" );
            }

            return db.ExecuteStoredProcedureScalar<Boolean>( "dbo.Data_Lock", lockType.ToString(), acquire, lockTimeout );
        }

        /// <summary>
        /// Returns null instead of throwing when the service cannot be found or opened; a returned
        /// controller is owned by the caller, who must dispose it.
        /// </summary>
        public static ServiceController GetServiceController( String name = ServerServiceName )
        {
            ServiceController result = null;

            try
            {
                result = new ServiceController( name );

                // An invalid handle is treated like a missing service, and the controller is
                // released before returning null.
                if( result.ServiceHandle.IsInvalid )
                {
                    result.Dispose();

                    return null;
                }

                return result;
            }
            catch( Exception )
            {
                // The constructor may have thrown before result was assigned, hence the
                // null-conditional dispose.
                result?.Dispose();

                return null;
            }
        }

        /// <summary>
        /// Resolves the name to a controller, starts it through the controller overload and
        /// disposes the controller afterwards; a missing service becomes an ApplicationException
        /// instead of a null.
        /// </summary>
        public static void StartService( String name = ServerServiceName )
        {
            if( String.IsNullOrEmpty( name ) )
            {
                throw new ArgumentException( "name cannot be null or empty.", "name" );
            }

            using( ServiceController serviceController = GetServiceController( name ) )
            {
                if( serviceController == null )
                {
                    throw new ApplicationException( String.Format( "The service {0} does not exist.", name ) );
                }

                StartService( serviceController );
            }
        }

        /// <summary>
        /// Polls the service until it reports Running, calling Start whenever it is Stopped or
        /// Paused and only waiting while a transition is pending; onMessage receives a progress
        /// line on each such poll and defaults to a no-op.
        /// </summary>
        public static void StartService( ServiceController controller, Action<String> onMessage = null )
        {
            if( controller == null )
            {
                throw new BaseException( "controller" );
            }

            if( onMessage == null )
            {
                onMessage = s => { };
            }

            // A disabled service cannot start, so this fails at once instead of spending the whole
            // retry budget.
            if( ServiceApiHelper.GetServiceInfo( controller.ServiceHandle ).StartType == ServiceStartMode.Disabled )
            {
                throw new BaseException( String.Format( "Cannot start service '{0}' on '{1}': Service is Disabled", controller.ServiceName, controller.MachineName ) );
            }

            // The counter advances inside the switch rather than in the for header, so only the
            // pending, stopped and paused branches consume a retry.
            for( Int32 i = 1; i <= RetriesToWaitForStatus; )
            {
                controller.Refresh();

                switch( controller.Status )
                {
                    case ServiceControllerStatus.StartPending:
                    case ServiceControllerStatus.StopPending:
                    case ServiceControllerStatus.ContinuePending:
                    case ServiceControllerStatus.PausePending:
                        onMessage( String.Format( "Please wait, Service state: {0} on '{1}' - {2}...", controller.ServiceName, controller.MachineName, controller.Status ) );
                        i++; // we are not in control
                        break;
                    case ServiceControllerStatus.Stopped:
                    case ServiceControllerStatus.Paused:
                        onMessage( String.Format( "Starting: {0} on '{1}' - {2}...", controller.ServiceName, controller.MachineName, controller.Status ) );
                        controller.Start();
                        // WaitForStatus is bounded by MillisecondsToWait, so a start that does not
                        // reach Running is retried or reported by the loop below.
                        try
                        {
                            controller.WaitForStatus( ServiceControllerStatus.Running, TimeSpan.FromMilliseconds( MillisecondsToWait ) );
                        }
                        catch( System.ServiceProcess.TimeoutException )
                        {
                        }
                        i++;
                        break;
                    case ServiceControllerStatus.Running:
                        onMessage( String.Format( "Started: {0}", controller.ServiceName ) );
                        return; // we are running
                }

                // Catches a service that reached Running during this pass, after Start in the
                // branch above, without sleeping for another poll.
                if( controller.Status == ServiceControllerStatus.Running )
                {
                    onMessage( String.Format( "Started: {0}", controller.ServiceName ) );

                    return; // we are running
                }

                // Example: with 30 retries, a service stuck in StartPending moves i from 1 to 30
                // over 29 polls, and the throw happens on the 29th poll without a final sleep.
                if( i == RetriesToWaitForStatus )
                {
                    throw new BaseException( String.Format( "Could not start service [{0}]", controller.ServiceName ) );
                }

                Thread.Sleep( MillisecondsToWait );
            }
        }

        /// <summary>
        /// Maps a task type to a permission by naming convention: a type named PurgeLogs needs a
        /// Security.Permission named ManagePurgeLogsServiceTask, otherwise an ApplicationException
        /// is raised.
        /// </summary>
        public static Security.Permission GetPermissionForServiceTask( ServiceTaskTypes type )
        {
            if( !Enum.TryParse( String.Format( "Manage{0}ServiceTask", type ), out Security.Permission result ) )
            {
                throw new ApplicationException( String.Format( "The permission for the {0} service job was not found.", type ) );
            }

            return result;
        }

        /// <summary>
        /// Builds the list of task types the current user may manage: every enum value except None,
        /// minus the groups gated by deletion, results, log, audit log, endpoint and export
        /// permissions, minus each remaining type whose own Manage permission is missing.
        /// </summary>
        public static List<ServiceTaskTypes> GetAllowedTypes()
        {
            Security.IAuthorization authorization = ServicesRegistry.Authorization;
            List<ServiceTaskTypes> result = EnumUtility.GetValues<ServiceTaskTypes>();

            result.Remove( ServiceTaskTypes.None );

            // Without DeleteData every purge and prune type goes at once; the finer checks in the
            // else branch apply only when deletion is allowed.
            if( !authorization.Check( Security.Permission.DeleteData ) )
            {
                result.Remove( ServiceTaskTypes.PurgeResults );
                result.Remove( ServiceTaskTypes.PurgeMatches );
                result.Remove( ServiceTaskTypes.PurgeMatchPreviews );
                result.Remove( ServiceTaskTypes.PurgeLogs );
                result.Remove( ServiceTaskTypes.PruneEndpoints );
                result.Remove( ServiceTaskTypes.PurgeClientActivity );
                result.Remove( ServiceTaskTypes.PurgeMessages );
            }
            else
            {
                if( !authorization.Check( Security.Permission.Results ) )
                {
                    result.Remove( ServiceTaskTypes.PurgeResults );
                    result.Remove( ServiceTaskTypes.PurgeMatches );
                    result.Remove( ServiceTaskTypes.PruneEndpoints );
                }

                if( !authorization.Check( Security.Permission.LogData ) )
                {
                    result.Remove( ServiceTaskTypes.PurgeLogs );
                    // PruneEndpoints needs both Results and LogData, so either missing permission
                    // removes it; removing an item already gone from the List does nothing.
                    result.Remove( ServiceTaskTypes.PruneEndpoints );
                }

                if( !authorization.Check( Security.Permission.ViewAuditLog ) )
                {
                    result.Remove( ServiceTaskTypes.PurgeMessages );
                }
            }

            if( !authorization.Check( Security.Permission.EditEndpoint ) )
            {
                result.Remove( ServiceTaskTypes.RemoveEndpoints );
            }

            if( !authorization.Check( Security.Permission.ExportReports ) )
            {
                result.Remove( ServiceTaskTypes.ExportData );
                result.Remove( ServiceTaskTypes.ExportReport );
            }

            // Iterates a copy because items are removed from result inside the loop. Indirect
            // types skip the per-type check; any other type without a matching Manage permission
            // makes GetPermissionForServiceTask throw, failing the whole call.
            foreach( ServiceTaskTypes item in result.ToList() )
            {
                if( !indirectTaskTypes.Contains( item ) && !authorization.Check( GetPermissionForServiceTask( item ) ) )
                {
                    result.Remove( item );
                }
            }

            return result;
        }

        /// <summary>
        /// Passes at once for ManageAllServiceTasks; otherwise the caller needs
        /// ManageOwnServiceTasks and userId must equal the current user's id, so a null userId
        /// always fails.
        /// </summary>
        public static void VerifyManagePermission( Guid? userId, ServiceTaskTypes type = ServiceTaskTypes.None )
        {
            Security.IAuthorization authorization = ServicesRegistry.Authorization;

            if( authorization.Check( Security.Permission.ManageAllServiceTasks ) )
            {
                return;
            }

            if( !authorization.Check( Security.Permission.ManageOwnServiceTasks ) || !userId.HasValue || userId != EvneNo.Security.SystemUser.CurrentUserId )
            {
                throw new Security.SecurityException();
            }

            // Type None skips the type check, for callers verifying ownership only; any other type
            // must appear in GetAllowedTypes.
            if( type != ServiceTaskTypes.None && !GetAllowedTypes().Contains( type ) )
            {
                throw new Security.SecurityException();
            }
        }

        public static void VerifyClientTaskPermission( ClientSettings.Core.TaskType type )
        {
            Security.Permission requiredPermission;

            switch( type )
            {
                case ClientSettings.Core.TaskType.SearchNow: requiredPermission = Security.Permission.SearchNow; break;
                case ClientSettings.Core.TaskType.HostName: requiredPermission = Security.Permission.UpdateHostName; break;
                case ClientSettings.Core.TaskType.GatherData: requiredPermission = Security.Permission.GatherData; break;
                case ClientSettings.Core.TaskType.ResetPassword: requiredPermission = Security.Permission.ResetProfilePassword; break;
                case ClientSettings.Core.TaskType.DeleteSearchHistory: requiredPermission = Security.Permission.DeleteSearchHistory; break;

                // Unlisted task types fall to None, which the check below always rejects, so they
                // are always denied.
                default: requiredPermission = Security.Permission.None; break;
            }

            if( requiredPermission == Security.Permission.None || !ServicesRegistry.Authorization.Check( requiredPermission ) )
            {
                throw new Security.SecurityException();
            }
        }

        /// <summary>
        /// ORs the values into one flags value; an empty sequence yields None and duplicates add
        /// nothing, e.g. PurgeLogs, PurgeLogs and ExportData give PurgeLogs | ExportData.
        /// </summary>
        public static ServiceTaskTypes GetAggregatedServiceTypes( IEnumerable<ServiceTaskTypes> input )
        {
            if( input == null )
            {
                throw new ArgumentNullException( "input" );
            }

            return input.Aggregate( ServiceTaskTypes.None, ( current, type ) => current | type );
        }

        /// <summary>
        /// Looks up the task's row through LinkedServersHelper on the ServiceTasks table; the
        /// nullable result drives the local or remote choice in CreateDbHelper(Guid, out Boolean?).
        /// </summary>
        public static Boolean? DetectTaskLocation( IDb db, Guid id )
        {
            return LinkedServersHelper.DetectElementLocation( db, Data.DbSchema.ServiceTasks, id );
        }

        /// <summary>
        /// Batch form of DetectTaskLocation, returning id and location pairs.
        /// </summary>
        public static List<Pair<Guid, Boolean?>> DetectTasksLocation( IDb db, IList<Guid> ids )
        {
            return LinkedServersHelper.DetectElementsLocations( db, Data.DbSchema.ServiceTasks, ids );
        }

        /// <summary>
        /// Without replication every task is local; Importing and Replication are local only on the
        /// processing node; any other type is local on the data node when listed in
        /// DataNodeTaskTypes and local on other nodes when not.
        /// </summary>
        public static Boolean ShouldStoreTaskLocally( ServiceTaskTypes type )
        {
            ReplicationNodeType nodeType = ReplicationSettings.Current.Replication.NodeType;

            if( nodeType == ReplicationNodeType.None )
            {
                return true;
            }

            if( type == ServiceTaskTypes.Importing || type == ServiceTaskTypes.Replication )
            {
                return nodeType == ReplicationNodeType.Processing;
            }

            // Example: if DataNodeTaskTypes includes PurgeLogs, a Data node gets true == true, so
            // local, while a Processing node gets true == false, so remote; a type missing from
            // the set flips both answers.
            return GlobalSettings.Current.ServerService.DataNodeTaskTypes.Value.HasFlag( type ) == ( nodeType == ReplicationNodeType.Data );
        }

        /// <summary>
        /// Schedules a one-time audited run of the task in its own connection and transaction.
        /// </summary>
        public static void Schedule<T>( T task )
            where T : ServiceTask
        {
            Schedule( task, null, true, null );
        }

        /// <summary>
        /// Chooses this node's database or the remote one for the given type per
        /// ShouldStoreTaskLocally; the caller disposes the result.
        /// </summary>
        public static IDb CreateDbHelper( ServiceTaskTypes type )
        {
            return ShouldStoreTaskLocally( type ) ? DbHelper.Create() : DbHelper.CreateRemote();
        }

        public static IDb CreateDbHelper( Guid id )
        {
            return CreateDbHelper( id, out _ );
        }

        /// <summary>
        /// Opens the local database to find the task row. When isLocal is true or null the local
        /// connection is detached and returned; when false a remote connection is returned and the
        /// local one is disposed at the end of the using block, as it also is if the lookup throws.
        /// </summary>
        public static IDb CreateDbHelper( Guid id, out Boolean? isLocal )
        {
            using( Disposer<IDb> disposer = new Disposer<IDb>() )
            {
                IDb result = disposer.Object = DbHelper.Create();

                isLocal = DetectTaskLocation( result, id );

                result = isLocal != false ? disposer.Detach() : DbHelper.CreateRemote();

                return result;
            }
        }

        /// <summary>
        /// For a locally stored type, targetDb is currentDb itself and the returned Disposer is
        /// empty, so the caller's connection is not disposed; otherwise targetDb is a new remote
        /// connection owned by the returned Disposer, which must outlive every use of targetDb.
        /// </summary>
        public static Disposer<IDb> CreateDbHelperIfNeeded( IDb currentDb, ServiceTaskTypes type, out IDb targetDb )
        {
            if( ShouldStoreTaskLocally( type ) )
            {
                targetDb = currentDb;

                return new Disposer<IDb>();
            }

            // The inner Disposer releases the remote connection if anything fails before ownership
            // moves to the returned Disposer.
            using( Disposer<IDb> disposer = new Disposer<IDb>() )
            {
                targetDb = disposer.Object = DbHelper.CreateRemote();

                return new Disposer<IDb>( disposer.Detach() );
            }
        }

        /// <summary>
        /// Picks the connection for Schedule: no replication means local; a schedule with a stored
        /// Location is local when it matches this node and remote otherwise; an existing schedule
        /// without one is located by its id; a new one is placed by task type.
        /// </summary>
        private static IDb CreateDbHelper( ServiceSchedule schedule, ServiceTaskTypes type )
        {
            ReplicationNodeType nodeType = ReplicationSettings.Current.Replication.NodeType;

            if( nodeType == ReplicationNodeType.None )
            {
                return DbHelper.Create();
            }

            Boolean isNew;

            if( schedule == null )
            {
                isNew = true;
            }
            else
            {
                // A null task arrives as type None, so the type comes from the schedule.
                if( type == ServiceTaskTypes.None )
                {
                    type = schedule.Type;
                }

                if( schedule.Location != ReplicationNodeType.None )
                {
                    // Importing and Replication belong on the processing node, so a Data location
                    // is rewritten on the caller's schedule object, which Schedule goes on to
                    // serialize.
                    if( schedule.Location == ReplicationNodeType.Data && ( type == ServiceTaskTypes.Importing || type == ServiceTaskTypes.Replication ) )
                    {
                        schedule.Location = ReplicationNodeType.Processing;
                    }

                    return nodeType != schedule.Location ? DbHelper.CreateRemote() : DbHelper.Create();
                }

                isNew = schedule.IsNew;
            }

            if( !isNew )
            {
                return CreateDbHelper( schedule.Id );
            }

            return CreateDbHelper( type );
        }

        /// <summary>
        /// Runs the core Schedule inside a serializable transaction on the connection chosen for
        /// this task and schedule, committing only after it returns, so the row change and its
        /// audit entry share one transaction.
        /// </summary>
        public static void Schedule<T>( T task, ServiceSchedule schedule, Boolean audit = true, Func<String, String> updateDefinition = null )
            where T : ServiceTask
        {
            // A null task passes type 0, letting the schedule supply the type.
            using( IDb db = CreateDbHelper( schedule, task?.Type ?? 0 ) )
            {
                db.BeginTransaction( IsolationLevel.Serializable, false );

                Schedule( db, task, schedule, audit, updateDefinition );

                db.CommitTransaction();
            }
        }

        public static void Schedule<T>( IDb db, T task, Boolean audit = true, Func<String, String> updateDefinition = null )
            where T : ServiceTask
        {
            Schedule( db, task, null, audit, updateDefinition );
        }

        /// <summary>
        /// Inserts a new ServiceTasks row or updates the one matching schedule.Id, then optionally
        /// audits; db must not be null, and a new schedule requires a task.
        /// </summary>
        public static void Schedule<T>( IDb db, T task, ServiceSchedule schedule, Boolean audit = true, Func<String, String> updateDefinition = null )
            where T : ServiceTask
        {
            if( db == null )
            {
                throw new ArgumentNullException( "db" );
            }

            // A missing or None schedule is replaced by a one-time schedule with DaysInterval 0,
            // RemoveWhenDone, and a start one minute after now in UTC.
            if( schedule == null || schedule.ScheduleType == Scheduling.ScheduleType.None )
            {
                schedule = new ServiceSchedule
                {
                    ScheduleByDay = new Scheduling.ScheduleByDay
                    {
                        DaysInterval = 0
                    },

                    // RemoveWhenDone must be set
                    Flags = ServiceTaskFlags.RemoveWhenDone,

                    StartBoundary = DateTime.UtcNow.AddMinutes( 1 ), // later
                };
            }

            Boolean hasDefinition = task != null && task.HasDefinition;

            // Deferred so the definition is serialized only where needed; it yields null when the
            // task has none, and a null definition keeps the column out of the statement.
            Func<String> serializeDefinition = () => hasDefinition ? task.Serialize<T>() : null;

            Boolean isNew = schedule.IsNew;
            ServiceTaskTypes type;

            if( isNew )
            {
                if( task == null )
                {
                    throw new ArgumentNullException( "task" );
                }

                // The new id is written back to the schedule, so the caller's object identifies
                // the inserted row afterwards.
                schedule.Id = Guid.NewGuid();

                SqlInsert sql = new SqlInsert( Data.DbSchema.ServiceTasks );

                schedule.ScheduleTime = DateTime.Now.ToUniversalTime();

                sql.AddField( Data.DbSchema.ServiceTasks.Id, schedule.Id.ToString() );
                sql.AddField( Data.DbSchema.ServiceTasks.Timestamp, SqlHelper.GetDateFullString( schedule.ScheduleTime ) );

                String definition = serializeDefinition();
                if( definition != null )
                {
                    sql.AddField( Data.DbSchema.ServiceTasks.Definition, definition );
                }

                sql.AddField( Data.DbSchema.ServiceTasks.Schedule, schedule.Serialize() );
                sql.AddField( Data.DbSchema.ServiceTasks.Type, ( Int32 )task.Type );
                sql.AddField( Data.DbSchema.ServiceTasks.Flags, ( Int32 )schedule.Flags );

                // Info and OwnerId are added only when present, so empty info or no current user
                // leave those columns out of the insert.
                if( !StringUtility.IsNullOrEmpty( task.Info ) )
                {
                    sql.AddField( Data.DbSchema.ServiceTasks.Info, task.Info );
                }

                Guid? userId = EvneNo.Security.SystemUser.CurrentUserId;
                if( userId != null )
                {
                    sql.AddField( Data.DbSchema.ServiceTasks.OwnerId, userId.ToString() );
                }

                db.ExecuteNonQuery( sql );

                type = task.Type;
            }
            else
            {
                SqlSelect selectSql = new SqlSelect( Data.DbSchema.ServiceTasks );
                selectSql.AddField( Data.DbSchema.ServiceTasks.Schedule );

                // True only when the task has a definition and an updater was given; then the
                // stored definition is read as well so the updater can transform it.
                Boolean resetLastRun = hasDefinition && updateDefinition != null;

                if( resetLastRun )
                {
                    selectSql.AddField( Data.DbSchema.ServiceTasks.Definition );
                }

                selectSql.Where.Add( Data.DbSchema.ServiceTasks.Id, SqlComparisonOperator.EqualTo, schedule.Id.ToString() );

                String oldScheduleString = null;
                String oldTaskDefinition = null;
                using( DataRowReader reader = db.CreateReader( selectSql, CommandBehavior.SingleRow ) )
                {
                    // If no row matches, both strings stay null and the update below affects no
                    // rows and throws.
                    if( reader.Read() )
                    {
                        oldScheduleString = reader.GetNString( 0 );

                        if( resetLastRun )
                        {
                            oldTaskDefinition = reader.GetNString( 1 );
                        }
                    }
                }

                // LastRun is cleared only when an old schedule exists and NeedsReschedule on the
                // new schedule returns true for it.
                Boolean needsReschedule = !String.IsNullOrEmpty( oldScheduleString ) && schedule.NeedsReschedule( ServiceSchedule.FromXmlString( oldScheduleString ) );

                SqlUpdate sql = new SqlUpdate( Data.DbSchema.ServiceTasks );

                sql.AddField( Data.DbSchema.ServiceTasks.Schedule, schedule.Serialize() );

                // The updater works on the stored definition when one was read; otherwise the
                // task's own definition is used, and null leaves the stored value unchanged.
                String definition = !StringUtility.IsNullOrEmpty( oldTaskDefinition ) && updateDefinition != null ? updateDefinition( oldTaskDefinition ) : serializeDefinition();
                if( definition != null )
                {
                    sql.AddField( Data.DbSchema.ServiceTasks.Definition, definition );
                }

                // Info is overwritten whenever a task is given, even with empty text, unlike the
                // insert path.
                if( task != null )
                {
                    sql.AddField( Data.DbSchema.ServiceTasks.Info, task.Info );
                }

                if( needsReschedule )
                {
                    sql.AddField( Data.DbSchema.ServiceTasks.LastRun, ( String )null );
                }

                sql.Where.Add( Data.DbSchema.ServiceTasks.Id, SqlComparisonOperator.EqualTo, schedule.Id.ToString() );

                // Any count other than one updated row, including zero for an unknown id, raises
                // an InformationException.
                if( db.ExecuteNonQuery( sql ) != 1 )
                {
                    throw new InformationException( "The service job was not found in the database." );
                }

                // The stored type is read back only when a ScheduleChange entry can be logged;
                // otherwise type stays None, since it feeds only the audit arguments.
                if( audit && Auditing.Audit.CanLog( Auditing.AuditType.ScheduleChange ) )
                {
                    SqlSelect findTypeSql = new SqlSelect( Data.DbSchema.ServiceTasks );
                    findTypeSql.AddField( Data.DbSchema.ServiceTasks.Type );

                    findTypeSql.Where.Add( Data.DbSchema.ServiceTasks.Id, SqlComparisonOperator.EqualTo, schedule.Id.ToString() );

                    type = ( ServiceTaskTypes )db.ExecuteIntScalar( findTypeSql );
                }
                else
                {
                    type = ServiceTaskTypes.None;
                }
            }

            // Audit arguments, in order: type name, task info (empty without a task), and schedule
            // id.
            if( audit )
            {
                Auditing.Audit.LogFormat( db,
                       isNew ? Auditing.AuditType.ScheduleCreate : Auditing.AuditType.ScheduleChange,
                       args =>
                       {
                           args.Add( type.GetNameFromValue( true ) );
                           args.Add( task?.Info ?? String.Empty );
                           args.Add( schedule.Id.ToString() );
                       }
                      );
            }
        }

        /// <summary>
        /// Sets the ExecuteNow bit in SQL as Flags OR ExecuteNow, keeping the other flags; an
        /// unknown id updates nothing and raises no error.
        /// </summary>
        public static void SetExecuteNow( IDb db, Guid id )
        {
            if( db == null )
            {
                throw new ArgumentNullException( "db" );
            }

            SqlUpdate sql = new SqlUpdate( Data.DbSchema.ServiceTasks );

            sql.AddField( Data.DbSchema.ServiceTasks.Flags, ValueMode.PropertyValue, SqlCondition.GetBinaryOr( Data.DbSchema.ServiceTasks.Flags, ( Int32 )ServiceTaskFlags.ExecuteNow ) );

            sql.Where.Add( Data.DbSchema.ServiceTasks.Id, SqlComparisonOperator.EqualTo, id.ToString() );

            db.ExecuteNonQuery( sql );
        }

        /// <summary>
        /// Same flag update on one task row of the given type; Top 1 limits it to a single row, so
        /// with several tasks of that type only one is flagged, and the return value tells whether
        /// a row matched.
        /// </summary>
        public static Boolean SetExecuteNow( IDb db, ServiceTaskTypes type )
        {
            if( db == null )
            {
                throw new ArgumentNullException( "db" );
            }

            SqlUpdate sql = new SqlUpdate( Data.DbSchema.ServiceTasks )
            {
                Top = 1
            };

            sql.AddField( Data.DbSchema.ServiceTasks.Flags, ValueMode.PropertyValue, SqlCondition.GetBinaryOr( Data.DbSchema.ServiceTasks.Flags, ( Int32 )ServiceTaskFlags.ExecuteNow ) );

            sql.Where.Add( Data.DbSchema.ServiceTasks.Type, SqlComparisonOperator.EqualTo, ( Int32 )type );

            return db.ExecuteNonQuery( sql ) == 1;
        }

#endregion

        /// <summary>
        /// Types whose own Manage permission is not checked in GetAllowedTypes; the EditEndpoint
        /// and ExportReports checks there decide them instead.
        /// </summary>
        private static readonly ServiceTaskTypes[] indirectTaskTypes = new[]
        {
                                                                                       ServiceTaskTypes.ExportReport,
                                                                                       ServiceTaskTypes.ExportData,
                                                                                       ServiceTaskTypes.RemoveEndpoints,
                                                                                   };
    }

#endregion
}
