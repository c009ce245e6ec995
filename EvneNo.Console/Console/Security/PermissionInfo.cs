using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;

namespace EvneNo.Console.Security
{
    /// <summary>
    /// Provides information about 'any' endpoint permission (whether is has some permissions).
    /// </summary>
    [DataContract(Name = "PermissionInfo", Namespace = "http://www.evneno.com")]
    [DebuggerDisplay("{Type}, Id = {Id}, Value = {Value}")]
    public class PermissionInfo<TId>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PermissionInfo&lt;TId&gt;"/> class.
        /// "Pure" constructor. 
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="type">The permission type.</param>
        /// <param name="value">The permission value.</param>
        public PermissionInfo(TId id, PermissionType type, int value)
        {
            // Every property has a private setter, so these three values stay fixed after
            // construction.
            Id = id;
            Type = type;
            Value = value;
        }

        /// <summary>
        /// Gets the ID.
        /// </summary>
        [DataMember]
        public TId Id { get; private set; }

        /// <summary>
        /// Gets the VALUE field.
        /// </summary>
        [DataMember]
        public int Value { get; private set; }

        /// <summary>
        /// Gets the ID_TYPE field.
        /// </summary>
        [DataMember]
        public PermissionType Type { get; private set; }
    }

    /// <summary>
    /// Collection of <see cref="PermissionInfo&lt;TId&gt;"/> items.
    /// </summary>
    public class BasePermissionInfoCollection<TId> : List<PermissionInfo<TId>>
    {
        /// <summary>
        /// Finds the permission item matching and condition.
        /// </summary>
        public PermissionInfo<TId> FindPermission(TId permission, PermissionType type)
        {
            // The first entry matching both type and id wins, so a duplicate entry later in the
            // list is never seen; an empty list or no match gives null.
            for (var i = 0; i < Count; i++)
            {
                var item = this[i];
                // Equals is the static object.Equals, so a null id matches a null id and
                // value-type ids are compared by value after boxing.
                if (item.Type == type && Equals(item.Id, permission))
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Provides (more safer) way to get value of a permission.
        /// </summary>
        public int? GetValue(TId permission, PermissionType type)
        {
            var item = FindPermission(permission, type);
            // Null means the entry is missing, which callers must tell apart from a stored value
            // of 0.
            return item?.Value;
        }

        /// <summary>
        /// Converts the <see cref="PermissionInfoCollection"/> to a <see cref="PermissionsDictionary{TId,TEnum}"/>.
        /// </summary>
        /// <typeparam name="TPermission">The permission type.</typeparam>
        /// <param name="type">The permission type.</param>
        public PermissionsDictionary<TId, TPermission> AsDictionary<TPermission>(PermissionType type)
            where TPermission : struct
        {
            // ToDictionary throws when two entries of the given type share an id, unlike
            // FindPermission, which simply takes the first one.
            return new PermissionsDictionary<TId, TPermission>(
                this.Where(p => p.Type == type).ToDictionary(p => p.Id, p => EnumUtility.GetAsEnum<TPermission>(p.Value)));
        }
    }
}
