using System;

namespace EvneNo.Console.Security
{
    /// <summary>Level of permissions to a specific endpoint.</summary>
    [Flags]
    public enum EndpointPermissions
    {
        /// <summary>No access at all.</summary>
        None = 0,

        /// <summary>Has only permission to view.</summary>
        View = 1,

        /// <summary>Has permission to export.</summary>
        Export = 2,

        /// <summary>Has permission to unmask view.</summary>
        UnmaskView = 4,

        /// <summary>Has permission to unmask export.</summary>
        UnmaskExport = 8,

        /// <summary>Has all possible permissions.</summary>
        All = View | Export | UnmaskView | UnmaskExport // all the options...
    }
}
