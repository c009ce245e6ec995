/*
 * Finds the folder that holds uploaded import files, removes cancelled uploads from both the
 * database and file storage, and decrypts hex-encoded strings sent by the client. ImportConfig
 * pairs an upload id with the path of its file inside an uploads folder. AclTypesAttribute tags
 * fields with AclTypes values and may be applied more than once to the same field.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using EvneNo.Console.Config;
using EvneNo.Console.Data;
using EvneNo.Console.Files;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;

namespace EvneNo.Console.Import
{
  [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
  public sealed class AclTypesAttribute : Attribute
  {
    public AclTypesAttribute(AclTypes types)
    {
      Types = types;
    }

    public AclTypes Types { get; private set; }
  }

  public class ImportConfig
  {
    public ImportConfig(string uploadsPath, Guid id)
    {
      Id = id;
      // The file name is the Guid's default string form, placed directly inside uploadsPath.
      FilePath = Path.Combine(uploadsPath, id.ToString());
    }

    public Guid Id { get; private set; }

    public string FilePath { get; private set; }

    public string UploadConfig { get; set; }
  }

  public static class UploadsHelper
  {
    public static string GetEnsuredUploadsPath()
    {
      // A null or empty services path throws instead of producing a relative path; otherwise the
      // result is that path joined with App_Data.
      var uploadsPath = (string)GlobalSettings.Current.Setup.ServicesPath;
      if (StringUtility.IsNullOrEmpty(uploadsPath))
      {
        throw new DataImportException("The uploads path has not been initialized. Please access the Services main page to initialize the path.");
      }

      return Path.Combine(uploadsPath, "App_Data");
    }

    public static bool CancelUploads(IDb db, IList<Guid> ids, IFilesStorage filesStorage)
    {
      if (db == null)
      {
        throw new ArgumentNullException("db");
      }

      if (ids == null)
      {
        throw new ArgumentNullException("ids");
      }

      if (filesStorage == null)
      {
        throw new ArgumentNullException("filesStorage");
      }

      // An empty id list counts as success and touches neither the database nor the file storage.
      if (ids.Count == 0)
      {
        return true;
      }

      var delete = new SqlDelete(DbSchema.Uploads);
      delete.Where.Add(DbSchema.Uploads.Id, SqlComparisonOperator.In, ValueMode.Encode, ids.ToList());

      // True only when the delete removed as many rows as there are ids; for example 3 ids with 2
      // matching rows gives false, yet files are still removed for all 3 ids.
      bool result = db.ExecuteNonQuery(delete) == ids.Count;

      filesStorage.RemoveFiles(ids);

      return result;
    }

    public static string DecryptClientString(string data, bool reverseBytes = true)
    {
      // The hex text is turned into bytes, reversed unless the caller opts out, decrypted with the
      // private key from general settings, and the result is read as UTF-16 little-endian text
      // (Encoding.Unicode).
      var bytes = ConversionHelper.HexStringToBytes(data);

      if (reverseBytes)
      {
        Array.Reverse(bytes);
      }

      return Encoding.Unicode.GetString(
        EncryptionHelper.DecryptPassword(bytes, (string)GlobalSettings.Current.General.RsaPrivateKey));
    }
  }
}
