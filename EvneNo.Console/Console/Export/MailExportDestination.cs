/*
 * Sends a finished export by e-mail, as an attachment or as a link, to typed addresses plus the
 * addresses of users resolved from security associations. Verify checks the SMTP settings and the
 * recipient text before the export runs. Export then gathers and deduplicates recipients, builds
 * the message and hands it to SendMessage, which applies the plain-text or HTML choice and wraps
 * send failures.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using EvneNo.Console.Config;
using EvneNo.Console.Security;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;
using EvneNo.Mail;

namespace EvneNo.Console.Export
{
    [DataContract(Namespace = "http://www.evneno.com")]
    public class MailExportDestination : IExportDestination
    {
        [DataMember]
        [DebugLog]
        public string Subject { get; set; }

        [DataMember]
        [DebugLog]
        public string Recipients { get; set; }

        [DataMember]
        public string Body { get; set; }

        /// <summary>
        /// Elements whose users also receive the mail; they can stand in for an empty Recipients
        /// field.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [DebugLog]
        public List<SecurityAssociation> Associations { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [DebugLog]
        public bool SendAsLink { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [DebugLog]
        public bool SendAsPlainText { get; set; }

        public string GetInfo()
        {
            var results = new StringBuilder("by E-mail: ");
            if (!StringUtility.IsNullOrEmpty(Subject))
            {
                results.Append(Subject).Append(" ");
            }
            results.Append("to ").
                Append(Recipients);

            return results.ToString();
        }

        /// <summary>
        /// Fails first on invalid SMTP settings. An empty Recipients passes only when associations
        /// exist; otherwise the addresses must validate. On success error is null.
        /// </summary>
        public bool Verify(out string error)
        {
            var smtp = GlobalSettings.Current.Smtp;
            if (!smtp.IsValid)
            {
                error = "The SMTP configuration is invalid.";
                return false;
            }

            error = null;

            if (StringUtility.IsNullOrEmpty(Recipients))
            {
                if (Associations.IsEmpty())
                {
                    error = "The recipients field is empty.";
                    return false;
                }
            }
            else if (!MailAddressCollection.ValidateRecipients(Recipients))
            {
                error = "E-mail in the recipients field has an invalid format";
                return false;
            }

            return true;
        }

        public bool Export(ExportedData data)
        {
            if (data == null) { throw new ArgumentNullException("data"); }

            // The link's second value is an expiry time, shown in the body in local time.
            Pair<string, DateTime> link = SendAsLink ? data.GetLink() : null;

            // process securityInfo, we do not verify that the element has security
            List<string> securityIds = new List<string>();
            // A stored procedure resolves the (element id, type) pairs, passed as a table, and the
            // first column of each returned row is taken as an address.
            if (!Associations.IsEmpty())
            {
                using (var db = DbHelper.Create())
                {
                    db.BeginTransaction(System.Data.IsolationLevel.ReadCommitted, false);

                    using (var reader = db.CreateReader("dbo.Data_GetRecipientsFromSecurityAssociations",
                        new object[]
                        {
                            Associations.Select(a => new Pair<Guid, int>(a.ElementId, (int) a.Type)).ToTable(false)
                        }))
                    {
                        while (reader.Read())
                        {
                            securityIds.Add(reader.GetString(0));
                        }
                    }

                    db.CommitTransaction();
                }
            }

            // already validated
            MailAddressCollection recipients = !StringUtility.IsNullOrEmpty(Recipients) ? MailAddressCollection.TryParse(Recipients.Trim()) : null;
            // Without typed recipients an empty collection is used, so association addresses can
            // still be added.
            if (recipients == null) { recipients = new MailAddressCollection(); }

            // finally, enhance the recipients list with user emails
            if (securityIds.Count > 0)
            {
                foreach (string email in securityIds)
                {
                    if (StringUtility.IsNullOrEmpty(email)) { continue; }

                    // An address already present, compared without regard to case, is not added
                    // twice; blank and unparseable addresses are skipped.
                    if (!recipients.Any(a => email.EqualsIgnoreCase(a.Address)))
                    {
                        MailAddress result = MailAddress.TryParse(email);
                        if (result == null) { continue; }
                        recipients.Add(result);
                    }
                }
            }

            // This can throw even after Verify passed, for example when associations resolve to no
            // usable addresses.
            if (recipients.Count == 0) { throw new ApplicationException("No recipients were found."); }

            var smtpConfiguration = GlobalSettings.Current.Smtp;

            using(var message = new EvneNo.Mail.MailMessage())
            {
                // The export name is the fallback subject.
                message.Subject = !StringUtility.IsNullOrEmpty(Subject) ? Subject : data.Name;
                message.SubjectEncoding = Encoding.UTF8;

                foreach (var a in recipients) { message.To.Add(a); }

                message.BodyEncoding = Encoding.UTF8;

                bool result;
                if (link != null)
                {
                    StringBuilder mailBody = new StringBuilder();
                    if (!StringUtility.IsNullOrEmpty(Body))
                    {
                        // User body text comes first, followed by a blank line, then the link and
                        // its expiry text.
                        mailBody.AppendLine(ProcessBody()).AppendLine();
                    }
                    mailBody.AppendLine("The report can be viewed under the following link:")
                            .AppendLine(link.First).
                            AppendFormat("The link will expire after {0} GMT {0:zzz}", link.Second.ToLocalTime());
                    message.Body = mailBody.ToString();

                    result = SendMessage(smtpConfiguration, message);
                }
                else
                {
                    message.Body = ProcessBody();

                    // we can't guarantee the file to be closed by the time we want to delete it
                    using (var fileStream = new FileStream(data.SourcePath, FileMode.Open, FileAccess.Read,
                            FileShare.ReadWrite))
                    {
                        message.Attachments.Add(new EvneNo.Mail.Attachment(fileStream, data.Name, data.ContentType));

                        result = SendMessage(smtpConfiguration, message);
                    }
                }
                
                return result;
            }
        }

        /// <summary>
        /// Converts the body to HTML unless plain text is chosen, then returns the SMTP result; any
        /// failure is logged and rethrown as an InformationException that wraps it.
        /// </summary>
        private bool SendMessage(SmtpConfiguration smtpConfiguration, EvneNo.Mail.MailMessage message)
        {
            try
            {
                if (!SendAsPlainText)
                    message.ConvertBodyToHtml();

                return smtpConfiguration.SendMailMessage(message);
            }
            catch (Exception ex)
            {
                ExceptionHelper.LogException(ex);
                throw new InformationException(
                    "Unable to send the E-Mail.  Please check the Console SMTP configuration in the CAT.", ex);
            }
        }

        /// <summary>
        /// A blank body becomes empty; otherwise its lines are split and rejoined with CRLF breaks.
        /// </summary>
        private string ProcessBody()
        {
            if (StringUtility.IsNullOrWhiteSpace(Body))
                return string.Empty;

            return StringUtility.SplitTextOnNewLines(Body).Join("\r\n");
        }
    }
}
