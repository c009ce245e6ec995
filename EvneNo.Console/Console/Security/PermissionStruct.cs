using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace EvneNo.Console.Security
{
    /// <summary>
    /// Contains information needed to define a parameter for some category.
    /// </summary>
    public class CategoryMetadata : SecureItemInfo<PermissionCategory>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CategoryMetadata" /> class.
        /// </summary>
        public CategoryMetadata(NameValuePair<PermissionCategory> value, PermissionMetadataAttribute metadata)
            : base(value, metadata)
        {
            // Both lists start empty and are filled by
            // PermissionsHelper.CreatePermissionsStructure; only Categories has a private setter.
            Categories = new List<CategoryMetadata>();
            Permissions = new List<PermissionMetadata>();
        }

        /// <summary>
        /// The collection of subcategories.
        /// </summary>
        public List<CategoryMetadata> Categories { get; private set; }

        /// <summary>
        /// The collection of permissions.
        /// </summary>
        public List<PermissionMetadata> Permissions { get; }

        /// <summary>
        /// Converts the collection of <see cref="PermissionMetadata"/> to a collection of ids.
        /// </summary>
        public List<Guid> GetPermissionsIds()
        {
            // An entry whose attribute was built without an id yields Guid.Empty here.
            return Permissions.Select(p => p.Metadata.Id).ToList();
        }
    }

    /// <summary>
    /// Provides a metadata information for <see cref="Permission"/> enum items.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    [SuppressMessage("Microsoft.Design", "CA1019:DefineAccessorsForAttributeArguments", Justification = "We use Guid - it cannot be provided as an argument to the constructor.")]
    public sealed class PermissionMetadataAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PermissionMetadataAttribute"/> class.
        /// </summary>
        public PermissionMetadataAttribute()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PermissionMetadataAttribute"/> class.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="category"><see cref="Category"/></param>
        public PermissionMetadataAttribute(string id, PermissionCategory category = PermissionCategory.None)
        {
            // With a null or empty id, Id stays Guid.Empty and no error is raised.
            if (!string.IsNullOrEmpty(id))
            {
                try
                {
                    Id = new Guid(id);
                }
                catch (FormatException)
                {
                    // A malformed id string is rethrown as ArgumentException carrying that string,
                    // so the bad attribute shows in the message.
                    throw new ArgumentException(id);
                }
            }
            Category = category;
        }

        /// <summary>
        /// The permission item id.
        /// </summary>
        public Guid Id { get; private set; }

        /// <summary>
        /// Gets or sets Category value.
        /// </summary>
        public PermissionCategory Category { get; set; }
    }
}
