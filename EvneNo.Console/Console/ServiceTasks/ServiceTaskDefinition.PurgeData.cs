/*
 * Defines a purge task that deletes data by running stored SQL statements. The statements are
 * either passed in at construction or produced on the service side in Process by the overridable
 * GenerateStatements, using the task's filter and the stored user's permissions. Statements are
 * kept as strings and encrypted together with the filter when the task is saved. Process resolves
 * date mnemonics in each statement and runs it. Statements that start with the batch marker are
 * run in batches, and every statement checks for a stop request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using EvneNo.Console.DataFiltering;
using EvneNo.Console.Endpoints;
using EvneNo.Console.Reports;
using EvneNo.Console.Reports.Filtering;
using EvneNo.Console.Security;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;

namespace EvneNo.Console.ServiceTasks
{
    [DataContract(Name = "PurgeData", Namespace = "http://www.evneno.com")]
    public class PurgeDataContract : ServiceTaskWithInfo
    {
        /// <summary>
        /// This text is a SQL comment, so it is harmless when executed. Process recognises a
        /// statement as batched when its trimmed text starts with this marker, compared
        /// case-insensitively.
        /// </summary>
        private const string BatchMarker = "/* Batch Marker {40C4D845-6355-409A-A9CB-57617528CEF6} */";

        /// <summary>
        /// This constructor skips Initialize, so UseLocalTime stays false and User stays null until
        /// set by other means.
        /// </summary>
        public PurgeDataContract(ServiceTaskTypes type)
            : base(type)
        {
        }

        /// <summary>
        /// Records the current user's display-time setting and basic user info, which Process later
        /// needs in order to generate statements.
        /// </summary>
        public PurgeDataContract(ServiceTaskTypes type, PurgeDataTaskOptions taskOptions)
            : base(type, taskOptions)
        {
            Initialize(true);
        }

        /// <summary>
        /// Prebuilt statements are marked Nested and converted through SetStatements. No User is
        /// recorded, so Process must not need to generate statements for this task.
        /// </summary>
        public PurgeDataContract(ServiceTaskTypes type, SqlStatementCollection statements, string info = null)
            : base(type, info)
        {
            Initialize(false);
            if (statements != null)
            {
                statements.Nested = true;
                SetStatements(statements);
            }
        }

        private void Initialize(bool setUserInfo)
        {
            UseLocalTime = ServicesRegistry.UserSettings.Data.DisplayLocalTime;
            if (setUserInfo)
            {
                User = UserInfo.Create(EvneNo.Console.Security.UserInfoInitializeModes.Basic);
            }
        }

        /// <summary>
        /// Hides the base property with a typed view. The getter casts, so setting options of
        /// another type makes later reads throw InvalidCastException.
        /// </summary>
        public PurgeDataTaskOptions TaskOptions
        {
            get
            {
                return (PurgeDataTaskOptions)base.TaskOptions;
            }
            
            set
            {
                base.TaskOptions = value;
            }
        }

        public override bool HasDefinition
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Encrypts each statement in place, then the filter. Decrypt reverses the same steps in
        /// the same order.
        /// </summary>
        protected override void Encrypt(string password)
        {
            if (Statements != null)
            {
                for(int i = 0; i < Statements.Count; i++)
                {
                    Statements[i] = EncryptionHelper.EncryptData(Statements[i], password);
                }
            }

            TaskOptions.Filter.Encrypt(password);
        }

        protected override void Decrypt(string password)
        {
            if (Statements != null)
            {
                for (int i = 0; i < Statements.Count; i++)
                {
                    Statements[i] = EncryptionHelper.DecryptData(Statements[i], password);
                }
            }

            TaskOptions.Filter.Decrypt(password);
        }

        #region Process

        /// <summary>
        /// Generates parameters used for purging database tables.
        /// </summary>
        protected virtual SqlStatementCollection GenerateStatements(IThreadedProcessor processor, IEventLogger debugLog)
        {
            return null;
        }

        /// <summary>
        /// Specifies whether a service job can have no filters during processing.
        /// </summary>
        protected virtual bool CanHaveEmptyFilter
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// True only when a User is set and that user lacks the View endpoint permission on tag id
        /// 0.
        /// </summary>
        protected bool NeedsEndpointsPermissions()
        {
            return User != null && !User.Permissions.CheckTag(0).HasFlag(EndpointPermissions.View);
        }

        protected List<int> GetSafeTagsIds()
        {
            // Requires User to be set, because it reads User.GetPermissions().
            return ServicesRegistry.TagsHierarchy.GetSafeIds(User.GetPermissions(), null, DataDestination.View);
        }

        /// <summary>
        /// First builds the filtered purge. When a permission field is given and the user lacks
        /// view rights, it also joins the allowed-endpoints data. extraJoinForPermissions is added
        /// only if no existing join uses the same table name, so repeated calls do not duplicate
        /// it.
        /// </summary>
        protected SqlStatementCollection GeneratePurgeStatements(
            SqlClauseWithWhere sql,
            IFilterInfoProvider filterInfoProvider,
            SqlFieldName fieldForPermissions,
            SqlJoin extraJoinForPermissions = null)
        {
            if (sql == null)
            {
                throw new ArgumentNullException("sql");
            }

            var result = GeneratePurgeStatements(sql, filterInfoProvider);
            if (fieldForPermissions == null)
            {
                return result;
            }

            if (!NeedsEndpointsPermissions())
            {
                return result;
            }

            if (extraJoinForPermissions != null && sql.Joins.OfType<SqlJoin>().All(j => j.TableName != extraJoinForPermissions.TableName))
            {
                sql.Joins.Add(extraJoinForPermissions);
            }

            var endpointsData = EndpointsDataHandler.GenerateAllowedEndpointsSqlData(
                this.GetSafeTagsIds(),
                fieldForPermissions,
                DataDestination.View,
                tags: true,
                userInfo: User);

            sql.Joins.Add(endpointsData.Join);
            // The endpoint setup statements are inserted at the front so they run before the purge
            // statements that join on them.
            result.InsertRange(0, endpointsData.Statements);

            return result;
        }

        protected SqlStatementCollection GeneratePurgeStatements(
            SqlClauseWithWhere sql,
            IFilterInfoProvider filterInfoProvider)
        {
            if (sql == null)
            {
                throw new ArgumentNullException("sql");
            }

            // A filter that is empty after clean-up is treated the same as having no filter.
            var filter = TaskOptions.Filter?.BuildFilter(filterInfoProvider.GetFilterConfig(User, FilterDestination.Purging));
            if (filter != null && !filter.IsSetAfterCleanUp())
            {
                filter = null;
            }

            // Without a filter the generated statement would delete every row, so this is refused
            // unless a subclass sets CanHaveEmptyFilter.
            if (filter == null && !CanHaveEmptyFilter)
            {
                throw new InformationException("This service job is invalid. It would remove all data.");
            }

            sql.SetBatchSize();

            return filterInfoProvider.BuildFilterConditionsAndJoins(filter, sql, true);
        }
        #endregion Process

        /// <summary>
        /// Throws ArgumentNullException when debugLog is null. Statements are generated only when
        /// none are stored; the statements are then run on one connection.
        /// </summary>
        public override void Process(IThreadedProcessor processor, IEventLogger debugLog, ServiceSchedule schedule)
        {
            if (debugLog == null)
            {
                throw new ArgumentNullException("debugLog");
            }

            // Use Local Time
            ServicesRegistry.UserSettings.Data.DisplayLocalTime.Value = UseLocalTime;

            // Generate the statements that will be used to delete the records.
            // This should be left for service side only, 
            // so the clients that use Console.Common would not have to load those huge modules
            if (Statements.IsEmpty())
            {
                // User is needed only on this path, to build the permission context used for
                // generation.
                if (User == null)
                {
                    throw new ApplicationException("The user info is not set.");
                }

                if (TaskOptions.Filter.IsEmpty())
                {
                    debugLog.Log("Filter is empty.");
                }

                SqlStatementCollection statements;
                var permissions = ServicesRegistry.Authorization.Permissions;
                var tagsHierarchy = ServicesRegistry.TagsHierarchy;
                try
                {
                    // The shared permission and tag-hierarchy registries are filled with this
                    // user's data only while statements are generated. The finally block empties
                    // both even if generation fails, so they are left empty afterwards.
                    permissions.Clear();
                    permissions.AddRange(User.Permissions);

                    tagsHierarchy.Clear();
                    tagsHierarchy.AddRange(EvneNo.Console.Endpoints.TagIdNode.Read());

                    statements = GenerateStatements(processor, debugLog);
                }
                finally
                {
                    permissions.Clear();
                    tagsHierarchy.Clear();
                }

                // A null result clears Statements, and the IsEmpty check below then ends the run
                // without touching the database.
                if (statements != null)
                {
                    statements.Nested = true;
                    SetStatements(statements);
                }
                else
                {
                    Statements = null;
                }

                if (Statements.IsEmpty())
                {
                    debugLog.Log("Empty statements");
                    return;
                }
            }

            using (IDb db = DbHelper.Create())
            {
                // One connection at deadlock priority 1 serves all statements in order.
                db.SetDeadlockPriority(1);
                db.OpenConnection();

                foreach (var statementToExecute in Statements)
                {
                    // Each statement passes through DateFilterCondition.ResolveMnemonics at run
                    // time. A statement that comes back null or empty is skipped.
                    var statement = DateFilterCondition.ResolveMnemonics(statementToExecute);
                    if (statement.IsNullOrEmpty())
                    {
                        continue;
                    }

                    var isInBatch = statement.Trim().StartsWith(BatchMarker, StringComparison.CurrentCultureIgnoreCase);

                    debugLog.LogWithContext("Executing statement", statement, System.Diagnostics.TraceEventType.Verbose);

                    var clause = new SqlSimpleClause(statement);
                    // Batched statements hand processor.IsStop to ExecuteInBatches as a stop
                    // callback. Other statements check IsStop before running and return at once if
                    // a stop was requested.
                    if (isInBatch)
                    {
                        db.ExecuteInBatches(
                            new SqlSimpleClause(statement),
                            () => processor.IsStop);
                    }
                    else
                    {
                        if (processor.IsStop)
                        {
                            return;
                        }

                        db.ExecuteNonQuery(clause);
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites the given collection in place before storing it as a string list. Any clause
        /// with a WHERE that is TOP-limited and is not a SqlSelect gets the batch marker: for
        /// example, a TOP-limited delete is wrapped, while a TOP-limited select is not. A null
        /// argument clears Statements.
        /// </summary>
        public void SetStatements(SqlStatementCollection sqls)
        {
            if (sqls == null)
            {
                Statements = null;
                return;
            }

            for (var i = 0; i < sqls.Count; i++)
            {
                var clause = sqls[i];
                var select = clause as SqlClauseWithWhere;
                if (select != null && select.IsTop && !(clause is SqlSelect))
                {
                    sqls[i] = new SqlClauseWithBatchMarker(clause);
                }
            }

            Statements = sqls.ToList();
        }

        /// <summary>
        /// Sql code that executes only in server side.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [DebugLog]
        public List<string> Statements { get; set; }

        // The StartRun and LastRun for old service jobs can be set at the server's local time or 
        // it might have a different time zone than the server's, so we have to stick with the local time
        [DataMember(EmitDefaultValue = false)]
        [DebugLog]
        public bool UseLocalTime { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public UserInfo User { get; set; }

        /// <summary>
        /// Unlike the base version, these options are returned without calling Initialize.
        /// </summary>
        protected override ServiceTaskOptions CreateTaskOptions()
        {
            return new PurgeDataTaskOptions();
        }

        /// <summary>
        /// Wraps a clause so that its text is the batch marker, a newline, and then the wrapped
        /// clause's text. This is the prefix Process detects.
        /// </summary>
        public class SqlClauseWithBatchMarker : ISqlClause
        {
            private readonly ISqlClause original;

            public SqlClauseWithBatchMarker(ISqlClause original)
            {
                if (original == null)
                {
                    throw new ArgumentNullException("original");
                }

                this.original = original;
            }

            public override string ToString()
            {
                return BatchMarker + Environment.NewLine + this.original;
            }

        }
    }

}
