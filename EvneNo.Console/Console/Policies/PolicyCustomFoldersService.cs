/*
 * Manages the custom-folder entries of a policy, each a path with an ItemIncludeType scope, and
 * defines PolicyBaseListItem, a data-contract type carrying only an Id. Paging, editing and
 * removal plug into the base PolicyItemsService through the overridden table, select, row mapper
 * and update procedure. Import reads an uploaded CSV of paths with optional types and deletes the
 * upload on every path. It then inserts each valid row in one transaction. When credentials are
 * supplied, it also registers each distinct host found in UNC-style paths as a remote computer of
 * the policy.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;
using System.Data;
using System.IO;
using EvneNo.Console.Files;
using System.Xml.Serialization;
using EvneNo.Console.Data;
using EvneNo.Console.Auditing;
using EvneNo.Console.Security;
using EvneNo.Console.Export;
using StringComparer = System.StringComparer;

namespace EvneNo.Console.Policies
{
    /// <summary>
    /// Id takes part in data-contract serialization but is left out of XmlSerializer output because
    /// of XmlIgnore.
    /// </summary>
    [DataContract(Namespace = "http://www.evneno.com")]
    public class PolicyBaseListItem
    {
        #region Data Members

        [DataMember]
        [XmlIgnore]
        public long Id
        {
            get;
            set;
        }

        #endregion
    }

    public class PolicyCustomFoldersService : PolicyItemsService<CustomFolderItem>, IPolicyCustomFoldersService
    {
        #region Implementation

        public override DbTableWithId PolicyItemTable
        {
            get { return DbSchema.PolicyCustomFolders; }
        }

        /// <summary>
        /// Uses the same join and filter as the cloud-storage service: only element rows of type 1
        /// that belong to the given policy are kept.
        /// </summary>
        public PagedDataResult<CustomFolderItem> LoadData(IDb db, DataRequestParams info, Guid policyId)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            var sql = GetBaseSql();
            sql.Joins.Add(new SqlJoin(DbSchema.PolicyElements, DbSchema.PolicyElements.ElementId, DbSchema.PolicyCustomFolders.PolicyListId));
            sql.Where.Add(DbSchema.PolicyElements.Type, SqlComparisonOperator.EqualTo, 1);
            sql.Where.Add(DbSchema.PolicyElements.PolicyId, SqlComparisonOperator.EqualTo, policyId.ToString());

            // The requested order on the Type column is adjusted for the ItemIncludeType enum
            // before paging. This call is why info must not be null.
            info.Order.UpdateEnumField<ItemIncludeType>(DbSchema.PolicyCustomFolders.Type);

            return DataHelper.LoadItems(db, info, sql, DbSchema.PolicyCustomFolders.Id, CreatePolicyItem);
        }

        public override DataRowReader CreateEditReader(IDb db, CustomFolderItem item, Guid policyId, bool create)
        {
            if (db == null)
            {
                throw new ArgumentNullException("db");
            }

            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            // Passes a null id when create is true and the item's Id otherwise. The final argument
            // is false here, while Import passes true to the same procedure.
            return db.CreateReader(
                "dbo.Console_UpdatePolicyCustomFolder",
                CommandBehavior.SingleRow,
                !create ? (long?)item.Id : null,
                policyId,
                item.Path,
                item.Type,
                false);
        }

        /// <summary>
        /// The field order fixes the indexes read by CreatePolicyItem: 0 Id, 1 Path, 2 Type.
        /// </summary>
        public override SqlSelect GetBaseSql()
        {
            var sql = new SqlSelect(PolicyItemTable);
            sql.AddField(DbSchema.PolicyCustomFolders.Id);
            sql.AddField(DbSchema.PolicyCustomFolders.Path);
            sql.AddField(DbSchema.PolicyCustomFolders.Type);
            return sql;
        }

        public override CustomFolderItem CreatePolicyItem(DataRowReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            // Type is stored as a byte and cast back to ItemIncludeType.
            return new CustomFolderItem()
            {
                Id = reader.GetLong(0),
                Path = reader.GetString(1),
                Type = (ItemIncludeType)reader.GetByte(2)
            };
        }

        /// <summary>
        /// Delegates to the base removal, passing the custom-folder removal procedure.
        /// </summary>
        public void Remove(List<long> ids, Guid policyId)
        {
            Remove(ids, policyId, "dbo.Console_RemovePolicyCustomFolders");
        }

        /// <summary>
        /// Returns false for an empty policy id or when no line yields a valid item, and true
        /// otherwise. Invalid lines are only logged and do not change the result. The user and
        /// password are used only to register remote hosts.
        /// </summary>
        public bool Import(Guid fileId, Guid policyId, string user, string password)
        {
            using (var db = DbHelper.Create())
            {
                var filesStorage = FilesStorageHelper.CreateFilesStorage(db);

                // This lambda is shared by the early exit and the finally block, so the uploaded
                // file is removed on every path.
                Action removeFile = () => FilesStorageHelper.RemoveFileSafelyAndExtraData(db, filesStorage, fileId);

                // An empty policy id ends the import before the file is opened, while still
                // deleting the upload.
                if (policyId == Guid.Empty)
                {
                    removeFile();
                    return false;
                }

                var items = new List<CustomFolderItem>();

                try
                {
                    using (var stream = filesStorage.Open(fileId, FileMode.Open, FileAccess.Read, FileShare.Read))
                    using (var reader = new StreamReader(stream))
                        while (true)
                        {
                            var line = reader.ReadLine();
                            if (line == null)
                            {
                                break;
                            }

                            // Token 0 is the path and the optional token 1 is the include type.
                            // Any further tokens are ignored.
                            var tokens = CsvExporter.SplitCsvLine(line, ',');
                            if (tokens.Count == 0)
                            {
                                continue;
                            }

                            var item = new CustomFolderItem() { Path = tokens[0].Trim() };
                            // Lines whose trimmed path is empty are skipped silently, without
                            // logging.
                            if (item.Path.IsNullOrEmpty())
                            {
                                continue;
                            }

                            try
                            {
                                // A missing type column defaults to IncludeInSearch. A type that
                                // is present but unparseable is logged with the line, and that row
                                // is dropped.
                                if (tokens.Count > 1)
                                {
                                    var type = EnumUtility.TryParse<ItemIncludeType>(tokens[1].Trim());
                                    if (!type.HasValue)
                                    {
                                        throw new BaseException("Invalid include type");
                                    }
                                    item.Type = type.Value;
                                }
                                else
                                {
                                    item.Type = ItemIncludeType.IncludeInSearch;
                                }

                                // Paths are not de-duplicated, so repeated lines are each sent to
                                // the update procedure.
                                items.Add(item);
                            }

                            catch (Exception ex)
                            {
                                ExceptionHelper.LogException(ex, string.Format("Import custom folders invalid line: {0}", line));
                            }
                        }

                    db.CommitTransaction(false);
                }

                finally
                {
                    // The finally block runs after success or failure, so the upload is deleted
                    // whether or not reading threw.
                    db.RollbackTransaction();

                    removeFile();
                }

                if (items.IsEmpty())
                {
                    return false;
                }

                Guid? updatedPolicyId = null;

                // Permission on the policy is checked first inside this ReadCommitted transaction.
                // Folder inserts, remote-computer registrations, audits and policy refreshes all
                // share it.
                db.BeginTransaction(IsolationLevel.ReadCommitted, false);
                {
                    PoliciesDataHandler.VerifyPermissions(db, policyId, BasicPermissions.All);

                    var auditProvider = CreateAuditProvider();
                    // Tracks the hosts already registered during this import, ignoring case in the
                    // current culture, so \\FS01\a and \\fs01\b register only one host.
                    var remoteHosts = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase);

                    foreach (var item in items)
                    {
                        using (var reader = db.CreateReader(
                            "dbo.Console_UpdatePolicyCustomFolder",
                            CommandBehavior.SingleRow,
                            null,
                            policyId,
                            item.Path,
                            item.Type,
                            true))
                        {
                            // Only the first returned row with a non-null id sets updatedPolicyId,
                            // read from column 1.
                            if (reader.Read() && !updatedPolicyId.HasValue)
                            {
                                var id = reader.GetNLong(0);
                                if (id != null)
                                {
                                    updatedPolicyId = reader.GetGuid(1);
                                }
                            }
                        }

                        PoliciesDataHandler.AuditPolicyChange(db, policyId, args =>
                            args.AddFormat("{0} Imported: {1}{2}{3}", auditProvider.DisplayName, item.Path, " | ", item.Type));

                        // Remote hosts are registered only when both user and password are
                        // non-empty.
                        if (!user.IsNullOrEmpty() && !password.IsNullOrEmpty())
                        {
                            var path = item.Path;
                            // For example, //fs01/docs becomes \\fs01\docs, which Uri parses as a
                            // UNC path with host fs01.
                            if (path.StartsWith("/"))
                            {
                                // translate unix path to windows path
                                path = path.Replace("/", @"\");
                            }

                            Uri uri;
                            // Only absolute URIs with a non-empty host not yet seen go further. A
                            // local path such as C:\data parses as a file URI with an empty host
                            // and is skipped.
                            if (Uri.TryCreate(path, UriKind.RelativeOrAbsolute, out uri) && uri.IsAbsoluteUri && !uri.Host.IsNullOrEmpty() && !remoteHosts.Contains(uri.Host))
                            {
                                remoteHosts.Add(uri.Host);

                                bool success;
                                // Registers the host by NetBIOS name in AuthOnly mode with the
                                // supplied credentials and the database passphrase. The null first
                                // argument again requests a new row.
                                using (var reader = db.CreateReader(
                                    "dbo.Console_UpdatePolicyRemoteComputer",
                                    CommandBehavior.SingleRow,
                                    null,
                                    policyId,
                                    uri.Host,
                                    RemoteComputerType.NetBiosName,
                                    RemoteComputerMode.AuthOnly,
                                    user,
                                    password,
                                    true,
                                    db.Passphrase,
                                    null,
                                    true))
                                {
                                    success = reader.Read();
                                }

                                // The creation audit is written only when the procedure returns a
                                // row.
                                if (success)
                                {
                                    PoliciesDataHandler.AuditPolicyChange(db, policyId, args =>
                                        args.AddFormat("{0} Created Remote Machine: {1}", auditProvider.DisplayName, uri.Host));
                                }
                            }
                        }
                    }

                    // If no folder insert returned an id, the policy-list and policy refreshes are
                    // skipped.
                    if (updatedPolicyId.HasValue)
                    {
                        PoliciesDataHandler.UpdatePolicyList(db, updatedPolicyId.Value);
                        PoliciesDataHandler.UpdatePolicy(db, policyId);
                    }
                }
                db.CommitTransaction(true);

                return true;
            }
        }

        protected override PolicyItemsServiceAuditProvider<CustomFolderItem> CreateAuditProvider()
        {
            return new PolicyCustomFoldersServiceAuditProvider();
        }

        #endregion
    }

    /// <summary>
    /// Supplies the display name, change details and extra name column used when auditing
    /// custom-folder items.
    /// </summary>
    internal class PolicyCustomFoldersServiceAuditProvider : PolicyItemsServiceAuditProvider<CustomFolderItem>
    {
        #region Implementation

        public override string DisplayName
        {
            get { return "Custom Folder"; }
        }

        /// <summary>
        /// A null item, or an edit without the original, yields an empty string. On create the
        /// result is the path and the type name joined by FieldSeparator. On edit, the Path and
        /// Scope change entries are joined the same way.
        /// </summary>
        public override string BuildDetails(IDb db, CustomFolderItem item, CustomFolderItem original, bool create)
        {
            if (item == null)
            {
                return string.Empty;
            }

            if (create)
            {
                return string.Format(@"{1}{0}{2}", FieldSeparator, item.Path, item.Type.GetNameFromValue(true));
            }

            if (original == null)
            {
                return string.Empty;
            }

            return new[]
            {
                FormatAuditFieldChange("Path", original.Path, item.Path),
                FormatAuditFieldChange("Scope", original.Type.GetNameFromValue(true), item.Type.GetNameFromValue(true))
            }.Join(FieldSeparator);
        }

        protected override void UpdateNamesSql(SqlSelect sql)
        {
            if (sql == null)
            {
                throw new ArgumentNullException("sql");
            }

            // Adds the Path column to the select that the base class passes in.
            sql.Fields.Add(DbSchema.PolicyCustomFolders.Path);
        }

        #endregion
    }
}
