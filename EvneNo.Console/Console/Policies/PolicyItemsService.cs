using System;
using System.Collections.Generic;
using System.Data;
using EvneNo.Data;
using EvneNo.Console.Auditing;
using EvneNo.Data.SqlBuilder;
using EvneNo.Console.Data;
using EvneNo.Console.Security;

namespace EvneNo.Console.Policies
{
    //********************************************************************
    /// <summary>
    /// Abstract base class for policy items services
    ///	</summary>
    //********************************************************************
    public abstract class PolicyItemsService<TItem> where TItem: PolicyBaseListItem
    {
		#region Methods...

        public abstract DbTableWithId PolicyItemTable { get; }

        //********************************************************************
        /// <summary>
        /// Creates a database reader for editing an item
        /// </summary>
        /// <returns>
        /// A database reader that can be used for editing an item
        /// </returns>
        //********************************************************************
        public abstract DataRowReader CreateEditReader(IDb db, TItem item, Guid policyId, bool create);

        //********************************************************************
        ///	<summary>
        /// Builds up basic SqlSelect for reading an item with public information
        ///	</summary>
        //********************************************************************
        public abstract SqlSelect GetBaseSql();

        //********************************************************************
        ///	<summary>
        /// Creates an item based on a given database reader
        ///	</summary>
        ///	<param name="reader">
        ///     The database reader for reading the information
        /// </param>
        //********************************************************************
        public abstract TItem CreatePolicyItem(DataRowReader reader);

        //********************************************************************
        ///	<summary>
        /// Creates an audit provider
        ///	</summary>
        //********************************************************************
        protected abstract PolicyItemsServiceAuditProvider<TItem> CreateAuditProvider();

	    //********************************************************************
	    ///	<summary>
	    ///     Updates or adds an item, and updates the version of the related policy and policy list.
        /// Unlike voter and group list, these policy elements do not have a default item.
	    ///	</summary>
	    ///	<param name="policyId">
	    ///     The policy id
	    /// </param>
	    ///	<param name="item">
	    ///     The item to update
	    /// </param>
	    ///	<param name="createNew">
	    ///     Indicates if the item should be updated or a new one created
	    /// </param>
	    /// <returns>
	    /// The item's id
	    /// </returns>
	    //********************************************************************
        public long? Update(Guid policyId, TItem item, bool createNew)
        {
            // Public entry point: runs in its own serializable transaction, always bumps versions
            // and always checks permissions.
            using (IDb db = DbHelper.Create())
            {
                db.BeginTransaction(IsolationLevel.Serializable, false);
                long? id = Update(db, policyId, item, createNew, true, true);
                db.CommitTransaction(true);
                return id;
            }
        }

	    //********************************************************************
	    ///	<summary>
	    ///     Updates or adds an item, and optionally updates the version of the related policy and policy list.
        /// Unlike voter and group list, these policy elements do not have a default item.
	    ///	</summary>
	    ///	<param name="db">
	    ///     The database connection
	    /// </param>
	    ///	<param name="policyId">
	    ///     The policy id
	    /// </param>
	    ///	<param name="item">
	    ///     The item to update
	    /// </param>
	    ///	<param name="createNew">
	    ///     Indicates if the item should be updated or a new one created
	    /// </param>
	    ///	<param name="updateVersions">
	    ///     Indicates if to update the versions of the policy and the policy list
	    /// </param>
        /// <param name="verifyPermissions">
        ///     Indicates if the caller user's rights should be validated
        /// </param>
	    /// <returns>
	    /// The item's id
	    /// </returns>
	    //********************************************************************
        public long? Update(IDb db, Guid policyId, TItem item, bool createNew, bool updateVersions, bool verifyPermissions)
        {
            // Permissions are checked before anything is read or written, so a refused caller
            // changes nothing.
            if (verifyPermissions) PoliciesDataHandler.VerifyPermissions(db, policyId, BasicPermissions.All);
            bool audit = CanAudit();
            // The original is loaded before the edit, only when auditing an update, so the audit
            // can show old values.
            TItem orginalItem = !audit || createNew ? default(TItem) : LoadPolicyItem(db, item.Id);
            long? id;
            Guid? policyListId;
            using (DataRowReader reader = CreateEditReader(db, item, policyId, createNew))
            {
                if(reader.Read())
                {
                    // A null id from the procedure is treated as a duplicate row.
                    id = reader.GetNLong(0);
                    if (!id.HasValue)
                        throw new InformationException("The row duplicates another row.");
                    // The policy list id is needed for version bumps; a null value means the
                    // item's list was not found.
                    policyListId = reader.GetNGuid(1);
                    if (!policyListId.HasValue)
                        throw new InformationException("The internal data is inconsistent, please refresh the list and retry the operation.");
                }
                else
                    throw new InformationException("The row could not be updated.");
            }
            // The list version is bumped before the policy version, both in the caller's
            // transaction.
            if (updateVersions)
            {
                PoliciesDataHandler.UpdatePolicyList(db, policyListId.Value);
                PoliciesDataHandler.UpdatePolicy(db, policyId);
            }
            if (audit)
            {
                PolicyItemsServiceAuditProvider<TItem> auditProvider = CreateAuditProvider();
                // If the original could not be loaded for an update, details stay empty rather
                // than comparing against null.
                string details = 
                    item == null || (!createNew && orginalItem == null) ? 
                    string.Empty : 
                    auditProvider.BuildDetails(db, item, orginalItem, createNew);
                // Example entry: "Exchange Server Added: mail01 | ops". The ": " is only added
                // when there are details.
                PoliciesDataHandler.AuditPolicyChange(db, policyId,
                    args => args.AddFormat("{0} {1}{2}{3}",
                                           auditProvider.DisplayName,
                                           createNew ? "Added" : "Modified",
                                           StringUtility.IsNullOrEmpty(details) ? string.Empty : ": ",
                                           details
                                          )
                );
            }
            return id;
        }

        //********************************************************************
        ///	<summary>
        /// Removes a list of items from a policy list
        ///	</summary>
        ///	<param name="ids">
        ///     The ids of the items to remove
        /// </param>
        ///	<param name="policyId">
        ///     The id of the owning policy
        /// </param>
        ///	<param name="spName">
        ///     The name of the stored procedure that performs the removal
        /// </param>
        //********************************************************************
        protected void Remove(List<long> ids, Guid policyId, string spName)
        {
            using (IDb db = DbHelper.Create())
            {
                db.BeginTransaction(IsolationLevel.Serializable, false);
                PoliciesDataHandler.VerifyPermissions(db, policyId, BasicPermissions.All);
                bool audit = CanAudit();
                PolicyItemsServiceAuditProvider<TItem> auditProvider = audit ? CreateAuditProvider() : null;
                string auditNames = audit ? auditProvider.GenerateNames(db, ids, this) : null;

                var policyListIds = new List<Guid>();
                // The procedure returns every policy list it touched; each one gets its version
                // bumped, and the policy always does.
                using (DataRowReader reader = db.CreateReader(spName, ids.ToTable(), policyId))
                {
                    while (reader.Read()) policyListIds.Add(reader.GetGuid(0));
                }
                foreach (var policyListId in policyListIds)
                {
                    PoliciesDataHandler.UpdatePolicyList(db, policyListId);
                }
                PoliciesDataHandler.UpdatePolicy(db, policyId);
                if (audit)
                {
                    // Example: removing two databases logs "Databases Deleted", using the plural
                    // suffix only when more than one id was given.
                    PoliciesDataHandler.AuditPolicyChange(db, policyId,
                        args => args.AddFormat("{0}{1} Deleted{2}{3}",
                                               auditProvider.DisplayName,
                                               ids.Count > 1 ? auditProvider.GetDisplayNamePluralSuffix() : string.Empty,
                                               StringUtility.IsNullOrEmpty(auditNames) ? string.Empty : ": ", 
                                               auditNames
                                              )
                    );
                }
                db.CommitTransaction(true);
            }
        }

        //********************************************************************
        /// <summary>
        /// Loads the policy item the given id
        /// </summary>
        /// <param name="id">The policy item's id</param>
        /// <returns>The policy item</returns>
        //********************************************************************
        private TItem LoadPolicyItem(IDb db, long id)
        {
            if (db == null)
                throw new ArgumentNullException("db");
            // Returns the default (null) when no row has the id.
            SqlSelect sql = GetBaseSql();
            sql.Where.Add(PolicyItemTable.Id, SqlComparisonOperator.Equals, id);
            using (DataRowReader reader = db.CreateReader(sql))
            {
                if (reader.Read()) return CreatePolicyItem(reader);
            }
            return default(TItem);
        }

        private static bool CanAudit()
        {
            return Audit.CanLog(AuditType.PolicyChange);
        }
		#endregion
    }
}
