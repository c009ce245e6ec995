using System;
using System.IO;
using System.Security.AccessControl;

namespace EvneNo.Security
{
    public static class SystemPermissionsHelper
    {
        /// <summary>
        /// The rights the console's process has on a folder, found by trying them: listing it (read) and
        /// creating and deleting a file in it (write).
        /// </summary>
        public static FileSystemRights GetPermissions(string folder)
        {
            FileSystemRights rights = 0;
            try
            {
                Directory.GetFileSystemEntries(folder);
                rights |= FileSystemRights.Read;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
            }

            try
            {
                var probe = Path.Combine(folder, "." + Guid.NewGuid().ToString("N"));
                using (File.Create(probe, 1, FileOptions.DeleteOnClose))
                {
                }
                rights |= FileSystemRights.Write | FileSystemRights.Delete;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
            }

            return rights;
        }
    }
}
