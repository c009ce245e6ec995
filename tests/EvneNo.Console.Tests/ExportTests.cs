/*
 * Shared fixtures for the ExportTests class and tests of workflow notifications. The static
 * constructor starts the test host once. ReceiveMail runs a one-message SMTP receiver on a
 * loopback port, and PointSmtpAt aims the global SMTP settings at it. The tests render and send an
 * email notification, send an SNMP trap to a local UDP socket and check its leading bytes, and
 * load a saved trap notification, its rule link and a classification from the database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using EvneNo;
using EvneNo.Console.Config;
using EvneNo.Console.Workflow;
using EvneNo.Data;
using Xunit;

public partial class ExportTests
{
    /// <summary>
    /// Runs once, before the first use of ExportTests, for the tests in every part of the class.
    /// </summary>
    static ExportTests()
    {
        TestHost.Start();
    }

    /// <summary>A small SMTP receiver on 127.0.0.1: takes one message and gives its DATA.</summary>
    static Task<string> ReceiveMail(out int port)
    {
        // Port 0 lets the system choose a free port; it is read back before the task starts, so
        // the caller can configure SMTP before anything connects.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        port = ((IPEndPoint)listener.LocalEndpoint).Port;
        return Task.Run(() =>
        {
            using (var client = listener.AcceptTcpClient())
            using (var reader = new StreamReader(client.GetStream(), Encoding.ASCII))
            using (var writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" })
            {
                // The listener stops after the first client, so the receiver handles exactly one
                // connection.
                listener.Stop();
                // The 220 greeting is what lets the SMTP client begin sending commands.
                writer.WriteLine("220 127.0.0.1");
                var data = new StringBuilder();
                for (string line; (line = reader.ReadLine()) != null;)
                {
                    // After DATA the receiver replies 354 and collects every line up to the lone
                    // "." terminator; that "." line then falls through to the 250 reply below.
                    if (line.StartsWith("DATA"))
                    {
                        writer.WriteLine("354 go on");
                        while ((line = reader.ReadLine()) != ".") { data.AppendLine(line); }
                    }
                    // Every command other than QUIT gets 250 OK; QUIT gets 221 and ends the loop,
                    // as does a closed connection.
                    writer.WriteLine(line.StartsWith("QUIT") ? "221 bye" : "250 OK");
                    if (line.StartsWith("QUIT")) { break; }
                }
                // Only the DATA section is returned: the message headers and body, without the
                // SMTP commands.
                return data.ToString();
            }
        });
    }

    static void PointSmtpAt(int port)
    {
        var smtp = GlobalSettings.Current.Smtp;
        // These settings are global, so every later mail in the process goes to this port until
        // they change.
        smtp.Server.Value = "127.0.0.1";
        smtp.Port.Value = port;
        smtp.From.Value = "console@example.com";
    }

    [Fact]
    public void SendsAWorkflowEmailNotification()
    {
        // Every used variable is mapped to "3", so %Quantity% becomes 3, while the subject is
        // expected to read "Alert on Ann", taken from the display name passed at compose time.
        var notification = new EmailNotification { Subject = "Alert on %RecipientName%", Body = "Found %Quantity% matches.", Recipients = new List<string> { "Ann <ann@example.com>" } };
        var variables = notification.GetUsedVariables();
        var generated = notification.GenerateNotification(variables.ToDictionary(v => v, v => (object)"3"), new Recipients());
        var recipient = generated.Recipients.Single();
        var mail = ReceiveMail(out var port);
        PointSmtpAt(port);

        using (var message = notification.ComposeMailMessage((EmailNotification)generated.Definition, recipient.DisplayName))
        {
            message.To.Add(recipient.Email);
            Assert.True(GlobalSettings.Current.Smtp.SendMailMessage(message));
        }

        Assert.True(mail.Wait(10000));
        Assert.Contains("Subject: Alert on Ann", mail.Result);
        Assert.Contains("Found 3 matches.", mail.Result);
    }

    /// <summary>
    /// This stub is not user specific and supplies no recipients, so only the notification's own
    /// recipient list is used.
    /// </summary>
    class Recipients : INotificationGenerationExtraDataProvider, IRecipientsProvider
    {
        public bool IsUserSpecific => false;

        public List<RecipientInfo> GetRecipients(AssignmentFlags flags) => new List<RecipientInfo>();
    }

    [Fact]
    public void SendsAnSnmpTrap()
    {
        // The generated recipient's Email field holds this host, which is parsed as the trap's
        // target address.
        var notification = new SnmpTrapNotification { Host = "127.0.0.1", EnterpriseOid = new uint[] { 1, 3, 6, 1, 4, 1, 99 }, Variables = new List<SnmpVariable> { new SnmpVariable("1.3.6.1.4.1.99.1", "Matches: %Quantity%") } };
        var variables = notification.GetUsedVariables();
        var generated = notification.GenerateNotification(variables.ToDictionary(v => v, v => (object)"7"), null);

        using (var receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
        {
            // The port comes from the receiver bound to port 0, not from the notification.
            var endPoint = new IPEndPoint(IPAddress.Parse(generated.Recipients.Single().Email), ((IPEndPoint)receiver.Client.LocalEndPoint).Port);
            new SnmpSender().Send(notification.ComposeTrapMessage((SnmpTrapNotification)generated.Definition), endPoint);
            var from = new IPEndPoint(IPAddress.Any, 0);
            var trap = receiver.Receive(ref from);

            // Message: SEQUENCE { version 1 (v2c), community "public", trap PDU [7] { ... } }
            Assert.Equal(new byte[] { 0x02, 0x01, 0x01, 0x04, 0x06 }, trap.Skip(2).Take(5));
            // After the version and the 0x04 0x06 octet-string header, bytes 7 to 12 hold the
            // six-character community; byte 13 is the trap PDU tag.
            Assert.Equal("public", Encoding.ASCII.GetString(trap, 7, 6));
            Assert.Equal(0xA7, trap[13]);
            // The variable's value comes last in the message, with %Quantity% replaced by 7.
            Assert.EndsWith("Matches: 7", Encoding.UTF8.GetString(trap));
        }
    }

    [Fact]
    public void LoadsSavedNotificationsAndClassifications()
    {
        var trap = new SnmpTrapNotification { Host = "127.0.0.1", Port = 162, EnterpriseOid = new uint[] { 1, 3, 6, 1, 4, 1, 99 } };
        var ruleId = Guid.NewGuid();
        using (var db = DbHelper.Create())
        {
            db.BeginTransaction(System.Data.IsolationLevel.ReadCommitted);
            db.ExecuteNonQuery(TestHost.Sql("INSERT INTO Notifications (Id, Type, Definition) VALUES (41, 1, {0})", trap.Serialize()));
            // Repeating is stored as 1, which must load as true.
            db.ExecuteNonQuery(TestHost.Sql("INSERT INTO WorkflowRuleNotifications (WorkflowRuleId, NotificationId, EventType, Repeating) VALUES ({0}, 41, 1, 1)", ruleId));
            db.ExecuteNonQuery(TestHost.Sql("INSERT INTO Classifications (Id, Name, Color, Priority) VALUES ({0}, 'Secret', 255, 1)", Guid.NewGuid()));
            db.CommitTransaction();

            var loaded = WorkflowRuleNotification.LoadNotifications(db, ruleId).Single();
            Assert.Equal("127.0.0.1:162", loaded.Notification.Description);
            Assert.True(loaded.Repeating);
            // Single requires the inserted row to be the only classification in the database; its
            // id must map back to the name "Secret".
            Assert.Equal("Secret", ClassificationCollection.Load(db).GetNameForId(ClassificationCollection.Load(db).Single().Id));
        }
    }
}
