using System.Data.SqlClient;
using System.IO;

namespace EvneNo.Data
{
    public static partial class DbHelper
    {
        /// <summary>
        /// A database given by a setup connection string. In the stand-in server its Initial Catalog
        /// names the SQLite file (beside <see cref="DatabaseFile"/> when relative); without one the
        /// connection reaches the server only (an empty in-memory database).
        /// </summary>
        public static IDb CreateDataDbHelper(string connectionString, string passphrase)
        {
            var catalog = new SqlConnectionStringBuilder(connectionString).InitialCatalog;
            var file = string.IsNullOrEmpty(catalog) ? ":memory:" : Path.Combine(Path.GetDirectoryName(Path.GetFullPath(DatabaseFile ?? ".")), catalog + ".db");
            return new Db(SQLiteDataHelper.GetConnectionString(Path.IsPathRooted(catalog ?? string.Empty) ? catalog : file), passphrase, Procedures);
        }

        /// <summary>The connection string less its database (Initial Catalog).</summary>
        public static string CreateConnectionStringWithoutDatabase(string connectionString)
        {
            var builder = new SqlConnectionStringBuilder(connectionString);
            builder.Remove("Initial Catalog");
            return builder.ToString();
        }
    }
}
