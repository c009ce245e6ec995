/*
 * Copies a finished export file into a configured folder, with a check that the folder exists and
 * grants write-data rights.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Security.AccessControl;
using EvneNo.Config;
using EvneNo.Security;

namespace EvneNo.Console.Export
{
    [DataContract(Namespace = "http://www.evneno.com")]
    public class FolderExportDestination : IExportDestination
    {
        public bool Export(ExportedData data)
        {
            if (data == null) { throw new ArgumentNullException("data"); }

            // The file name is sanitized before it is joined to the folder, and an existing file
            // with that name is overwritten.
            File.Copy(data.SourcePath, Path.Combine(Folder, StringUtility.SanitizeFileName(data.Name, true)), true);

            return true;
        }

        public string GetInfo()
        {
            return string.Format("to folder: {0}", Folder);
        }

        public bool Verify(out string error)
        {
            if (!Directory.Exists(Folder))
            {
                error = "The folder does not exist.";
                return false;
            }

            if (!SystemPermissionsHelper.GetPermissions(Folder)
                .HasFlag(FileSystemRights.WriteData))
            {
                error = "The Console has insufficient write permissions to this folder.";
                return false;
            }
            // On success the error is an empty string rather than null.
            error = string.Empty;
            return true;
        }

        [DataMember]
        [DebugLog]
        public string Folder { get; set; }
    }
}
