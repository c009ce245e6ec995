/*
 * Serves the remote-computer entries of a policy. It builds the select for the
 * PolicyRemoteComputers table, loads pages of entries, writes single entries through a stored
 * procedure, removes them, and moves one entry within the list. GetBaseSqlInternal and
 * CreatePolicyItemInternal share one column order, and the row mapper reads each row by position
 * in that order. LoadData and the base-class overrides reuse these two static helpers. The audit
 * provider class below supplies the display name and change text that auditing records for each
 * entry.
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
    public class PolicyRemoteComputersService : PolicyItemsService<RemoteComputerItem>, IPolicyRemoteComputersService
    {
        public override DbTableWithId PolicyItemTable
        {
            get { return DbSchema.PolicyRemoteComputers; }
        }

        /// <summary>
        /// Joins PolicyElements on ElementId = PolicyListId and keeps rows whose element Type is 1
        /// and whose PolicyId matches. It then lets the optional updateSql callback add its own
        /// changes before paging. info is checked first because its Order is changed further down.
        /// </summary>
        public static PagedDataResult<RemoteComputerItem> LoadData(IDb db, DataRequestParams info, Guid policyId, Action<SqlSelect> updateSql)
        {
            if (info == null)
                throw new ArgumentNullException("info");

            SqlSelect sql = GetBaseSqlInternal();

            DbJoins joinsInternal = sql.Joins;
            SqlJoin sqlJoin = new SqlJoin(DbSchema.PolicyElements, DbSchema.PolicyElements.ElementId, DbSchema.PolicyRemoteComputers.PolicyListId);
            joinsInternal.Add(sqlJoin);

            DbWhere whereInternal = sql.Where;
            whereInternal.Add(DbSchema.PolicyElements.Type, SqlComparisonOperator.Equal, 1);
            whereInternal.Add(DbSchema.PolicyElements.PolicyId, SqlComparisonOperator.Equal, policyId.ToString());

            if (updateSql != null)
                updateSql(sql);

            // Registers Mode and Type with the enum types they hold, so the requested order knows
            // which sort fields are enum-valued.
            info.Order.UpdateEnumFields(new[]
            {
                new Pair<SqlFieldName, Type>(DbSchema.PolicyRemoteComputers.Mode, typeof(RemoteComputerMode)),
                new Pair<SqlFieldName, Type>(DbSchema.PolicyRemoteComputers.Type, typeof(RemoteComputerType)),
            });

            // A sort on User is redirected to the expression from SqlHelper.GetDecryptField,
            // because the column is selected through SqlDecryptSelectField rather than directly.
            // The lambda returns null for every other field.
            info.Order.UpdateFields(
                field => field == DbSchema.PolicyRemoteComputers.User.FieldName ? SqlHelper.GetDecryptField(DbSchema.PolicyRemoteComputers.User) : null);

            // Each row goes through CreatePolicyItemInternal, with Id passed as the key column.
            return DataHelper.LoadItems(db, info, sql, DbSchema.PolicyRemoteComputers.Id, CreatePolicyItemInternal);
        }

        public PagedDataResult<RemoteComputerItem> LoadData(IDb db, DataRequestParams info, Guid policyId)
        {
            return LoadData(db, info, policyId, null);
        }

        /// <summary>
        /// When create is true, the id is sent as null. The password is sent, with the flag set to
        /// true, only when creating or when PasswordHandler.ChangePassword is set. An edit without
        /// a new password sends null and false. An empty User is sent as null.
        /// </summary>
        public override DataRowReader CreateEditReader(IDb db, RemoteComputerItem item, Guid policyId, bool create)
        {
            if (db == null)
                throw new ArgumentNullException("db");
            if (item == null)
                throw new ArgumentNullException("item");

            var updatePassword = create || item.PasswordHandler.ChangePassword;

            return db.CreateReader("dbo.Console_UpdatePolicyRemoteComputer", CommandBehavior.SingleRow, create ? (long?)null : item.Id,
                policyId, item.Address,
                item.Type, item.Mode,
                StringUtility.IsNullOrEmpty(item.User) ? null : item.User,
                updatePassword ? item.PasswordHandler.GetPasswordToSave() : null, updatePassword, DbHelper.DatabasePassword,
                item.ContextId, false);
        }

        public override SqlSelect GetBaseSql()
        {
            return GetBaseSqlInternal();
        }

        public override RemoteComputerItem CreatePolicyItem(DataRowReader reader)
        {
            return CreatePolicyItemInternal(reader);
        }

        protected override PolicyItemsServiceAuditProvider<RemoteComputerItem> CreateAuditProvider()
        {
            return new PolicyRemoteComputersServiceAuditProvider();
        }

        public void Remove(List<long> ids, Guid policyId)
        {
            Remove(ids, policyId, "dbo.Console_RemovePolicyRemoteComputers");
        }

        /// <summary>
        /// Runs in a Serializable transaction. It checks permissions, then the procedure moves the
        /// entry, with increase choosing the direction. It then writes an audit line, "Remote
        /// Machines Order Changed", built from "{0}s" and the display name. All of this happens
        /// before CommitTransaction, so if any step throws, the commit is not reached.
        /// </summary>
        public void ChangeOrder(long id, bool increase, Guid policyId)
        {
            using (var db = DbHelper.Create())
            {
                db.BeginTransaction(IsolationLevel.Serializable);

                PoliciesDataHandler.VerifyPermissions(db, policyId, BasicPermissions.All);

                db.ExecuteStoredProcedure("dbo.Console_MovePolicyRemoteComputer", id, increase, policyId);

                PoliciesDataHandler.AuditPolicyChange(db, policyId, audit =>
                {
                    var display = CreateAuditProvider().DisplayName;

                    audit.AddFormat("{0}s Order Changed", display);
                });

                db.CommitTransaction();
            }
        }

        /// <summary>
        /// This field order is the column order that CreatePolicyItemInternal reads by index: Id 0,
        /// Address 1, Type 2, Mode 3, User 4, Password 5, SortOrder 6, ContextId 7. Adding or
        /// reordering a field here must be matched there.
        /// </summary>
        static SqlSelect GetBaseSqlInternal()
        {
            var base_sql = new SqlSelect(DbSchema.PolicyRemoteComputers);

            base_sql.AddField(DbSchema.PolicyRemoteComputers.Id);
            base_sql.AddField(DbSchema.PolicyRemoteComputers.Address);
            base_sql.AddField(DbSchema.PolicyRemoteComputers.Type);
            base_sql.AddField(DbSchema.PolicyRemoteComputers.Mode);
            base_sql.Fields.Add(new SqlDecryptSelectField(DbSchema.PolicyRemoteComputers.User, DbSchema.PolicyRemoteComputers.User.FieldName, true));
            base_sql.Fields.Add(new SqlDecryptSelectField(DbSchema.PolicyRemoteComputers.Password, DbSchema.PolicyRemoteComputers.Password.FieldName, true));
            base_sql.AddField(DbSchema.PolicyRemoteComputers.SortOrder);
            base_sql.AddField(DbSchema.PolicyRemoteComputers.ContextId);

            return base_sql;
        }

        /// <summary>
        /// Type and Mode are read as nullable bytes and cast to nullable enums, so a NULL column
        /// stays null. User, Password and ContextId are read with nullable getters as well.
        /// </summary>
        static RemoteComputerItem CreatePolicyItemInternal(DataRowReader reader)
        {
            var item = new RemoteComputerItem
            {
                Id = reader.GetLong(0),
                Address = reader.GetString(1),
                Type = (RemoteComputerType?)reader.GetNByte(2),
                Mode = (RemoteComputerMode?)reader.GetNByte(3),
                User = reader.GetNString(4),
                Password = reader.GetNString(5),
                SortOrder = reader.GetInt(6),
                ContextId = reader.GetNInt(7)
            };

            return item;
        }
    }

    class PolicyRemoteComputersServiceAuditProvider : PolicyItemsServiceAuditProvider<RemoteComputerItem>
    {
        public override string DisplayName
        {
            get { return "Remote Machine"; }
        }

        /// <summary>
        /// Returns empty text for a null item, or for an edit with no original. For a create it
        /// joins Address, the Type name and the Mode name with FieldSeparator, giving "host1",
        /// separator, type name, separator, mode name. For an edit it joins the
        /// FormatAuditFieldChange results for Address, Type and Mode.
        /// </summary>
        public override string BuildDetails(IDb db, RemoteComputerItem item, RemoteComputerItem original, bool create)
        {
            if (item == null)
                return string.Empty;

            if (create)
                return string.Format("{1}{0}{2}{0}{3}", FieldSeparator,
                    item.Address, item.Type.GetNameFromValue(true), item.Mode.GetNameFromValue(true));

            if (original == null)
                return string.Empty;

            var parts = new[]
            {
                FormatAuditFieldChange("Address", original.Address, item.Address),
                FormatAuditFieldChange("Type", original.Type.GetNameFromValue(true), item.Type.GetNameFromValue(true)),
                FormatAuditFieldChange("Mode", original.Mode.GetNameFromValue(true), item.Mode.GetNameFromValue(true)),
            };

            return parts.Join(FieldSeparator);
        }

        /// <summary>
        /// Adds the Address column to the given select. sql must not be null.
        /// </summary>
        protected override void UpdateNamesSql(SqlSelect sql)
        {
            if (sql == null)
                throw new ArgumentNullException("sql");

            sql.Fields.Add(DbSchema.PolicyRemoteComputers.Address);
        }
    }
}
