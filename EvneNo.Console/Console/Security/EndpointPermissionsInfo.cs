/*
 * Immutable pairing of an endpoint id with the endpoint permission flags resolved for it, set once
 * through the constructor.
 */
namespace EvneNo.Console.Security
{
    public class EndpointPermissionsInfo
    {
        public EndpointPermissionsInfo(int id, EndpointPermissions permissions)
        {
            Id = id;
            Permissions = permissions;
        }

        public int Id { get; private set; }
        public EndpointPermissions Permissions { get; private set; }
    }
}
