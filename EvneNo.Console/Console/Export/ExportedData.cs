/*
 * Publishes a generated file as a time-limited download link. GetLink builds a console URL around
 * a new Guid and records the file as export-link extra data whose expiry comes from the export
 * settings. It then copies the file into files storage under that Guid and caches the link, so
 * later calls reuse it.
 */
using System;
using System.Data;
using System.IO;
using EvneNo.Console.Config;
using EvneNo.Console.Files;
using EvneNo.Console.Replication;
using EvneNo.Data;

namespace EvneNo.Console.Export
{
    public class ExportedData : GeneratedData
    {
        #region Fields
        private Pair<string, DateTime> link;
        #endregion

        #region Constructors
        public ExportedData(string sourcePath, string name, string contentType) : base(sourcePath, name, contentType)
        {
        }
        #endregion

        #region Public
        public Pair<string, DateTime> GetLink()
        {
            // The cache is set only at the end of a completed call, so after a failure the next
            // call starts over with a new Guid.
            if (this.link != null)
            {
                return this.link;
            }

            if (!File.Exists(this.SourcePath))
            {
                throw new ApplicationException($"The file '{this.SourcePath}' does not exist.");
            }

            var id = Guid.NewGuid();
            var link = new Pair<string, DateTime>
            {
                First = (string)GlobalSettings.Current.Console.Url + "#Reports/download=" + id
            };

            // On a replication node of type Processing the link is written to the remote database,
            // otherwise to the local one.
            IDb db = Console.Replication.ReplicationSettings.Current.Replication.NodeType == ReplicationNodeType.Processing ? DbHelper.CreateRemote() : DbHelper.Create();
            try
            {
                var storage = FilesStorageHelper.CreateFilesStorage(db);

                db.BeginTransaction(IsolationLevel.ReadCommitted, false);
                // The expiry is the date returned by AddExtraFilesData moved forward by
                // DaysToKeepExportLinkFile days; with a setting of 7 it lands seven days after
                // that date. The transaction is committed before the copy begins.
                link.Second = FilesStorageHelper.AddExtraFilesData(db, id, ExtraFileType.ExportLink, Name).AddDays(GlobalSettings.Current.Export.DaysToKeepExportLinkFile);
                db.CommitTransaction(true);

                // FileShare.ReadWrite lets the copy proceed while another handle still has the
                // source file open for writing.
                using (Stream source = new FileStream(this.SourcePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (Stream destination = storage.Open(id, FileMode.Create, FileAccess.Write, FileShare.Read))
                    {
                        FilesHelper.CopyStreams(source, destination);
                    }
                }
            }
            finally
            {
                db?.Dispose();
            }

            this.link = link;
            return this.link;
        }
        #endregion
    }
}
