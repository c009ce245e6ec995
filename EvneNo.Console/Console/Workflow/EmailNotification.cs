/*
 * Defines an email notification made of a templated subject and body, explicit addresses,
 * assignment flags, security associations and an optional report. Parse fills the cached token
 * lists that GenerateNotification reads, so it has to run first. Otherwise ProcessText sees null
 * lists and the subject and body come out null. GenerateNotification merges recipients,
 * substitutes variables and returns a GeneratedNotification holding the partly processed copy.
 * ComposeMailMessage then fills in each recipient's name to produce the message.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using EvneNo.Console.Security;
using EvneNo.Mail;

namespace EvneNo.Console.Workflow
{
    [DataContract(Namespace = "http://www.evneno.com")]
    public class EmailNotification : BaseNotification, ICloneable<EmailNotification>
    {
        /// <summary>
        /// Token caches set by Parse. They stay null until Parse runs, and Clone does not copy
        /// them.
        /// </summary>
        private List<object> parsedSubject;
        private List<object> parsedBody;

        [DataMember(EmitDefaultValue = false)]
        public string Subject { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string Body { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public List<string> Recipients { get; set; }

        [SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", MessageId = "Flags")]
        [DataMember(EmitDefaultValue = false)]
        public AssignmentFlags Flags { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public List<SecurityAssociation> Associations { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public bool SendAsPlainText { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public Guid? ReportId { get; set; }
        /// <summary>
        /// Not a DataMember, so it is not serialized. It only supplies a report name to Description
        /// and is shared by Clone.
        /// </summary>
        public List<NameValuePair<Guid>> Reports { get; set; }

        /// <summary>
        /// Joins its parts with ", ": addresses joined with ";", flag names, user and role groups,
        /// then the report. Example: recipients R1 and R2 plus a ReportId missing from Reports
        /// gives "R1;R2, Report ID: {id}".
        /// </summary>
        public override string Description
        {
            get
            {
                var destinations = new List<string>();
                if (!Recipients.IsEmpty())
                    destinations.Add(Recipients.Join(";"));
                if (Flags != AssignmentFlags.None)
                    destinations.Add(EnumUtility.GetFlagsNamesFromValue(Flags));
                if (!Associations.IsEmpty())
                {
                    {
                        Action<SecurityAssociationType> t = type =>
                        {
                            var users = Associations.Where(a => a.Type == type).ToList();
                            if (users.Count > 0)
                            {
                                // The enum name plus "s", for example "Users: " or "Roles: ",
                                // followed by the names joined with ", ".
                                var sb = new System.Text.StringBuilder(type + "s: ");
                                users.Join(", ", sb, n => n.Name);
                                destinations.Add(sb.ToString());
                            }
                        };

                        t(SecurityAssociationType.User);
                        t(SecurityAssociationType.Role);
                    }
                }
                if (ReportId.HasValue)
                {
                    // When Reports is null or lacks the id, the raw id is shown instead of a name.
                    var report = this.Reports?.FirstOrDefault(r => r.Value == ReportId);
                    destinations.Add(report != null ? $"Report: {report.Name}" : $"Report ID: {ReportId}");
                }

                return destinations.Join(", ");
            }
        }

        public override NotificationType Type => NotificationType.Email;

        /// <summary>
        /// Recipients get a new list and each association is cloned, while empty lists become null.
        /// Reports and ReportData are shared references, and the parsed caches start empty, so a
        /// clone needs Parse before GenerateNotification.
        /// </summary>
        public EmailNotification Clone()
        {
            return new EmailNotification
            {
                Id = Id,
                EditState = EditState,
                Subject = Subject,
                Body = Body,
                Recipients = Recipients.IsEmpty() ? null : Recipients.ToList(),
                Flags = Flags,
                Associations = Associations.IsEmpty() ? null : Associations.Select(a => a.Clone()).ToList(),
                SendAsPlainText = SendAsPlainText,
                ReportId = ReportId,
                Reports = this.Reports,
                ReportData = ReportData,
            };
        }

        public override IEnumerable<object> Parse()
        {
            parsedSubject = SplitTextIntoTokens(Subject);
            parsedBody = SplitTextIntoTokens(Body);
            return parsedSubject.Concat(parsedBody);
        }

        public override GeneratedNotification GenerateNotification(Dictionary<object, object> variableValues, INotificationGenerationExtraDataProvider extraDataProvider)
        {
            if (extraDataProvider == null)
                throw new ArgumentNullException("extraDataProvider");
            var recipients = new List<RecipientInfo>();
            if (!Recipients.IsEmpty())
                recipients.AddRange(Recipients.Select(MailAddress.TryParse).Where(m => m != null).Select(m => new RecipientInfo(m.Address, m.DisplayName)));

            // The cast requires the provider to also implement IRecipientsProvider, otherwise an
            // InvalidCastException is thrown. Flag-based recipients are appended after the
            // explicit ones.
            var p = (IRecipientsProvider)extraDataProvider;
            recipients.AddRange(p.GetRecipients(Flags));

            foreach (var recipient in recipients)
            {
                if (!StringUtility.IsNullOrEmpty(recipient.DisplayName))
                    recipient.DisplayName = recipient.DisplayName.Trim();
                if (!StringUtility.IsNullOrEmpty(recipient.Email))
                    recipient.Email = recipient.Email.Trim();
            }

            // Keys compare case-insensitively under the current culture.
            var recipientLookup = new Dictionary<string, RecipientInfo>(StringComparer.CurrentCultureIgnoreCase);

            foreach (var recipient in recipients)
            {
                // Recipients without an email are left out of the final list.
                if (StringUtility.IsNullOrEmpty(recipient.Email)) continue;
                var key = recipient.Email + (recipient.UserId.HasValue ? recipient.UserId.Value.ToString() : string.Empty);
                RecipientInfo existingRecipient;

                if (!recipientLookup.TryGetValue(key, out existingRecipient) ||
                    (StringUtility.IsNullOrEmpty(existingRecipient.DisplayName) && !StringUtility.IsNullOrEmpty(recipient.DisplayName)))
                {
                    recipientLookup[recipient.Email] = recipient;
                }
            }

            recipients = recipientLookup.Values.ToList();
            // Associations count only when the provider is not user specific.
            var hasAssociations = !Associations.IsEmpty() && !p.IsUserSpecific;

            // With no recipients and no usable associations there is nothing to send, and null is
            // returned.
            if (recipients.IsEmpty() && !hasAssociations)
                return null;

            var unprocessedEmailNotification = new EmailNotification
            {
                Subject = ProcessText(parsedSubject, variableValues, out bool anySubjectVariables),
                Body = ProcessText(parsedBody, variableValues, out bool anyBodyVariables),
                ReportId = ReportId,
            };

            // A part with no variables is set to null so ComposeMailMessage falls back to the
            // template text. Example: a plain subject and a body with values gives Subject null
            // and a processed Body. When neither part has variables, the copy is dropped unless a
            // report is attached.
            if (!anyBodyVariables && !anySubjectVariables)
            {
                if (ReportId == null)
                    unprocessedEmailNotification = null;
            }
            else if (!anyBodyVariables)
                unprocessedEmailNotification.Body = null;
            else if (!anySubjectVariables)
                unprocessedEmailNotification.Subject = null;

            return new GeneratedNotification(this, unprocessedEmailNotification, hasAssociations)
            {
                Recipients = recipients
            };
        }

        /// <summary>
        /// Associations are cleared so they stay out of the stored text, and the finally block
        /// restores them.
        /// </summary>
        protected override string SerializeInternal()
        {
            var associations = Associations;
            try
            {
                Associations = null;
                return ConversionHelper.GetStringFromObject(this);
            }
            finally
            {
                Associations = associations;
            }
        }

        /// <summary>
        /// Uses the processed subject and body when present and non-empty, else the templates, then
        /// substitutes recipientName into each.
        /// </summary>
        public MailMessage ComposeMailMessage(EmailNotification parsedNotification, string recipientName)
        {
            using (var message = new Disposer<MailMessage>())
            {
                message.Object = new MailMessage();
                message.Object.Subject = ProcessTextForRecipientName(parsedNotification == null || StringUtility.IsNullOrEmpty(parsedNotification.Subject) ? Subject : parsedNotification.Subject, recipientName);
                message.Object.Body = ProcessTextForRecipientName(parsedNotification == null || StringUtility.IsNullOrEmpty(parsedNotification.Body) ? Body : parsedNotification.Body, recipientName);
                return message.Detach();
            }
        }

        /// <summary>
        /// Serialized with the notification; Clone copies the reference, not the data.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public EmailNotificationReportData ReportData { get; set; }
    }
}
