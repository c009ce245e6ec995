using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using EvneNo.Console.Files;

namespace EvneNo.Console.Files
{
    /// <summary>
    /// Provides the interface to the files stored in the remote storage.
    /// </summary>
    public interface IFilesStorage
    {
        /// <summary>
        /// Determines whether the file exists in the remote storage.
        /// </summary>
        /// <param name="id">The file ID.</param>
        /// <returns><c>true</c> if the file exists in the storage, <c>false</c> otherwise.</returns>
        bool Exists(Guid id);

        /// <summary>
        /// Get the length of the file.
        /// </summary>
        /// <param name="id">The file ID.</param>
        /// <returns>The file size, in bytes or NULL if file doesn't exist.</returns>
        ulong? Length(Guid id);

        /// <summary>
        /// Replaces given with file content specified by the  path.
        /// </summary>
        /// <param name="id">The file ID.</param>
        /// <param name="path">The path to the new content file.</param>
        void ReplaceWithFile(Guid id, string path);

        /// <summary>
        /// Removes the file from the remote storage.
        /// </summary>
        /// <param name="id">The file ID.</param>
        void RemoveFile(Guid id);

        /// <summary>
        /// Renames a file.
        /// </summary>
        /// <param name="existingId">An ID of a file to be renamed.</param>
        /// <param name="newId">A new file ID.</param>
        void Rename(Guid existingId, Guid newId);

        /// <summary>
        /// Gets all file Ids.
        /// </summary>
        /// <returns>A list of files IDs.</returns>
        List<Guid> GetAllFilesIds();

        /// <summary>
        /// Removes the files from the storage.
        /// </summary>
        /// <param name="ids">The file IDs.</param>
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "configs")]
        void RemoveFiles(IList<Guid> ids);

        /// <summary>
        /// Opens the given file for read / write access.
        /// </summary>
        /// <param name="id">The file ID.</param>
        /// <param name="fileMode">File open mode.</param>
        /// <param name="fileAccess">File read/write access.</param>
        /// <param name="shareMode">Read / write share mode.</param>
        /// <returns>An open stream for the file.</returns>
        Stream Open(Guid id, FileMode fileMode, FileAccess fileAccess = FileAccess.ReadWrite, FileShare shareMode = FileShare.Read);
    }
}
