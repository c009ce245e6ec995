using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using EvneNo.ClientSettings;
using EvneNo.ClientSettings.Core;
using EvneNo.Console.Auditing;
using EvneNo.Console.Config;
using EvneNo.Console.Data;
using EvneNo.Console.Endpoints;
using EvneNo.Console.Properties;
using EvneNo.Console.Security;
using EvneNo.Client.Common;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;
using EvneNo.Security;

namespace EvneNo.Console.Policies
{
    /// <summary>
    /// Provides methods for managing <see cref="Policy">policies</see>.
    /// </summary>
    public static class PoliciesDataHandler
    {
        /// <summary>
        /// The default name of the <see cref="Definitions">definitions</see> file which can be found in the root directory of the console instance.
        /// </summary>
        /// <value>The name of the definitions file.</value>
        public const string DefaultDefinitionsFileName = "definitions.xml";

        private static readonly Lazy<string> definitionsPath = new Lazy<string>(() => Path.Combine(Path.Combine(GlobalSettings.Current.Setup.ConsolePath, "App_Data"), ConfigurationManager.AppSettings["DefinitionsFileName"] ?? DefaultDefinitionsFileName));

        /// <summary>
        /// Gets the full path of the current <see cref="Definitions">definitions</see> file.
        /// </summary>
        /// <value>The current definitions file path.</value>
        public static string DefinitionsFilePath
        {
            get
            {
                return definitionsPath.Value;
            }
        }

        /// <summary>
        /// Gets the default <see cref="Definitions">setting definitions</see>.
        /// </summary>
        /// <returns>The default setting definitions.</returns>
        public static Definitions GetDefaultSettingDefinitions()
        {
            return Definitions.FromFile(DefinitionsFilePath);
        }

        /// <summary>
        /// Verifies that the current user has permission to manage a <see cref="Policy">policy</see>.
        /// </summary>
        /// <param name="db">The data source.</param>
        /// <param name="id">The policy's identifier.</param>
        /// <param name="ownerId">The identifier of the policy's owner, if any.</param>
        /// <param name="permissions">The required permissions.</param>
        /// <exception cref="ArgumentNullException"><paramref name="db" /> is a null reference.</exception>
        /// <exception cref="SecurityException">The current user does not have permission.</exception>
        public static void VerifyPermissions(IDb db, Guid id, Guid? ownerId, BasicPermissions permissions = BasicPermissions.All)
        {
            ServicesRegistry.PermissionsProvider.VerifyUidPermissions(db, id, ownerId, PermissionType.Policy, permissions);
        }

        /// <summary>
        /// Verifies that the current user has permission to manage a policy.
        /// </summary>
        /// <param name="db">The data source.</param>
        /// <param name="id">The policy's identifier.</param>
        /// <param name="permissions">The required permissions.</param>
        /// <exception cref="ArgumentNullException"><paramref name="db" /> is a null reference.</exception>
        /// <exception cref="SecurityException">The current user does not have permission.</exception>
        public static void VerifyPermissions(IDb db, Guid id, BasicPermissions permissions = BasicPermissions.All)
        {
            if (db == null)
                throw new ArgumentNullException("db");

            Guid? ownerId;

            using (DataRowReader reader = db.CreateReader("dbo.Console_GetPolicyOwner", CommandBehavior.SingleRow, id))
            {
                if (!reader.Read())
                    throw new ApplicationException();

                Guid? policyId = reader.GetNGuid(0);

                if (!policyId.HasValue)
                    throw new BaseException("The policy does not exist.");

                id = policyId.Value;
                ownerId = reader.GetNGuid(1);
            }

            VerifyPermissions(db, id, ownerId, permissions);
        }

        /// <summary>
        /// Gets the default system <see cref="Policy">policy</see>.
        /// </summary>
        /// <returns>The default system policy.</returns>
        public static Policy GetDefaultSystemPolicy()
        {
            Policy policy = Policy.FromXmlString(Resources.DefaultSystemPolicy);

            if (policy == null)
                throw new ApplicationException("The default system policy could not be loaded.");

            return policy;
        }

        /// <summary>
        /// Loads <see cref="RoleUidPermissionItem">permissions</see> for a <see cref="Policy">policy</see>.
        /// </summary>
        /// <param name="db">The data source.</param>
        /// <param name="id">The policy identifier.</param>
        /// <returns>The permissions.</returns>
        public static List<RoleUidPermissionItem> LoadPermissions(IDb db, Guid? id)
        {
            return ServicesRegistry.PermissionsProvider.GetRolesUidPermissions(db, id, PermissionType.Policy);
        }

        /// <summary>
        /// Creates a new <see cref="Policy">policy</see>.
        /// </summary>
        /// <param name="db">The data source.</param>
        /// <param name="policy">The source for the policy.</param>
        /// <param name="setPermissions">Whether to set administrator permissions for the policy.</param>
        /// <param name="usePriority">Whether to use the <paramref name="policy">policy's</paramref> <see cref="Policy.Priority">priority</see>.</param>
        /// <param name="useUser">Whether the policy should have a user as an owner.</param>
        /// <param name="sourcePolicyId">The identifier of the source policy, if any. Its data will be cloned.</param>
        /// <param name="definitions">The definitions to use with the policy.</param>
        /// <returns>The identifier of the newly created policy.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="db" /> or <paramref name="policy" /> is a null reference.</exception>
        /// <exception cref="SecurityException">The current user does not have permission.</exception>
        public static Guid CreatePolicy(IDb db, Policy policy, bool setPermissions, bool usePriority = false, bool useUser = true, Guid? sourcePolicyId = null, Definitions definitions = null)
        {
            if (db == null)
                throw new ArgumentNullException("db");

            if (policy == null)
                throw new ArgumentNullException("policy");

            Guid? ownerId = useUser ? SystemUser.EnsuredCurrentUserId : (Guid?)null;
            policy.Version = VersionHelper.GetNewVersion();
            ContainerTypes type = policy.Containers.Any() ? policy.FirstContainer.ContainerType : 0;

            policy.Id = db.ExecuteStoredProcedureScalar<Guid>("dbo.Console_CreatePolicy",
                policy.Name, policy.Version, policy.Serialize(), definitions == null ? 0 : definitions.Version,
                    usePriority ? policy.Priority : (int?)null, type, ownerId, policy.Description, sourcePolicyId);

            if (setPermissions)
                ServicesRegistry.PermissionsProvider.SetUidPermissionForAdmin(db, policy.Id, PermissionType.Policy, 3);

            return policy.Id;
        }

        /// <summary>
        /// Clones <see cref="Policy">policy</see> data.
        /// </summary>
        /// <param name="db">The data source.</param>
        /// <param name="sourcePolicyId">The identifier of the policy whose data should be cloned.</param>
        /// <param name="targetPolicyId">The identifier of the policy whose data should be modified.</param>
        /// <param name="type">The type of container to be cloned.</param>
        /// <param name="version">The expected policy version, if any.</param>
        /// <param name="scope">The scope of settings to be cloned.</param>
        public static void ClonePolicyData(IDb db, Guid sourcePolicyId, Guid targetPolicyId, ContainerTypes type, long? version, PolicyCloneDataScope scope)
        {
            if (db == null)
                throw new ArgumentNullException("db");

            db.ExecuteStoredProcedure("dbo.Management_ClonePolicyData", sourcePolicyId, targetPolicyId, type, version, scope, SystemUser.EnsuredCurrentUserId, MembershipHelper.CurrentUsersServiceKey);
        }

        /// <summary>
        /// Fixes policy priorities.
        /// </summary>
        /// <param name="db">The data source.</param>
        public static void FixPolicyPriorities(IDb db)
        {
            if (db == null)
                throw new ArgumentNullException("db");

            List<Guid> policies = new List<Guid>();

            using (DataRowReader reader = db.CreateReader("dbo.Console_FixPolicyPriorities"))
            {
                while (reader.Read())
                {
                    policies.Add(reader.GetGuid(0));
                }
            }

            policies.ForEach(id => UpdatePolicy(db, id));
        }

        /// <summary>
        /// Removes a <see cref="Policy">policy</see>.
        /// </summary>
        /// <param name="db">The data source.</param>
        /// <param name="id">The identifier of the policy to be removed.</param>
        /// <param name="update">Whether to update the <paramref name="id">identifier</paramref> of the policy and all elements that it is attached to.</param>
        /// <param name="audit">Whether to audit the policy change.</param>
        /// <returns><c>true</c> if the policy is removed; otherwise, <c>false</c>.</returns>
        public static bool RemovePolicy(IDb db, Guid id, bool update = true, bool audit = false)
        {
            if (db == null)
                throw new ArgumentNullException("db");

            if (update)
                PolicyRecalculationHandler.SetByPolicy(db, id, true);

            if (!audit)
                return db.ExecuteStoredProcedureIntScalar("dbo.Console_RemovePolicy", id) == 1;

            string policyName;

            using (DataRowReader reader = db.CreateReader("dbo.Console_RemovePolicy", CommandBehavior.SingleRow, id))
            {
                if (!reader.Read())
                    return false;

                if (reader.GetInt(0) != 1)
                    return false;

                policyName = reader.GetEString(1);
            }

            Auditing.Audit.Log(db, AuditType.PolicyDelete, policyName);
            return true;
        }

        /// <summary>
        /// Creates a new <see cref="PolicyList">policy list</see>.
        /// </summary>
        /// <param name="db">The data source.</param>
        /// <param name="name">The name of the policy list.</param>
        /// <param name="type">The type of the policy list.</param>
        /// <returns>The identifier of the newly created policy list.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="db" /> is a null reference.</exception>
        public static Guid CreatePolicyList(IDb db, string name, PolicyListType type)
        {
            if (db == null)
                throw new ArgumentNullException("db");

            Guid id = Guid.NewGuid();

            SqlInsert insert = new SqlInsert(DbSchema.PolicyLists);
            insert.AddField(DbSchema.PolicyLists.Id, id.ToString());
            insert.AddField(DbSchema.PolicyLists.Name, name);
            insert.AddField(DbSchema.PolicyLists.Type, (int)type);
            insert.AddField(DbSchema.PolicyLists.Version, VersionHelper.GetNewVersion());

            db.ExecuteNonQuery(insert);
            return id;
        }

        /// <summary>
        /// Updates a <see cref="PolicyList">policy list</see>.
        /// </summary>
        /// <param name="db">The data source.</param>
        /// <param name="id">The policy list's identifier.</param>
        /// <param name="version">The policy list's version. If none is specified, the current date and time as generated by <see cref="VersionHelper.GetNewVersion()">VersionHelper.GetNewVersion()</see> will be used.</param>
        /// <returns><c>true</c> if the policy list is updated; otherwise, <c>false</c>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="db" /> is a null reference.</exception>
        public static bool UpdatePolicyList(IDb db, Guid id, long? version = null)
        {
            if (db == null)
                throw new ArgumentNullException("db");

            SqlUpdate update = new SqlUpdate(DbSchema.PolicyLists);
            update.AddField(DbSchema.PolicyLists.Version, version ?? VersionHelper.GetNewVersion());
            update.Where.Add(DbSchema.PolicyLists.Id, id.ToString());

            return db.ExecuteNonQuery(update) == 1;
        }

        /// <summary>
        /// Updates a <see cref="PolicyList">policy list</see> and all <see cref="Policy">policies</see> using it.
        /// </summary>
        /// <param name="db">The data source.</param>
        /// <param name="id">The policy list's identifier.</param>
        /// <returns><c>true</c> if the policy list and all underlying policies are updated; otherwise, <c>false</c>.</returns>
        public static bool UpdateListAndPolicies(IDb db, Guid id)
        {
            return UpdatePolicyList(db, id) && UpdateAssociatedPolicies(db, id, PolicyElementType.PolicyList);
        }

        /// <summary>
        /// Updates all <see cref="Policy">policies</see> associated with the specified element.
        /// </summary>
        /// <param name="db">The data source.</param>
        /// <param name="elementId">The identifier of the element.</param>
        /// <param name="type">The type of element.</param>
        /// <returns><c>true</c> if all underlying policies are updated; otherwise, <c>false</c>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="db" /> is a null reference.</exception>
        public static bool UpdateAssociatedPolicies(IDb db, Guid elementId, PolicyElementType type)
        {
            if (db == null)
                throw new ArgumentNullException("db");

            SqlSelect select = new SqlSelect(DbSchema.PolicyElements);
            select.AddField(DbSchema.PolicyElements.PolicyId);
            select.Where.Add(DbSchema.PolicyElements.ElementId, elementId.ToString());
            select.Where.Add(DbSchema.PolicyElements.Type, (int)type);

            List<Guid> policies = new List<Guid>();

            using (DataRowReader reader = db.CreateReader(select))
            {
                while (reader.Read())
                {
                    policies.Add(reader.GetGuid(0));
                }
            }

            return policies.All(policyId => UpdatePolicy(db, null, policyId, true));
        }

        /// <summary>
        /// Adds a new element to a <see cref="Policy">policy</see>.
        /// </summary>
        /// <param name="db">The data source.</param>
        /// <param name="policyId">The identifier of the policy.</param>
        /// <param name="elementId">The identifier of the element to be added.</param>
        /// <param name="type">The type of element to be added.</param>
        /// <param name="updatePolicy">Whether to update the policy.</param>
        /// <exception cref="ArgumentNullException"><paramref name="db" /> is a null reference.</exception>
        public static bool AddPolicyElement(IDb db, Guid policyId, Guid elementId, PolicyElementType type, bool updatePolicy)
        {
            if (db == null)
                throw new ArgumentNullException("db");

            SqlInsert insert = new SqlInsert(DbSchema.PolicyElements);
            insert.AddField(DbSchema.PolicyElements.ElementId, elementId.ToString());
            insert.AddField(DbSchema.PolicyElements.PolicyId, policyId.ToString());
            insert.AddField(DbSchema.PolicyElements.Type, (int)type);

            if (db.ExecuteNonQuery(insert) != 1)
                return false;

            if (updatePolicy)
                return UpdatePolicy(db, policyId);

            return true;
        }

        /// <summary>
        /// Removes an element from a <see cref="Policy">policy</see>.
        /// </summary>
        /// <param name="db">The data source.</param>
        /// <param name="policyId">The identifier of the policy.</param>
        /// <param name="elementId">The identifier of the element to be removed.</param>
        /// <param name="type">The type of element to be removed.</param>
        /// <param name="updatePolicy">Whether to update the policy.</param>
        /// <exception cref="ArgumentNullException"><paramref name="db" /> is a null reference.</exception>
        public static bool RemovePolicyElement(IDb db, Guid policyId, Guid elementId, PolicyElementType type, bool updatePolicy)
        {
            if (db == null)
                throw new ArgumentNullException("db");

            SqlDelete delete = new SqlDelete(DbSchema.PolicyElements);
            delete.Where.Add(DbSchema.PolicyElements.ElementId, elementId.ToString());
            delete.Where.Add(DbSchema.PolicyElements.PolicyId, policyId.ToString());
            delete.Where.Add(DbSchema.PolicyElements.Type, (int)type);

            if (db.ExecuteNonQuery(delete) == 0)
                return true;

            if (updatePolicy)
                return UpdatePolicy(db, policyId);

            return true;
        }

        /// <summary>
        /// Updates a <see cref="Policy">policy</see>.
        /// </summary>
        /// <param name="db">The data source.</param>
        /// <param name="policy">The policy.</param>
        /// <param name="updateEndpoints">Whether to update the endpoints using the policy.</param>
        /// <param name="newVersion">The policy version. If none is specified, the current date and time as generated by <see cref="VersionHelper.GetNewVersion()">VersionHelper.GetNewVersion()</see> will be used.</param>
        /// <returns><c>true</c> if the policy is updated; otherwise, <c>false</c>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="policy" /> is a null reference.</exception>
        public static bool UpdatePolicy(IDb db, Policy policy, bool updateEndpoints, long? newVersion = null)
        {
            if (policy == null)
                throw new ArgumentNullException("policy");

            return UpdatePolicy(db, policy.Serialize(), policy.Id, updateEndpoints, newVersion);
        }

        /// <summary>
        /// Updates a policy, assuming that it was modified by handlers.
        /// </summary>
        /// <param name="db">The data source.</param>
        /// <param name="id">The identifier of the policy.</param>
        /// <param name="newVersion">The policy version. If none is specified, the current date and time as generated by <see cref="VersionHelper.GetNewVersion()">VersionHelper.GetNewVersion()</see> will be used.</param>
        public static bool UpdatePolicy(IDb db, Guid id, long? newVersion = null)
        {
            return UpdatePolicy(db, null, id, true, newVersion);
        }

        /// <summary>
        /// Updates a <see cref="Policy">policy</see>.
        /// </summary>
        /// <param name="db">The data source.</param>
        /// <param name="xmlString">The policy's XML definition. If <c>null</c>, it is assumed that the policy was modified by handlers.</param>
        /// <param name="id">The identifier of the policy.</param>
        /// <param name="updateEndpoints">Whether to update the endpoints using the policy.</param>
        /// <param name="newVersion">The policy version. If none is specified, the current date and time as generated by <see cref="VersionHelper.GetNewVersion()">VersionHelper.GetNewVersion()</see> will be used.</param>
        /// <returns><c>true</c> if the policy is updated; otherwise, <c>false</c>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="db" /> is a null reference.</exception>
        public static bool UpdatePolicy(IDb db, string xmlString, Guid id, bool updateEndpoints, long? newVersion = null)
        {
            if (db == null)
                throw new ArgumentNullException("db");

            if (updateEndpoints)
                PolicyRecalculationHandler.SetByPolicy(db, id, false);

            SqlUpdate update = new SqlUpdate(DbSchema.Policies);

            if (!StringUtility.IsNullOrEmpty(xmlString))
                update.AddField(DbSchema.Policies.Definition, xmlString);

            update.AddField(DbSchema.Policies.Version, newVersion ?? VersionHelper.GetNewVersion());
            update.Where.Add(DbSchema.Policies.Id, id.ToString());

            return db.ExecuteNonQuery(update) == 1;
        }

        /// <summary>
        /// Loads a <see cref="Policy">policy</see>.
        /// </summary>
        /// <param name="db">The data source.</param>
        /// <param name="id">The identifier of the policy to be loaded.</param>
        /// <param name="template"><c>true</c> to load a policy template; otherwise, <c>false</c>.</param>
        /// <param name="loadDescription">Whether to load the <see cref="Policy">policy's</see> <see cref="Policy.Description">description</see>.</param>
        /// <returns>The policy with the specified identifier.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="db" /> is a null reference.</exception>
        public static Policy LoadPolicy(IDb db, Guid id, bool template = false, bool loadDescription = false)
        {
            if (db == null)
                throw new ArgumentNullException("db");

            dynamic schema = template ? (dynamic)DbSchema.PolicyTemplates : DbSchema.Policies;

            SqlSelect select = new SqlSelect(schema);

            select.AddField(schema.Definition);

            if (loadDescription)
                select.AddField(schema.Description);

            select.Where.Add(schema.Id, id.ToString());

            string xmlDefinition;
            string description = null;

            using (DataRowReader reader = db.CreateReader(select, CommandBehavior.SingleRow))
            {
                if (reader.Read())
                {
                    xmlDefinition = reader.GetString(0);

                    if (loadDescription)
                        description = reader.GetNString(1);
                }
                else
                    throw new InformationException("The policy could not be found.");
            }

            Policy policy = Policy.FromXmlString(xmlDefinition) ?? new Policy();
            policy.Description = description;
            policy.Id = id;

            return policy;
        }

        /// <summary>
        /// Determines whether the user can associate unmanaged endpoints.
        /// </summary>
        /// <param name="db">The data source.</param>
        /// <param name="policyId">The identifier of a policy.</param>
        /// <returns><c>true</c> if the user can associate unmanaged endpoints; otherwise, <c>false</c>.</returns>
        public static bool CanAssociateUnmanagedEndpoints(IDb db, Guid policyId)
        {
            if (db == null)
                throw new ArgumentNullException("db");

            if (!ServicesRegistry.Authorization.Check(Permission.DiscoveryTeams))
                return false;

            using (DataRowReader reader = db.CreateReader("dbo.Console_CanAssociateUnmanagedEndpoints", CommandBehavior.SingleRow, policyId))
            {
                if (!reader.Read())
                    return false;

                int endpointCount = reader.GetInt(0);
                int multiPolicyCount = reader.GetInt(1);

                return endpointCount > 0 && endpointCount == multiPolicyCount;
            }
        }

        /// <summary>
        /// Adds a new association to a <see cref="Policy">policy's</see> configuration.
        /// </summary>
        /// <param name="db">The data source.</param>
        /// <param name="policyId">The identifier of the <see cref="Policy">policy's</see> configuration.</param>
        /// <param name="elementId">The identifier of the element to be added.</param>
        /// <param name="type">One of the <see cref="DataAssociationType">DataAssociationType</see> values.</param>
        public static void AddPolicyAssociation(IDb db, Guid policyId, int elementId, DataAssociationType type)
        {
            AddPolicyAssociations(db, policyId, new List<Pair<int, DataAssociationType>> { new Pair<int, DataAssociationType>(elementId, type) });
        }

        /// <summary>
        /// Adds multiple associations to a <see cref="Policy">policy's</see> configuration.
        /// </summary>
        /// <param name="db">The data source.</param>
        /// <param name="policyId">The identifier of the <see cref="Policy">policy's</see> configuration.</param>
        /// <param name="associations">A list of pairs that consist of an identifier of an element to be added and the <see cref="DataAssociationType">DataAssociationType</see>.</param>
        /// <param name="registeredOnly">If set to <c>true</c> when associating a tag then no check is performed to verify that only registered endpoints are included in the tag.</param>
        public static void AddPolicyAssociations(IDb db, Guid policyId, List<Pair<int, DataAssociationType>> associations, bool registeredOnly = true)
        {
            if (db == null)
                throw new ArgumentNullException("db");

            if (associations == null || associations.Count == 0)
                return;

            db.ExecuteStoredProcedure("dbo.Console_AddPolicyAssociations",
                policyId,
                SqlHelper.ToTable(
                    associations.Select(a => new Pair<int, int>(a.First, (int)a.Second)
                    ), false),
                registeredOnly);
        }

        /// <summary>
        /// Removes an association from a <see cref="Policy">policy's</see> configuration.
        /// </summary>
        /// <param name="db">The data source.</param>
        /// <param name="policyId">The identifier of the <see cref="Policy">policy's</see> configuration.</param>
        /// <param name="elementId">The identifier of the element to be removed.</param>
        /// <param name="type">One of the <see cref="DataAssociationType">DataAssociationType</see> values.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="type">type</paramref> has an invalid value.</exception>
        public static void RemovePolicyAssociation(IDb db, Guid policyId, int elementId, DataAssociationType type)
        {
            if (db == null)
                throw new ArgumentNullException("db");

            SqlDelete delete = new SqlDelete(DbSchema.PolicyAssociations);
            delete.Where.Add(DbSchema.PolicyAssociations.PolicyId, policyId.ToString());
            delete.Where.Add(DbSchema.PolicyAssociations.ElementId, elementId);
            delete.Where.Add(DbSchema.PolicyAssociations.Type, (int)type);

            db.ExecuteNonQuery(delete);

            switch (type)
            {
                case DataAssociationType.Endpoint:
                    PolicyRecalculationHandler.SetPolicyRecalculation(db, elementId);
                    break;
                case DataAssociationType.Tag:
                    PolicyRecalculationHandler.SetPolicyRecalculationByTag(db, elementId);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("type");
            }
        }

        /// <summary>
        /// Sets a <see cref="Policy">policy's</see> <see cref="PolicySetting">setting</see>.
        /// </summary>
        /// <param name="policy">The policy.</param>
        /// <param name="data">The setting data.</param>
        /// <param name="truncate">Whether to truncate values in a <see cref="BaseSetting.SettingType">setting of Text type</see>.</param>
        /// <returns><c>true</c> if the setting is set; otherwise, <c>false</c>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="policy">policy</paramref> or <paramref name="data">data</paramref> is a null reference.</exception>
        public static bool SetSetting(this Policy policy, SaveSettingData data, bool? truncate = false)
        {
            if (policy == null)
                throw new ArgumentNullException("policy");

            if (data == null)
                throw new ArgumentNullException("data");

            string originalValue = data.Value;
            Category<PolicySetting> category = policy.FindCategory(data.Path);
            PolicySetting setting = category?.Settings.Find(data.Name);

            if (data.IsReset)
                setting?.Remove();
            else
            {
                if (category == null)
                    category = policy.FirstContainer.Categories.EnsureCategory(data.Path);

                if (setting == null)
                    setting = category.CreateSetting(data.Name);

                setting.Values.Clear();
                setting.AllowMultipleValues = data.IsMulti;
                setting.SettingType = data.Type;
                setting.Platforms = data.Platforms;

                if (setting.AllowMultipleValues)
                {
                    switch (setting.SettingType)
                    {
                        case SettingType.Text:
                            if (originalValue != null)
                            {
                                if (data.IsMulti && data.HasOptions)
                                    setting.Values.AddRange(originalValue.Split(','));
                                else if (originalValue.Length == 0)
                                    setting.Values.Add(String.Empty);
                                else
                                {
                                    using (StringReader reader = new StringReader(originalValue))
                                    {
                                        string value;

                                        while ((value = reader.ReadLine()) != null)
                                        {
                                            if (value.Length > 0)
                                                setting.Values.Add(value);
                                        }
                                    }
                                }
                            }
                            break;
                        case SettingType.Report:
                            if (String.IsNullOrEmpty(originalValue))
                                setting.Values.Add("0");
                            else
                                setting.Values.AddRange(originalValue.Split(','));
                            break;
                    }
                }
                else
                    setting.Values.Add(originalValue ?? String.Empty);

                if (setting.Values.Count == 0)
                    setting.Remove();
                else if ((truncate == null || truncate == true) && setting.SettingType == SettingType.Text)
                {
                    // make sure we stay below the max allowable size
                    int count = setting.Values.Count == 1 ? 0 : 1;

                    for (int i = 0; i < setting.Values.Count; i++)
                    {
                        string value = setting.Values[i];
                        count += 1 + value.Length;

                        if (count > 524288)
                        {
                            if (truncate == null)
                                return false;

                            int index;
                            int oldCount = count - value.Length - 1;

                            if (oldCount >= 524288)
                                index = i;
                            else
                            {
                                int truncateLength = 524288 - oldCount - 1;

                                if (truncateLength <= 0)
                                    index = i;
                                else
                                {
                                    value = value.Substring(0, truncateLength);
                                    setting.Values[i] = value;
                                    index = i + 1;
                                }
                            }

                            setting.Values.RemoveRange(index, setting.Values.Count - index);
                            data.Value = setting.Values.Join(data.IsMulti && data.HasOptions ? "," : Environment.NewLine);
                            break;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Saves a <see cref="PolicySetting">setting</see> in a <see cref="Policy">policy</see>.
        /// </summary>
        /// <param name="policyId">The policy identifier.</param>
        /// <param name="draft">Whether to save the policy as a draft.</param>
        /// <param name="data">The <see cref="SaveSettingData">data</see>.</param>
        /// <param name="truncate">Whether to truncate text values.</param>
        /// <returns><c>true</c> if the setting is saved; otherwise, <c>false</c>.</returns>
        public static bool SaveSetting(Guid policyId, bool draft, SaveSettingData data, bool? truncate = false)
        {
            using (IDb db = DbHelper.Create())
            {
                db.BeginTransaction(IsolationLevel.Serializable);

                if (SaveSetting(db, policyId, draft, data, truncate))
                {
                    db.CommitTransaction();
                    AuditPolicyChange(db, policyId, args =>
                    {
                        args.AddFormat("Setting [{0}\\{1}] Modified", data.Path.Join("\\"), data.Name);
                    });
                    return true;
                }
                else
                {
                    db.RollbackTransaction();
                    return false;
                }
            }
        }

        /// <summary>
        /// Saves a <see cref="PolicySetting">setting</see> in a <see cref="Policy">policy</see>.
        /// </summary>
        /// <param name="db">The data source.</param>
        /// <param name="policyId">The policy identifier.</param>
        /// <param name="draft">Whether to save the policy as a draft.</param>
        /// <param name="data">The <see cref="SaveSettingData">data</see>.</param>
        /// <param name="truncate">Whether to truncate text values.</param>
        /// <returns><c>true</c> if the setting is saved; otherwise, <c>false</c>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="db">db</paramref> or <paramref name="data">data</paramref> is a null reference.</exception>
        public static bool SaveSetting(IDb db, Guid policyId, bool draft, SaveSettingData data, bool? truncate = false)
        {
            if (db == null)
                throw new ArgumentNullException("db");

            if (data == null)
                throw new ArgumentNullException("data");

            VerifyPermissions(db, policyId, BasicPermissions.All);

            Policy policy = LoadPolicy(db, policyId, false, false);

            bool retval = SetSetting(policy, data, truncate);

            if (retval)
            {
                if (!UpdatePolicy(db, policy, !draft))
                    throw new InformationException("The policy could not be saved.");
            }

            return retval;
        }

        /// <summary>
        /// Ensures that a <see cref="Policy">policy</see> with an attachment of the specified <see cref="PolicyAttachmentType">type</see> exists and is associated with all endpoints.
        /// </summary>
        /// <param name="db">The data source.</param>
        /// <param name="type">The type of policy to ensure.</param>
        /// <returns>A pair that consists of the identifiers of the policy and policy attachment, respectively.</returns>
        public static Pair<Guid, Guid> EnsureGlobalPolicy(IDb db, PolicyAttachmentType type)
        {
            if (db == null)
                throw new ArgumentNullException("db");

            SqlSelect select = new SqlSelect(DbSchema.Policies);
            select.Top = 1;
            select.AddField(DbSchema.Policies.Id);
            select.AddField(DbSchema.PolicyAttachments.Id);
            select.Joins.Add(new SqlJoin(DbSchema.PolicyElements, DbSchema.PolicyElements.PolicyId, DbSchema.Policies.Id));
            select.Joins.Add(new SqlJoin(DbSchema.PolicyAttachments, DbSchema.PolicyElements.ElementId, DbSchema.PolicyAttachments.Id));
            select.Where.Add(DbSchema.PolicyElements.Type, (int)PolicyElementType.Attachment);
            select.Where.Add(DbSchema.PolicyAttachments.Type, (int)type);
            select.Order.Add(new FieldOrder(DbSchema.PolicyAttachments.Version, false));

            Guid? policyId;
            Guid? policyAttachmentId;

            using (DataRowReader reader = db.CreateReader(select))
            {
                if (reader.Read())
                {
                    policyId = reader.GetGuid(0);
                    policyAttachmentId = reader.GetGuid(1);
                }
                else
                {
                    policyId = null;
                    policyAttachmentId = null;
                }
            }

            bool attach;

            if (policyId.HasValue)
            {
                SqlSelect select2 = new SqlSelect(DbSchema.PolicyAssociations);
                select2.AddField(DbSchema.PolicyAssociations.ElementId);
                select2.AddField(DbSchema.PolicyAssociations.Type);
                select2.Where.Add(DbSchema.PolicyAssociations.PolicyId, policyId.Value.ToString());
                List<Pair<int, DataAssociationType>> associations = new List<Pair<int, DataAssociationType>>();

                using (DataRowReader reader = db.CreateReader(select2))
                {
                    while (reader.Read())
                    {
                        associations.Add(new Pair<int, DataAssociationType>(reader.GetInt(0), (DataAssociationType)reader.GetByte(1)));
                    }
                }

                List<Pair<int, DataAssociationType>> toRemove = associations.Where(a => a.First != 0 || a.Second != DataAssociationType.Tag).ToList();
                attach = associations.Count == toRemove.Count;

                foreach (Pair<int, DataAssociationType> a in toRemove)
                {
                    SqlDelete delete = new SqlDelete(DbSchema.PolicyAssociations);
                    delete.Where.Add(DbSchema.PolicyAssociations.PolicyId, policyId.Value.ToString());
                    delete.Where.Add(DbSchema.PolicyAssociations.ElementId, a.First);
                    delete.Where.Add(DbSchema.PolicyAssociations.Type, (int)a.Second);
                    db.ExecuteNonQuery(delete);
                }
            }
            else
            {
                Policy policy = Policy.CreateHelperPolicy(-1, type.GetNameFromValue(false));
                CreatePolicy(db, policy, false, true, false);
                policyId = policy.Id;
                policyAttachmentId = PolicyAttachmentHelper.CreateAttachment(db, type, null, null);
                AddPolicyElement(db, policyId.Value, policyAttachmentId.Value, PolicyElementType.Attachment, false);
                attach = true;
            }

            if (attach)
                AddPolicyAssociation(db, policyId.Value, 0, DataAssociationType.Tag);

            return new Pair<Guid, Guid>(policyId.Value, policyAttachmentId.Value);
        }

        /// <summary>
        /// Applies modifications that affect a <see cref="Policy">policy</see> whose attachment type is the specified <see cref="PolicyAttachmentType">PolicyAttachmentType</see>.
        /// </summary>
        /// <param name="type">One of the <see cref="PolicyAttachmentType">PolicyAttachmentType</see> values.</param>
        public static void UpdateGlobalPolicy(PolicyAttachmentType type)
        {
            using (IDb db = DbHelper.Create())
            {
                db.BeginTransaction(IsolationLevel.Serializable);
                UpdateGlobalPolicy(db, type);
                db.CommitTransaction();
            }
        }

        /// <summary>
        /// Applies modifications that affect a <see cref="Policy">policy</see> whose attachment type is the specified <see cref="PolicyAttachmentType">PolicyAttachmentType</see>.
        /// </summary>
        /// <param name="db">The data source.</param>
        /// <param name="type">One of the <see cref="PolicyAttachmentType">PolicyAttachmentType</see> values.</param>
        public static void UpdateGlobalPolicy(IDb db, PolicyAttachmentType type)
        {
            Pair<Guid, Guid> ids = EnsureGlobalPolicy(db, type);

            SqlUpdate update = new SqlUpdate(DbSchema.PolicyAttachments);
            update.Top = 1;
            update.AddField(DbSchema.PolicyAttachments.State, (int)PolicyAttachmentState.Modified);
            update.AddField(DbSchema.PolicyAttachments.Version, VersionHelper.GetNewVersion());
            update.Where.Add(DbSchema.PolicyAttachments.Id, ids.Second.ToString());
            update.Where.Add(DbSchema.PolicyAttachments.Type, (int)type);
            db.ExecuteNonQuery(update);

            UpdatePolicy(db, ids.First);
        }

        /// <summary>
        /// Audits a <see cref="Policy">policy</see> modification.
        /// </summary>
        /// <param name="db">The data source.</param>
        /// <param name="id">The identifier of the policy.</param>
        /// <param name="addArgs">The delegate that adds audit arguments.</param>
        /// <exception cref="ArgumentNullException"><paramref name="addArgs">addArgs</paramref> is a null reference.</exception>
        public static void AuditPolicyChange(IDb db, Guid id, Action<AuditInfoArgs> addArgs)
        {
            if (!Audit.CanLog(AuditType.PolicyChange))
                return;

            if (addArgs == null)
                throw new ArgumentNullException("addArgs");

            Audit.LogFormat(db, AuditType.PolicyChange, args =>
            {
                SqlSelect select = new SqlSelect(DbSchema.Policies);
                select.AddField(DbSchema.Policies.Name);
                select.Where.Add(DbSchema.Policies.Id, id.ToString());
                args.Add(db.ExecuteNStringScalar(select));
                addArgs(args);

                if (args.Count != 2)
                    throw new ApplicationException(String.Format("Unexpected number of arguments ({0}).", args.Count));
            });
        }
    }
}
