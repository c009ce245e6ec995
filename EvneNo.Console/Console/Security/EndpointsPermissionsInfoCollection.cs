/*
 * List of resolved endpoint permissions whose GetPermissions lookup returns
 * EndpointPermissions.None when the id has no entry.
 */
using System.Collections.Generic;

namespace EvneNo.Console.Security
{
    public class EndpointsPermissionsInfoCollection : List<EndpointPermissionsInfo>
    {
        public EndpointPermissions GetPermissions(int endpointId)
        {
            return Find(p => p.Id == endpointId)?.Permissions ?? EndpointPermissions.None;
        }
    }
}
