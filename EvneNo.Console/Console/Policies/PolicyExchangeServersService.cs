/*
 * Manages Exchange server entries on policy lists, plus the shared server configuration table. The
 * per-policy items (Id, ExchangeServerId, Mailbox) follow the same base-class pattern as the other
 * policy item services. LoadData can also join the server table so that a sort on "ServerId"
 * orders by host URL. LoadServersConfiguration reads server rows, optionally narrowed to certain
 * ids, and the audit provider also calls it to turn server ids into host URLs.
 * UpdateServersConfiguration writes a whole list through one stored procedure inside its own
 * serializable transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EvneNo.Data.SqlBuilder;
using EvneNo.Data;
using EvneNo.Console.Data;

namespace EvneNo.Console.Policies
{
    public class PolicyExchangeServersService: PolicyItemsService<ExchangeServerItem>, IPolicyExchangeServersService
	{
		#region Methods...

        /// <summary>
        /// Static, so the audit provider can call it without an instance. Column positions 0 to 6
        /// follow the AddField order below.
        /// </summary>
        public static List<ExchangeServerConfig> LoadServersConfiguration(IDb db, bool resetPassword, List<int> serverIds = null)
        {
            if (db == null)
                throw new ArgumentNullException("db");
            SqlSelect sql=	new SqlSelect(DbSchema.ExchangeServers);
			sql.AddField(DbSchema.ExchangeServers.Id);
			sql.AddField(DbSchema.ExchangeServers.HostUrl);
			sql.AddField(DbSchema.ExchangeServers.AdHost);
			sql.AddField(DbSchema.ExchangeServers.Type);
			// User and Password are selected through decrypt fields and land at positions 4 and 5.
			sql.Fields.Add(new SqlDecryptSelectField(DbSchema.ExchangeServers.User));
			sql.Fields.Add(new SqlDecryptSelectField(DbSchema.ExchangeServers.Password));
			sql.AddField(DbSchema.ExchangeServers.LdapQuery);
            // The IN filter is added only when serverIds is not empty according to IsEmpty;
            // without it, every server row is returned.
            if (!serverIds.IsEmpty())
            {
                // Literal mode places the integer ids directly into the SQL text.
                sql.Where.Add(DbSchema.ExchangeServers.Id, SqlComparisonOperator.In, ValueMode.Literal, serverIds);
            }
            var serversList = new List<ExchangeServerConfig>();
            using (DataRowReader reader = db.CreateReader(sql))
            {
                while (reader.Read())
                {
                    // Type is stored as a byte and is cast to the enum here.
                    var item = new ExchangeServerConfig
                                   {
                                       Id = reader.GetInt(0),
                                       HostUrl = reader.GetString(1),
                                       AdHost = reader.GetNString(2),
                                       Type = (ExchangeServerType)reader.GetByte(3),
                                       User = reader.GetNString(4),
                                       Password = reader.GetNString(5),
                                       LdapQuery = reader.GetNString(6)
                                   };
                    // When resetPassword is true, each item's password handler is reset before it
                    // is added; the audit provider passes false because it needs only host URLs.
                    if (resetPassword) item.PasswordHandler.ResetPassword();
                    serversList.Add(item);
                }
            }
            return serversList;
        }


        public override DbTableWithId PolicyItemTable
        {
            get
            {
                return DbSchema.PolicyExchangeServers;
            }
        }

        //********************************************************************
        ///	<summary>
        /// Loads a paged list of exchange servers associated with a policy
        ///	</summary>
        ///	<param name="db">
        ///     Database connection
        /// </param>
        ///	<param name="info">
        ///     Information about the paged request
        /// </param>
        ///	<param name="policyId">
        ///     Policy id
        /// </param>
        /// <returns>
        ///  The requested page of Exchange servers
        /// </returns>
        //********************************************************************
        public PagedDataResult<ExchangeServerItem> LoadData(IDb db, DataRequestParams info, Guid policyId)
        {
            // Unlike the database service, info is dereferenced below to inspect its sort order,
            // so it must not be null.
            if (info == null)
                throw new ArgumentNullException("info");
            SqlSelect sql = GetBaseSql();
            sql.Joins.Add(
                new SqlJoin(
                    DbSchema.PolicyElements,
                    DbSchema.PolicyElements.ElementId,
                    DbSchema.PolicyExchangeServers.PolicyListId
                )
            );
            sql.Where.Add(
                DbSchema.PolicyElements.Type,
                SqlComparisonOperator.Equals,
                (int) PolicyElementType.PolicyList
            );
            sql.Where.Add(
                DbSchema.PolicyElements.PolicyId,
                SqlComparisonOperator.Equals,
                policyId.ToString()
            );
			// Sorting by "ServerId" alone would order by the numeric id, so the server table is
			// joined and the sort field is renamed to HostUrl, which makes the list sort by host.
			// The lambda maps only "ServerId" to a new name.
			if (info.Order.Any(o => o.Field == "ServerId"))
			{
				sql.Joins.Add(new SqlJoin(
					DbSchema.ExchangeServers,
					DbSchema.ExchangeServers.Id,
					DbSchema.PolicyExchangeServers.ExchangeServerId
				));
				info.Order.UpdateFields(field => field == "ServerId" ? DbSchema.ExchangeServers.HostUrl.FieldName : null);
			}
            // Paging is keyed on the policy item Id, and rows are mapped by CreatePolicyItem.
            return DataHelper.LoadItems(db, info, sql, DbSchema.PolicyExchangeServers.Id, CreatePolicyItem);
        }

        /// <summary>
        /// A null or empty mailbox is sent as null, so blank and missing mailboxes are stored the
        /// same way. A null id means create.
        /// </summary>
        public override DataRowReader CreateEditReader(IDb db, ExchangeServerItem item, Guid policyId, bool create)
        {
            if (db == null)
                throw new ArgumentNullException("db");
            if (item == null)
                throw new ArgumentNullException("item");
            return db.CreateReader(
                "dbo.Console_UpdatePolicyExchangeServer",
                CommandBehavior.SingleRow,
                    create ? (long?) null : item.Id,
                    policyId,
                    item.ServerId,
					StringUtility.IsNullOrEmpty(item.Mailbox)
						? null
						: item.Mailbox
                );
        }

        public override SqlSelect GetBaseSql()
        {
            // Column order 0 Id, 1 ExchangeServerId, 2 Mailbox is what CreatePolicyItem reads.
            SqlSelect sql = new SqlSelect(DbSchema.PolicyExchangeServers);
			sql.AddField(DbSchema.PolicyExchangeServers.Id);
			sql.AddField(DbSchema.PolicyExchangeServers.ExchangeServerId);
			sql.AddField(DbSchema.PolicyExchangeServers.Mailbox);
			return sql;
        }

        public override ExchangeServerItem CreatePolicyItem(DataRowReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");
            return new ExchangeServerItem
                {
                    Id = reader.GetLong(0),
                    ServerId = reader.GetInt(1),
					Mailbox = reader.GetNString(2)
				};
        }

	    //********************************************************************
	    ///	<summary>
        /// Removes a list of Exchange servers from a policy list
	    ///	</summary>
	    ///	<param name="ids">
	    ///     The ids of the Exchange servers to delete
	    /// </param>
	    ///	<param name="policyId">
	    ///     The id of the owning policy
	    /// </param>
	    //********************************************************************
        public void Remove(List<long> ids, Guid policyId)
        {
            // Uses the base Remove flow; the audit provider's UpdateNamesSql makes the deletion
            // entry list host URLs.
            Remove(ids, policyId, "dbo.Console_RemovePolicyExchangeServers");
        }

        protected override PolicyItemsServiceAuditProvider<ExchangeServerItem> CreateAuditProvider()
        {
            return new PolicyExchangeServersServiceAuditProvider();
        }
	    #endregion

	    #region Implementation of IPolicyExchangeServersService

	    /// <summary>
	    /// Explicit interface member that forwards to the static method, so callers through the
	    /// interface get the same behaviour.
	    /// </summary>
	    List<ExchangeServerConfig> IPolicyExchangeServersService.LoadServersConfiguration(IDb db, bool resetPassword, List<int> serverIds)
	    {
	        return LoadServersConfiguration(db, resetPassword, serverIds);
	    }

        /// <summary>
        /// The whole list becomes one table-valued parameter of ExchangeServersTableType and is
        /// sent together with the database password in a single procedure call, which is committed
        /// as one serializable transaction.
        /// </summary>
        public void UpdateServersConfiguration(List<ExchangeServerConfig> list)
        {
            using (IDb db = DbHelper.Create())
            {
                db.BeginTransaction(IsolationLevel.Serializable, false);
                db.ExecuteStoredProcedure("dbo.Console_UpdateExchangeServers",
                                           list.ToTable(DbSchema.ExchangeServersTableType), DbHelper.DatabasePassword);

                db.CommitTransaction(true);
            }   
        }

	    #endregion
	}
}
