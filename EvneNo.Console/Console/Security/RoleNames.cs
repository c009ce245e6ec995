namespace EvneNo.Console.Security
{
    /// <summary>
    /// Predefined role names.
    /// </summary>
    public static class RoleNames
    {
        static RoleNames()
        {
            // Checked once, on first use of the type, so that no two role-name constants hold the
            // same value.
            ClassUtility.ValidateUniqueKeys(typeof(RoleNames));
        }

        /// <summary>
        /// Administrator role name.
        /// </summary>
        public const string Administrator = "Administrator";

        /// <summary>
        /// User role name.
        /// </summary>
        public const string User = "User";
    }
}
