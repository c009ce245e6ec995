using System;
using System.Data;
using System.IO;
using EvneNo.Data;

namespace EvneNo.Console.Data
{
    /// <summary>
    /// Provides unified support for SQL File support used by web console.
    /// </summary>
    public static class FileStreamHelper
    {
        /// <summary>
        /// Opens an asynchronous file stream.
        /// </summary>
        /// <param name="db">The database instance.</param>
        /// <param name="id">The id of the file.</param>
        /// <param name="fileMode">The file mode.</param>
        /// <param name="fileAccess">The file access.</param>
        /// <param name="fileOptions">The file options.</param>
        /// <param name="isolationLevel">The isolation level.</param>
        /// <exception cref="ArgumentNullException"><paramref name="db"/> is <c>null</c>.</exception>
        public static SqlFileProxyStream OpenFileStream(this IDb db, Guid id, FileMode fileMode, FileAccess fileAccess = FileAccess.ReadWrite, FileOptions fileOptions = FileOptions.SequentialScan, IsolationLevel isolationLevel = IsolationLevel.ReadCommitted)
        {
            if (db == null)
            {
                throw new ArgumentNullException("db");
            }

            // The stored procedure prepares the file record for the given mode and returns false
            // when that mode cannot proceed.
            if (!db.ExecuteStoredProcedureScalar<bool>("dbo.Data_InitializeFile", id, fileMode))
            {
                // For CreateNew a false result means the file already exists; for every other mode
                // it means the file is missing.
                if (fileMode == FileMode.CreateNew)
                {
                    throw new IOException(string.Format("The file {0} already exists", id));
                }

                throw new FileNotFoundException(string.Format("The file {0} was not found.", id), id.ToString());
            }

            // The disposer closes the stream if any check below throws; Detach hands ownership to
            // the caller only on success.
            using (var local = new Disposer<SqlFileProxyStream>())
            {
                local.Object = db.OpenFileStream(id, DbSchema.Files.Data, fileAccess, fileOptions, isolationLevel);
                if (!local.Object.Existing)
                {
                    throw new ApplicationException("The stream has not been created.");
                }

                if (fileMode == FileMode.Append)
                {
                    // Append is not passed to the stream itself, so the position is moved to the
                    // end here before writes begin.
                    local.Object.Seek(0, SeekOrigin.End);
                }

                return local.Detach();
            }
        }
    }
}
