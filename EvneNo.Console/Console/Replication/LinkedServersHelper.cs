/*
 * Manages one SQL Server linked server and builds queries that read a table both locally and
 * through it. Static helpers check the stored setting and server permissions, and look the server
 * up in sys.servers. They also rewrite a select into a CTE that unions the local rows with an
 * OPENQUERY copy, tagging rows with an IsLocal flag. DetectElementsLocations uses that query to
 * tell where ids live. The instance methods create and drop the server and its logins through
 * system stored procedures, logging each step and turning most failures into warnings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;

namespace EvneNo.Console.Replication
{
    public class LinkedServersHelper
    {
        /// <summary>
        /// The single name shared by creation, the sys.servers lookup, OPENQUERY calls and removal;
        /// every step finds the server only through it.
        /// </summary>
        public const string LinkedServerName = "EvneNoConsoleLinkedServer";

        /// <summary>
        /// Names the CTE built by ConvertToDistributedQuery, which the final SELECT * reads from.
        /// </summary>
        public const string DistributedQueryCteAlias = "Data";

        /// <summary>
        /// Bit column set to 1 on rows read locally and to 0 on rows returned through OPENQUERY.
        /// </summary>
        public const string DistributedQueryIsLocalColumnName = "IsLocal";

        private readonly IEventLogger logger;

        /// <summary>
        /// Reads SetupLinkedServers from the replication settings stored in the database; if the
        /// callback is never invoked, the result stays true.
        /// </summary>
        public static bool CanSetupLinkedServers(IDb db)
        {
            if (db == null)
            {
                throw new ArgumentNullException(nameof(db));
            }

            bool setupLinkedServers = true;
            ReplicationSettings.ProcessSetting(db, settings => { setupLinkedServers = settings.Replication.SetupLinkedServers; });

            return setupLinkedServers;
        }

        public static bool HasAlterAnyLinkedServerPermission(IDb db)
        {
            return DataHelper.HasPermission(db, "ALTER ANY LINKED SERVER");
        }

        [SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", MessageId = "Login", Justification = "LogOn makes no sense here.")]
        public static bool HasAlterAnyLoginPermission(IDb db)
        {
            return DataHelper.HasPermission(db, "ALTER ANY LOGIN");
        }

        /// <summary>
        /// Lists every column of the table in column_id order, taken from sys.columns joined to
        /// sys.types. A CASE yields 1 when the type name is xml, and such columns are converted to
        /// nvarchar under their own names.
        /// </summary>
        public static SqlSelect GenerateSqlSelectForXmlColumns(IDb db, DbTable table)
        {
            if (db == null)
            {
                throw new ArgumentNullException(nameof(db));
            }
            
            if (table == null)
            {
                throw new ArgumentNullException(nameof(table));
            }

            SqlSelect columnsSelect = new SqlSelect("sys.columns");
            columnsSelect.AddField(SqlHelper.GetUnsafeFieldName("sys.columns", "name"), null);
            SqlCaseSelectField isXmlColumnField = new SqlCaseSelectField(null, true);
            isXmlColumnField.AddWhen(SqlHelper.GetUnsafeFieldName("sys.types", "name"), SqlComparisonOperator.Equal, ValueMode.String, "xml", "1");
            isXmlColumnField.ElseValue = "0";
            columnsSelect.Fields.Add(isXmlColumnField);
            columnsSelect.Joins.Add(new SqlJoin("sys.types", SqlHelper.GetUnsafeFieldName("sys.columns", "user_type_id"), SqlHelper.GetUnsafeFieldName("sys.types", "user_type_id")));
            // The raw table name sits inside an N'...' literal for OBJECT_ID, hence the escaping.
            columnsSelect.Where.Add("object_id", SqlComparisonOperator.Equal, ValueMode.Raw, $"OBJECT_ID(N'{StringProcessors.EscapeForSql(table.RawTableName)}')");
            columnsSelect.Order.Add(new FieldOrder("column_id", true));

            SqlSelect resultingSelect = new SqlSelect(table);

            using (DataRowReader reader = db.CreateReader(columnsSelect, System.Data.CommandBehavior.Default))
            {
                while (reader.Read())
                {
                    string columnName = reader.GetString(0);

                    // Column 0 is the name and column 1 is the CASE flag; for example, an xml
                    // column Body becomes a nvarchar conversion aliased Body, while Id is added as
                    // is.
                    resultingSelect.AddField(reader.GetInt(1) != 0 ? SqlHelper.GetConvertToNVarCharField(columnName, columnName) : columnName, null);
                }
            }

            return resultingSelect;
        }

        /// <summary>
        /// Serializes the select to text at call time, escapes it for a quoted literal and returns
        /// SELECT * FROM OPENQUERY(server, '...'). Later changes to the passed select never reach
        /// the returned one.
        /// </summary>
        public static SqlSelect WrapInOpenQuery(SqlSelect sql)
        {
            if (sql == null)
            {
                throw new ArgumentNullException(nameof(sql));
            }

            string query = StringProcessors.EscapeForSql(sql.ToString());

            SqlSelect openQuerySelect = new SqlSelect(string.Format("OPENQUERY({0}, '{1}')", LinkedServerName, query));
            openQuerySelect.AddField("*", null);

            return openQuerySelect;
        }

        /// <summary>
        /// Produces WITH Data AS (local select UNION OPENQUERY copy) SELECT * FROM Data, ordered by
        /// the original order. The passed select is changed in place: its order is emptied and,
        /// with addIsLocalColumn, it ends up holding IsLocal = 1.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1702:CompoundWordsShouldBeCasedCorrectly", MessageId = "addIs", Justification = "Makes no sense.")]
        public static SqlStatementCollection ConvertToDistributedQuery(SqlSelect sql, bool addIsLocalColumn = true)
        {
            if (sql == null)
            {
                throw new ArgumentNullException(nameof(sql));
            }

            // Appends CAST(0 or 1 AS bit) AS IsLocal and returns the field so it can be removed
            // again.
            Func<bool, SqlSelectField> addIsLocalField = isLocal =>
                sql.AddField(string.Format("CAST({0} AS bit) AS ", isLocal ? 1 : 0) + DistributedQueryIsLocalColumnName, null);

            // The remote copy needs IsLocal = 0, so the 0 field is added before WrapInOpenQuery
            // serializes the select, and it is swapped for 1 afterwards for the local half.
            SqlSelectField localIsLocalField = addIsLocalColumn ? addIsLocalField(false) : null;
            List<FieldOrder> originalOrder = sql.Order.ToList();

            // SQL Server rejects ORDER BY inside a CTE without TOP, so the order is stripped
            // before serializing and reapplied to the outer select over the combined rows.
            sql.Order.Clear();

            SqlSelect openQuerySelect = WrapInOpenQuery(sql);

            if (localIsLocalField != null)
            {
                sql.RemoveField(localIsLocalField);
                addIsLocalField(true);
            }

            SqlSelect result = new SqlSelect(DistributedQueryCteAlias);
            result.AddField("*", null);
            result.Order.AddRange(originalOrder);

            SqlStatementCollection sqlWithCte = new SqlStatementCollection(false);
            sqlWithCte.Add(new CteBeginStatement(DistributedQueryCteAlias, true));
            sqlWithCte.Add(sql);
            // UNION drops duplicate rows, but with IsLocal present a row found on both servers
            // differs in that column and comes back twice.
            sqlWithCte.Add(new SqlSimpleClause("UNION"));
            sqlWithCte.Add(openQuerySelect);
            sqlWithCte.Add(new CteEndStatement());
            sqlWithCte.Add(result);

            return sqlWithCte;
        }

        public static int? GetLinkedServerId(IDb db)
        {
            if (db == null)
            {
                throw new ArgumentNullException(nameof(db));
            }

            SqlSelect serversSelect = new SqlSelect("sys.servers");
            serversSelect.AddField("server_id", null);
            serversSelect.Where.Add("name", SqlComparisonOperator.Equal, LinkedServerName);

            return db.ExecuteNIntScalar(serversSelect);
        }

        /// <summary>
        /// True when any pair is local, otherwise the first pair's flag. For example, (id, true)
        /// and (id, false) give true; only (id, false) gives false; no row gives (id, null) and so
        /// null.
        /// </summary>
        public static bool? DetectElementLocation(IDb db, DbTableWithId table, Guid id)
        {
            List<Pair<Guid, bool?>> result = DetectElementsLocations(db, table, new[] { id });

            return result.Count == 0 ? null : (result.Any(p => p.Second == true) ? true : result.First().Second);
        }

        /// <summary>
        /// Pairs each id with true for local, false for remote only, or null when found nowhere. An
        /// id present on both servers yields two pairs, so the list can be longer than ids.
        /// </summary>
        public static List<Pair<Guid, bool?>> DetectElementsLocations(IDb db, DbTableWithId table, IList<Guid> ids)
        {
            if (db == null)
            {
                throw new ArgumentNullException(nameof(db));
            }

            if (table == null)
            {
                throw new ArgumentNullException(nameof(table));
            }

            if (ids == null || ids.Count == 0)
            {
                return new List<Pair<Guid, bool?>>();
            }
            
            // With replication off there is no linked server to ask, so no query is run.
            if (!ReplicationSettings.Current.Replication.IsReplicationEnabled)
            {
                return ids.Select(id => new Pair<Guid, bool?>(id, true)).ToList();
            }

            List<Pair<Guid, bool?>> localIds = new List<Pair<Guid, bool?>>();
            SqlSelect dataSelect = new SqlSelect(table);
            dataSelect.AddField(table.Id, null);
            dataSelect.Where.Add(table.Id, SqlComparisonOperator.InSet, ValueMode.String, ids);

            SqlStatementCollection distributedQuery = ConvertToDistributedQuery(dataSelect);

            using (DataRowReader dataReader = db.CreateReader(distributedQuery, System.Data.CommandBehavior.Default))
            {
                while (dataReader.Read())
                {
                    localIds.Add(new Pair<Guid, bool?>(dataReader.GetGuid(0), dataReader.GetBool(1)));
                }
            }

            // Ids that no row came back for are appended with a null location, after all rows read
            // from the query.
            foreach (Guid id in ids)
            {
                if (!localIds.Any(p => p.First == id))
                {
                    localIds.Add(new Pair<Guid, bool?>(id, null));
                }
            }

            return localIds;
        }

        public LinkedServersHelper(IEventLogger logger = null)
        {
            this.logger = logger ?? EventLogger.CreateDebugLog();
        }

        /// <summary>
        /// Recreates the linked server pointing at linkedDb's data source and catalog. Returns
        /// false when the setting is off, when ALTER ANY LINKED SERVER is missing, or when ALTER
        /// ANY LOGIN is missing after the server was added without logins.
        /// </summary>
        public bool SetupLinkedServers(IDb db, IDb linkedDb)
        {
            if (db == null)
            {
                throw new ArgumentNullException(nameof(db));
            }

            if (linkedDb == null)
            {
                throw new ArgumentNullException(nameof(linkedDb));
            }

            using (var scope = logger.Scope("Setting up the '{0}' linked server at '{1}'.", TraceEventType.Verbose, LinkedServerName, db.CreateConnectionStringBuilder().DataSource))
            {
                if (!CanSetupLinkedServers(db))
                {
                    scope.Log("Skipping creation of the linked server, because the related option is disabled in the database.");
                    return false;
                }

                if (!HasAlterAnyLinkedServerPermission(db))
                {
                    scope.Log("Skipping creation of the linked server, because of the missing ALTER ANY LINKED SERVER permission.");
                    return false;
                }

                scope.Log("Attempting to remove any existing setup.");
                // Drops any existing definition first so the new one takes linkedDb's current
                // details; RemoveLinkedServer logs its failures instead of throwing.
                RemoveLinkedServer(db);

                try
                {
                    // A server still found here means removal did not succeed, so the existing
                    // definition is kept and true is returned.
                    if (GetLinkedServerId(db) != null)
                    {
                        logger.Log("The linked server exists. Skipping its creation.");
                        return true;
                    }

                    SqlConnectionStringBuilder remoteConnStrBuilder = linkedDb.CreateConnectionStringBuilder();

                    scope.Log("Adding the linked server.");
                    // Arguments: server name, empty product name, the SQLNCLI provider, the remote
                    // data source, no location or provider string, and the remote catalog. A
                    // nonzero return code becomes an exception.
                    int result = db.ExecuteStoredProcedureWithReturnValue("sp_addlinkedserver", LinkedServerName, string.Empty, "SQLNCLI", remoteConnStrBuilder.DataSource, null, null, remoteConnStrBuilder.InitialCatalog);
                    if (result != 0)
                    {
                        throw new ApplicationException("The linked server failed to be created.");
                    }

                    scope.Log("Setting the server's options.");
                    // Collation compatible declares the remote collation equal to the local one,
                    // so character comparisons can be evaluated remotely.
                    result = db.ExecuteStoredProcedureWithReturnValue("sp_serveroption", LinkedServerName, "collation compatible", "on");
                    if (result != 0)
                    {
                        throw new ApplicationException("The linked server options could not be set.");
                    }

                    if (!HasAlterAnyLoginPermission(db))
                    {
                        scope.Log("Skipping creation of the linked server logins, because of the missing ALTER ANY LOGIN permission.");
                        return false;
                    }

                    // Follows linkedDb's authentication: with integrated security every local
                    // login connects as itself; otherwise every local login maps to the user and
                    // password from linkedDb's connection string.
                    if (remoteConnStrBuilder.IntegratedSecurity)
                    {
                        scope.Log("Adding the impersonating linked server login.");
                        result = db.ExecuteStoredProcedureWithReturnValue(
                                     "sp_addlinkedsrvlogin",
                                     LinkedServerName,
                                     "true",
                                     null,
                                     null,
                                     null
                                 );

                        if (result != 0)
                        {
                            throw new ApplicationException("The linked server impersonating login could not be added.");
                        }
                    }
                    else
                    {
                        scope.Log("Adding the '{0}' linked server login.", remoteConnStrBuilder.UserID);

                        result = db.ExecuteStoredProcedureWithReturnValue(
                                     "sp_addlinkedsrvlogin",
                                     LinkedServerName,
                                     "false",
                                     null,
                                     remoteConnStrBuilder.UserID,
                                     remoteConnStrBuilder.Password
                                 );

                        if (result != 0)
                        {
                            throw new ApplicationException("The linked server SQL Server login could not be added.");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Failures of any step in the try, including the exceptions raised for nonzero
                    // return codes, are only logged as a warning, and the method still reaches
                    // return true.
                    scope.Log("The operation failed. Exception: {0}.", TraceEventType.Warning, ex.Message);
                }
            }

            return true;
        }

        /// <summary>
        /// Drops the login mappings, then the server. It returns without dropping anything when the
        /// setting is off, when ALTER ANY LINKED SERVER is missing, or when the server is absent;
        /// if those checks throw, the drop is still attempted.
        /// </summary>
        public void RemoveLinkedServer(IDb db)
        {
            if (db == null)
            {
                throw new ArgumentNullException(nameof(db));
            }

            using (var scope = logger.Scope("Removing the '{0}' linked server at '{1}'.", TraceEventType.Verbose, LinkedServerName, db.CreateConnectionStringBuilder().DataSource))
            {
                try
                {
                    if (!CanSetupLinkedServers(db))
                    {
                        scope.Log("Skipping removal of the linked server, because the related option is disabled in the database.");
                        return;
                    }

                    if (!HasAlterAnyLinkedServerPermission(db))
                    {
                        scope.Log("Skipping removal of the linked server, because of the missing ALTER ANY LINKED SERVER permission.");
                        return;
                    }

                    scope.Log("Looking for the linked server.");
                    int? linkedServerId = GetLinkedServerId(db);
                    if (!linkedServerId.HasValue)
                    {
                        scope.Log("The linked server was not found.");
                        return;
                    }

                    if (HasAlterAnyLoginPermission(db))
                    {
                        SqlSelect loginsSelect = new SqlSelect("sys.linked_logins");
                        loginsSelect.AddField("name", null);
                        // The left join supplies the local login name; the default mapping for all
                        // logins (local_principal_id 0) has no principal, so its name is null.
                        loginsSelect.Joins.Add(new SqlJoin(SqlJoinType.Left, "sys.server_principals", "local_principal_id", "principal_id"));
                        loginsSelect.Where.Add("server_id", SqlComparisonOperator.Equal, linkedServerId.Value);
                        // Keeps mappings tied to a specific local login, plus the default mapping
                        // when it uses stored remote credentials instead of the caller's own.
                        SqlConditions loginConditions = new SqlConditions(SqlLogicalOperator.Or, false)
                        {
                            { "local_principal_id", SqlComparisonOperator.NotEqual, 0 },
                            { "uses_self_credential", SqlComparisonOperator.Equal, 0 }
                        };
                        loginsSelect.Where.Add(loginConditions);

                        scope.Log("Looking for associated logins.");

                        List<string> remoteLogins = new List<string>();

                        using (DataRowReader loginsReader = db.CreateReader(loginsSelect, CommandBehavior.Default))
                        {
                            while (loginsReader.Read())
                            {
                                remoteLogins.AddUnique(loginsReader.GetNString(0));
                            }
                        }

                        foreach (string remoteLogin in remoteLogins)
                        {
                            scope.Log("Removing the {0} login.", TraceEventType.Information, StringUtility.IsNullOrEmpty(remoteLogin) ? "USE SELF" : remoteLogin);
                            db.ExecuteStoredProcedure("sp_droplinkedsrvlogin", LinkedServerName, remoteLogin);
                        }
                    }
                    else
                    {
                        scope.Log("Skipping removal of the linked server logins, because of the missing ALTER ANY LOGIN permission.");
                    }
                }
                catch (Exception ex)
                {
                    scope.Log("The operation failed. Exception: {0}.", TraceEventType.Warning, ex.Message);
                }

                try
                {
                    scope.Log("Attempting to remove the linked server.");
                    // The droplogins option also removes mappings left by the loop above. This
                    // step has its own try, so it runs even when the login cleanup failed.
                    db.ExecuteStoredProcedure("sp_dropserver", LinkedServerName, "droplogins");
                }
                catch (Exception ex)
                {
                    scope.Log("The operation failed. Exception: {0}.", TraceEventType.Warning, ex.Message);
                }
            }
        }
    }
}
