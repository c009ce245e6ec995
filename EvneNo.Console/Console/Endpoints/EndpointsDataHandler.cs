using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;
using EvneNo.ClientSettings.Core;
using EvneNo.Console.Security;
using EvneNo.Console.Data;
using EvneNo.Console.Policies;
using EvneNo.Console.Reports.Filtering;
using EvneNo.Console.Reports;
using EvneNo.Console.DataFiltering;
using EvneNo.Console.Services;
using EvneNo.Console.ServiceTasks;
using EvneNo.Scheduling;

namespace EvneNo.Console.Endpoints
{
    public static class EndpointsDataHandler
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
        /// Creates the ip address to int function call.
        /// </summary>
        /// <returns>The <see cref="SqlFuncCall"/>.</returns>
        public static SqlFuncCall CreateIPAddressToIntFuncCall()
        {
            return new SqlFuncCall(
                "dbo.func_IPToInt",
                ValueMode.Field,
                DbSchema.EndpointsIps.Octet1,
                DbSchema.EndpointsIps.Octet2,
                DbSchema.EndpointsIps.Octet3,
                DbSchema.EndpointsIps.Octet4);
        }

        /// <summary>
        /// Selects the ips.
        /// </summary>
        /// <param name="db">The database.</param>
        /// <param name="endpointId">The endpoint id.</param>
        /// <returns>The <see cref="List{EndpointAddressData}"/>.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="db"/> is null.</exception>
        public static List<EndpointAddressData> SelectIps(IDb db, int endpointId)
        {
            AssertionException.IfArgumentNull(db, "db");
            List<EndpointAddressData> result = new List<EndpointAddressData>();
            
            SqlSelect select = new SqlSelect(DbSchema.EndpointsIps);
            select.AddField(DbSchema.EndpointsIps.Id);
            select.AddField(DbSchema.EndpointsIps.Octet1);
            select.AddField(DbSchema.EndpointsIps.Octet2);
            select.AddField(DbSchema.EndpointsIps.Octet3);
            select.AddField(DbSchema.EndpointsIps.Octet4);
            select.AddField(DbSchema.EndpointsIps.IsDefault);
            select.AddField(DbSchema.EndpointsIps.IsAuto);
            select.Where.Add(DbSchema.EndpointsIps.EndpointId, SqlComparisonOperator.Equal, endpointId);

            using (DataRowReader dataReader = db.CreateReader(select, CommandBehavior.Default))
            {
                while (dataReader.Read())
                    result.Add(new EndpointAddressData(dataReader.GetInt(0), new byte[] { dataReader.GetByte(1), dataReader.GetByte(2), dataReader.GetByte(3), dataReader.GetByte(4) }, dataReader.GetBool(5), dataReader.GetBool(6), true));
            }

            return result;
        }

        /// <summary>
        /// Selects the macs.
        /// </summary>
        /// <param name="db">The database.</param>
        /// <param name="endpointId">The endpoint id.</param>
        /// <returns>The <see cref="List{EndpointAddressData}"/>.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="db"/> is null.</exception>
        public static List<EndpointAddressData> SelectMacs(IDb db, int endpointId)
        {
            AssertionException.IfArgumentNull(db, "db");
            List<EndpointAddressData> result = new List<EndpointAddressData>();

            SqlSelect select = new SqlSelect(DbSchema.EndpointsMacs);
            select.AddField(DbSchema.EndpointsMacs.Id);
            select.AddField(DbSchema.EndpointsMacs.MacAddress);
            select.AddField(DbSchema.EndpointsMacs.IsDefault);
            select.AddField(DbSchema.EndpointsMacs.IsAuto);
            select.Where.Add(DbSchema.EndpointsMacs.EndpointId, SqlComparisonOperator.Equal, endpointId);

            using (DataRowReader dataReader = db.CreateReader(select, CommandBehavior.Default))
            {
                while (dataReader.Read())
                {
                    byte[] address = dataReader.GetBytes(1);
                    // Rows with a null MAC value are skipped, so the returned list can be shorter
                    // than the number of stored rows.
                    if (address != null)
                        result.Add(new EndpointAddressData(dataReader.GetInt(0), address, dataReader.GetBool(2), dataReader.GetBool(3), false));
                }
            }

            return result;
        }

        /// <summary>
        /// Inserts the ips.
        /// </summary>
        /// <param name="db">The database.</param>
        /// <param name="endpointId">The endpoint id.</param>
        /// <param name="ips">The ips data.</param>
        /// <param name="auto">if set to <c>true</c> will be traited as automatic added.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="db"/> is null.</exception>
        public static void InsertIps(IDb db, int endpointId, List<byte[]> ips, bool auto)
        {
            // Null or empty input is a no-op, and it returns before the db check, so a null db
            // with no addresses does not throw.
            if (ips == null || ips.Count == 0)
                return;

            AssertionException.IfArgumentNull(db, "db");

            db.ExecuteStoredProcedure(
                "dbo.Console_InsertIPAddresses",
                endpointId,
                ips.Select(address => new IPOctets(address)).ToTable(DbSchema.IPsTableType),
                auto);
        }

        /// <summary>
        /// Inserts the macs.
        /// </summary>
        /// <param name="db">The database.</param>
        /// <param name="endpointId">The endpoint id.</param>
        /// <param name="macs">The mac data.</param>
        /// <param name="auto">if set to <c>true</c> will be traited as automatic added.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="db"/> is null.</exception>
        public static void InsertMacs(IDb db, int endpointId, List<byte[]> macs, bool auto)
        {
            // Null or empty input returns before the db check, as in InsertIps.
            if (macs == null || macs.Count == 0)
                return;

            AssertionException.IfArgumentNull(db, "db");

            db.ExecuteStoredProcedure(
                "dbo.Console_InsertMacAddresses",
                endpointId,
                macs.ToTable(),
                auto);
        }

        /// <summary>
        /// Inserts the owners names.
        /// </summary>
        /// <param name="db">The database.</param>
        /// <param name="endpointId">The endpoint id.</param>
        /// <param name="owners">The owners names.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="db"/> is null.</exception>
        public static void InsertOwners(IDb db, int endpointId, List<Guid> owners)
        {
            // Null or empty input returns before the db check, as in InsertIps.
            if (owners == null || owners.Count == 0)
                return;

            AssertionException.IfArgumentNull(db, "db");

            SqlInsert insert = new SqlInsert(DbSchema.EndpointsOwners);
            insert.AddField(DbSchema.EndpointsOwners.EndpointId, endpointId);
            // One insert statement is reused: the endpoint field stays fixed and only the owner
            // value is replaced before each execution, giving one row per owner; duplicate owners
            // are passed on as they are.
            SqlInsertField ownerField = insert.AddField(DbSchema.EndpointsOwners.OwnerId, string.Empty);
            foreach (Guid ownerId in owners)
            {
                ownerField.Value = ownerId;
                db.ExecuteNonQuery(insert);
            }
        }

        /// <summary>
        /// Parses the ip strings and checks sure they are in valid format. Case insensitive.
        /// </summary>
        /// <param name="ips">The ip address strings.</param>
        /// <returns>The <see cref="List{byte[]}"/>.</returns>
        public static List<byte[]> ParseIps(List<string> ips)
        {
            AssertionException.IfArgumentNull(ips, "ips");

            List<byte[]> result = new List<byte[]>();
            foreach (string s in ips)
            {
                byte[] address = ConversionHelper.ParseIPAddress(s);
                // Any unparsable entry aborts the whole parse with a user-facing exception; no
                // partial list is returned.
                if (address == null)
                    throw new InformationException("The '{0}' address has an invalid format.", s);

                if (result.Find(match => match.Compare(address)) == null)
                    result.Add(address);
            }

            return result;
        }

        /// <summary>
        /// Parses the mac strings and checks sure they are in valid format. Case insensitive.
        /// </summary>
        /// <param name="macs">The mac address strings.</param>
        /// <returns>The <see cref="List{byte[]}"/>.</returns>
        public static List<byte[]> ParseMacs(List<string> macs)
        {
            AssertionException.IfArgumentNull(macs, "macs");

            List<byte[]> result = new List<byte[]>();
            foreach (string s in macs)
            {
                byte[] address = ConversionHelper.ParseMacAddress(s);
                if (address == null)
                    throw new InformationException("The '{0}' address has an invalid format.", s);

                // Same de-duplication as for IPs: equal byte sequences parsed from differently
                // written strings collapse into the first one seen.
                if (result.Find(match => match.Compare(address)) == null)
                    result.Add(address);
            }

            return result;
        }

        /// <summary>
        /// Changes the endpoint state.
        /// </summary>
        /// <param name="db">The database.</param>
        /// <param name="id">The endpoint id.</param>
        /// <param name="toSet">The states to set.</param>
        /// <param name="toClear">The states to clear.</param>
        /// <param name="onlyRegistered">if set to <c>true</c> state change is allowed only for registered endpoints.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="db"/> is null.</exception>
        public static void ChangeEndpointState(IDb db, int id, EndpointStates toSet, EndpointStates toClear, bool onlyRegistered)
        {
            AssertionException.IfArgumentNull(db, "db");
            db.ExecuteStoredProcedure("dbo.Data_ChangeEndpointState", id, (int)toSet, (int)toClear, onlyRegistered);
        }

        /// <summary>
        /// Changes the endpoints state.
        /// </summary>
        /// <param name="db">The database.</param>
        /// <param name="tagId">The tag id.</param>
        /// <param name="toSet">The states to set.</param>
        /// <param name="toClear">The states to clear.</param>
        /// <param name="onlyRegistered">if set to <c>true</c> state change is allowed only for registered endpoints.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="db"/> is null.</exception>
        public static void ChangeEndpointsState(IDb db, int tagId, EndpointStates toSet, EndpointStates toClear, bool onlyRegistered)
        {
            AssertionException.IfArgumentNull(db, "db");
            db.ExecuteStoredProcedure("dbo.Data_ChangeEndpointsState", tagId, (int)toSet, (int)toClear, onlyRegistered);
        }

        /// <summary>
        /// Ensures the default IP.
        /// </summary>
        /// <param name="db">The database.</param>
        /// <param name="endpointId">The endpoint id.</param>
        /// <param name="defaultAddress">The default address octets.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="db"/>or <paramref name="defaultAddress"/> are null.</exception>
        /// <exception cref="ArgumentException">If <paramref name="defaultAddress "/> is invalid.</exception>
        public static void EnsureDefaultIP(IDb db, int endpointId, byte[] defaultAddress = null)
        {
            AssertionException.IfArgumentNull(db, "db");
            if (defaultAddress == null)
                db.ExecuteStoredProcedure("dbo.Data_EnsureDefaultIP", endpointId, null, null, null, null);
            else
            {
                // Only 4-byte IPv4 addresses are accepted; a null address passes nulls for all
                // four octets to the procedure instead.
                if (defaultAddress.Length != 4)
                    throw new ArgumentException("The address is invalid.", "defaultAddress");

                db.ExecuteStoredProcedure("dbo.Data_EnsureDefaultIP", endpointId, defaultAddress[0], defaultAddress[1], defaultAddress[2], defaultAddress[3]);
            }
        }

        /// <summary>
        /// Ensures the default mac.
        /// </summary>
        /// <param name="db">The database.</param>
        /// <param name="endpointId">The endpoint id.</param>
        /// <param name="defaultAddress">The default address bytes.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="db"/> is null.</exception>
        public static void EnsureDefaultMac(IDb db, int endpointId, byte[] defaultAddress = null)
        {
            AssertionException.IfArgumentNull(db, "db");
            db.ExecuteStoredProcedure("dbo.Data_EnsureDefaultMac", endpointId, defaultAddress);
        }

        /// <summary>
        /// Removes the endpoints with their data.
        /// </summary>
        /// <param name="db">The database.</param>
        /// <param name="ids">The endpoints ids.</param>
        /// <param name="isStop">The delegate that indicates whether the deletion should be aborted.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="db"/> is null.</exception>
        public static void RemoveEndpoints(IDb db, IList<int> ids, Func<bool> isStop)
        {
            AssertionException.IfArgumentNull(db, "db");

            if (ids.IsEmpty())
                return;

            // delete the locations first, it can take a while
            SqlDelete deleteLocations = new SqlDelete(DbSchema.MatchLocations) { Where = { Aggregate = SqlLogicalOperator.Or } };
            // The condition list is OR-aggregated, so a location row is deleted when either its
            // own endpoint or its source endpoint is among the removed ids; both sides must go or
            // rows would point at endpoints that no longer exist.
            deleteLocations.Where.Add(DbSchema.MatchLocations.EndpointId, SqlComparisonOperator.Contains, ValueMode.Field, ids);
            deleteLocations.Where.Add(DbSchema.MatchLocations.SourceEndpointId, SqlComparisonOperator.Contains, ValueMode.Field, ids);
            deleteLocations.SetBatchSize(0);

            // ExecuteInBatches returns false when isStop asks to abort; the method then stops
            // before touching the endpoints, so a cancelled run leaves the endpoint rows in place
            // and a later call can resume the deletion.
            if (!db.ExecuteInBatches(deleteLocations, isStop))
                return;

            // delete log data
            SqlDelete deleteEvents = new SqlDelete(DbSchema.LogData);
            deleteEvents.SetBatchSize(0);
            deleteEvents.Where.Add(DbSchema.LogData.EndpointId, SqlComparisonOperator.Contains, ValueMode.Field, ids);

            if (!db.ExecuteInBatches(deleteEvents, isStop))
                return;

            // delete the remaining data
            db.BeginTransaction(IsolationLevel.Serializable, false);

            SqlDelete deleteEndpoints = new SqlDelete(DbSchema.Endpoints);
            deleteEndpoints.Where.Add(DbSchema.Endpoints.Id, SqlComparisonOperator.Contains, ValueMode.Field, ids);
            db.ExecuteNonQuery(deleteEndpoints);

            db.CommitTransaction();
        }

        public class AllowedEndpointsSqlData
        {
            public AllowedEndpointsSqlData(SqlStatementCollection statements, SqlJoin join, SqlTable table, string tableAlias)
            {
                this.Statements = statements;
                this.Join = join;
                this.Table = table;
                this.TableAlias = tableAlias;
            }

            public SqlStatementCollection Statements { get; private set; }
            public SqlJoin Join { get; }
            public SqlTable Table { get; private set; }
            public string TableAlias { get; private set; }

            public SqlCondition CreateCondition(ListConditionOperator conditionOperator)
            {
                // Builds a subquery over the joined temp table with the join conditions as its
                // WHERE; Contains and IsNotEmpty map to EXISTS, every other operator to NOT
                // EXISTS.
                SqlSelect ifNotExists = new SqlSelect(Join.TableName);
                ifNotExists.AddField("*");
                ifNotExists.Where.Add(Join.Conditions);
                string selectStatement = ifNotExists.ToString();

                return new SqlCondition(selectStatement, (conditionOperator == ListConditionOperator.Contains || conditionOperator == ListConditionOperator.IsNotEmpty) ? SqlComparisonOperator.Exists : SqlComparisonOperator.NotExists);
            }
        }

        /// <summary>
        /// Gets the endpoint permissions required for the data destination.
        /// </summary>
        /// <param name="destination">The data destination.</param>
        /// <returns>The required permissions.</returns>
        public static EndpointPermissions GetPermissionsByDestination(DataDestination destination)
        {
            // Every destination other than View requires the Export permission.
            if (destination != DataDestination.View)
                return EndpointPermissions.Export;

            return EndpointPermissions.View;
        }

        public static AllowedEndpointsSqlData GenerateAllowedEndpointsSqlData(IList<int> ids, string field, DataDestination destination = DataDestination.View, bool tags = true, UserInfo userInfo = null, string tableSuffix = null, bool handleEndpointsListFilter = false)
        {
            AssertionException.IfArgumentNull(ids, "ids");
            // Duplicate ids are removed so they neither repeat inserts into the primary-keyed temp
            // table nor repeat tag ids.
            ids = ids.Distinct().ToList();

            // Without a caller-supplied user, the current user's permissions are loaded.
            if (userInfo == null)
                userInfo = UserInfo.Create(UserInfoInitializeModes.Permissions);

            SqlStatementCollection statements = new SqlStatementCollection(true) { Nested = true };

            // A fresh GUID suffix, formatted with no dashes, keeps temp table names distinct when
            // no suffix is given; callers that pass a suffix must keep it unique within one batch.
            string inSuffix = tableSuffix ?? Guid.NewGuid().ToString("N");
            SqlTable table = new SqlTempTable("EndpointsIds" + inSuffix, false, true);
            // The Id column is the primary key, so each endpoint id can be inserted only once.
            table.Add(new SqlTableColumn(DbSchema.FuncConsoleGetAllowedEndpointsByTags.Id.FieldName, SqlDbType.Int) { PrimaryKey = true });
            statements.Add(table);

            EndpointPermissions requestedPermissions = GetPermissionsByDestination(destination);

            string tableAlias;
            // With tags, ids are tag ids and the permission filtering is done by the database
            // function; without tags, ids are endpoint ids filtered here against the user's
            // endpoint permissions.
            if (tags)
            {
                SqlStatementCollection tagsStatements = new SqlStatementCollection(true) { Nested = true };
                SqlTableVariable tagsIdsTable = SqlHelper.ToTable(ids).CreateStatements("TagsIds" + inSuffix, tagsStatements);

                SqlInsert insertIds = new SqlInsert(table);
                SqlFuncCall funcCall = new SqlFuncCall(
                    DbSchema.FuncConsoleGetAllowedEndpointsByTags.FuncName,
                    tagsIdsTable.TableName,
                    userInfo.Id.HasValue ? userInfo.Id.Value.ToString() : null,
                    userInfo.UsersService,
                    (int)requestedPermissions);
                // The first argument is the table variable's name and must be emitted as a field
                // reference, not as a quoted string value.
                funcCall.Values[0].Second = ValueMode.Field;

                SqlSelect select = new SqlSelect(funcCall.ToString());
                select.SetAsTableSource(insertIds);

                if (handleEndpointsListFilter)
                {
                    Pair<FilterItemValueGroup, string> endpointsListFilter = GetEndpointsListFilter();
                    if (endpointsListFilter != null)
                    {
                        // The filter needs the Endpoints table, so the select is narrowed to the
                        // Id column and joined to Endpoints under the function's table alias.
                        select.Fields.Clear();
                        select.Fields.Add(DbSchema.FuncConsoleGetAllowedEndpointsByTags.Id);
                        select.FromAlias = DbSchema.FuncConsoleGetAllowedEndpointsByTags.RawTableName;
                        select.Joins.Add(new SqlJoin(DbSchema.Endpoints, DbSchema.FuncConsoleGetAllowedEndpointsByTags.Id, DbSchema.Endpoints.Id));

                        SqlStatementCollection filterStatements = ApplyEndpointsListFilter(select, endpointsListFilter, userInfo);

                        if (!filterStatements.IsEmpty())
                        {
                            filterStatements.Nested = true;
                            // Statements produced by the filter must run before the insert that
                            // uses them, so they are placed at the front.
                            tagsStatements.Insert(0, filterStatements);
                        }
                    }
                }

                tagsStatements.Add(insertIds);
                statements.AddRange(tagsStatements);
            }
            else if (ids.Count > 0)
            {
                PermissionsDictionary<int, EndpointPermissions> dict = userInfo.Permissions.AsDictionary<EndpointPermissions>(PermissionType.Endpoint);

                foreach (int id in ids)
                {
                    EndpointPermissions? idPermissions = dict.Check(id);
                    // An endpoint with no explicit permission entry is allowed; one with an entry
                    // must include every requested flag.
                    if (!idPermissions.HasValue || idPermissions.Value.HasFlag(requestedPermissions))
                    {
                        SqlInsert insert = new SqlInsert(table.TableName);
                        insert.AddField(DbSchema.FuncConsoleGetAllowedEndpointsByTags.Id.FieldName, id);
                        statements.Add(insert);
                    }
                }
            }

            tableAlias = table.Name;
            // The join matches the temp table's Id column to the caller's field, restricting the
            // outer query to allowed endpoints.
            return new AllowedEndpointsSqlData(statements, new SqlJoin(table.GetWithAlias(tableAlias), SqlHelper.GetFieldName(tableAlias, DbSchema.FuncConsoleGetAllowedEndpointsByTags.Id), field), table, tableAlias);
        }

        public static bool HasEndpointsListFilter()
        {
            return GetEndpointsListFilter() != null;
        }

        private static Pair<FilterItemValueGroup, string> GetEndpointsListFilter()
        {
            // get the filter from the cache
            Pair<FilterItemValueGroup, string> filterCached = ServicesRegistry.Cache.GetUser<Pair<FilterItemValueGroup, string>>("EndpointsListFilter", () => new Pair<FilterItemValueGroup, string>());
            // The cache default is an empty pair, so both parts being null means no filter was
            // set.
            if (filterCached.First == null && filterCached.Second == null)
                return null;

            return filterCached;
        }

        private static SqlStatementCollection ApplyEndpointsListFilter(SqlSelect sqlSelect, Pair<FilterItemValueGroup, string> filter, UserInfo userInfo)
        {
            AssertionException.IfArgumentNull(sqlSelect, "sqlSelect");

            // empty filter check
            if (filter == null || (filter.First == null && string.IsNullOrEmpty(filter.Second)))
                return null;

            if (userInfo == null)
                userInfo = UserInfo.Create(UserInfoInitializeModes.Basic);

            // A structured filter group takes precedence over the plain text; the text is applied
            // as a LIKE on the endpoint name only when the group is empty.
            if (!filter.First.IsEmpty())
            {
                EndpointsFilterInfoProvider infoProvider = new EndpointsFilterInfoProvider(userInfo);
                FilterGroup queryFilter = filter.First.BuildFilter(FilterInfoProviderHelper.GetFilterConfig(infoProvider, null, userInfo, FilterDestination.Data));

                if (queryFilter != null)
                {
                    SqlStatementCollection filterStatements = FilterInfoProviderHelper.BuildFilterConditionsAndJoins(infoProvider, queryFilter, sqlSelect, true);
                    // The last built statement is dropped and the rest returned only when there
                    // are at least two; otherwise nothing is returned and only conditions added to
                    // the select remain.
                    if (filterStatements.Count > 1)
                    {
                        filterStatements.RemoveAt(filterStatements.Count - 1);
                        return filterStatements;
                    }
                }
            }
            else
            { 
                // apply simple text filtering
                sqlSelect.Where.Add(DbSchema.Endpoints.Name, SqlComparisonOperator.Like, filter.Second);
            }

            return null;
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
        /// Gets the endpoints ids from nodes state.
        /// </summary>
        /// <param name="db">The database.</param>
        /// <param name="state">The nodes state.</param>
        /// <param name="allEndpointsCheck">if set to <c>true</c> all endpoints check will be performed.</param>
        /// <returns>The endpoints ids list.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="state"/> is null</exception>
        public static List<int> GetEndpointsIdsFromNodesState(IDb db, NodesState state, bool allEndpointsCheck = true)
        {
            AssertionException.IfArgumentNull(state, "state");

            // Null is returned only when all endpoints are selected and the user is authorized for
            // tag 0; callers treat null as "every endpoint".
            if (allEndpointsCheck && state.IsAllEndpoints &&
                ServicesRegistry.Authorization.CheckTag(0) != EndpointPermissions.None)
            {
                return null;
            }

            return ServicesRegistry.PermissionsProvider.GetEndpointsPermissions(db, state.GetSafeNodes(DataDestination.View), state.NodesType != NodeType.Endpoint).Select(i => i.Id).ToList();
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

        /// <summary>
        /// Gets the protected actions which require special permissions to invoke.
        /// </summary>
        /// <returns>The actions list.</returns>
        public static List<MatchActions> GetProtectedActions()
        {
            return new List<MatchActions> { MatchActions.Quarantine,
                                            MatchActions.Recycle,
                                            MatchActions.Scrub,
                                            MatchActions.Secure,
                                            MatchActions.Shred,
                                            MatchActions.NotExisting };
        }

        /// <summary>
        /// Gets the unprotected actions which can be invoked by the user.
        /// </summary>
        /// <returns>The actions list.</returns>
        public static List<MatchActions> GetUnprotectedActions()
        {
            return new List<MatchActions> { MatchActions.None,
                                            MatchActions.OpenOrLaunch,
                                            MatchActions.PasswordVault };
        }

        public static ReadOnlyCollection<MatchActions> MatchRelatedActions { get; } = new List<MatchActions> { MatchActions.None, MatchActions.Scrub, MatchActions.Ignore }.AsReadOnly();

        /// <summary>
        /// Gets the multi-row location internal types.
        /// </summary>
        /// <remarks>
        /// These types were handled as IsArchived=false in the old code
        /// </remarks>
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Multi", Justification = "CA bug: Multi is recognized in SpellCheckDictionary.xml")]
        public static ReadOnlyCollection<InternalLocationType> MultiRowLocationInternalTypes { get; } = new List<InternalLocationType> { InternalLocationType.ArchiveFile, InternalLocationType.MdbFile, InternalLocationType.ShadowFile }.AsReadOnly();
    }
}
