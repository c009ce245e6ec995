/*
 * Manages the cloud-storage entries of a policy, where each entry pairs an authenticated cloud
 * provider (identified by its Guid) with an optional user account. The static LoadProviders reads
 * provider Id and type rows. Import uses that list to map type names to Ids, and the audit
 * provider uses it to turn stored Guids back into readable type names. Paging, editing and removal
 * plug into the base PolicyItemsService through the overrides here. Import parses an uploaded CSV
 * file and deletes it, then inserts each distinct row through the same stored procedure used for
 * edits, auditing every insert.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;
using EvneNo.Console.Auditing;
using EvneNo.Console.Data;
using EvneNo.Console.Security;
using EvneNo.Console.Files;
using EvneNo.Console.Export;

namespace EvneNo.Console.Policies
{
    public class PolicyCloudStorageService : PolicyItemsService<CloudStorageItem>, IPolicyCloudStorageService
    {
        #region Public Methods

        /// <summary>
        /// Returns one CloudProvider per row of the cloud authentication table, with Id from column
        /// 0 and Type from column 1, matching the order the fields are added below. No ordering is
        /// requested, so callers that take the first provider of a type depend on the order the
        /// database returns rows.
        /// </summary>
        public static List<CloudProvider> LoadProviders(IDb db, List<Guid> providerIds = null)
        {
            if (db == null)
            {
                throw new ArgumentNullException("db");
            }

            var providers = new List<CloudProvider>();

            var sql = new SqlSelect(DbSchema.CloudAuthentication);
            sql.AddField(DbSchema.CloudAuthentication.Id);
            sql.AddField(DbSchema.CloudAuthentication.Type);

            // When providerIds is empty no Id filter is added and every authenticated provider is
            // loaded. Distinct keeps repeated Guids out of the IN list, so [a, a, b] is sent as
            // [a, b].
            if (!providerIds.IsEmpty())
            {
                sql.Where.Add(DbSchema.CloudAuthentication.Id, SqlComparisonOperator.In, ValueMode.Value, providerIds.Distinct().ToList());
            }

            using (var reader = db.CreateReader(sql))
            {
                while (reader.Read())
                {
                    providers.Add(new CloudProvider
                    {
                        Id = reader.GetGuid(0),
                        Type = (CloudAuthenticationType)reader.GetInt(1),
                    });
                }
            }

            return providers;
        }

        #endregion

        #region Implementation

        public override DbTableWithId PolicyItemTable
        {
            get { return DbSchema.PolicyCloudStorage; }
        }

        /// <summary>
        /// Joins each item's PolicyListId to PolicyElements and keeps only element rows of type 1
        /// whose PolicyId matches the given policy. The Id column is handed to DataHelper.LoadItems
        /// as the key, and CreatePolicyItem maps each row.
        /// </summary>
        public PagedDataResult<CloudStorageItem> LoadData(IDb db, DataRequestParams info, Guid policyId)
        {
            var sql = GetBaseSql();
            sql.Joins.Add(new SqlJoin(DbSchema.PolicyElements, DbSchema.PolicyElements.ElementId, DbSchema.PolicyCloudStorage.PolicyListId));
            sql.Where.Add(DbSchema.PolicyElements.Type, SqlComparisonOperator.EqualTo, 1);
            sql.Where.Add(DbSchema.PolicyElements.PolicyId, SqlComparisonOperator.EqualTo, policyId.ToString());

            return DataHelper.LoadItems(db, info, sql, DbSchema.PolicyCloudStorage.Id, CreatePolicyItem);
        }

        public override DataRowReader CreateEditReader(IDb db, CloudStorageItem item, Guid policyId, bool create)
        {
            if (db == null)
            {
                throw new ArgumentNullException("db");
            }

            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            // Passes a null id when create is true and the item's Id otherwise. A blank or
            // whitespace-only account is sent as null, so "  " and no account are written the same
            // way.
            return db.CreateReader(
                "dbo.Console_UpdatePolicyCloudStorage",
                CommandBehavior.SingleRow,
                !create ? (long?)item.Id : null,
                policyId,
                item.Provider,
                !item.UserAccount.IsNullOrWhiteSpace() ? item.UserAccount : null);
        }

        /// <summary>
        /// The field order here fixes the column indexes read by CreatePolicyItem (0 Id, 1
        /// Provider, 2 UserAccount), so any added or reordered field must be mirrored there.
        /// </summary>
        public override SqlSelect GetBaseSql()
        {
            var sql = new SqlSelect(DbSchema.PolicyCloudStorage);
            sql.AddField(DbSchema.PolicyCloudStorage.Id);
            sql.AddField(DbSchema.PolicyCloudStorage.Provider);
            sql.AddField(DbSchema.PolicyCloudStorage.UserAccount);
            return sql;
        }

        public override CloudStorageItem CreatePolicyItem(DataRowReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            // The account is read as a nullable string, since edits and imports write null for a
            // missing account.
            return new CloudStorageItem()
            {
                Id = reader.GetLong(0),
                Provider = reader.GetGuid(1),
                UserAccount = reader.GetNString(2)
            };
        }

        /// <summary>
        /// Delegates to the base removal, passing the cloud-storage removal procedure.
        /// </summary>
        public void Remove(List<long> ids, Guid policyId)
        {
            Remove(ids, policyId, "dbo.Console_RemovePolicyCloudStorages");
        }

        protected override PolicyItemsServiceAuditProvider<CloudStorageItem> CreateAuditProvider()
        {
            return new PolicyCloudStorageServiceAuditProvider();
        }

        #endregion

        #region IPolicyCloudStorageService Members

        /// <summary>
        /// Explicit interface implementation that forwards to the static LoadProviders, so
        /// interface callers and the audit provider run the same query.
        /// </summary>
        List<CloudProvider> IPolicyCloudStorageService.LoadProviders(IDb db, List<Guid> providerIds)
        {
            return LoadProviders(db, providerIds);
        }

        /// <summary>
        /// Returns false when at least one line could not be parsed, even though the valid lines
        /// are still imported. Throws InformationException when no valid line remains.
        /// </summary>
        public bool Import(Guid fileId, Guid policyId)
        {
            var result = true;

            using (var db = DbHelper.Create())
            {
                var filesStorage = FilesStorageHelper.CreateFilesStorage(db);

                var items = new List<Pair<Guid, string>>();

                List<CloudProvider> providers;

                try
                {
                    // Providers are loaded before the file is read so each line's type name can be
                    // mapped to an authenticated provider Id. The same list is reused later for
                    // the audit text.
                    providers = LoadProviders(db);

                    using (var stream = filesStorage.Open(fileId, FileMode.Open, FileAccess.Read, FileShare.Read))
                    using (var reader = new StreamReader(stream))
                        while (true)
                        {
                            var line = reader.ReadLine();
                            if (line == null)
                            {
                                break;
                            }

                            // Each line is split as CSV: token 0 is the provider type name and the
                            // optional token 1 is the user account. Any further tokens are
                            // ignored.
                            var tokens = CsvExporter.SplitCsvLine(line, ',');
                            if (tokens.Count == 0)
                            {
                                continue;
                            }

                            try
                            {
                                // Any failure in this block, such as an unparseable type or a type
                                // with no authenticated provider, is caught below. It is logged
                                // with the raw line and sets result to false without stopping the
                                // loop.
                                var providerType = EnumUtility.TryParse<CloudAuthenticationType>(tokens[0].Trim());
                                if (!providerType.HasValue)
                                {
                                    throw new BaseException("Invalid provider type");
                                }

                                // When several authenticated providers share a type, the first one
                                // in the loaded list is used.
                                var provider = providers.FirstOrDefault(p => p.Type == providerType.Value);
                                if (provider == null)
                                {
                                    throw new BaseException(string.Format("Provider type '{0}' has not been authenticated", providerType.Value));
                                }

                                // The account is trimmed, and a missing or blank second column
                                // becomes null.
                                var account = tokens.Count > 1 && !tokens[1].IsNullOrWhiteSpace() ? tokens[1].Trim() : null;
                                // Duplicate rows are dropped when they have the same provider Id
                                // and an account equal ignoring case. For example, "X, alice" and
                                // "X,ALICE" for the same type X yield one entry, because the trim
                                // removes the leading space.
                                if (items.Any(s => s.First.Equals(provider.Id) && s.Second.EqualsIgnoreCase(account)))
                                {
                                    continue;
                                }

                                items.Add(new Pair<Guid, string>(provider.Id, account));
                            }

                            catch (Exception ex)
                            {
                                ExceptionHelper.LogException(ex, string.Format("Import cloud storages invalid line: {0}", line));

                                result = false;
                            }
                        }

                    db.CommitTransaction(false);
                }

                finally
                {
                    // The finally block runs whether parsing succeeded or threw, so the uploaded
                    // file and its extra data are removed in every case, including when
                    // LoadProviders or opening the stream fails.
                    db.RollbackTransaction();

                    FilesStorageHelper.RemoveFileSafelyAndExtraData(db, filesStorage, fileId);
                }

                // This is reached only after the file has been deleted. A file holding only blank,
                // invalid or unauthenticated lines ends here.
                if (items.IsEmpty())
                {
                    throw new InformationException("The import file is invalid or empty.");
                }

                Guid? updatedPolicyId = null;

                // Permission on the policy is verified first inside this ReadCommitted
                // transaction, and all inserts, audits and policy refreshes then share it.
                db.BeginTransaction(IsolationLevel.ReadCommitted, false);
                {
                    PoliciesDataHandler.VerifyPermissions(db, policyId, BasicPermissions.All);

                    var auditProvider = CreateAuditProvider();

                    foreach (var item in items)
                    {
                        // A null first argument requests a new row, as CreateEditReader does when
                        // create is true.
                        using (var reader = db.CreateReader(
                            "dbo.Console_UpdatePolicyCloudStorage",
                            CommandBehavior.SingleRow,
                            null,
                            policyId,
                            item.First,
                            item.Second))
                        {
                            // Only the first returned row with a non-null id sets updatedPolicyId,
                            // taken from column 1. Later rows cannot change it.
                            if (reader.Read() && !updatedPolicyId.HasValue)
                            {
                                var id = reader.GetNLong(0);
                                if (id != null)
                                {
                                    updatedPolicyId = reader.GetGuid(1);
                                }
                            }
                        }

                        // The audit text shows the provider's type name when the provider is found
                        // and falls back to its Guid otherwise.
                        var provider = providers.FirstOrDefault(p => p.Id == item.First);

                        PoliciesDataHandler.AuditPolicyChange(db, policyId, args =>
                            args.AddFormat("{0} Imported: {1}{2}{3}",
                                auditProvider.DisplayName,
                                provider == null ? item.First.ToString() : provider.Type.GetNameFromValue(true),
                                " | ",
                                string.IsNullOrEmpty(item.Second) ? "No User Account" : item.Second));
                    }

                    // If no insert returned an id, the policy-list and policy refreshes are
                    // skipped.
                    if (updatedPolicyId.HasValue)
                    {
                        PoliciesDataHandler.UpdatePolicyList(db, updatedPolicyId.Value);
                        PoliciesDataHandler.UpdatePolicy(db, policyId);
                    }
                }
                db.CommitTransaction(true);
            }

            return result;
        }

        #endregion
    }

    /// <summary>
    /// Supplies the display name, change details and extra name column used when auditing
    /// cloud-storage items.
    /// </summary>
    internal class PolicyCloudStorageServiceAuditProvider : PolicyItemsServiceAuditProvider<CloudStorageItem>
    {
        #region Implementation

        public override string DisplayName
        {
            get { return "Cloud Storage"; }
        }

        /// <summary>
        /// A null item, or an edit without the original, yields an empty string. Providers are
        /// reloaded on every call so both the new and the old Guid can be shown as type names,
        /// falling back to the raw Guid.
        /// </summary>
        public override string BuildDetails(IDb db, CloudStorageItem item, CloudStorageItem original, bool create)
        {
            if (item == null)
            {
                return string.Empty;
            }

            var providers = PolicyCloudStorageService.LoadProviders(db);

            var provider = providers.FirstOrDefault(p => p.Id == item.Provider);

            if (create)
            {
                // On create the result is the provider, then FieldSeparator, then the account. A
                // null account leaves the text after the separator empty.
                return string.Format(@"{1}{0}{2}",
                    FieldSeparator,
                    provider == null ? item.Provider.ToString() : provider.Type.GetNameFromValue(true),
                    item.UserAccount);
            }

            if (original == null)
            {
                return string.Empty;
            }

            var oldProvider = providers.FirstOrDefault(p => p.Id == original.Provider);

            // On edit, the Provider and UserAccount change entries are joined with the same
            // separator.
            return new[]
            {
                FormatAuditFieldChange("Provider", oldProvider == null ? original.Provider.ToString() : oldProvider.Type.GetNameFromValue(true), provider == null ? item.Provider.ToString() : provider.Type.GetNameFromValue(true)),
                FormatAuditFieldChange("UserAccount", original.UserAccount, item.UserAccount)
            }.Join(FieldSeparator);
        }

        protected override void UpdateNamesSql(SqlSelect sql)
        {
            if (sql == null)
            {
                throw new ArgumentNullException("sql");
            }

            // Adds the UserAccount column to the select that the base class passes in.
            sql.Fields.Add(DbSchema.PolicyCloudStorage.UserAccount);
        }

        #endregion
    }
}
