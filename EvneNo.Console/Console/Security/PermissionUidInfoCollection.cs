using System;

namespace EvneNo.Console.Security
{
    /// <summary>
    /// Collection of <see cref="PermissionInfo&lt;TId&gt;"/> items.
    /// </summary>
    public class PermissionUidInfoCollection : BasePermissionInfoCollection<Guid>
    {
    }
}
