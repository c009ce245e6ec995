namespace EvneNo.Console.Security
{
    /// <summary>
    /// Contains information needed to define a parameter for some permission.
    /// </summary>
    public class PermissionMetadata : SecureItemInfo<Permission>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PermissionMetadata" /> class.
        /// </summary>
        public PermissionMetadata(NameValuePair<Permission> value, PermissionMetadataAttribute metadata)
            : base(value, metadata)
        {
        }
    }
}
