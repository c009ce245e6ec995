/*
 * Holds one role's permission value for an item. Equality compares role id, permission value and
 * role name, and cloning goes through the copy constructor.
 */
using System;

namespace EvneNo.Console.Security
{
    /// <summary>
    /// Represents a role/uid item to assign permissions to.
    /// </summary>
    [GenerateTypeScript("SecurityClassesAuto", "~\\Core", null, false)]
    public class RoleUidPermissionItem : IEquatable<RoleUidPermissionItem>, ICloneable<RoleUidPermissionItem>
    {
        public RoleUidPermissionItem()
        {
        }

        public RoleUidPermissionItem(RoleUidPermissionItem obj)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            RoleId = obj.RoleId;
            RoleName = obj.RoleName;
            Value = obj.Value;
        }

        public RoleUidPermissionItem(Guid roleId, string roleName, BasicPermissions value)
        {
            RoleId = roleId;
            RoleName = roleName;
            Value = value;
        }

        /// <summary>
        /// The == check compares references because the class defines no operator, so it
        /// short-circuits only for the same instance. Role names are compared case-sensitively
        /// through object.Equals.
        /// </summary>
        public bool Equals(RoleUidPermissionItem other)
        {
            if (other == null)
                return false;

            if (this == other)
                return true;

            return RoleId == other.RoleId
                   && Equals(Value, other.Value)
                   && Equals(RoleName, other.RoleName);
        }

        public Guid RoleId { get; set; }

        public string RoleName { get; set; }

        public BasicPermissions Value { get; set; }

        public RoleUidPermissionItem Clone()
        {
            return new RoleUidPermissionItem(this);
        }
    }
}
