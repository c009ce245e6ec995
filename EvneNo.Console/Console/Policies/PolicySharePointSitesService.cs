/*
 * Serves the SharePoint-site entries of a policy. It builds the select for PolicySharePointSites,
 * loads pages filtered to one policy, writes and removes entries through stored procedures, and
 * imports many sites from an uploaded CSV file. Import first parses the whole stored file into
 * items and removes the file. Only then does it open a ReadCommitted transaction that inserts each
 * item through CreateEditReader, writes one audit line per item, and updates the policy list and
 * the policy once. GetBaseSql and CreatePolicyItem share a positional column order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

using EvneNo.Console.Auditing;
using EvneNo.Console.Data;
using EvneNo.Console.Export;
using EvneNo.Console.Files;
using EvneNo.Console.Security;

using EvneNo.Data;
using EvneNo.Data.SqlBuilder;

namespace EvneNo.Console.Policies
{
    public class PolicySharePointSitesService : PolicyItemsService<SharePointSiteItem>, IPolicySharePointSitesService
    {
        public override DbTableWithId PolicyItemTable
        {
            get { return DbSchema.PolicySharePointSites; }
        }

        /// <summary>
        /// Uses the same query shape as the other policy lists. PolicyElements is joined on
        /// ElementId = PolicyListId and rows are restricted to element Type 1 and the given policy.
        /// Rows are mapped by CreatePolicyItem.
        /// </summary>
        public PagedDataResult<SharePointSiteItem> LoadData(IDb db, DataRequestParams info, Guid policyId)
        {
            var sql = GetBaseSql();

            DbJoins joinsInternal = sql.Joins;
            SqlJoin sqlJoin = new SqlJoin(DbSchema.PolicyElements, DbSchema.PolicyElements.ElementId, DbSchema.PolicySharePointSites.PolicyListId);
            joinsInternal.Add(sqlJoin);

            DbWhere whereInternal = sql.Where;
            whereInternal.Add(DbSchema.PolicyElements.Type, SqlComparisonOperator.Equal, 1);
            whereInternal.Add(DbSchema.PolicyElements.PolicyId, SqlComparisonOperator.Equal, policyId.ToString());

            return DataHelper.LoadItems(db, info, sql, DbSchema.PolicySharePointSites.Id, CreatePolicyItem);
        }

        /// <summary>
        /// Create sends a null id. The password and a true flag are sent only on create or when
        /// ChangePassword is set; otherwise null and false are sent. Import calls this with create
        /// set to true, so every imported password is sent.
        /// </summary>
        public override DataRowReader CreateEditReader(IDb db, SharePointSiteItem item, Guid policyId, bool create)
        {
            if (db == null)
                throw new ArgumentNullException("db");
            if (item == null)
                throw new ArgumentNullException("item");

            var updatePassword = create || item.PasswordHandler.ChangePassword;

            return db.CreateReader("dbo.Console_UpdateSharePointSite", CommandBehavior.SingleRow, create ? (long?)null : item.Id,
                policyId, item.Url, StringUtility.IsNullOrEmpty(item.User) ? null : item.User,
                updatePassword ? item.PasswordHandler.GetPasswordToSave() : null, updatePassword, DbHelper.DatabasePassword);
        }

        /// <summary>
        /// The column order Id 0, Url 1, User 2, Password 3 is what CreatePolicyItem reads by
        /// index.
        /// </summary>
        public override SqlSelect GetBaseSql()
        {
            var base_sql = new SqlSelect(DbSchema.PolicySharePointSites);

            base_sql.AddField(DbSchema.PolicySharePointSites.Id);
            base_sql.AddField(DbSchema.PolicySharePointSites.Url);
            base_sql.Fields.Add(new SqlDecryptSelectField(DbSchema.PolicySharePointSites.User, DbSchema.PolicySharePointSites.User.FieldName, true));
            base_sql.Fields.Add(new SqlDecryptSelectField(DbSchema.PolicySharePointSites.Password, DbSchema.PolicySharePointSites.Password.FieldName, true));

            return base_sql;
        }

        public override SharePointSiteItem CreatePolicyItem(DataRowReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            var item = new SharePointSiteItem()
            {
                Id = reader.GetLong(0),
                Url = reader.GetString(1),
                User = reader.GetString(2),
                Password = reader.GetString(3)
            };

            return item;
        }

        protected override PolicyItemsServiceAuditProvider<SharePointSiteItem> CreateAuditProvider()
        {
            return new PolicySharePointSitesServiceAuditProvider();
        }

        public void Remove(List<long> ids, Guid policyId)
        {
            Remove(ids, policyId, "dbo.Console_RemovePolicySharePointSites");
        }

        /// <summary>
        /// Returns true when there is nothing to import or when every parsed site was inserted.
        /// Returns false as soon as a line lacks a user or password and no defaults were given, and
        /// in that case nothing is inserted. The defaults count only when both user and password
        /// are non-empty.
        /// </summary>
        public bool Import(Guid fileId, Guid policyId, string user, string password)
        {
            var automatic_user = !StringUtility.IsNullOrEmpty(user) && !StringUtility.IsNullOrEmpty(password);

            IDb db;
            IFilesStorage currentStorage;
            Action clean_up;

            using (db = DbHelper.Create())
            {
                currentStorage = FilesStorageHelper.CreateFilesStorage(db);

                // The cleanup removes the uploaded file through RemoveFileSafelyAndExtraData. It
                // runs on the empty-policy path, after a failure while reading the file, and after
                // a successful parse.
                clean_up = () => FilesStorageHelper.RemoveFileSafelyAndExtraData(db, currentStorage, fileId);

                // An empty policy id ends the import at once. The file is removed and the call
                // reports success without reading the file.
                if (policyId == Guid.Empty)
                {
                    clean_up();

                    return true;
                }

                var items = new List<SharePointSiteItem>();

                try
                {
                    using (var stream = currentStorage.Open(fileId, FileMode.Open, FileAccess.Read, FileShare.Read))
                    using (var sr = new StreamReader(stream))
                    {
                        String line;

                        while ((line = sr.ReadLine()) != null)
                        {
                            // Each line is split on commas. Part 0 is the URL, part 1 is the user
                            // and part 2 is the password; any further parts are ignored. Lines
                            // with no parts or a blank URL are skipped.
                            var lineParts = Export.CsvExporter.SplitCsvLine(line, ',');

                            if (lineParts.Count == 0)
                                continue;

                            var item = new SharePointSiteItem
                            {
                                Url = lineParts[0].Trim()
                            };

                            if (StringUtility.IsNullOrEmpty(item.Url))
                                continue;

                            var has_user = false;
                            var has_password = false;

                            // The user and password checks look only at the part count, not at
                            // whether a part is blank. For example, a line that splits into two
                            // parts takes the user from the file but needs the default password.
                            if (lineParts.Count > 1)
                            {
                                has_user = true;

                                if (lineParts.Count > 2)
                                    has_password = true;
                            }

                            if (!has_user)
                            {
                                if (!automatic_user)
                                    return false;

                                item.User = user;
                            }
                            else
                            {
                                item.User = lineParts[1].Trim();
                            }

                            if (!has_password)
                            {
                                if (!automatic_user)
                                    return false;

                                item.Password = password;
                            }
                            else
                            {
                                item.Password = lineParts[2].Trim();
                            }

                            items.Add(item);
                        }
                    }

                    db.CommitTransaction(false);
                }
                catch (Exception)
                {
                    // Any failure while reading the file rolls back the transaction, removes the
                    // file and rethrows, so the caller sees the original exception.
                    db.RollbackTransaction();

                    clean_up();

                    throw;
                }

                // The file is removed as soon as parsing succeeds. From here on, the inserts work
                // only from the in-memory items.
                clean_up();

                // A file with no usable lines succeeds without opening a transaction or checking
                // permissions.
                if (items.IsEmpty())
                    return true;

                Guid? listId = null;

                // All inserts, audit lines and list updates share this transaction and are
                // committed together at the end. Permission is checked inside the transaction,
                // before the first insert.
                db.BeginTransaction(IsolationLevel.ReadCommitted);

                PoliciesDataHandler.VerifyPermissions(db, policyId, BasicPermissions.All);

                var auditProvider = CreateAuditProvider();

                foreach (var item in items)
                {
                    using (var reader = CreateEditReader(db, item, policyId, true))
                    {
                        // Only the first returned row with a non-null column 0 sets listId, which
                        // is read from column 1. Rows for later items are still read but do not
                        // change listId.
                        if (reader.Read() && !listId.HasValue)
                        {
                            var element_id = reader.GetNLong(0);

                            if (element_id.HasValue)
                                listId = reader.GetGuid(1);
                        }
                    }

                    PoliciesDataHandler.AuditPolicyChange(db, policyId, audit =>
                    {
                        var display = auditProvider.DisplayName;

                        audit.AddFormat("{0} Imported: {1}", display, item.Url);
                    });
                }

                // The policy list and the policy are updated once, after all items, and only when
                // some row returned an element id.
                if (listId.HasValue)
                {
                    PoliciesDataHandler.UpdatePolicyList(db, listId.Value);
                    PoliciesDataHandler.UpdatePolicy(db, policyId);
                }

                db.CommitTransaction();
            }

            return true;
        }
    }

    class PolicySharePointSitesServiceAuditProvider : PolicyItemsServiceAuditProvider<SharePointSiteItem>
    {
        public override string DisplayName
        {
            get { return "SharePoint Site"; }
        }

        /// <summary>
        /// Returns empty text for a null item, or for an edit with no original. A create records
        /// only the URL. An edit records the Url change under the label "Address".
        /// </summary>
        public override string BuildDetails(IDb db, SharePointSiteItem item, SharePointSiteItem original, bool create)
        {
            if (item == null)
                return string.Empty;

            if (create)
                return item.Url;

            if (original == null)
                return string.Empty;

            return FormatAuditFieldChange("Address", original.Url, item.Url);
        }

        /// <summary>
        /// Adds the Url column to the given select. sql must not be null.
        /// </summary>
        protected override void UpdateNamesSql(SqlSelect sql)
        {
            if (sql == null)
                throw new ArgumentNullException("sql");

            sql.Fields.Add(DbSchema.PolicySharePointSites.Url);
        }
    }
}
