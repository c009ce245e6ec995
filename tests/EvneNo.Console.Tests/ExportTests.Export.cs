/*
 * Shared export helpers and tests of the output and delivery of SQL exports. UseUploadsFolder
 * points the global services path at a fresh temp folder, and Config builds a two-row query whose
 * second name contains a comma. Export starts a background export and reads its file back in
 * chunks by offset. The tests check CSV text and quoting, the default column order, a PDF header,
 * delivery by mail and to a folder, and the CSV split and separator helpers. They also check that
 * a scheduled export is refused, while a job scheduled directly keeps its SQL and destinations.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using EvneNo;
using EvneNo.Console.Config;
using EvneNo.Console.Export;
using Xunit;

/// <summary>The export jobs: they come into the build with Export/ (see the library's csproj).</summary>
public partial class ExportTests
{
    /// <summary>The export files lie in the services' uploads folder (App_Data under the services' path).</summary>
    static void UseUploadsFolder()
    {
        // A new GUID per call gives each test its own services folder, so files from earlier
        // exports never meet.
        var services = Path.Combine(Path.GetTempPath(), "evneno-services-" + Guid.NewGuid());
        Directory.CreateDirectory(Path.Combine(services, "App_Data"));
        // The path is a global setting, so it holds for every export that follows in the process
        // until the next call changes it.
        GlobalSettings.Current.Setup.ServicesPath.Value = services;
    }

    /// <summary>
    /// The value 'be,ta' contains the CSV separator, so the CSV tests can check that such a field
    /// gets quoted.
    /// </summary>
    static SqlExportConfig Config(OutputFormat format) => new SqlExportConfig
    {
        Sql = "SELECT 'alpha' AS Name, 1 AS Hits UNION ALL SELECT 'be,ta', 2",
        Format = format,
        OutputName = "report",
        Title = "Hits",
        ColumnsConfig = { new ExportColumnConfig("Name", 10), new ExportColumnConfig("Hits", 5) },
    };

    /// <summary>Exports in the background and reads the file back in chunks, as a client does.</summary>
    static byte[] Export(OutputFormat format, List<int> order = null)
    {
        UseUploadsFolder();
        // A null order becomes columns 0 and 1, while an explicitly empty list is passed through
        // unchanged.
        var result = Exporter.Export(Config(format), new ExportInfo { Format = format, OutputName = "report", IgnoreTotal = true }, new ExportRequestParams { ColumnsOrder = order ?? new List<int> { 0, 1 } });
        // The export runs in the background: its file appears once the worker starts.
        System.Threading.SpinWait.SpinUntil(() => File.Exists(new EvneNo.Console.Files.DiskFilesStorage().GetPath(result.Id)), 10000);
        var file = new MemoryStream();
        // Each call asks for data from the current stream length as offset, so appending a chunk
        // moves the next read forward; a null result ends the loop.
        for (Pair<byte[], long> chunk; (chunk = Exporter.Instance.GetData(result.Id, file.Length)) != null;)
        {
            file.Write(chunk.First, 0, chunk.First.Length);
        }
        return file.ToArray();
    }

    [Fact]
    public void ExportsToCsv()
    {
        // The UTF-8 BOM is trimmed and both CR and LF split lines with empties removed, so CRLF
        // endings leave no blank entries; the first line is the separator hint.
        var lines = Encoding.UTF8.GetString(Export(OutputFormat.Csv)).TrimStart('\uFEFF').Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        Assert.Equal(new[] { "sep=,", "Name,Hits", "alpha,1", "\"be,ta\",2" }, lines);
    }

    [Fact]
    public void AnExportWithoutAColumnOrderHasAllColumnsInStoredOrder()
    {
        // An empty column order must give exactly the same lines as the order 0, 1.
        var lines = Encoding.UTF8.GetString(Export(OutputFormat.Csv, new List<int>())).TrimStart('\uFEFF').Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        Assert.Equal(new[] { "sep=,", "Name,Hits", "alpha,1", "\"be,ta\",2" }, lines);
    }

    [Fact]
    public void ExportsToPdf()
    {
        var pdf = Export(OutputFormat.Pdf);
        // A copy is left in the temp folder, and the assertion only checks the first four bytes
        // for the PDF signature.
        File.WriteAllBytes(Path.Combine(Path.GetTempPath(), "evneno-export.pdf"), pdf);
        Assert.Equal("%PDF", Encoding.ASCII.GetString(pdf, 0, 4));
    }

    [Fact]
    public void DeliversAnExportByMailAndToAFolder()
    {
        UseUploadsFolder();
        var mail = ReceiveMail(out var port);
        PointSmtpAt(port);
        var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        var destinations = new List<IExportDestination>
        {
            new MailExportDestination { Recipients = "ann@example.com; bob@example.com", Subject = "Hits", Body = "Attached." },
            new FolderExportDestination { Folder = folder },
        };
        // A null result from GetErrors means the two destinations pass validation.
        Assert.Null(ExportInfo.GetErrors(destinations));
        var config = Config(OutputFormat.Csv);
        config.ColumnsOrder.AddRange(new[] { 0, 1 });

        Assert.True(Exporter.Export(config, destinations));

        // The folder destination writes the file under the output name plus the format's
        // extension, here report.csv.
        Assert.Contains("alpha,1", File.ReadAllText(Path.Combine(folder, "report.csv")));
        Assert.True(mail.Wait(10000));
        Assert.Contains("Subject: Hits", mail.Result);
        // The mail carries the export as an attachment named report.csv.
        Assert.Contains("name=report.csv", mail.Result);
    }

    [Fact]
    public void CsvHelpersSplitQuotedLinesAndFindTheSeparator()
    {
        // With ';' as separator, a;"b;""c"; splits into a, then the quoted b;"c (the separator
        // kept and the doubled quote made single), then an empty field after the trailing
        // separator.
        Assert.Equal(new[] { "a", "b;\"c", "" }, CsvExporter.SplitCsvLine("a;\"b;\"\"c\";", ';'));
        // Detection ignores case and spaces around '=' in the separator hint line.
        Assert.Equal(';', CsvExporter.DetectSeparator("SEP = ;"));
    }

    [Fact]
    public void AScheduledExportStopsAtTheLicenceAndItsJobKeepsConfigAndDestinations()
    {
        TestHost.Start();
        EvneNo.Console.Security.Authorization.RegisterForUnity();
        var schedule = new EvneNo.Console.ServiceTasks.ServiceSchedule { ScheduleByDay = new EvneNo.Scheduling.ScheduleByDay { DaysInterval = 1 }, StartBoundary = new DateTime(2030, 1, 1) };
        var stored = Guid.NewGuid();
        var info = new ExportInfo { Format = OutputFormat.Csv, OutputName = "report", Schedule = schedule, Destinations = { new FolderExportDestination { Folder = Path.GetTempPath() }, new DiskStorageExportDestination(stored) } };
        // With a schedule set, Export throws a SecurityException instead of scheduling the job.
        Assert.Throws<EvneNo.Console.Security.SecurityException>(() => Exporter.Export(Config(OutputFormat.Csv), info, new ExportRequestParams { ColumnsOrder = new List<int>() }));

        // What the export schedules once allowed: the job with its configuration and destinations.
        EvneNo.Console.Services.ServicesHelper.Schedule(new ExportReportContract(Config(OutputFormat.Csv)) { Destinations = info.Destinations }, schedule);
        // The job's row in ServiceTasks is keyed by the schedule's id, which
        // ServicesHelper.Schedule uses for the stored definition.
        var select = new EvneNo.Data.SqlBuilder.SqlSelect(EvneNo.Console.Data.DbSchema.ServiceTasks);
        select.AddField(EvneNo.Console.Data.DbSchema.ServiceTasks.Definition);
        select.Where.Add(EvneNo.Console.Data.DbSchema.ServiceTasks.Id, EvneNo.Data.SqlBuilder.SqlComparisonOperator.Equal, schedule.Id.ToString());
        using (var db = EvneNo.Data.DbHelper.Create())
        {
            // The stored definition is deserialized back into the contract, so the checks cover
            // both the configuration and the destinations.
            var job = EvneNo.Console.ServiceTasks.ServiceTask.Deserialize<ExportReportContract>(db.ExecuteNStringScalar(select));
            Assert.Equal(Config(OutputFormat.Csv).Sql, ((SqlExportConfig)job.Config).Sql);
            Assert.Equal(Path.GetTempPath(), job.Destinations.OfType<FolderExportDestination>().Single().Folder);
            Assert.Equal(stored, job.Destinations.OfType<DiskStorageExportDestination>().Single().Id);
        }
    }
}
