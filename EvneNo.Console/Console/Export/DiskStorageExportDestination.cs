/*
 * Copies an exported file into the database-backed files storage under this destination's Id and
 * records its name as export extra-file data. Export opens one database connection, registers the
 * extra data, then streams the source file into the storage entry. Any failure after the storage
 * is created is logged, the stored file and its extra data are removed, and false is returned.
 * Verify only checks that an Id has been set.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using EvneNo.Console.Files;
using EvneNo.Data;

namespace EvneNo.Console.Export
{
    [DataContract(Namespace = "http://www.evneno.com")]
    public class DiskStorageExportDestination : IExportDestination
    {
        #region Constructors
        public DiskStorageExportDestination(Guid id)
        {
            this.Id = id;
        }
        #endregion

        #region Properties
        [DataMember]
        [DebugLog]
        public Guid Id { get; set; }
        #endregion

        #region Public
        public bool Export(ExportedData data)
        {
            if (data == null)
            {
                // A null argument is thrown before the try block, so it reaches the caller instead
                // of becoming a false result.
                throw new ArgumentNullException("data");
            }

            using (var db = DbHelper.Create())
            {
                var storage = FilesStorageHelper.CreateFilesStorage(db);
                try
                {
                    // The extra data is written before the copy starts, which is why the failure
                    // path removes both the stored file and this record.
                    FilesStorageHelper.AddExtraFilesData(db, this.Id, ExtraFileType.Export, data.Name);

                    using (Stream source = new FileStream(data.SourcePath, FileMode.Open, FileAccess.Read))
                    {
                        // FileMode.Create replaces any content already stored under the same Id,
                        // so a repeated export overwrites rather than appends.
                        using (Stream destination = storage.Open(this.Id, FileMode.Create, FileAccess.Write, FileShare.Read))
                        {
                            FilesHelper.CopyStreams(source, destination);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Failures are logged and cleaned up rather than rethrown. Export
                    // returns false when the copy failed.
                    ExceptionHelper.LogException(ex, "Failed to export to disk storage");
                    FilesStorageHelper.RemoveFileSafelyAndExtraData(db, storage, this.Id);
                    return false;
                }
            }

            return true;
        }
        public string GetInfo()
        {
            return "to database";
        }
        public bool Verify(out string error)
        {
            if (this.Id == Guid.Empty)
            {
                error = "Id was not set.";
                return false;
            }

            error = string.Empty;
            return true;
        }
        #endregion
    }
}
