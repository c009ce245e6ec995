/*
 * Runs SQLiteHandler on a fresh temp database file. The test opens it, creates a table through
 * SQLiteTable inside a transaction, inserts through a prepared command, reads rows back, queries
 * through a prepared select and deletes the file. SetInsertCommand must come before Insert, and
 * SetSelectCmd before SelectHasRows.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using Console.Common.Database2;
using Xunit;

public class Database2Tests
{
    [Fact]
    public void CreatesTableInsertsAndReadsBack()
    {
        string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".db");
        using (var db = new SQLiteHandler(file))
        {
            db.CreateDB(false);
            db.Open();
            db.BeginTransaction(false);
            // As DeviceHandler builds its report table; a table that TableExists does not
            // recognise by its columns would be dropped on every open.
            Assert.False(db.TableExists("Reports", "ReportID", "FileName"));
            var table = new SQLiteTable(db, "Reports");
            // ReportID is the Int64 key, and inserts leave it out; the read-back expects ids 1 and
            // 2 for the two rows.
            table.SetPrimaryKey(new SQLiteColumn("ReportID", DbType.Int64, true));
            table.Add(new SQLiteColumn("FileName"));
            table.CreateTable();
            table.CreateIndex("fnIndex", "FileName");
            db.SetInsertCommand("Reports", new[] { "FileName" });
            db.Insert(new[] { "a.db" });
            db.Insert(new[] { "b.db" });
            db.CommitAndDisposeTrans();
            // After commit, TableExists matches the table by both columns.
            Assert.True(db.TableExists("Reports", "ReportID", "FileName"));

            var read = new List<string>();
            using (var reader = db.GetDataReader("SELECT * FROM Reports ORDER BY ReportID"))
                while (reader.Read())
                    read.Add(reader.GetInt64(0) + reader.GetString(1));
            // Each row joins its id and name, so 1 and "a.db" give "1a.db".
            Assert.Equal(new[] { "1a.db", "2b.db" }, read);

            db.SetSelectCmd("Reports", null, "FileName");
            // With FileName as the compared column, "b.db" matches the second row and "c.db"
            // matches nothing.
            Assert.True(db.SelectHasRows("b.db"));
            Assert.False(db.SelectHasRows("c.db"));
            db.DeleteDB();
        }
        // DeleteDB has removed the file even though the handler was still open when it was called.
        Assert.False(File.Exists(file));
    }
}
