using System;
using System.Collections.Generic;

namespace EvneNo.Console.Security
{
    /// <summary>
    /// Collection of <see cref="PermissionInfo&lt;TId&gt;"/> items.
    /// </summary>
    public class PermissionInfoCollection : BasePermissionInfoCollection<int>
    {
        /// <summary>
        /// Finds the permission item matching and condition.
        /// </summary>
        public PermissionInfo<int> FindPermission(Permission permission)
        {
            return FindPermission((int)permission, PermissionType.Code);
        }

        /// <summary>
        /// Finds the permission item matching and condition.
        /// </summary>
        /// <param name="permission">The endpoint.</param>
        /// <param name="tag">Endpoint or tag.</param>
        public PermissionInfo<int> FindPermission(int permission, bool tag = true)
        {
            return FindPermission(permission, tag ? PermissionType.Tag : PermissionType.Endpoint);
        }

        /// <summary>
        /// Check whether permission is granted.
        /// </summary>
        /// <param name="permission">The <see cref="Permission"/>.</param>
        /// <returns>True is permission granted; false if it is forbidden; false is there is no such settings.</returns>
        public bool Check(Permission permission)
        {
            // A missing entry and a stored 0 both mean denied, and any other value, negative ones
            // included, means granted.
            var value = GetValue((int)permission, PermissionType.Code);
            if (!value.HasValue)
            {
                return false;
            }
            if (value == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Creates the permission set describing.
        /// </summary>
        public EndpointPermissions GetMinimalTagsPermissions()
        {
            // Entries with value 0 are left out before the AND, so an explicit "no rights" tag
            // does not pull the result down to None.
            return GetMinimalEndpointPermissions(FindAll(p => p.Type == PermissionType.Tag && p.Value != 0), item => (EndpointPermissions)item.Value);
        }

        /// <summary>
        /// Creates the permission set describing: for every value, the value is a logical "and" of all records of all endpoints.
        /// Only meaningful when size of permissions set is equal to size of endpoint set.
        /// </summary>
        public EndpointPermissions GetMinimalEndpointsPermissions()
        {
            // Tag and endpoint entries are combined into one AND, so a single restrictive entry of
            // either type narrows the whole result.
            return GetMinimalEndpointPermissions(FindAll(p => (p.Type == PermissionType.Tag || p.Type == PermissionType.Endpoint) && p.Value != 0), item => (EndpointPermissions)item.Value);
        }

        /// <summary>
        /// Creates the permission set describing: for every value, the value is a logical "and" of all records of all endpoints.
        /// Only meaningful when size of permissions set is equal to size of endpoint set.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <param name="selector">The value selector.</param>
        /// <typeparam name="T">The <see cref="EndpointPermissions"/> item.</typeparam>
        public static EndpointPermissions GetMinimalEndpointPermissions<T>(IEnumerable<T> list, Func<T, EndpointPermissions> selector)
        {
            if (list == null)
            {
                throw new ArgumentNullException("list");
            }
            // With an empty list no assignment happens and the result is None, not all flags set.
            var result = EndpointPermissions.None;
            var actions = new FirstActionSkipper();
            using (var enumerator = list.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    var item = enumerator.Current;
                    // The first item seeds the result and each later one is ANDed into it.
                    // Starting from None and ANDing everything would always give None. Example:
                    // 0b0111 and then 0b0101 gives 0b0101.
                    actions.Action(() => result = selector(item), () => result &= selector(item));
                }
            }
            return result;
        }

        /// <summary>
        /// Provides more convenient access to tag permissions.
        /// </summary>
        public EndpointPermissions CheckTag(int permission)
        {
            var value = GetValue(permission, PermissionType.Tag);
            // A missing tag gives None, unlike CheckEndpoint, which returns null so callers can
            // tell "no entry" from "no rights".
            return value == null ? EndpointPermissions.None : (EndpointPermissions)value.Value;
        }

        /// <summary>
        /// Provides more convenient access to endpoint permissions.
        /// </summary>
        public EndpointPermissions? CheckEndpoint(int permission)
        {
            var value = GetValue(permission, PermissionType.Endpoint);
            // GetValueOrDefault never falls back to the default here, because null is already
            // handled.
            return value == null ? (EndpointPermissions?)null : (EndpointPermissions)value.GetValueOrDefault();
        }
    }
}
