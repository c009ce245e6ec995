
namespace EvneNo.Console.Security
{
    /// <summary>
    /// Service that controls authorization.
    /// </summary>
    public interface IAuthorization
    {
        /// <summary>
        /// Invalidates all cached values.
        /// </summary>
        void Invalidate();

        /// <summary>
        /// Gets permissions of the current user.
        /// </summary>
        PermissionInfoCollection Permissions { get; }

        /// <summary>
        /// Checks whether the current user has the permission.
        /// </summary>
        /// <param name="permission">Permission to check.</param>
        /// <returns>
        /// If the permission value is null, then the result is indeterminate.
        /// If the permission value is zero, then the result is deny.
        /// If the permission value is greater then zero, then the result is allow.
        /// </returns>
        bool Check(Permission permission);

        /// <summary>
        /// Checks whether the current user has the endpoint tag permission.
        /// </summary>
        /// <param name="permission">Permission to check.</param>
        /// <returns>Related endpoint permissions.</returns>
        EndpointPermissions CheckTag(int permission);

        /// <summary>
        /// Verifies whether the current user has the permission.
        /// </summary>
        /// <param name="permission">Permission to verify.</param>
        void Verify(Permission permission);
    }
}
