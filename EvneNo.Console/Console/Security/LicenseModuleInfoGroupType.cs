namespace EvneNo.Console.Security
{
    /// <summary>
    /// Server module group.
    /// </summary>
    public enum LicenseModuleInfoGroupType
    {
        /// <summary>
        /// No group.
        /// </summary>
        None = 0,

        /// <summary>
        /// Cloud search remote module group.
        /// </summary>
        RemoteCloudSearching = 1
    }
}
