using System.Data;
using System.Data.SQLite;

namespace Console.Core.Sync.SyncOps
{
    internal static class VALBERIOSqliteDatabase
    {
        private const string VAL_TABLE = "valberioValTbl";

        /// <summary>
        /// Reads a device data file: the app's table first, then the value table when the file has
        /// one. Returns null when the file cannot be read (in use or missing).
        /// </summary>
        public static DataSet GetDataSet(string path, string tableName)
        {
            var ds = new DataSet();
            try
            {
                using (var con = new SQLiteConnection("Data Source=" + path + ";FailIfMissing=True;Read Only=True"))
                {
                    con.Open();
                    Fill(con, ds, tableName);
                    using (var cmd = new SQLiteCommand("SELECT count(*) FROM sqlite_master WHERE type='table' AND name=@name", con))
                    {
                        cmd.Parameters.AddWithValue("@name", VAL_TABLE);
                        if (System.Convert.ToInt32(cmd.ExecuteScalar()) > 0)
                            Fill(con, ds, VAL_TABLE);
                    }
                }
                return ds;
            }
            catch (SQLiteException)
            {
                ds.Dispose();
                return null;
            }
        }

        private static void Fill(SQLiteConnection con, DataSet ds, string tableName)
        {
            using (var da = new SQLiteDataAdapter("SELECT * FROM \"" + tableName.Replace("\"", "\"\"") + "\"", con))
                da.Fill(ds, tableName);
        }
    }
}
