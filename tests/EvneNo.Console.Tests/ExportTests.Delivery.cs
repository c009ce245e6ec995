/*
 * Tests that an export to the file storage reports a failed copy, that cancelling a running
 * background export removes its file, and that an export reaches both the file storage and the
 * users a saved notification names. The file storage test hands over a source file that nothing
 * creates. The cancel test keeps the export running long enough to stop it. The delivery test
 * seeds users, a role, a notification and a workflow rule, then loads the notification through the
 * rule. It passes that notification's associations to a mail destination and checks the stored
 * file, the recipients and the link in the mailed body.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EvneNo.Console.Data;
using EvneNo.Console.Export;
using EvneNo.Console.Files;
using EvneNo.Console.Workflow;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;
using Xunit;

/// <summary>A cancelled export, delivery to the file storage and as a link to the users a notification names.</summary>
public partial class ExportTests
{
    [Fact]
    public void ACopyToTheFileStorageThatFailsIsReported()
    {
        // The source path is a new GUID file name in the temp folder that no code creates, so the
        // copy cannot succeed and Export must return false.
        Assert.False(new DiskStorageExportDestination(Guid.NewGuid()).Export(new ExportedData(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv"), "report.csv", "text/plain")));
    }

    [Fact]
    public void ACancelledExportEndsAndLeavesNoFile()
    {
        UseUploadsFolder();
        var config = Config(OutputFormat.Csv);
        // The recursive query has no stop condition, so it yields rows without end and the export
        // keeps writing until it is cancelled.
        config.Sql = "WITH RECURSIVE n(x) AS (SELECT 1 UNION ALL SELECT x + 1 FROM n) SELECT x AS Name, x AS Hits FROM n";
        var result = Exporter.Export(config, new ExportInfo { Format = OutputFormat.Csv, OutputName = "report", IgnoreTotal = true }, new ExportRequestParams { ColumnsOrder = new List<int> { 0, 1 } });
        var path = new DiskFilesStorage().GetPath(result.Id);
        // Waits until the file exists and already holds data, so the cancel reaches an export that
        // is running rather than one not yet started.
        Assert.True(System.Threading.SpinWait.SpinUntil(() => File.Exists(path) && new FileInfo(path).Length > 0, 10000));

        Exporter.Instance.Cancel(result.Id);

        // Removal of the file happens after Cancel returns, so the test polls again, for up to ten
        // seconds.
        Assert.True(System.Threading.SpinWait.SpinUntil(() => !File.Exists(path), 10000));
        // Once cancelled, the export's data can no longer be read; asking for it from offset 0
        // throws.
        Assert.Throws<EvneNo.DataProcessingException>(() => Exporter.Instance.GetData(result.Id, 0));
    }

    [Fact]
    public void DeliversToTheFileStorageAndMailsALinkToTheUsersANotificationNames()
    {
        UseUploadsFolder();
        var mail = ReceiveMail(out var port);
        PointSmtpAt(port);
        // Ann is named directly, while bea is reached only through her membership of the Readers
        // role.
        Guid ann = Guid.NewGuid(), bea = Guid.NewGuid(), role = Guid.NewGuid(), ruleId = Guid.NewGuid(), stored = Guid.NewGuid();
        var notification = new EmailNotification { Subject = "Hits", Body = "Found." };
        using (var db = DbHelper.Create())
        {
            // The rows are committed as one transaction before a second connection loads them.
            db.BeginTransaction(System.Data.IsolationLevel.ReadCommitted);
            // Notification 42 is associated with ann (type 0) and with the role (type 1), and the
            // rule links it with event type 1 and no repeating.
            foreach (var sql in new[]
            {
                TestHost.Sql("INSERT INTO SystemUsers (Id, Name, Email) VALUES ({0}, 'ann', 'ann@example.com'), ({1}, 'bea', 'bea@example.com')", ann, bea),
                TestHost.Sql("INSERT INTO Roles (Id, Name) VALUES ({0}, 'Readers')", role),
                TestHost.Sql("INSERT INTO SystemUsersInRoles (UserId, RoleId) VALUES ({0}, {1})", bea, role),
                TestHost.Sql("INSERT INTO Notifications (Id, Type, Definition) VALUES (42, 0, {0})", notification.Serialize()),
                TestHost.Sql("INSERT INTO NotificationAssociations (NotificationId, ElementId, Type) VALUES (42, {0}, 0), (42, {1}, 1)", ann, role),
                TestHost.Sql("INSERT INTO WorkflowRuleNotifications (WorkflowRuleId, NotificationId, EventType, Repeating) VALUES ({0}, 42, 1, 0)", ruleId),
            })
            {
                db.ExecuteNonQuery(sql);
            }
            db.CommitTransaction();
        }
        EmailNotification loaded;
        using (var db = DbHelper.Create())
        {
            // Loading goes through the rule id, so the association names checked below come from
            // the joined rows.
            loaded = (EmailNotification)WorkflowRuleNotification.LoadNotifications(db, ruleId).Single().Notification;
        }
        Assert.Equal(new[] { "ann", "Readers" }, loaded.Associations.Select(a => a.Name).OrderBy(n => n));

        var config = Config(OutputFormat.Csv);
        config.ColumnsOrder.AddRange(new[] { 0, 1 });
        // The mail destination gets no recipient list, only the loaded associations, so bea's
        // address must be resolved through the role.
        Assert.True(Exporter.Export(config, new List<IExportDestination>
        {
            new DiskStorageExportDestination(stored),
            new MailExportDestination { Subject = loaded.Subject, Body = loaded.Body, SendAsLink = true, Associations = loaded.Associations },
        }));

        using (var db = DbHelper.Create())
        using (var file = new EvneNo.TempFile())
        {
            // The stored export is read back by the id given to the disk storage destination.
            FilesStorageHelper.CreateFilesStorage(db).CopyToTempFile(stored, file);
            Assert.Contains("alpha,1", File.ReadAllText(file.Path));
        }
        Assert.True(mail.Wait(10000));
        Assert.Contains("ann@example.com", mail.Result);
        Assert.Contains("bea@example.com", mail.Result);
        // The body (base64) holds the link: the download id of a copy kept in the file storage.
        var body = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(string.Concat(mail.Result.Split('\n').SkipWhile(l => !l.StartsWith("Content-Transfer-Encoding")).Skip(1))));
        // The download id is matched as 36 lowercase hex characters and dashes, the text form of a
        // GUID.
        var link = System.Text.RegularExpressions.Regex.Match(body, "#Reports/download=([0-9a-f-]{36})");
        Assert.True(link.Success);
        using (var db = DbHelper.Create())
        {
            // The linked id must name a file present in the storage.
            Assert.True(FilesStorageHelper.CreateFilesStorage(db).Exists(new Guid(link.Groups[1].Value)));
        }
    }
}
