namespace EvneNo.Console.Security
{
    /// <summary>
    /// Permissions scope.
    /// </summary>
    public enum CorePermissionsScope
    {
        /// <summary>
        /// Code only.
        /// </summary>
        CodeOnly = 0,

        /// <summary>
        /// All except tags.
        /// </summary>
        All = 1,

        /// <summary>
        /// Permissions with tags in update mode.
        /// </summary>
        AllWithTagsUpdate = 2
    }
}
