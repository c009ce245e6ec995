/*
 * Supplies a fixed ASCII value, exposed as a string through Data, and inserts policy attachment
 * rows into the console database.
 */
using System;
using EvneNo.Console.Data;
using EvneNo.ClientSettings.Core;
using EvneNo.Client.Common;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;

namespace EvneNo.Console.Policies
{
    public static class PolicyAttachmentHelper
    {
        private readonly static byte[] data = System.Text.Encoding.ASCII.GetBytes("DB_PASSPHRASE_PLACEHOLDER");

        public static string Data => System.Text.Encoding.ASCII.GetString(data);

        /// <summary>
        /// Inserts one row and returns its id. The id defaults to a new Guid and the version to
        /// VersionHelper.GetNewVersion(); the type is stored as its integer value, and every new
        /// row starts in the AttachedTemporarily state.
        /// </summary>
        public static Guid CreateAttachment(IDb db, PolicyAttachmentType type, long? version = null, Guid? attachmentId = null)
        {
            if (db == null)
            {
                throw new ArgumentNullException(nameof(db));
            }

            var sql = new SqlInsert(DbSchema.PolicyAttachments);
            var id = attachmentId ?? Guid.NewGuid();
            sql.AddField(DbSchema.PolicyAttachments.Id, id.ToString());
            sql.AddField(DbSchema.PolicyAttachments.Type, (int)type);
            sql.AddField(DbSchema.PolicyAttachments.Version, version ?? VersionHelper.GetNewVersion());
            sql.AddField(DbSchema.PolicyAttachments.State, (int)PolicyAttachmentState.AttachedTemporarily);

            db.ExecuteNonQuery(sql);

            return id;
        }
    }
}
