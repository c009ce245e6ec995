/*
 * Builds a tree of permission categories and permissions from the metadata attributes on the
 * Permission and PermissionCategory enum fields, and uses it to feed stored procedures and editor
 * lists. CreatePermissionsStructure is the central step: it returns a root node whose Permissions
 * list holds every attributed permission, so GetPermissionsIds on that root yields all permission
 * ids. DataRegenerator and AssignAllPermissionsToAdmin both pass that id list to the database. The
 * static constructor checks that permission ids are unique before any member runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using EvneNo.Console.Reports.Entities;
using EvneNo.Data;

namespace EvneNo.Console.Security
{
    /// <summary>  
    /// The helper used by permissions controls.
    /// </summary>
    public static class PermissionsHelper
    {
        /// <summary>
        /// Initializes the <see cref="PermissionsHelper"/> class.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", Justification = "We need to validate the application's logic.")]
        static PermissionsHelper()
        {
            // Ensure uniqueness of id constants.
            var ids = new List<Guid>();
            // Enum members without a PermissionMetadataAttribute are skipped, so only attributed
            // members take part in the uniqueness check.
            foreach (var value in Enum.GetValues(typeof(Permission)))
            {
                var metadata = GetMetaData((Permission)value);
                if (metadata != null)
                {
                    // A linear Contains over the list is used; with n attributed permissions the
                    // check costs O(n²), which runs once per application domain.
                    if (ids.Contains(metadata.Id))
                    {
                        throw new ApplicationException($"The {metadata.Id} id is duplicated on code permissions.");
                    }
                    ids.Add(metadata.Id);
                }
            }
        }

        /// <summary>
        /// Sends the full set of attributed permission ids as a table parameter, rebuilt from the
        /// attributes on every call.
        /// </summary>
        internal static void DataRegenerator(IDb db)
        {
            db.ExecuteStoredProcedure("dbo.Sec_RemoveUnusedPermissions",
                SqlHelper.ToTable(CreatePermissionsStructure().GetPermissionsIds(), false));
        }

        /// <summary>
        /// Gets the <see cref="PermissionMetadataAttribute"/> instances.
        /// </summary>
        public static List<NameValuePair<PermissionMetadataAttribute>> GetPermissionsWithMetadata()
        {
            // Permission.None is filtered out by value, and the metadata of each other member is
            // attached even if it is null.
            return
                EnumUtility.GetValuesAsEnumList<Permission>()
                    .Where(p => p.Value != Permission.None)
                    .Select(p => new NameValuePair<PermissionMetadataAttribute>(p.Name, GetMetaData(p.Value)))
                    .ToList();
        }

        /// <summary>
        /// Assigns all permissions to the administrator role.
        /// </summary>
        public static void AssignAllPermissionsToAdmin(IDb db, string userServiceKey)
        {
            if (db == null)
            {
                throw new ArgumentNullException("db");
            }
            if (string.IsNullOrEmpty(userServiceKey))
            {
                throw new ArgumentException("userServiceKey cannot be null or empty.", "userServiceKey");
            }
            // The administrator role name comes from the RoleNames constant, and the id table is
            // the same one DataRegenerator sends.
            db.ExecuteStoredProcedure("dbo.Sec_AssignAllPermissionsToAdmin",
                userServiceKey, RoleNames.Administrator, SqlHelper.ToTable(CreatePermissionsStructure().GetPermissionsIds(), false));
        }

        private static PermissionMetadataAttribute GetMetaData<T>(T value) where T : struct
        {
            // Looks up the enum field whose name equals the value's string form, so this relies on
            // the value matching a single declared member.
            var type = value.GetType().GetField(value.ToString());
            return TypeHelper.GetCustomAttribute<PermissionMetadataAttribute>(type, true);
        }

        /// <summary>
        /// Gets the permissions structure based on the settings in attributes.
        /// </summary>
        public static CategoryMetadata CreatePermissionsStructure()
        {
            // The root node has no metadata and is not stored in the categories dictionary, so it
            // is never a lookup target for permissions.
            var result = new CategoryMetadata(new NameValuePair<PermissionCategory>(string.Empty, PermissionCategory.None), null);
            var categories = new Dictionary<PermissionCategory, CategoryMetadata>();
            var categoryValues = EnumUtility.GetValuesAsEnumList<PermissionCategory>();
            foreach (var valueMetadataPair in categoryValues)
            {
                var category = valueMetadataPair.Value;
                var metadata = GetMetaData(category);
                if (metadata == null)
                {
                    continue;
                }

                CategoryMetadata item;
                // A node may already exist because an earlier child created it as a parent;
                // reusing it keeps the children already attached to it.
                if (!categories.TryGetValue(category, out item) || item == null)
                {
                    item = new CategoryMetadata(valueMetadataPair, metadata);
                    categories[category] = item;
                }

                // A category whose attribute names no parent becomes a top-level child of the
                // root.
                if (metadata.Category == PermissionCategory.None)
                {
                    result.Categories.Add(item);
                }
                else
                {
                    CategoryMetadata parent;
                    // If the parent comes later in the enum, it is created here ahead of time.
                    // When the loop reaches it, it is attached to its own parent, so the order of
                    // declaration does not matter.
                    if (!categories.TryGetValue(metadata.Category, out parent) || parent == null)
                    {
                        parent = new CategoryMetadata(categoryValues.First(c => c.Value == metadata.Category),
                            GetMetaData(metadata.Category));
                        categories[metadata.Category] = parent;
                    }

                    parent.Categories.Add(item);
                }
            }

            // Runs only after the category loop, so every attributed category already has a node
            // when permissions look up their category.
            foreach (var valueMetadataPair in EnumUtility.GetValuesAsEnumList<Permission>())
            {
                var permission = valueMetadataPair.Value;
                var metadata = GetMetaData(permission);
                if (metadata == null)
                {
                    continue;
                }
                CategoryMetadata item;
                // A permission whose category has no node cannot be placed, for example one whose
                // category has no attribute and is never named as a parent; this throws rather
                // than dropping it.
                if (!categories.TryGetValue(metadata.Category, out item) || item == null)
                {
                    throw new ApplicationException($"Invalid category for permission: '{permission}'");
                }
                var permissionMetadata = new PermissionMetadata(valueMetadataPair, metadata);
                item.Permissions.Add(permissionMetadata);
                // Each permission is added both to its category and to the flat root list, which
                // is what GetPermissionsIds on the root reads.
                result.Permissions.Add(permissionMetadata);
            }

            return result;
        }

        /// <summary>
        /// Determines whether the specified permission is a user management permission (administrative rights).
        /// </summary>
        /// <returns>
        /// True is the permission is a user management permission, false otherwise.
        /// </returns>
        public static bool IsManageUsersPermission(Permission permission)
        {
            // Exactly these five permissions count as user management rights; any other value
            // returns false.
            return permission == Permission.CreateUser
                || permission == Permission.RemoveUser
                || permission == Permission.ChangePassword
                || permission == Permission.RecoverPassword
                || permission == Permission.LockUser;
        }

        /// <summary>
        /// The <see cref="ValuesListProvider"/> is used to fill the <see cref="Permission"/> list in console editor.
        /// </summary>
        [DisplayName("IdentityTypes")]
        public class ValuesListProvider : IValuesListProvider
        {
            /// <summary>
            /// The method is used to fill the condition value in console editor.
            /// </summary>
            public List<NameValuePair<object>> GetValues()
            {
                // Each entry pairs the enum member name with the Guid id from its attribute, so
                // the editor stores ids rather than enum values.
                return
                    PermissionsHelper.GetPermissionsWithMetadata()
                        .Select(p => new NameValuePair<object>(p.Name, p.Value.Id))
                        .ToList();
            }
        }
    }
}
