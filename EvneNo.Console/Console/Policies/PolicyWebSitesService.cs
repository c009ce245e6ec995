/*
 * Serves the website entries of a policy. It builds the select for PolicyWebSites, loads pages
 * filtered to one policy, writes and removes entries through stored procedures, and builds the
 * audit text for each change. GetBaseSql fixes the column positions that CreatePolicyItem reads,
 * and LoadData uses both, so the three must change together.
 */
using System;
using System.Collections.Generic;
using System.Data;

using EvneNo.Console.Auditing;
using EvneNo.Console.Data;
using EvneNo.Console.Security;

using EvneNo.Data;
using EvneNo.Data.SqlBuilder;

namespace EvneNo.Console.Policies
{
    public class PolicyWebSitesService : PolicyItemsService<WebSiteItem>, IPolicyWebSitesService
    {
        public override DbTableWithId PolicyItemTable
        {
            get { return DbSchema.PolicyWebSites; }
        }

        /// <summary>
        /// Joins PolicyElements on ElementId = PolicyListId and keeps element Type 1 for the given
        /// policy, then pages with Id as the key column.
        /// </summary>
        public PagedDataResult<WebSiteItem> LoadData(IDb db, DataRequestParams info, Guid policyId)
        {
            var sql = GetBaseSql();

            DbJoins joinsInternal = sql.Joins;
            SqlJoin sqlJoin = new SqlJoin(DbSchema.PolicyElements, DbSchema.PolicyElements.ElementId, DbSchema.PolicyWebSites.PolicyListId);
            joinsInternal.Add(sqlJoin);

            DbWhere whereInternal = sql.Where;
            whereInternal.Add(DbSchema.PolicyElements.Type, SqlComparisonOperator.Equal, 1);
            whereInternal.Add(DbSchema.PolicyElements.PolicyId, SqlComparisonOperator.Equal, policyId.ToString());

            return DataHelper.LoadItems(db, info, sql, DbSchema.PolicyWebSites.Id, CreatePolicyItem);
        }

        /// <summary>
        /// Sends a null id on create. The password and a true flag are sent only on create or when
        /// ChangePassword is set; otherwise null and false are sent. An empty User becomes null.
        /// Type is passed after the password and before the flag.
        /// </summary>
        public override DataRowReader CreateEditReader(IDb db, WebSiteItem item, Guid policyId, bool create)
        {
            if (db == null)
                throw new ArgumentNullException("db");
            if (item == null)
                throw new ArgumentNullException("item");

            var updatePassword = create || item.PasswordHandler.ChangePassword;

            return db.CreateReader("dbo.Console_UpdatePolicyWebSite", CommandBehavior.SingleRow, create ? (long?)null : item.Id,
                policyId, item.Url, StringUtility.IsNullOrEmpty(item.User) ? null : item.User,
                updatePassword ? item.PasswordHandler.GetPasswordToSave() : null, item.Type, updatePassword, DbHelper.DatabasePassword);
        }

        /// <summary>
        /// Column positions are Id 0, Url 1, User 2, Password 3, Type 4, matching the indexes
        /// CreatePolicyItem reads.
        /// </summary>
        public override SqlSelect GetBaseSql()
        {
            var base_sql = new SqlSelect(DbSchema.PolicyWebSites);

            base_sql.AddField(DbSchema.PolicyWebSites.Id);
            base_sql.AddField(DbSchema.PolicyWebSites.Url);
            base_sql.Fields.Add(new SqlDecryptSelectField(DbSchema.PolicyWebSites.User, DbSchema.PolicyWebSites.User.FieldName, true));
            base_sql.Fields.Add(new SqlDecryptSelectField(DbSchema.PolicyWebSites.Password, DbSchema.PolicyWebSites.Password.FieldName, true));
            base_sql.AddField(DbSchema.PolicyWebSites.Type);

            return base_sql;
        }

        /// <summary>
        /// Type is read as a non-nullable byte and cast to ItemIncludeType. User and Password are
        /// read with nullable getters.
        /// </summary>
        public override WebSiteItem CreatePolicyItem(DataRowReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            return new WebSiteItem()
            {
                Id = reader.GetLong(0),
                Url = reader.GetString(1),
                User = reader.GetNString(2),
                Password = reader.GetNString(3),
                Type = (ItemIncludeType)reader.GetByte(4)
            };
        }

        protected override PolicyItemsServiceAuditProvider<WebSiteItem> CreateAuditProvider()
        {
            return new PolicyWebSitesServiceAuditProvider();
        }

        public void Remove(List<long> ids, Guid policyId)
        {
            Remove(ids, policyId, "dbo.Console_RemovePolicyWebSites");
        }
    }

    public class PolicyWebSitesServiceAuditProvider : PolicyItemsServiceAuditProvider<WebSiteItem>
    {
        public override string DisplayName
        {
            get { return "Website"; }
        }

        /// <summary>
        /// Returns empty text for a null item, or for an edit with no original. A create joins Url
        /// and the Type name with FieldSeparator. An edit joins the Url change, labelled "Address",
        /// and the Type change, labelled "Scope".
        /// </summary>
        public override string BuildDetails(IDb db, WebSiteItem item, WebSiteItem original, bool create)
        {
            if (item == null)
                return string.Empty;

            if (create)
                return string.Format("{1}{0}{2}", FieldSeparator, item.Url, item.Type.GetNameFromValue(true));

            if (original == null)
                return string.Empty;

            var parts = new[]
            {
                FormatAuditFieldChange("Address", original.Url, item.Url),
                FormatAuditFieldChange("Scope", original.Type.GetNameFromValue(true), item.Type.GetNameFromValue(true)),
            };

            return parts.Join(FieldSeparator);
        }

        /// <summary>
        /// Adds the Url column to the given select. sql must not be null.
        /// </summary>
        protected override void UpdateNamesSql(SqlSelect sql)
        {
            if (sql == null)
                throw new ArgumentNullException("sql");

            sql.Fields.Add(DbSchema.PolicyWebSites.Url);
        }
    }
}
