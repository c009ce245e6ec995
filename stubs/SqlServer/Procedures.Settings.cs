// Stands in for the settings procedures of the library's SQL Server database (Data_*Setting*,
// Data_*ReplicationSetting*): global settings in GlobalSettings, a user's in ProfileSettings,
// replication settings in ReplicationSettings. Readers give (Name, Value). A setting given a
// passphrase is stored encrypted with it (as the server's passphrase encryption does), here with
// AES and an HMAC under keys derived from the passphrase; read back with a wrong or no passphrase
// its value is NULL. A setting that holds its default is removed.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using EvneNo.Console.Data;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;

namespace SqlServer
{
    /// <summary>
    /// Each registered procedure unpacks its positional arguments into Read or Write, and Table
    /// picks the table by user id: null for GlobalSettings, Guid.Empty for ReplicationSettings, any
    /// other id for ProfileSettings, which Where also filters by UserId. Read filters by the name
    /// list in SQL but by the prefix in C# (ordinal, ignoring case), and decrypts only non-null
    /// values flagged Encrypted. Write always deletes the old row before any insert, so a new value
    /// replaces the old one. An encrypted value is base64 of a 16-byte salt, a 16-byte IV, the AES
    /// ciphertext and a 32-byte HMAC-SHA256 over those three, both keys being 32 bytes each from
    /// PBKDF2 (10000 iterations) over passphrase and salt; Decrypt checks that HMAC before
    /// decrypting.
    /// </summary>
    static class SettingsProcedures
    {
        public static void Register(IDictionary<string, StoredProcedure> procedures)
        {
            procedures[DbSchema.SpDataGetSetting] = (db, a) => Read(db, a[0] as Guid?, new[] { (string)a[1] }, null, (string)a[2]);
            procedures[DbSchema.SpDataGetSettings] = (db, a) => Read(db, a[0] as Guid?, (IEnumerable<string>)a[1], null, (string)a[2]);
            procedures[DbSchema.SpDataLoadSettingsBySection] = (db, a) => Read(db, a[0] as Guid?, null, (string)a[1], (string)a[2]);
            procedures[DbSchema.SpDataSetSetting] = (db, a) => Write(db, a[0] as Guid?, (string)a[1], (string)a[2], (bool)a[3], (string)a[4]);
            procedures[DbSchema.SpDataGetReplicationSetting] = (db, a) => Read(db, Replication, new[] { (string)a[0] }, null, (string)a[1]);
            procedures[DbSchema.SpDataGetReplicationSettings] = (db, a) => Read(db, Replication, (IEnumerable<string>)a[0], null, (string)a[1]);
            procedures[DbSchema.SpDataLoadReplicationSettingsBySection] = (db, a) => Read(db, Replication, null, (string)a[0], (string)a[1]);
            procedures[DbSchema.SpDataSetReplicationSetting] = (db, a) => Write(db, Replication, (string)a[0], (string)a[1], (bool)a[2], (string)a[3]);
        }

        /// <summary>Marks the replication settings table, which has no user.</summary>
        static readonly Guid? Replication = Guid.Empty;

        static void Table(Guid? userId, out DbTable table, out SqlFieldName name, out SqlFieldName value, out SqlFieldName encrypted)
        {
            if (userId == Replication)
            {
                table = DbSchema.ReplicationSettings;
                name = DbSchema.ReplicationSettings.Name;
                value = DbSchema.ReplicationSettings.Value;
                encrypted = DbSchema.ReplicationSettings.Encrypted;
            }
            else if (userId == null)
            {
                table = DbSchema.GlobalSettings;
                name = DbSchema.GlobalSettings.Name;
                value = DbSchema.GlobalSettings.Value;
                encrypted = DbSchema.GlobalSettings.Encrypted;
            }
            else
            {
                table = DbSchema.ProfileSettings;
                name = DbSchema.ProfileSettings.Name;
                value = DbSchema.ProfileSettings.Value;
                encrypted = DbSchema.ProfileSettings.Encrypted;
            }
        }

        static void Where(SqlConditions where, Guid? userId)
        {
            if (userId != null && userId != Replication)
            {
                where.Add(DbSchema.ProfileSettings.UserId, SqlComparisonOperator.Equal, userId.Value);
            }
        }

        /// <summary>The settings of the names, or of the names that start with the prefix.</summary>
        static DataRowReader Read(IDb db, Guid? userId, IEnumerable<string> names, string prefix, string passphrase)
        {
            Table(userId, out var table, out var name, out var value, out var encrypted);
            var select = new SqlSelect(table);
            select.Fields.Add(new SqlSelectField(name));
            select.Fields.Add(new SqlSelectField(value));
            select.Fields.Add(new SqlSelectField(encrypted));
            Where(select.Where, userId);
            if (names != null)
            {
                select.Where.Add(name, SqlComparisonOperator.In, names.ToList());
            }
            var result = new DataTable();
            result.Columns.Add("Name", typeof(string));
            result.Columns.Add("Value", typeof(string));
            using (var reader = db.CreateReader(select))
            {
                while (reader.Read())
                {
                    var settingName = reader.GetString(0);
                    if (prefix == null || settingName.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    {
                        var stored = reader.GetNString(1);
                        result.Rows.Add(settingName, stored != null && !reader.IsNull(2) && reader.GetBool(2) ? Decrypt(stored, passphrase) : stored);
                    }
                }
            }
            return new DataRowReader(result.CreateDataReader());
        }

        static int Write(IDb db, Guid? userId, string settingName, string text, bool isDefault, string passphrase)
        {
            Table(userId, out var table, out var name, out var value, out var encrypted);
            var delete = new SqlDelete(table);
            Where(delete.Where, userId);
            delete.Where.Add(name, SqlComparisonOperator.Equal, settingName);
            db.ExecuteNonQuery(delete);
            if (isDefault)
            {
                return 0;
            }
            var insert = new SqlInsert(table);
            if (userId != null && userId != Replication)
            {
                insert.AddField(DbSchema.ProfileSettings.UserId, userId.Value);
                insert.AddField(DbSchema.ProfileSettings.AdminDefault, false);
            }
            insert.AddField(name, settingName);
            insert.AddField(value, passphrase == null || text == null ? text : Encrypt(text, passphrase));
            insert.AddField(encrypted, passphrase != null && text != null);
            return db.ExecuteNonQuery(insert);
        }

        static void Keys(string passphrase, byte[] salt, out byte[] key, out byte[] macKey)
        {
            using (var derive = new Rfc2898DeriveBytes(passphrase, salt, 10000))
            {
                key = derive.GetBytes(32);
                macKey = derive.GetBytes(32);
            }
        }

        static string Encrypt(string text, string passphrase)
        {
            using (var aes = Aes.Create())
            using (var random = RandomNumberGenerator.Create())
            {
                var salt = new byte[16];
                random.GetBytes(salt);
                Keys(passphrase, salt, out var key, out var macKey);
                aes.Key = key;
                aes.GenerateIV();
                var plain = Encoding.UTF8.GetBytes(text);
                byte[] cipher;
                using (var encryptor = aes.CreateEncryptor())
                {
                    cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                }
                var body = salt.Concat(aes.IV).Concat(cipher).ToArray();
                using (var hmac = new HMACSHA256(macKey))
                {
                    return Convert.ToBase64String(body.Concat(hmac.ComputeHash(body)).ToArray());
                }
            }
        }

        static string Decrypt(string stored, string passphrase)
        {
            if (passphrase == null)
            {
                return null;
            }
            var data = Convert.FromBase64String(stored);
            var body = data.Take(data.Length - 32).ToArray();
            Keys(passphrase, body.Take(16).ToArray(), out var key, out var macKey);
            using (var hmac = new HMACSHA256(macKey))
            {
                if (!hmac.ComputeHash(body).SequenceEqual(data.Skip(data.Length - 32)))
                {
                    return null;
                }
            }
            using (var aes = Aes.Create())
            {
                aes.Key = key;
                aes.IV = body.Skip(16).Take(16).ToArray();
                using (var decryptor = aes.CreateDecryptor())
                {
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(body, 32, body.Length - 32));
                }
            }
        }
    }
}
