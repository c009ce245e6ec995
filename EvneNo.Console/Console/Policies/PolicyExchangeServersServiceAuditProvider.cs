/*
 * Builds audit text for Exchange server item changes, showing host URLs instead of raw server ids.
 * BuildDetails loads the new server, and the old one if it changed, through
 * PolicyExchangeServersService.LoadServersConfiguration. UpdateNamesSql joins the server table so
 * the inherited GenerateNames lists host URLs for deleted items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;
using EvneNo.Console.Data;

namespace EvneNo.Console.Policies
{
    internal class PolicyExchangeServersServiceAuditProvider: PolicyItemsServiceAuditProvider<ExchangeServerItem>
    {
		#region Methods...

        public override string DisplayName
        {
            get
            {
                // Produces entries such as "Exchange Server Added", or "Exchange Servers Deleted"
                // through the default "s" plural suffix.
                return "Exchange Server";
            }
        }

        //********************************************************************
        ///	<summary>
        /// Builds a detailed information about an update
        ///	</summary>
        ///	<param name="original">
        ///     The original version of the item
        /// </param>
        ///	<param name="create">
        ///     Indicates if this is a new item
        /// </param>
        //********************************************************************
        public override string BuildDetails(IDb db, ExchangeServerItem item, ExchangeServerItem original, bool create)
        {
            // With no connection, no lookup is possible, so the entry is written without details.
            if (db == null)
                return string.Empty;
            // The list holds one id when the server did not change, and two when it moved.
            var ids = new List<int>{ item.ServerId };
            if (original != null && original.ServerId != item.ServerId)
                ids.Add(original.ServerId);
            var list = PolicyExchangeServersService.LoadServersConfiguration(db, false, ids);
            var clusterA = list.FirstOrDefault(s => s.Id == item.ServerId);
            // A create entry reads "host | mailbox"; if server 3 has no configuration row, it
            // falls back to "3 | mailbox".
            if (create)
                return string.Format("{1}{0}{2}", FieldSeparator,
                                     clusterA == null ? item.ServerId.ToString() : clusterA.HostUrl,
                                     item.Mailbox);
            // original is not null here, because the base Update skips BuildDetails when an edit
            // has no original item.
            var clusterB = list.FirstOrDefault(s => s.Id == original.ServerId);
            // Example: "Server: 'a' -> 'b' | Mailbox: 'x'", where an unchanged field shows only
            // its current value.
            return new[]
            {
                FormatAuditFieldChange("Server", 
                                       clusterB == null ? original.ServerId.ToString() : clusterB.HostUrl,
                                       clusterA == null ? item.ServerId.ToString() : clusterA.HostUrl),
                FormatAuditFieldChange(
                    "Mailbox", 
                    StringUtility.IsNullOrEmpty(original.Mailbox) ? string.Empty : original.Mailbox,
                    StringUtility.IsNullOrEmpty(item.Mailbox) ? string.Empty : item.Mailbox)
            }.Join(FieldSeparator);
        }

        protected override void UpdateNamesSql(SqlSelect sql)
        {
            if (sql == null)
                throw new ArgumentNullException("sql");
            // HostUrl becomes column 0, which the base ReadName reads for each removed item.
            sql.Fields.Add(DbSchema.ExchangeServers.HostUrl);
            sql.Joins.Add(
                new SqlJoin(
                    DbSchema.ExchangeServers,
                    DbSchema.ExchangeServers.Id, 
                    DbSchema.PolicyExchangeServers.ExchangeServerId
                )
            );
        }
		#endregion
    }
}
