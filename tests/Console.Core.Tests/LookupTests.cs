/*
 * Imports CSV, tab-delimited and exported XLS files into an SQLite lookup database in a per-test
 * temp folder, through LookupFileSync.Import. It then reads the Lookup table back to check the
 * stored values. Import returns null on success and throws when it refuses a file, and the tests
 * compare the exception messages. ReadBack drops the table's first column, so each row holds only
 * the imported values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Console.Common.Database2;
using Console.Core.Database2;
using Console.Core.Sync.SyncOps;
using Console.Model;
using Xunit;

public class LookupTests
{
    /// <summary>
    /// The folder ends in a separator, so file names are added by plain concatenation.
    /// </summary>
    private readonly string m_dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + Path.DirectorySeparatorChar;

    public LookupTests() { Directory.CreateDirectory(m_dir); }

    private static AppInfo NewApp()
    {
        var app = new AppInfo();
        // The app has one field, Code, which the import is expected to make the match field.
        app.Fields7.Add(new FieldInfo(app) { DisplayName = "Code" });
        return app;
    }

    // Imports sourceName from the test folder as a new lookup of app, the way the Lookup tab does;
    // given the columns of an earlier import, as an update of it.
    private LookupFileEx Import(AppInfo app, string sourceName, LookupType type, string delimiter, LookupFlags flags, string columns = null)
    {
        // UpdatePath is the folder without its trailing separator. RealFileName is the database
        // that the import writes into that folder.
        var lookup = new LookupFileEx(app) { Type = type, Delimiter = delimiter, Flags = flags,
            OrigFileName = sourceName, UpdatePath = m_dir.TrimEnd(Path.DirectorySeparatorChar), UpdateFileName = sourceName, RealFileName = "t_Lookup.db", Columns = columns };
        // Import may create an Excel handler through the ref argument, and it is disposed here
        // whether Import returns or throws.
        ExcelHandler2 excel = null;
        try { Assert.Null(new LookupFileSync().Import(lookup, m_dir, ref excel, columns == null, null)); }
        finally { excel?.Dispose(); }
        return lookup;
    }

    private List<string[]> ReadBack(string file)
    {
        var rows = new List<string[]>();
        using (var db = new SQLiteHandler(m_dir + file))
        {
            db.Open();
            using (var r = db.GetDataReader("SELECT * FROM Lookup"))
                while (r.Read())
                {
                    // FieldCount - 1 skips column 0. A SQL NULL becomes a null string.
                    var row = new string[r.FieldCount - 1];
                    for (int i = 1; i < r.FieldCount; i++) row[i - 1] = r.IsDBNull(i) ? null : r.GetString(i);
                    rows.Add(row);
                }
        }
        return rows;
    }

    [Fact]
    public void CsvBecomesIndexedLookupOfTheApp()
    {
        File.WriteAllText(m_dir + "items.csv", "Code,Name\n1,Apple\n2,Pear\n");
        var app = NewApp();
        var lookup = Import(app, "items.csv", LookupType.CSV, ",", LookupFlags.Header_Equals_1st_Row);

        Assert.Equal(new[] { "Code", "Name" }, lookup.GetColumnsAsArray());
        // The import adds the lookup to the app, makes the first field the match field and sets
        // that field's default to the first column, Code.
        Assert.Same(lookup, app.LookupFiles[0]);
        Assert.Same(app.Fields7[0], app.GetMatchField());
        Assert.Equal("Code", app.Fields7[0].DefaultValue);
        Assert.Equal(new[] { new[] { "1", "Apple" }, new[] { "2", "Pear" } }, ReadBack("t_Lookup.db"));
        using (var db = new SQLiteHandler(m_dir + "t_Lookup.db"))
        {
            db.Open();
            // The lookup table gets a single index, named index_0.
            Assert.Equal("index_0", db.ExecuteScalar("SELECT name FROM sqlite_master WHERE type='index'"));
        }
    }

    [Fact]
    public void ExportedXlsImportsAsLookup()
    {
        // The data-file export writes the .xls: a header row, then every value as text.
        var app = NewApp();
        app.Fields7[0].CaptureName = "Code";
        app.Fields7.Add(new FieldInfo(app) { CaptureName = "Qty" });
        // The capture fields name the exported columns, and only Code and Qty come back as lookup
        // columns.
        var dataFile = new NetDCDataFile() { App = app, SortedCaptureFields = app.Fields7.ToArray() };
        var table = new DataTable("t");
        table.Columns.Add("RowID"); table.Columns.Add("Code"); table.Columns.Add("Qty");
        // The leading zeros in 007 and 042 must survive the round trip, since the export writes
        // every value as text.
        table.Rows.Add("1", "007", "5");
        table.Rows.Add("2", "042", "12");
        var ds = new DataSet();
        ds.Tables.Add(table);
        string msg = null;
        using (var excel = new ExcelHandler2())
            Assert.Equal(SvrTaskResult.Success, excel.CreateExcelFromDataTable(dataFile, ds, m_dir + "data.xls", false, ref msg));

        // For an XLS source the Delimiter property holds the sheet name.
        var lookup = Import(NewApp(), "data.xls", LookupType.XLS, "Sheet1", LookupFlags.Header_Equals_1st_Row | LookupFlags.IllegalLeftQuote);
        Assert.Equal(new[] { "Code", "Qty" }, lookup.GetColumnsAsArray());
        Assert.Equal(new[] { new[] { "007", "5" }, new[] { "042", "12" } }, ReadBack("t_Lookup.db"));
    }

    [Fact]
    public void DelimiterAndHeaderRules()
    {
        // No header: columns are named col1.., and the first row is data.
        File.WriteAllText(m_dir + "tab.txt", "A\tx,y\nB\tz\n");
        // With a tab as the delimiter, the comma in x,y stays inside the second value.
        var lookup = Import(NewApp(), "tab.txt", LookupType.CSV, "\t", LookupFlags.None);
        Assert.Equal(new[] { "col1", "col2" }, lookup.GetColumnsAsArray());
        Assert.Equal(new[] { new[] { "A", "x,y" }, new[] { "B", "z" } }, ReadBack("t_Lookup.db"));

        // Quoted fields (RFC 4180) may hold the delimiter and doubled quotes.
        File.WriteAllText(m_dir + "q.csv", "Code;Name\n\"1;2\";\"say \"\"hi\"\"\"\n");
        // With ; as the delimiter, "1;2" stays one value and each doubled quote becomes a single
        // quote.
        Import(NewApp(), "q.csv", LookupType.CSV, ";", LookupFlags.Header_Equals_1st_Row | LookupFlags.IllegalLeftQuote);
        Assert.Equal(new[] { new[] { "1;2", "say \"hi\"" } }, ReadBack("t_Lookup.db"));
    }

    [Fact]
    public void QuotedLineBreaksAreKeptInTheValue()
    {
        // Both the first row, which sets the columns, and a later row may go on over lines.
        File.WriteAllText(m_dir + "nl.csv", "\"Apple\nred\",1\n2,\"Pear\n\ngreen\"\n");
        // Without the header flag the first row is data too. Line breaks inside quotes are stored
        // as Environment.NewLine, although the file uses \n.
        Import(NewApp(), "nl.csv", LookupType.CSV, ",", LookupFlags.IllegalLeftQuote);
        string nl = Environment.NewLine;
        Assert.Equal(new[] { new[] { "Apple" + nl + "red", "1" }, new[] { "2", "Pear" + nl + nl + "green" } }, ReadBack("t_Lookup.db"));
    }

    [Fact]
    public void EmptyFileAndMissingMatchColumnAreRefused()
    {
        File.WriteAllText(m_dir + "empty.csv", "");
        var ex = Assert.ThrowsAny<Exception>(() => Import(NewApp(), "empty.csv", LookupType.CSV, ",", LookupFlags.Header_Equals_1st_Row | LookupFlags.IllegalLeftQuote));
        Assert.Equal("No data found in file.", ex.Message);

        // An update whose header lacks the match field's column is skipped.
        File.WriteAllText(m_dir + "items.csv", "Sku,Name\n1,Apple\n");
        var app = NewApp();
        app.Fields7[0].DefaultValType = DefaultValType.LookupKeyField;
        app.Fields7[0].DefaultValue = "Code";
        // The earlier columns are Code|Name and the match field is keyed on Code, but the new
        // header Sku,Name has no Code column.
        ex = Assert.ThrowsAny<Exception>(() => Import(app, "items.csv", LookupType.CSV, ",", LookupFlags.Header_Equals_1st_Row, "Code|Name"));
        Assert.Equal("Columns are different in new file.  Update skipped.", ex.Message);
        // The skipped update adds no lookup to the app and writes no database file.
        Assert.Empty(app.LookupFiles);
        Assert.Equal(2, Directory.GetFiles(m_dir).Length);    // only the two sources
    }
}
