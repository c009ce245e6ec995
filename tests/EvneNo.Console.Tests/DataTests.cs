/*
 * Integration tests for the data layer, all run after TestHost.Start in the static constructor.
 * They cover a trace listener that writes log entries to its own SQLite file, which LogDbHandler
 * then reads a page at a time with a filter. They also cover a cancellable query scope, the SQL
 * builder's update and delete checked through NameToIdMap, and file streams kept in the database.
 * Each test opens its own database through DbHelper.Create and disposes it when done.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using EvneNo.Console.Data;
using EvneNo.Console.Logging;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Xunit;

public class DataTests
{
    static DataTests()
    {
        // The static constructor runs before the first test instance is created, so the host is
        // started before any test uses the database.
        TestHost.Start();
    }

    [Fact]
    public void TraceLogWritesEntriesAndReadsThemBackAPageAtATimeFiltered()
    {
        // A new GUID in the name keeps each run's log file separate from earlier ones.
        var path = Path.Combine(Path.GetTempPath(), "evneno-trace-" + Guid.NewGuid() + ".logdb");
        var start = new DateTime(2024, 5, 1, 8, 0, 0, DateTimeKind.Utc);
        Guid parent = Guid.NewGuid(), child = Guid.NewGuid();
        using (var listener = new SQLiteTraceListener())
        {
            listener.Attributes["fileName"] = path;
            // Entry i is stamped i minutes after start and carries i as its Step property, so a
            // higher number means a newer entry.
            Action<int, string, Guid, Guid?> write = (i, category, id, parentId) =>
                listener.TraceData(null, "General", TraceEventType.Warning, 0, new LogEntry
                {
                    Message = "m" + i, Severity = TraceEventType.Warning, Categories = { category }, TimeStamp = start.AddMinutes(i), ActivityId = id, RelatedActivityId = parentId,
                    ExtendedProperties = { { "Source", "test" }, { "Step", i } },
                });
            // Entry 0 is a parent activity, entry 1 is its child, and entry 5 points at the child;
            // entry 2 is the only one outside the Jobs category.
            write(0, "Jobs", parent, null);
            write(1, "Jobs", child, parent);
            write(5, "Jobs", Guid.Empty, child);
            write(2, "Other", Guid.Empty, null);
            write(3, "Jobs", Guid.Empty, null);
            write(4, "Jobs", Guid.Empty, null);
        }

        using (var handler = new LogDbHandler(path))
        {
            var info = new LogDbPagingInfo { PageSize = 2 };
            info.Filters.Add(new SqlConditions { { LogItem.CategoryColumnName, SqlComparisonOperator.Equal, "Jobs" } });
            var first = handler.ReadLogItems(info);
            // Five entries are in Jobs, but 1 and 5 come back nested under their parents rather
            // than as rows, so the total is 3.
            Assert.Equal(3, info.Total);
            // Rows come newest first, so page 1 of size 2 holds entries 4 and 3.
            Assert.Equal(new[] { "m4", "m3" }, first.Select(i => i.Message));
            Assert.Equal("Displaying 1 - 2 of 3", info.StatusText);

            // Page 2 holds only the oldest root, m0, with its child and grandchild nested beneath
            // it.
            info.Page = 2;
            var last = handler.ReadLogItems(info).Single();
            Assert.Equal("m0", last.Message);
            Assert.Equal(start, last.Timestamp);
            Assert.Equal(TraceEventType.Warning, last.Severity);
            Assert.Equal("test", last.Source);
            // Source gets its own field, so only the Step property ends up in Data, written as
            // name and value.
            Assert.Equal("Step: 0", last.Data);
            Assert.Equal("m1", last.Children.Single().Message);
            Assert.Equal("m5", last.Children.Single().Children.Single().Message);
            // The distinct categories come from every entry, including the one the filter leaves
            // out.
            Assert.Equal(new[] { "Jobs", "Other" }, handler.ReadDistinctValues(LogItem.CategoryColumnName).OrderBy(c => c));

            // Entries are removed by id, or by timestamp and message where they have none.
            handler.RemoveLogItems(first.Concat(new[] { last }));
            // The removed rows were the three roots; m1 and m5 were not in the list, yet page 1 of
            // the same filter comes back empty.
            info.Page = 1;
            Assert.Empty(handler.ReadLogItems(info));
        }
    }

    [Fact]
    public void ACancellableScopeRunsOneQueryAfterAnother()
    {
        using (var db = DbHelper.Create())
        using (var scope = new CancellableDbScope(db, new DummyThreadedProcessor()))
        {
            // Execute returns true for each of two queries in a row, so one scope can run more
            // than one query.
            Assert.True(scope.Execute(() => db.CreateReader(new SqlSimpleClause("SELECT 1"))));
            Assert.True(scope.Execute(() => db.CreateReader(new SqlSimpleClause("SELECT 2"))));
        }
    }

    [Fact]
    public void BuilderStatementsSelectInsertUpdateAndDeleteThroughTheDatabase()
    {
        var table = DbSchema.LocationFileTypes;
        using (var db = DbHelper.Create())
        {
            var map = new NameToIdMap(table, db);
            // The indexer and GetId return the same id for names that differ only in case.
            var id = map["Don't share"];
            Assert.Equal(id, map.GetId("don't SHARE", false));
            Assert.Equal(id, new NameToIdMap(table, db).GetId("Don't share", false));
            Assert.NotEqual(id, map["Public"]);

            var update = new SqlUpdate(table);
            update.AddField(table.Name, "Secret");
            update.Where.Add(table.Id, SqlComparisonOperator.Equal, id);
            // Exactly one row is renamed. The earlier map is not used afterwards, because a fresh
            // map is needed to see the new name.
            Assert.Equal(1, db.ExecuteNonQuery(update));
            var reread = new NameToIdMap(table, db);
            Assert.Null(reread.GetId("Don't share", false));
            Assert.Equal(id, reread.GetId("Secret", false));

            var delete = new SqlDelete(table);
            // The In operator takes an array and matches both names; the two deleted rows were the
            // table's only rows, so the new map is empty.
            delete.Where.Add(table.Name, SqlComparisonOperator.In, new[] { "Secret", "Public" });
            Assert.Equal(2, db.ExecuteNonQuery(delete));
            Assert.Empty(new NameToIdMap(table, db).Map);
        }
    }

    [Fact]
    public void FileStreamCallsTheInitializeProcedureAndKeepsTheFileInTheDatabase()
    {
        var id = Guid.NewGuid();
        using (var db = DbHelper.Create())
        {
            // Each stream is disposed before the next one opens: CreateNew writes three bytes,
            // Append adds two at the end, and Open for reading sees all five.
            using (var stream = db.OpenFileStream(id, FileMode.CreateNew))
                stream.Write(Encoding.ASCII.GetBytes("abc"), 0, 3);
            using (var stream = db.OpenFileStream(id, FileMode.Append))
                stream.Write(Encoding.ASCII.GetBytes("de"), 0, 2);
            using (var stream = db.OpenFileStream(id, FileMode.Open, FileAccess.Read))
                Assert.Equal("abcde", new StreamReader(stream).ReadToEnd());

            // CreateNew on an id that already has content throws IOException, and opening an
            // unknown id throws FileNotFoundException, as with file streams.
            Assert.Throws<IOException>(() => db.OpenFileStream(id, FileMode.CreateNew));
            Assert.Throws<FileNotFoundException>(() => db.OpenFileStream(Guid.NewGuid(), FileMode.Open));
        }
    }
}
