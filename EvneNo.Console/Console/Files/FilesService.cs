/*
 * Stores files either as rows of a database Files table or as files named by their Guid in an
 * uploads folder, with both back ends behind IFilesStorage. FilesStorageHelper checks once per
 * process whether the Files table exists and uses that answer to pick the back end, to treat disk
 * files as local and to choose between a local and a remote connection. It also keeps an
 * ExtraFilesData table of name, type and UTC timestamp per file id, with insert, lookup, age-based
 * cleanup and removal helpers.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using EvneNo.Console.Data;
using EvneNo.Console.Import;
using EvneNo.Console.Replication;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;

#endregion

namespace EvneNo.Console.Files {
public static class FilesStorageHelper
{
    public static bool IsFilesTablePresent(IDb db)
    {
        return SqlHelper.ObjectExists(db, Data.DbSchema.Files.RawTableName);
    }

    #region DbFilesIsPresent
    /// <summary>
    /// Evaluated on first use of UseDbFilesStorage, with its own short-lived connection; Lazy
    /// caches the answer, so a Files table created or dropped later is not noticed until the
    /// process restarts.
    /// </summary>
    private static readonly Lazy<bool> useDbFilesStorage = new Lazy<bool>(() =>
    {
        using (IDb db = DbHelper.Create()) {
            return IsFilesTablePresent(db);
        }
    });
    #endregion

    public static bool UseDbFilesStorage { get { return useDbFilesStorage.Value; } }

    public static IFilesStorage CreateFilesStorage(IDb db, string uploadsPath = null)
    {
        // Only the argument for the chosen back end is used: db is ignored for disk storage and
        // uploadsPath for database storage. A null or empty path makes DiskFilesStorage fall back
        // to the ensured uploads folder.
        return UseDbFilesStorage ? new DbFilesStorage(db) : new DiskFilesStorage(uploadsPath);
    }

    #region RemoveFileSafely

    /// <summary>
    /// Removes a file and logs an exception in case of failure.
    /// </summary>
    /// <param name="filesStorage"></param>
    /// <param name="id"></param>
    public static void RemoveFileSafely(IFilesStorage filesStorage, Guid id)
    {
        // A missing storage is a caller error and still throws; only failures of the removal
        // itself are logged and swallowed.
        if (filesStorage == null) {
            throw new ArgumentNullException("filesStorage");
        }

        try
        {
            filesStorage.RemoveFile(id);
        }
        catch (Exception ex)
        {
            ExceptionHelper.LogException(ex, "The file could not be deleted.", "Id", id.ToString());
        }
    }

    #endregion

    #region CopyToTempFile

    public static void CopyToTempFile(this IFilesStorage filesStorage, Guid id, TempFile file, FileShare shareMode = FileShare.Read)
    {
        if (filesStorage == null) {
            throw new ArgumentNullException("filesStorage");
        }

        if (file == null) {
            throw new ArgumentNullException("file");
        }

        // The destination is created or truncated, so earlier contents of the temp file are
        // replaced. shareMode applies only to the source, and DbFilesStorage ignores it.
        using (var stream = filesStorage.Open(id, FileMode.Open, FileAccess.Read, shareMode))
        using (var destStream = new FileStream(file.Path, FileMode.Create, FileAccess.Write, FileShare.Read)) {
            FilesHelper.CopyStreams(stream, destStream);
        }
    }

    #endregion

    //=================================
    // Extra files data
    //

    #region ExtraFilesData - Get

    /// <summary>
    /// Retrieves the extra file data.
    /// </summary>
    /// <param name="db"></param>
    /// <param name="id"></param>
    /// <returns><c>null</c> if data is not defined</returns>
    /// <exception cref="ArgumentNullException"></exception>
    public static Pair<string, DateTime> GetExtraFileData(IDb db, Guid id)
    {
        if (db == null) {
            throw new ArgumentNullException("db");
        }

        var sql = new SqlSelect(Data.DbSchema.ExtraFilesData);
        sql.AddField(Data.DbSchema.ExtraFilesData.Name);
        sql.AddField(Data.DbSchema.ExtraFilesData.Timestamp);
        sql.Where.Add(Data.DbSchema.ExtraFilesData.Id, SqlComparisonOperator.Equals, id.ToString());

        // SingleRow with a single Read means only the first matching record is used; no row yields
        // null.
        using (var reader = db.CreateReader(sql, CommandBehavior.SingleRow)) {
            if (!reader.Read()) {
                return null;
            }

            var name = reader.GetNString(0);
            var timestamp = reader.GetDateTime(1);
            return new Pair<string, DateTime>(name, timestamp);
        }
    }

    #endregion

    #region ExtraFilesData - Add

    public static DateTime AddExtraFilesData(IDb db, Guid id, ExtraFileType type, string name = null)
    {
        if (db == null) {
            throw new ArgumentNullException("db");
        }

        // The timestamp is taken in UTC and returned so the caller holds exactly the value stored,
        // which CleanUpExtraFilesData later compares against another UTC time.
        var timestamp = DateTime.UtcNow;

        var sql = new SqlInsert(Data.DbSchema.ExtraFilesData);
        sql.AddField(Data.DbSchema.ExtraFilesData.Id, id.ToString());
        sql.AddField(Data.DbSchema.ExtraFilesData.Timestamp, SqlHelper.GetDateFullString(timestamp));

        // With a null or empty name, the Name column is left out of the insert, so it gets
        // whatever the table defaults to.
        if (!name.IsNullOrEmpty()) {
            sql.AddField(Data.DbSchema.ExtraFilesData.Name, name);
        }

        sql.AddField(Data.DbSchema.ExtraFilesData.Type, (int)type);

        db.ExecuteNonQuery(sql);
            
        return timestamp;
    }

    public static DateTime AddExtraFilesData(Guid id, ExtraFileType type, string name = null)
    {
        using (IDb db = DbHelper.Create()) {
            // The insert runs on a fresh connection in its own ReadCommitted transaction and is
            // committed before the timestamp is returned.
            db.BeginTransaction(IsolationLevel.ReadCommitted);
            var timestamp = AddExtraFilesData(db, id, type, name);
            db.CommitTransaction();
            return timestamp;
        }
    }

    #endregion
        
    #region ExtraFilesData - Cleanup

    public static void CleanUpExtraFilesData(IDb db, ExtraFileType type, TimeSpan timeToKeep)
    {
        if (db == null) {
            throw new ArgumentNullException("db");
        }

        // Rows strictly older than the cutoff are deleted. With timeToKeep of one day and a
        // current UTC time of 12:00, a row stamped 11:59 the previous day goes, while one stamped
        // exactly 12:00 the previous day stays.
        var timestamp = DateTime.UtcNow - timeToKeep;

        var sql = new SqlDelete(Data.DbSchema.ExtraFilesData);
        sql.Where.Add(Data.DbSchema.ExtraFilesData.Type, SqlComparisonOperator.Equals, (int)type);
        sql.Where.Add(Data.DbSchema.ExtraFilesData.Timestamp, SqlComparisonOperator.LessThan, SqlHelper.GetDateFullString(timestamp));

        db.ExecuteNonQuery(sql);
    }

    public static void CleanUpExtraFilesData(ExtraFileType type, TimeSpan timeToKeep)
    {
        using (IDb db = DbHelper.Create()) {
            db.BeginTransaction(IsolationLevel.ReadCommitted);
            CleanUpExtraFilesData(db, type, timeToKeep);
            db.CommitTransaction();
        }
    }

    #endregion

    #region ExtraFilesData - Remove

    /// <summary>
    /// Removes file and it's extra data, logging exceptions on failure.
    /// </summary>
    /// <param name="db"></param>
    /// <param name="filesStorage"></param>
    /// <param name="id"></param>
    /// <returns><c>true</c> if extra file data removed successfully.
    /// Regardless of return status, file is always removed.</returns>
    public static bool RemoveFileSafelyAndExtraData(IDb db, IFilesStorage filesStorage, Guid id)
    {
        if (filesStorage == null) {
            throw new ArgumentNullException("filesStorage");
        }

        // Extra data is removed before the file, and the file removal is attempted even when that
        // step fails. A null db still throws before either step, because that check sits outside
        // the try in RemoveExtraFileData.
        bool result = RemoveExtraFileData(db, id);
        RemoveFileSafely(filesStorage, id);

        return result;
    }

    /// <summary>
    /// Removes extra file data, always logging exceptions.
    /// </summary>
    /// <param name="db"></param>
    /// <param name="id"></param>
    /// <returns><c>true</c> if removed successfully</returns>
    public static bool RemoveExtraFileData(IDb db, Guid id)
    {
        if (db == null) {
            throw new ArgumentNullException("db");
        }

        try
        {
            var sql = new SqlDelete(Data.DbSchema.ExtraFilesData);
            sql.Where.Add(Data.DbSchema.ExtraFilesData.Id, SqlComparisonOperator.Equals, id.ToString());
            db.ExecuteNonQuery(sql);
            // True means the statement ran, not that a row matched, so an id with no extra data
            // also returns true.
            return true;
        }
        catch (Exception ex)
        {
            ExceptionHelper.LogException(ex);
            return false;
        }
    }

    /// <summary>
    /// Removes extra file data, always logging exceptions.
    /// </summary>
    /// <param name="id"></param>
    /// <returns><c>true</c> if removed successfully</returns>
    public static bool RemoveExtraFileData(Guid id)
    {
        using (IDb db = DbHelper.Create()) {
            return RemoveExtraFileData(db, id);
        }
    }

    #endregion

    public static bool? DetectFileLocation(IDb db, Guid id)
    {
        // Disk storage has no remote copy, so every file counts as local (true).
        if (!UseDbFilesStorage) {
            return true;
        }

        return LinkedServersHelper.DetectElementLocation(db, Data.DbSchema.Files, id);
    }

    public static List<Pair<Guid, bool?>> DetectFilesLocations(IDb db, IList<Guid> ids)
    {
        if (!UseDbFilesStorage) {
            // Each id is paired with true, in input order, without touching the database.
            return ids.Select(id => new Pair<Guid, bool?>(id, true)).ToList();
        }

        return LinkedServersHelper.DetectElementsLocations(db, Data.DbSchema.Files, ids);
    }

    public static IDb CreateDbHelper(Guid id)
    {
        using (var sw = new Disposer<IDb>()) {
            IDb db;
            sw.Object = db = DbHelper.Create();
            bool? isLocal = DetectFileLocation(db, id);
            // Only an explicit false switches to a remote connection; true and null both keep the
            // local one. Detach hands the local connection to the caller, while on the remote
            // path, or if detection throws, it stays owned by the Disposer.
            return isLocal == false ? DbHelper.CreateRemote() : sw.Detach();
        }
    }
}

public sealed class DbFilesStorage : IFilesStorage
{
    /// <summary>
    /// Connection used by every operation; it is supplied by the caller, and this class does not
    /// dispose it.
    /// </summary>
    private readonly IDb db;

    public DbFilesStorage(IDb db)
    {
        if (db == null) {
            throw new ArgumentNullException("db");
        }

        this.db = db;
    }

    #region ExistsTest
    public bool Exists(Guid id)
    {
        // Built as an EXISTS query, and the file counts as present only when the scalar comes back
        // as 1.
        var sql = new SqlSelect(Data.DbSchema.Files) {
            Exists = true,
        };
        sql.Fields.Add("*");
        sql.Where.Add(Data.DbSchema.Files.Id, SqlComparisonOperator.Equals, id.ToString());
        return db.ExecuteIntScalar(sql) == 1;
    }

    public ulong? Length(Guid id)
    {
        var sql = new SqlSelect(Data.DbSchema.Files);
        // DATALENGTH gives the stored byte count of the Data column, and a null scalar is passed
        // on as a null length.
        sql.Fields.Add(new SqlSelectFuncField(new SqlFuncCall("DATALENGTH", ValueMode.Text, Data.DbSchema.Files.Data), true));
        sql.Where.Add(Data.DbSchema.Files.Id, SqlComparisonOperator.Equals, id.ToString());
        var varBinaryLength = db.ExecuteNScalar<long>(sql);

        if (varBinaryLength == null) {
            return null;
        }

        return (ulong)varBinaryLength.Value;
    }
    #endregion

    public void ReplaceWithFile(Guid id, string path)
    {
        // The source file is only read and stays on disk, unlike DiskFilesStorage, which moves it
        // into place. The stored data is opened with FileMode.Create.
        using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
        using (var destStream = Open(id, FileMode.Create, FileAccess.Write)) {
            FilesHelper.CopyStreams(stream, destStream);
        }
    }

    public void Rename(Guid existingId, Guid newId)
    {
        var sql = new SqlUpdate(Data.DbSchema.Files);
        sql.AddField(Data.DbSchema.Files.Id, newId.ToString());
        sql.Where.Add(Data.DbSchema.Files.Id, SqlComparisonOperator.Equals, existingId.ToString());

        db.ExecuteNonQuery(sql);
    }

    public List<Guid> GetAllFilesIds()
    {
        var sql = new SqlSelect(Data.DbSchema.Files);
        sql.AddField(Data.DbSchema.Files.Id);

        var result = new List<Guid>();

        using (var reader = db.CreateReader(sql, CommandBehavior.Default)) {
            while (reader.Read()) {
                result.Add(reader.GetGuid(0));
            }
        }

        return result;
    }

    public void RemoveFiles(IList<Guid> ids)
    {
        if (ids == null || ids.Count == 0) {
            return;
        }

        // All ids go in one stored procedure call as a single table argument built by
        // SqlHelper.ToTable, rather than one delete per id.
        db.ExecuteStoredProcedure("dbo.Import_RemoveFiles", SqlHelper.ToTable(ids));
    }
        
    #region RemoveFile

    public void RemoveFile(Guid id)
    {
        var sql = new SqlDelete(Data.DbSchema.Files);
        sql.Where.Add(Data.DbSchema.Files.Id, SqlComparisonOperator.Equals, id.ToString());
        db.ExecuteNonQuery(sql);
    }

    #endregion

    #region Open

    public Stream Open(Guid id, FileMode fileMode, FileAccess fileAccess = FileAccess.ReadWrite, FileShare shareMode = FileShare.Read)
    {
        // shareMode is not passed on, and the stream is opened with the SequentialScan hint.
        return FileStreamHelper.OpenFileStream(db, id, fileMode, fileAccess, FileOptions.SequentialScan);
    }

    #endregion
}

public sealed class DiskFilesStorage : IFilesStorage
{
    private readonly string uploadPath;

    public DiskFilesStorage(string uploadPath = null)
    {
        if (string.IsNullOrEmpty(uploadPath)) {
            uploadPath = UploadsHelper.GetEnsuredUploadsPath();
        }
        this.uploadPath = uploadPath;
    }

    public string GetPath(Guid id)
    {
        // Files are stored flat in the uploads folder, named by the Guid in its default hyphenated
        // form with no extension, which GetAllFilesIds relies on.
        return Path.Combine(uploadPath, id.ToString());
    }

    #region ExistsTest
    public bool Exists(Guid id)
    {
        return File.Exists(GetPath(id));
    }

    public ulong? Length(Guid id)
    {
        var path = GetPath(id);
        var fileInfo = new FileInfo(path);
        if (fileInfo.Exists) {
            return (ulong)fileInfo.Length;
        }

        // A missing file and a directory with the id's name are told apart: the first gives null
        // and the second throws.
        var dirInfo = new DirectoryInfo(path);
        if (dirInfo.Exists) {
            throw new DataImportException("The requested file is a directory");
        }

        return null;
    }
    #endregion


    public void ReplaceWithFile(Guid id, string path)
    {
        var pathTo = GetPath(id);
        // The old copy is deleted first because File.Move fails when the destination exists. The
        // source is moved, not copied, so its path no longer exists afterwards.
        File.Delete(pathTo);
        File.Move(path, pathTo);
    }

    public void Rename(Guid existingId, Guid newId)
    {
        File.Move(GetPath(existingId), GetPath(newId));
    }

    public List<Guid> GetAllFilesIds()
    {
        var result = new List<Guid>();
        // The "*." pattern keeps names without an extension, and TryParse drops any that are not
        // Guids, so stray files in the folder are skipped.
        foreach (var path in Directory.GetFiles(uploadPath, "*.")) {
            Guid id;
            if (Guid.TryParse(Path.GetFileName(path), out id)) {
                result.Add(id);
            }
        }

        return result;
    }

    public void RemoveFiles(IList<Guid> ids)
    {
        if (ids == null || ids.Count == 0) {
            return;
        }

        // Files are removed one at a time; if a removal throws, the loop stops and later ids are
        // left in place.
        foreach (var id in ids) {
            RemoveFile(id);
        }
    }

    public void RemoveFile(Guid id)
    {
        FilesHelper.RemoveFile(GetPath(id), true);
    }

    #region Open

    public Stream Open(Guid id, FileMode fileMode, FileAccess fileAccess = FileAccess.ReadWrite, FileShare shareMode = FileShare.Read)
    {
        // Unlike the database storage, the caller's shareMode is honoured here.
        return new FileStream(GetPath(id), fileMode, fileAccess, shareMode);
    }

    #endregion
}
} // EvneNo.Console.Files
