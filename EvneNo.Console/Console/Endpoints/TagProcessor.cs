/*
 * Keeps each tag's endpoint membership in the database in line with the tag's definition, and
 * checks who may edit tags. ProcessTag is the entry point for one tag. It marks policy
 * recalculation, then dispatches by tag type: an IP range goes to a stored procedure, an Active
 * Directory query is walked and then synchronized breadth first, and a filter tag's report ids are
 * diffed against the stored members. The instance methods share the db, the threaded processor
 * whose IsStop flag they poll to stop early, and currentLogger, which ProcessTag replaces on each
 * call. The static helpers tag endpoints from text, build the endpoint report that filter tags
 * run, and verify tag edit permissions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.DirectoryServices;
using System.Linq;
using System.Net;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;
using EvneNo.Console.Config;
using EvneNo.Console.Data;
using EvneNo.Console.Policies;
using EvneNo.Console.Reports;
using EvneNo.Console.Reports.Design;
using EvneNo.Console.Reports.Entities;
using EvneNo.Console.Reports.Filtering;
using EvneNo.Console.Security;
using EvneNo.Ldap;
using EvneNo.Security;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace EvneNo.Console.Endpoints
    {
    public class TagProcessor
        {
        #region Attributes

        /// <summary>
        /// Database used by every instance method; each method that begins a transaction here also
        /// commits it or rolls it back.
        /// </summary>
        private readonly IDb db;
        /// <summary>
        /// Never null after construction, because a DummyThreadedProcessor stands in when none is
        /// given, so the IsStop checks and CancellableDbScope always have a processor.
        /// </summary>
        private readonly IThreadedProcessor processor;
        /// <summary>
        /// Logger shared by the private processing methods; ProcessTag swaps it per call, so two
        /// ProcessTag calls running at once on one instance would log to whichever logger was set
        /// last.
        /// </summary>
        private IEventLogger currentLogger;

        #endregion

        //-----------------------------------------------------------------------
        #region Static methods

        public static DirectoryEntry CreateEntryForTagPath(ForestInfoCollection forests, NameStringValuePair serverAndPath, out ForestInfo info)
            {
            // The path argument is required, while a null or empty forest collection is an
            // ordinary case answered with null.
            if (serverAndPath == null)
                throw new ArgumentNullException("serverAndPath");
            
            // With no forests there is nothing to resolve the path against, so both the entry and
            // info come back null.
            if (forests == null || forests.Count == 0)
                {
                info = null;
                return null;
                }
            
            bool isGuidPath;
            // info can come back set but invalid; the method then returns null yet leaves info
            // assigned, which lets ProcessLdap tell an uninitialized forest apart from a path that
            // matched no forest.
            info = forests.FindForPath(serverAndPath, out isGuidPath);
            if (info == null || !info.IsValid)
                return null;

            string path = serverAndPath.Value;
            // A GUID path is handed to CreateEntryRaw unchanged; any other path goes to
            // CreateEntry together with the forest's ComputersRdn.
            if (isGuidPath)
                return info.DirectoryInfo.CreateEntryRaw(path);

            return info.DirectoryInfo.CreateEntry(path, info.Forest.ComputersRdn);
            }

        /// <summary>
        /// Builds the report behind filter tags: a main endpoint report left-joined to three
        /// sub-reports (locations with summed match counts, searches with a count and latest date,
        /// and ACL rows), each linked on its endpoint column to Endpoints.ID. ProcessFilter reads
        /// column 0 of the result rows as endpoint ids, so Endpoints.ID must stay the first column.
        /// </summary>
        public static ReportDefinition CreateFilterTagReport()
            {
            Engine engine = ReportsHelper.CreateEngine();

            //report with endpoint locations
            ReportDefinition reportLocations = new ReportDefinition(engine);
                // Column 0 of each sub-report is its join key; columns 1 to 3 are the ones the
                // main report references further down.
                FieldColumnConfig columnReportLocations_Link = reportLocations.AddColumn(engine.FindField("Locations.Endpoint"));
                reportLocations.AddColumn(engine.FindField("Matches.CurrentCount")).Aggregate = new Aggregation(AggregationType.Sum);
                reportLocations.AddColumn(engine.FindField("Matches.ProtectedCurrentCount")).Aggregate = new Aggregation(AggregationType.Sum);
                reportLocations.AddColumn(engine.FindField("Matches.UnprotectedCurrentCount")).Aggregate = new Aggregation(AggregationType.Sum);

            //report with search results
            ReportDefinition reportSearches = new ReportDefinition(engine);
                FieldColumnConfig columnReportSearches_Link = reportSearches.AddColumn(engine.FindField("Searches.Endpoint"));
                reportSearches.AddColumn(engine.FindField("Searches.ID")).Aggregate = new Aggregation(AggregationType.Count);
                reportSearches.AddColumn(engine.FindField("Searches.Date")).Aggregate = new Aggregation(AggregationType.Max);

            //report with ACL definitions
            ReportDefinition reportAcls = new ReportDefinition(engine);
                FieldColumnConfig columnReportAcls_Link = reportAcls.AddColumn(engine.FindField("Locations.Endpoint"));
                reportAcls.AddColumn(engine.FindField("Acls.Who"));
                reportAcls.AddColumn(engine.FindField("Acls.Type"));
                reportAcls.AddColumn(engine.FindField("Acls.Rights"));

            //final report
            ReportDefinition reportEndpoints = new ReportDefinition(engine);
                Field fieldEndpointId = engine.FindField("Endpoints.ID");
                // Column 0 of the main report and the target of all three ReportsLinks, so every
                // sub-report joins on the endpoint id.
                FieldColumnConfig columnEndpoints_Link = reportEndpoints.AddColumn(fieldEndpointId);

                reportEndpoints.AddColumn(engine.FindField("Endpoints.Name"));
                reportEndpoints.AddColumn(engine.FindField("Endpoints.Version"));
                reportEndpoints.AddColumn(engine.FindField("Endpoints.Platform"));
                reportEndpoints.AddColumn(engine.FindField("Endpoints.PlatformType"));
                reportEndpoints.AddColumn(engine.FindField("Endpoints.LastPoll"));
                reportEndpoints.AddColumn(engine.FindField("Endpoints.EndpointGuid"));
                reportEndpoints.AddColumn(engine.FindField("Endpoints.MACs"));

                //add reference to columns
                reportEndpoints.AddColumnRef(reportLocations.Columns[1]).Id = new Guid("90BE0E17-F727-4438-8118-DCF3D3E58C08");
                reportEndpoints.AddColumnRef(reportLocations.Columns[2]).Id = new Guid("B140B2D4-9DE0-4492-ACB7-A4F22CDCF394");
                reportEndpoints.AddColumnRef(reportLocations.Columns[3]).Id = new Guid("4496CA24-F4A3-4769-B212-FD6B4C029DA1");
                // Referenced columns get fixed Id values so each keeps the same identity every
                // time the report is rebuilt; the search count also gets a readable label.
                RefColumnConfig columnRef_ReportActivities_1 = reportEndpoints.AddColumnRef(reportSearches.Columns[1]);
                    columnRef_ReportActivities_1.Id = new Guid("8ADD87DB-5D70-433E-A885-7BF4296F3405");
                    columnRef_ReportActivities_1.Label = "Number of Searches";
                reportEndpoints.AddColumnRef(reportSearches.Columns[2]).Id = new Guid("4AA90777-A1C5-4D87-890D-01A62469E34A");

                //add filters to columns
                for (int i = 1; i <= 3; i++)
                    {
                    // i runs from 1 to 3, covering the Who, Type and Rights columns while leaving
                    // out column 0, the join key. Each reference gets a filter title of "ACL: "
                    // followed by the field's title.
                    ColumnConfig reportColumn = reportAcls.Columns[i];
                    RefColumnConfig column = reportEndpoints.AddColumnRef(reportColumn);
                    column.FilterTitle = "ACL: " + reportColumn.GetField().Title;
                    }
                
                // Every column after Endpoints.ID and Endpoints.Name is marked designed and
                // hidden, so only those two show in results while the rest stay available for
                // filtering.
                foreach (var column in reportEndpoints.Columns.Skip(2))
                    {
                    column.Designed = true;
                    column.Hidden = true;
                    }

            //add other settings
            reportEndpoints.JoinTypes[reportLocations] = SqlJoinType.LeftOuterJoin;
            // Left outer joins keep endpoints that have no location, search or ACL rows in the
            // result.
            reportEndpoints.JoinTypes[reportSearches] = SqlJoinType.LeftOuterJoin;
            reportEndpoints.JoinTypes[reportAcls] = SqlJoinType.LeftOuterJoin;

            reportEndpoints.ReportsLinks.Add(new ReportsLink(columnReportLocations_Link, columnEndpoints_Link));
            reportEndpoints.ReportsLinks.Add(new ReportsLink(columnReportSearches_Link, columnEndpoints_Link));
            reportEndpoints.ReportsLinks.Add(new ReportsLink(columnReportAcls_Link, columnEndpoints_Link));

            // A one-to-many join, such as several ACL rows for one endpoint, repeats the endpoint
            // row; Distinct collapses those repeats.
            reportEndpoints.Distinct = true;

            return reportEndpoints;
            }

        /// <summary>
        /// Splits a tag specification into paths, where "||" separates paths and "-&gt;" separates
        /// levels from parent to child. For example "A -&gt; B || C" gives [["A","B"],["C"]]. Null
        /// or blank input gives an empty list.
        /// </summary>
        public static List<List<string>> ParseTagsHierarchy(string tags)
            {
            var ret = new List<List<string>>();
            if (tags == null)
                return ret;

            tags = tags.Trim();
            if (tags.Length == 0)
                return ret;

            // RemoveEmptyEntries drops only zero-length pieces. In "A || || B" the middle piece is
            // a single space, which survives both splits and becomes a path holding one empty name
            // after trimming.
            foreach (var t in tags.Split(new[] {"||"}, StringSplitOptions.RemoveEmptyEntries))
                {
                var item = new List<string>();
                foreach (string name in t.Split(new[] {"->"}, StringSplitOptions.RemoveEmptyEntries))
                    {
                    // Trimming each name makes "A -> B" and "A->B" produce the same levels.
                    item.Add(name.Trim());
                    }
                if (item.Count > 0)
                    ret.Add(item);
                }
            return ret;
            }

        /// <summary>
        /// Tags endpoints, given by MAC address, IP address or name, under the tag paths written as
        /// dictionary keys in ParseTagsHierarchy form, creating missing tags level by level.
        /// Unknown endpoints are reported through logAction rather than stopping the run. Returns
        /// true if any Data_EnsureTag row set the flag in its second column, which the code calls
        /// an implicit tag.
        /// </summary>
        public static bool TagEndpoints(Dictionary<string, List<string>> endpointsInTags, Action<string> logAction = null)
            {
            if (endpointsInTags == null)
                throw new ArgumentNullException("endpointsInTags");

            // Wraps the optional callback so the loop below can log without checking for null each
            // time.
            Action<string> fullLogAction = info =>
                {
                if (logAction != null)
                    logAction(info);
                };
            using (var db = DbHelper.Create())
                {
                bool containsImplicitTag = false;
                // Serializable isolation for the whole run, including the transactions reopened
                // after each batch commit.
                db.BeginTransaction(IsolationLevel.Serializable, requireExceptionHandling: false);

                // Counts endpoint writes across all keys and paths since the last commit.
                int iterations = 0;
                foreach (var endpointsPair in endpointsInTags)
                    {
                    var tagsHierarchy = ParseTagsHierarchy(endpointsPair.Key);
                    if (tagsHierarchy.Count == 0)
                        continue;

                    foreach (var tags in tagsHierarchy)
                        {
                        // Each path starts at the top level. The id returned for one level is
                        // passed as the parent of the next, so after the inner loop parentId holds
                        // the deepest tag's id. For "A -> B", A is ensured with a null parent and
                        // B with A's id.
                        int? parentId = null;
                        foreach (string tag in tags)
                            {
                            using (var reader = db.CreateReader("dbo.Data_EnsureTag", CommandBehavior.SingleRow, tag, 
                                    "Administrator", parentId))
                                {
                                // When no row comes back, parentId keeps the previous level's id,
                                // and the next name is ensured under that level.
                                if (!reader.Read())
                                    continue;

                                parentId = reader.GetInt(0);
                                if (reader.GetBool(1) && !containsImplicitTag)
                                    containsImplicitTag = true;
                                }
                            }

                        //save endpoints within the current tag
                        foreach (string endpoint in endpointsPair.Value)
                            {
                            // Commits once the counter passes 1000 and resets it to 0, so the
                            // first commit follows 1000 endpoints and later ones follow every
                            // 1001, keeping each serializable transaction bounded. The endpoint
                            // list of a key is written once for each path in that key.
                            if (++iterations > 1000)
                                {
                                iterations = 0;
                                db.CommitTransaction(reopenTransaction: true);
                                db.BeginTransaction(IsolationLevel.Serializable, requireExceptionHandling: false);
                                }

                            //try mac
                            byte[] mac = ConversionHelper.ParseMacAddress(endpoint);
                            // MAC parsing is tried first, then IP, then the plain name. Each
                            // branch ends with continue, so an endpoint is tagged only by the
                            // first form it parses as.
                            if (mac != null)
                                {
                                // A return value of 0 counts as no matching endpoint and is only
                                // logged. parentId.Value throws InvalidOperationException if no
                                // level of the path returned a row.
                                if (db.ExecuteStoredProcedureWithReturnValue("dbo.Data_TagEndpointByMAC", mac, parentId.Value) == 0)
                                    fullLogAction(string.Format(@"Invalid endpoint MAC Address: ""{0}""", endpoint));

                                continue;
                                }

                            //try ip
                            var ipAddress = ConversionHelper.ParseIPAddress(endpoint);
                            if (ipAddress != null)
                                {
                                // The first four elements of the parsed address go to the
                                // procedure as separate arguments.
                                if (db.ExecuteStoredProcedureWithReturnValue("dbo.Data_TagEndpointByIP", ipAddress[0], ipAddress[1], ipAddress[2], ipAddress[3], parentId.Value) == 0)
                                    fullLogAction(string.Format(@"Invalid endpoint IP: ""{0}""", endpoint));

                                continue;
                                }

                            //try name
                            if (db.ExecuteStoredProcedureWithReturnValue("dbo.Data_TagEndpointByName", endpoint, parentId.Value) == 0)
                                fullLogAction(string.Format(@"Invalid endpoint: ""{0}""", endpoint));
                            }
                        }
                    }

                // Commits whatever was written after the last batch commit.
                if (db.Transaction != null)
                    db.CommitTransaction(reopenTransaction: true);
                // The flag covers every ensured level of every path, including those reached after
                // batch commits.
                return containsImplicitTag;
                }
            }

        /// <summary>
        /// Single-tag form that always throws SecurityException on failure instead of returning the
        /// failed ids.
        /// </summary>
        public static void VerifyTagEditPermissions(IDb db, int tagId, Guid? ownerId = null,
            TagEditPermissions required = TagEditPermissions.Modify)
            {
            VerifyTagEditPermissions(db, new[] { new Pair<int, Guid?>(tagId, ownerId) }, required, true);
            }

        /// <summary>
        /// Checks that the current user may edit each tag, in two steps. First, the tag must have
        /// some permission in the user's Tag permission dictionary. Second, for tags the user does
        /// not own, the database permission function must grant all bits of required. With
        /// throwException set, the first failure throws SecurityException; otherwise failures are
        /// collected and returned. Owners may be filled in from the database, which changes the
        /// caller's pairs.
        /// </summary>
        public static List<int> VerifyTagEditPermissions(IDb db, IList<Pair<int, Guid?>> tags,
            TagEditPermissions required = TagEditPermissions.Modify, bool throwException = true)
            {
            if (db == null)
                throw new ArgumentNullException("db");

            // Admins, an empty tag list and TagEditPermissions.None all pass at once, with an
            // empty result.
            if (tags == null || tags.Count == 0 || ServicesRegistry.AuthProvider.IsUserInAdminRole() || required == TagEditPermissions.None)
                return new List<int>();

            PermissionInfoCollection permissionsSource = ServicesRegistry.Authorization.Permissions;
            List<int> tagIds = tags.Select(p => p.First).ToList();
            var dicPermissions = permissionsSource.AsDictionary<EndpointPermissions>(PermissionType.Tag);

            // failedIds stays null in throwing mode, so a call that passes every check in that
            // mode returns null rather than an empty list.
            var failedIds = throwException ? null : new List<int>();
            foreach (int tagId in tagIds)
                {
                // A tag missing from the dictionary and a tag mapped to None both fail here.
                EndpointPermissions? memberPermissions = dicPermissions.Check(tagId);
                if (memberPermissions == null || memberPermissions == EndpointPermissions.None)
                    {
                    if (throwException)
                        throw new SecurityException();

                    failedIds.Add(tagId);
                    continue;
                    }
                }

            //check owners for tags without assigned owner
            if (tags.All(p => !p.Second.HasValue))
                {
                // Owners are loaded only when no pair carries one; if even one pair has an owner,
                // pairs without one keep null and go to the database check below. Each row writes
                // its owner into the first pair with that id.
                SqlSelect select = new SqlSelect(DbSchema.Tags);
                select.AddField(DbSchema.Tags.Id);
                select.AddField(DbSchema.Tags.OwnerId);
                select.Where.Add(DbSchema.Tags.Id, SqlComparisonOperator.EqualsAny, ValueMode.MinimalBatch, tagIds);

                using (var reader = db.CreateReader(select, CommandBehavior.Default))
                    {
                    while (reader.Read())
                        {
                        int tagId = reader.GetInt(0);
                        tags.First(t => t.First == tagId).Second = reader.GetNGuid(1);
                        }
                    }
                }

            //check tags owners
            Guid? currentUserId = SystemUser.CurrentUserId;
            // Without a current user, ownership cannot be compared, so the call throws even in
            // non-throwing mode.
            if (currentUserId == null)
                throw new SecurityException();

            var ids = new List<int>();
            // Tags owned by the current user pass without further checks. In non-throwing mode,
            // tags that already failed the dictionary check are not queried again.
            foreach (Pair<int, Guid?> item in tags)
                {
                if (item.Second != currentUserId)
                    {
                    int tagId = item.First;
                    if (throwException || !failedIds.Contains(tagId))
                        ids.Add(tagId);
                    }
                }

            if (ids.Count > 0)
                {
                // Asks the permission function for the user's permissions on the remaining tags.
                // It passes the user id as text, the current users service key and the fixed
                // argument 3, with results grouped per tag.
                var func = DbSchema.FuncDataGetTagPermissionsForUser;
                var select = new SqlSelectFunc(new SqlFuncCall(func, new object[] { currentUserId.Value.ToString(), MembershipHelper.CurrentUsersServiceKey, 
                    3 }), addGroupBy:true);
                select.AddField(func.Id);
                select.AddField(func.Permission);
                select.Where.Add(func.Id, SqlComparisonOperator.EqualsAny, ValueMode.MinimalBatch, ids);

                var membershipIds = new List<int>();
                using (var reader = db.CreateReader(select, CommandBehavior.Default))
                    {
                    while (reader.Read())
                        {
                        int tagId = reader.GetInt(0);
                        // Every bit of required must be granted. If required held two flags and
                        // the row granted only one, the AND would equal that one flag rather than
                        // required, and the tag would fail.
                        if ((reader.GetInt(1) & ((int)required)) != (int)required)
                            {
                            //no required permissions
                            if (throwException)
                                throw new SecurityException();

                            failedIds.Add(tagId);
                            continue;
                            }

                        membershipIds.Add(tagId);
                        }

                    //handle non existent membership
                    foreach (int tagId in ids)
                        {
                        // A tag that got no row from the function has no membership at all, so it
                        // fails as well.
                        if (!membershipIds.Contains(tagId))
                            {
                            //no required permissions
                            if (throwException)
                                throw new SecurityException();

                            failedIds.Add(tagId);
                            }
                        }
                    }
                }

            return failedIds;
            }

        /// <summary>
        /// Builds the filter configuration for editing a filter tag, using the same report
        /// ProcessFilter runs with runtime, code and column filters. The filter whose id is
        /// Endpoints.ID.Endpoints is then dropped, so it is not offered.
        /// </summary>
        public static FilterConfigData GetTagFilterConfig(IDb db, FilterItemValueGroup filter)
            {
            ReportDefinition reportPatterns = CreateFilterTagReport();
            var userInfo = UserInfo.Create(UserInfoInitializeModes.Basic);
            var currentFilters = reportPatterns.GetFilterConfig(
                db,
                userInfo,
                reportPatterns.GetAllFilters(FilterAvailabilities.Runtime | FilterAvailabilities.Code | FilterAvailabilities.Columns));

            //remove hidden fields from the current filter
            var filterToRemove = currentFilters.FirstOrDefault(f => f.Id.EqualsIgnoreCase("Endpoints.ID.Endpoints"));
            if (filterToRemove != null)
                currentFilters.Remove(filterToRemove);

            return new FilterConfigData(userInfo, currentFilters, filter);
            }

        #endregion

        //-----------------------------------------------------------------------
        #region Constructor

        public TagProcessor(IDb db, IThreadedProcessor processor = null)
        {
            this.db = db;
            // Substitutes a processor that is never null, so every IsStop check and
            // CancellableDbScope below can use it without a guard.
            this.processor = processor ?? new DummyThreadedProcessor();
            // Starts with a dummy logger so the private methods can log even before ProcessTag
            // supplies one.
            currentLogger = CreateDummyLogger();
            }

        #endregion

        //-----------------------------------------------------------------------
        #region Methods

        /// <summary>
        /// Creates the dummy logger.
        /// </summary>
        /// <returns>The logger.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        private static IEventLogger CreateDummyLogger()
            {
            using (var ret = new DummyEventLogger())
                return ret;
            }

        /// <summary>
        /// Refreshes one tag's endpoint membership from its definition; Simple tags have nothing to
        /// compute. With checkOnly set, only LDAP tags do any work, validating their paths, while
        /// IP range and filter tags return before changing membership.
        /// </summary>
        public void ProcessTag(TagNodeItem tag, bool checkOnly = false, IEventLogger logger = null)
            {
            if (tag == null)
                throw new ArgumentNullException("tag");

            if (tag.Type == TagType.Simple)
                return;
            
            // Sets the logger used by the private methods for this call and for later calls until
            // it is replaced.
            currentLogger = logger ?? CreateDummyLogger();

            // Runs before the switch, so recalculation is marked in both directions even for
            // checkOnly calls that return early. The second call after processing runs only if
            // this one returned true and the switch did not return.
            bool setPolicyRecalculation = PolicyRecalculationHandler.SetPolicyRecalculationByTag(db, tag.Id, SearchDirections.Both);
            // Tag types without a case do no processing but still reach the second recalculation
            // call.
            switch (tag.Type)
                {
                case TagType.IPRange:
                    if (checkOnly)
                        return;

                    ProcessIPTag(tag);
                    break;

                case TagType.LdapQuery:
                    ProcessLdapTag(tag, checkOnly);
                    if (checkOnly)
                        return;

                    break;

                case TagType.Filter:
                    if (checkOnly)
                        return;

                    ProcessFilterTag(tag);
                    break;
                }

            if (setPolicyRecalculation)
                PolicyRecalculationHandler.SetPolicyRecalculationByTag(db, tag.Id);
            }

        private void ProcessIPTag(TagNodeItem tag)
        {
            if (tag == null)
                throw new ArgumentNullException("tag");

            // A null result means the query could not be read as a range; the tag's membership is
            // left untouched.
            var range = IPRange.Parse(tag.Query);
            if (range == null)
                {
                currentLogger.Log("The IP range could not be parsed.");
                return;
                }

            //update the tag
            currentLogger.Log("Updating endpoints in the tag.");
            // The range start and end go to the stored procedure as long values, and the reader
            // runs inside a CancellableDbScope bound to the processor.
            db.BeginTransaction(IsolationLevel.ReadCommitted, false);
            using (var scope = new CancellableDbScope(processor))
                scope.Execute(() => db.CreateReader("dbo.Data_UpdateEndpointsInTagIP", tag.Id, (long)range.Start, (long)range.End), null);
            // Commits the range update before returning.
            db.CommitTransaction(reopenTransaction: true);
            }

        /// <summary>
        /// Runs the filter tag report with filter and hands the distinct endpoint ids to action
        /// inside a read-committed transaction. The transaction commits only when action returns
        /// true or is null, and is rolled back on cancellation, on a false result or on an
        /// exception. The user the report runs as decides which endpoints it can see.
        /// </summary>
        public void ProcessFilter(FilterItemValueGroup filter, Guid? ownerId, int? contextTagId, Func<List<int>, bool> action)
            {
            if (filter == null) 
                throw new ArgumentNullException("filter");

            //get list of endpoints to add + check security
            var reportPatterns = CreateFilterTagReport();
            var usersService = ServicesRegistry.SystemUsersService;

            Guid? userId = null;
            // With an owner and a context tag, the owner's rights are used only if the owner lacks
            // AllEndpointsInFilterTags; an owner who has it, or who is not found, falls back to
            // the admin. With an owner but no context tag, the owner is used directly. With no
            // owner, the admin is used.
            if (ownerId != null)
                {
                if (contextTagId != null)
                    {
                    SystemUser owner = usersService.GetUser(ownerId);

                    //check filter permission
                    if (owner != null)
                        {
                        PermissionInfoCollection permissions = ServicesRegistry.PermissionsProvider.GetUserCorePermissions(owner.Id, CorePermissionsScope.CodeOnly);
                        if (!permissions.Check(Permission.AllEndpointsInFilterTags))
                            userId = owner.Id;
                        }
                    }
                else
                    {
                    userId = ownerId;
                    }
                }

            if (userId == null)//use Admin membership
                {
                // The admin is looked up by the configured admin user name and must match exactly
                // one user.
                List<SystemUser> adminUsers = usersService.GetUsersByName(GlobalSettings.Current.Auth.AdminUserName);
                if (adminUsers.IsEmpty())
                    throw new InformationException("Admin user was not found.");

                if (adminUsers.Count != 1)
                    throw new InformationException("Admin user is ambiguous.");

                userId = adminUsers[0].Id;
                }

            //create report config
            var config = new TagFilterReportConfig(db, 
                new UserInfo
                {
                Id = userId.Value,
                UsersService = MembershipHelper.CurrentUsersServiceKey
                });

            //replace current context tag
            if (contextTagId != null)
                {
                // Filter items with the id Endpoints.ID.Tags get the context tag id as their extra
                // value, which binds that condition to the tag being processed.
                filter.Process (group =>
                    {
                    foreach (var itemValue in group.Values.OfType<FilterItemValue>().ToList())
                        {
                        if (itemValue.Id.EqualsOrdinalIgnoreCase("Endpoints.ID.Tags"))
                            itemValue.ExtraValue = contextTagId.Value;
                        }
                    return true;
                    });
                }

            //set the filter
            reportPatterns.SetFilter(filter,
                FilterAvailabilities.Runtime | FilterAvailabilities.Code | FilterAvailabilities.Columns);

            //get loaded data
            var sqls = reportPatterns.GenerateSql(config, CountSqlPlacement.Separate, true);

            //process the data
            var neededEndpoints = new List<int>();
            db.BeginTransaction(IsolationLevel.ReadCommitted, false);
            bool rollback = true;
            try
                {
                using (var scope = new CancellableDbScope(processor))
                    {
                    currentLogger.Log("Executing the filter tag report.");
                    // Execute returning false ends the method before action runs, and the finally
                    // block rolls back.
                    if (!scope.Execute(() => db.CreateReader(sqls.Select, CommandBehavior.Default),
                            reader =>
                                {
                                // Column 0 is Endpoints.ID; AddUnique keeps one entry per endpoint
                                // even when rows repeat.
                                while (reader.Read())
                                    neededEndpoints.AddUnique(reader.GetInt(0));
                                }))
                        return;
                    }

                // A false result returns with rollback still true, so any writes made by action
                // are undone.
                if (action != null && !action(neededEndpoints))
                    return;

                db.CommitTransaction(reopenTransaction: true);
                rollback = false;
                }
            finally
                {
                // Reached with rollback still true on an early return or an exception, so the
                // transaction is never left open.
                if (rollback)
                    db.RollbackTransaction();
                }
            }

        /// <summary>
        /// Runs ProcessFilter with the tag's own filter, owner and id. Its action compares the
        /// report's endpoint ids with the tag's stored members and sends only the differences to
        /// the update procedure.
        /// </summary>
        private void ProcessFilterTag(TagNodeItem tag)
            {
            ProcessFilter(tag.GetFilterFromQuery(), tag.OwnerId, tag.Id, neededEndpoints =>
                {
                //get existing endpoints
                currentLogger.Log("Loading existing endpoints.");
                var endpointsInDb = new List<int>();
                var select = new SqlSelect(DbSchema.TagsEndpoints);
                select.AddField(DbSchema.TagsEndpoints.EndpointId);
                select.Where.Add(DbSchema.TagsEndpoints.TagId, SqlComparisonOperator.Equals, tag.Id);
                using (var reader = db.CreateReader(select, CommandBehavior.Default))
                    {
                    while (reader.Read())
                        endpointsInDb.Add(reader.GetInt(0));
                    }

                //check for stop
                if (processor.IsStop)
                    return false;

                //update the tag
                var toRemove = new List<int>();
                // Splits the difference into two lists. For example, stored {1,2,3} and needed
                // {2,3,4} give toRemove {1}, and needed is cut down to {4}. Both lists are passed
                // as table parameters.
                toRemove.AddRange(endpointsInDb.Where(endpointId => !neededEndpoints.Contains(endpointId)));
                neededEndpoints.RemoveAll(endpointsInDb.Contains);

                // Returning false makes ProcessFilter roll back, which is harmless here because
                // nothing has been written yet.
                if (toRemove.Count == 0 && neededEndpoints.Count == 0)
                    {
                    currentLogger.Log("No endpoints to update.");
                    return false;
                    }

                currentLogger.Log("Updating endpoints in the tag.");
                using (var scope = new CancellableDbScope(processor))
                    {
                    if (!scope.Execute(() =>
                        db.CreateReader("dbo.Data_UpdateEndpointsInTagByIds", tag.Id,
                            SqlHelper.ToTable(toRemove, false), SqlHelper.ToTable(neededEndpoints, false)), null))
                        return false;
                    }
                // True tells ProcessFilter to commit the update.
                return true;
                });
            }

        /// <summary>
        /// Walks each Active Directory path breadth first and records what it finds into the tree
        /// under root. Computers directly under a container become endpoints of that container's
        /// tag. Organizational units, containers, domain objects and, when the setting is on,
        /// groups become child tags queued for the next level. Existing children are reused by
        /// directory id, so passing a tree in again extends it instead of duplicating entries.
        /// Nothing is written to the database here.
        /// </summary>
        public void ProcessLdap(LdapTag root, List<NameStringValuePair> paths, bool loadAllData, bool checkOnly = false)
        {
            // No paths means nothing to search, so no directory context is created.
            if (paths == null || paths.Count == 0)
                return;

            LdapHelper.ExecuteInContext(forests => //create a context if needed 
                {
                // With no forests configured there is nothing to search.
                if (forests.IsEmpty())
                    return;

                currentLogger.Log("Searching for objects.");

                //browse paths
                foreach (var path in paths)
                    {
                    using (var pathScope = currentLogger.Scope("Processing path.", new Dictionary<string, object>
                        {
                        { "Forest", path.Name },
                        { "Path", path.Value }
                        }, TraceEventType.Verbose))
                        {
                        try
                            {
                            // return leaves the whole lambda, so a stop request ends all remaining
                            // paths, not only this one.
                            if (processor.IsStop)
                                return;

                            ForestInfo info;
                            using (var rootDir = CreateEntryForTagPath(forests, path, out info))
                                {
                                // No forest matched this path, so it is skipped.
                                if (info == null)
                                    continue;

                                // A forest that matched but is invalid counts as a failure of this
                                // path and is wrapped by the catch below.
                                if (!info.IsValid)
                                    throw new DataProcessingException($"Processing of the object '{root.Name}' skipped, because the '{info.Forest.Name}' forest was not properly initialized.");

                                //validate root
                                if (checkOnly)
                                    {
                                    // Reading NativeGuid binds the entry to the directory, so an
                                    // unreachable or wrong path raises its error here; no search
                                    // is done in check mode.
                                    var id = rootDir.NativeGuid;
                                    continue;
                                    }

                                // Ids of every container queued for this path, so an object
                                // reached twice, for example through a group, is expanded only
                                // once.
                                var traversedDirIds = new List<Guid>();

                                //create entries
                                using (var entriesCreator = new LdapEntriesCreator())
                                    {
                                    //create a variable with scanable layers
                                    var queue = new Queue<Pair<LdapObject, LdapTag>>();
                                    // The root pair holds an LdapObject with no Result, so the
                                    // first iteration searches from rootDir.
                                    queue.Enqueue(new Pair<LdapObject, LdapTag>(new LdapObject(), root));

                                    while (queue.Count > 0)
                                        {
                                        if (processor.IsStop)
                                            return;

                                        //get entry
                                        Pair<LdapObject, LdapTag> currentItem = queue.Dequeue();
                                        LdapObject currentLdapObject = currentItem.First;
                                        LdapTag currentTag = currentItem.Second;

                                        var enumerator = new LdapEnumerator(info, true);
                                        // Later items open an entry from the found object's Result
                                        // through entriesCreator; the root item uses rootDir.
                                        var currentEntry = (currentLdapObject.Result != null)
                                            ? entriesCreator.NewEntry(currentLdapObject.Result)
                                            : rootDir;

                                        using (var resultScope =
                                            pathScope.Scope("Examining object {0}.", currentLdapObject.Path,
                                                TraceEventType.Verbose, currentLdapObject.Name))
                                            {
                                            //read endpoints
                                            foreach (var result in enumerator.EnumerateEntries(currentEntry, LdapObjectTypes.Computer,
                                                SearchScope.OneLevel, null, resultScope))
                                                {
                                                if (processor.IsStop)
                                                    return;

                                                resultScope.Log("Found endpoint: " + result.Name);
                                                // An endpoint already in the tag with the same
                                                // directory id is reused; only new ones are added,
                                                // carrying the directory id and path.
                                                var entry = currentTag.FindEndpointByLdapId(result.Id);
                                                if (entry == null)
                                                    {
                                                    entry = new LdapEndpoint(result.Name)
                                                        {
                                                        ActiveDirectoryId = result.Id,
                                                        ActiveDirectoryPath = result.Result.Path
                                                        };
                                                    currentTag.Endpoints.Add(entry);
                                                    }

                                                // Full endpoint data is loaded only on request;
                                                // otherwise only the name, directory id and path are
                                                // kept.
                                                if (loadAllData)
                                                    entry.LoadData(info, result);
                                                }

                                            //read other layers
                                            LdapObjectTypes searchTypeMask = LdapObjectTypes.OrganizationalUnit | LdapObjectTypes.Container | LdapObjectTypes.DomainDns;
                                            // Groups are descended into only when tag
                                            // synchronization of groups is switched on in the
                                            // settings.
                                            if (GlobalSettings.Current.AD.SynchronizeGroupsInTags)
                                                searchTypeMask |= LdapObjectTypes.Group;

                                            foreach (var result in enumerator.EnumerateEntries(currentEntry, searchTypeMask,
                                                    SearchScope.OneLevel, null, resultScope))
                                                {
                                                if (processor.IsStop)
                                                    return;

                                                resultScope.Log("Found object: " + result.Name);
                                                //check already processed object
                                                if (!traversedDirIds.AddUnique(result.Id))
                                                    {
                                                    resultScope.Log("Object already processed.");
                                                    continue;
                                                    }
                                                // A child tag already present with this directory id
                                                // is reused, so a second run adds to it instead of
                                                // creating a copy.
                                                var tag = currentTag.FindTagByLdapId(result.Id);
                                                if (tag == null)
                                                    {
                                                    tag = new LdapTag(result.Name)
                                                        {
                                                        ActiveDirectoryId = result.Id
                                                        };
                                                    currentTag.Tags.Add(tag);
                                                    }

                                                // Queued with its own search result, so the next
                                                // level is searched under this object.
                                                queue.Enqueue(new Pair<LdapObject, LdapTag>(result, tag));
                                                }
                                            }

                                        //remove entry
                                        entriesCreator.Remove(currentEntry);
                                        }
                                    }
                                }
                            }
                        catch (Exception ex)
                            {
                            //ignore the result because we don't import any data from AD
                            if (checkOnly)
                                {
                                // In check mode, a directory COM exception goes to
                                // ProcessDirectoryServicesException with the path for context and,
                                // if that call returns, is wrapped below; any other exception
                                // propagates unchanged. In normal mode every failure is wrapped
                                // with the server and path.
                                var ldapException = ex as DirectoryServicesCOMException;
                                if (ldapException != null)
                                    LdapHelper.ProcessDirectoryServicesException(ldapException, $"{path.Value} ({path.Name})");
                                else
                                    throw;
                                }

                            throw new DataProcessingException($"Object path processing failed. Server: {path.Name}, path: {path.Value}.", ex);
                            }
                        }
                    }
                });
        }

        /// <summary>
        /// Builds an LdapTag tree from the tag's paths with full endpoint data and, unless only
        /// checking, writes it to the database level by level. For each tag, its endpoints and then
        /// its child tags are synchronized before the children are queued.
        /// </summary>
        private void ProcessLdapTag(TagNodeItem tag, bool checkOnly)
        {
            //get paths from query
            var paths = tag.GetLdapPathsFromQuery();

            //create root tag
            var root = new LdapTag(tag.Name)
                {
                Id = tag.Id
                };

            //get information from AD
            ProcessLdap(root, paths, true, checkOnly);
            if (checkOnly)
                return;

            //synchronize tags
            currentLogger.Log("Synchronizing data.");
            // Queue for the breadth-first write, starting at the root, which carries the processed
            // tag's id.
            var tagQueue = new Queue<LdapTag>();
            tagQueue.Enqueue(root);
            do
                {
                LdapTag currentTag = tagQueue.Dequeue();
                if (processor.IsStop)
                    return;

                using (var tagScope = currentLogger.Scope("Synchronizing tag: " + currentTag.Name, TraceEventType.Verbose))
                    {
                    //sync endpoints + tags
                    tagScope.Log("Synchronizing endpoints.", () => currentTag.Endpoints.Join(Environment.NewLine, e => e.Name), TraceEventType.Verbose);
                    // Every dequeued tag needs a database id. The root has the tag's id; a child
                    // must have one by the time it is dequeued, which is why its parent's tags are
                    // synchronized before the children are enqueued.
                    if (currentTag.Id == null)
                        throw new ApplicationException();

                    DoLdapProcessing(currentTag.Endpoints, new EndpointLdapProcessingProvider(currentTag.Id.Value));
                    // break leaves the loop without synchronizing this tag's child tags.
                    if (processor.IsStop)
                        break;

                    tagScope.Log("Synchronizing tags.", () => currentTag.Tags.Join(Environment.NewLine, e => e.Name), TraceEventType.Verbose);
                    DoLdapProcessing(currentTag.Tags, new TagLdapProcessingProvider(currentTag.Id.Value));
                    }

                // Children are queued only after their parent's tags have been synchronized.
                currentTag.Tags.ForEach(tagQueue.Enqueue);
                }
            while (tagQueue.Count > 0);
            }

        /// <summary>
        /// Makes the stored children of one tag match entries. Rows are read through provider, and
        /// each stored row is matched to an entry by directory id or, for rows without one, by
        /// name. Matched entries take the row's Id, all entries then go to provider.InsertEntries,
        /// and unmatched rows are deleted in batches.
        /// </summary>
        private void DoLdapProcessing<T>(List<T> entries, LdapProcessingProvider<T> provider) where T : BaseLdapElement, new()
            {
            //get the current state of entries
            SqlSelect select = provider.CreateSelectSql();
            var currentEntries = new List<T>();
            using (var reader = db.CreateReader(select, CommandBehavior.Default))
                {
                while (reader.Read())
                    {
                    if (processor.IsStop)
                        return;

                    T item = provider.CreateItem(reader);
                    // Rows the provider turns into null are ignored and so are never matched or
                    // deleted.
                    if (item != null)
                        currentEntries.Add(item);
                    }
                }

            //remove current time entries and create new ones
            var toRemove = new List<T>();
            foreach (T item in currentEntries)
                {
                if (processor.IsStop)
                    return;

                //find existing entry
                T entry;
                // Rows with a directory id match only an entry with the same id, whatever the
                // names.
                if (item.ActiveDirectoryId != null)
                    entry = entries.Find(m => m.ActiveDirectoryId == item.ActiveDirectoryId);
                else
                    {
                    // A row without a directory id is matched by name only if no stored row with a
                    // directory id has the same name. Otherwise the row stays unmatched and is
                    // removed, and the directory-linked row keeps the name.
                    entry = currentEntries.Any(i => i.ActiveDirectoryId != null && i.Name.EqualsIgnoreCase(item.Name))
                        ? null
                        : entries.FirstOrDefault(m => m.Name.EqualsIgnoreCase(item.Name));
                    }

                // A matched entry takes over the existing row's Id; an unmatched row is queued for
                // deletion.
                if (entry != null)
                    {
                    //update id only
                    entry.Id = item.Id;
                    }
                else
                    {
                    //remove
                    toRemove.Add(item);
                    }
                }

            //insert entries to the database
            provider.InsertEntries(db, entries.ToList(), processor);
            // A stop after the inserts skips all deletes.
            if (processor.IsStop)
                return;

            if (toRemove.Count > 0)
                {
                //prepare sql delete with parameter
                SqlDelete sqlRemove = provider.CreateDeleteSql(out var condition);

                //execute delete
                var ids = new List<int>();
                // Puts the collected ids into the delete condition, runs the delete, and clears
                // the list for the next batch.
                var removeRemoved = new Action(() =>
                    {
                    condition.SetValues(ids);
                    db.ExecuteNonQuery(sqlRemove);
                    ids.Clear();
                    });

                //execute remove by batches
                foreach (T entry in toRemove)
                    {
                    if (processor.IsStop)
                        return;

                    ids.Add(entry.Id.Value);
                    // Flushes whenever the batch size is reached. With a batch size of 500 and
                    // 1200 rows to remove, deletes run for 500 and 500 here, and the remaining 200
                    // go after the loop.
                    if (ids.Count >= SqlHelper.GetBatchSize())
                        removeRemoved();
                    }

                // Deletes the final partial batch.
                if (ids.Count > 0)
                    removeRemoved();
                }
            }

        /// <summary>
        /// Loads the tags of one type with id, name, query and owner. Tags whose query is null or
        /// empty are skipped unless allowEmptyQuery is set.
        /// </summary>
        public List<TagNodeItem> GetTags(TagType type, bool allowEmptyQuery = false)
        {
            SqlSelect select = new SqlSelect(DbSchema.Tags);
            select.AddField(DbSchema.Tags.Id);
            select.AddField(DbSchema.Tags.Name);
            select.AddField(DbSchema.Tags.Query);
            select.AddField(DbSchema.Tags.OwnerId);
            select.Where.Add(DbSchema.Tags.Type, SqlComparisonOperator.Equals, (int)type);

            var ret = new List<TagNodeItem>();
            using (var reader = db.CreateReader(select, CommandBehavior.Default))
                {
                while (reader.Read())
                    {
                    // Read as a nullable string so that a missing query falls under the
                    // empty-query rule.
                    string query = reader.GetNString(2);
                    if (!string.IsNullOrEmpty(query) || allowEmptyQuery)
                        ret.Add(new TagNodeItem(reader.GetInt(0), string.Empty, type)
                            {
                            Name = reader.GetString(1), 
                            Query = query,
                            OwnerId = reader.GetNGuid(3)
                            });
                    }
                }

            return ret;
            }

        #endregion

        //-----------------------------------------------------------------------
        #region Inner classes

        private class TagFilterReportConfig : RuntimeConfig
            {
            //-----------------------------------------------------------------------
            #region Attributes

            private readonly IDb db;
            /// <summary>
            /// Hierarchy cached after the first read, so one report run reads it at most once.
            /// </summary>
            private TagIdNode tagsHierarchy;

            #endregion

            //-----------------------------------------------------------------------
            #region Constructor

            public TagFilterReportConfig(IDb db, UserInfo userInfo)
                : base(DataDestination.View, userInfo)
                {
                // The database is required because the tag hierarchy is read from it on demand.
                if (db == null)
                    throw new ArgumentNullException("db");

                this.db = db;
                }

            #endregion

            //-----------------------------------------------------------------------
            #region Methods

            protected override TagIdNode CreateTagsHierarchy()
            {
                // Reads the tag hierarchy from the database on the first call and returns the same
                // instance for the rest of this config's life.
                return tagsHierarchy ??= TagIdNode.Read(db);
                }

            #endregion
            }

        #endregion
        }
    }
