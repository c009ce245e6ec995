using System.Collections.Generic;

namespace EvneNo.Console.Security
{
    /// <summary>Permissions of one type by id; Check tells a missing entry (null) from a stored value.</summary>
    public class PermissionsDictionary<TId, TPermission> where TPermission : struct
    {
        readonly Dictionary<TId, TPermission> permissions;

        public PermissionsDictionary(Dictionary<TId, TPermission> permissions)
        {
            this.permissions = permissions;
        }

        public TPermission? Check(TId id)
        {
            TPermission value;
            return permissions.TryGetValue(id, out value) ? value : (TPermission?)null;
        }
    }
}
