/*
 * Defines the shared base for workflow notifications. Subclasses supply their description, type,
 * text tokens and serialized form. This base splits template text into literal strings and
 * variable tokens (enum values), then replaces those tokens with values from a dictionary. It also
 * loads stored notification rows from the database and rebuilds each one by type. A missing
 * recipient name can be left as its %name% form so that a later per-recipient pass fills it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using EvneNo.Console.Data;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;
using Console = EvneNo.Console;
using EvneNo.Console.Security;

namespace EvneNo.Console.Workflow
{
    [DataContract(Namespace = "http://www.evneno.com")]
    [KnownType(typeof(EmailNotification))]
    [KnownType(typeof(SnmpTrapNotification))]
    public abstract class BaseNotification
    {
        /// <summary>
        /// Marker for a variable with no value: a token T with no entry renders as "&lt;T&gt;".
        /// </summary>
        private const string UnresolvedVariableFormat = "<{0}>";
        /// <summary>
        /// Writes a variable back in its template form, so a later regex pass can still match it.
        /// </summary>
        private const string VariableFormat = "%{0}%";

        /// <summary>
        /// Matches any %word% run, with the name in group 1. For example, "Hi %A%!" yields one
        /// match "%A%" whose group 1 is "A".
        /// </summary>
        private static readonly Regex rxVariables = new Regex(@"%(\w+)%", RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.CultureInvariant);
        /// <summary>
        /// Matches only the recipient name variable, built from the enum member's name, for the
        /// per-recipient pass.
        /// </summary>
        private static readonly Regex rxRecipientName = new Regex(string.Format("%({0})%", NotificationExtraTextVariable.RecipientName), RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        public abstract string Description { get; }
        public abstract NotificationType Type { get; }

        /// <summary>
        /// Implementations split their text into tokens. GetUsedVariables filters the result, and
        /// EmailNotification also caches the lists for GenerateNotification.
        /// </summary>
        public abstract IEnumerable<object> Parse();

        public abstract GeneratedNotification GenerateNotification(Dictionary<object, object> variableValues, INotificationGenerationExtraDataProvider extraDataProvider);

        protected abstract string SerializeInternal();

        [DataMember(EmitDefaultValue = false)]
        public int Id { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public NotificationEditState EditState { get; set; }

        public override string ToString()
        {
            return Description;
        }

        /// <summary>
        /// Null or empty text returns null, and LoadNotifications then drops that row. Any type
        /// other than Email or SnmpTrapV2 throws.
        /// </summary>
        public static BaseNotification Deserialize(string definition, NotificationType type)
        {
            if (string.IsNullOrEmpty(definition))
                return null;

            switch (type)
            {
                case NotificationType.Email:
                    return ConversionHelper.GetObjectFromString<EmailNotification>(definition);
                case NotificationType.SnmpTrapV2:
                    return ConversionHelper.GetObjectFromString<SnmpTrapNotification>(definition);
                default:
                    throw new ArgumentOutOfRangeException("type");
            }
        }

        /// <summary>
        /// Builds a select ordered by type and then id. The processor can change the query first
        /// and then enrich each definition from the same reader row. Deserialized notifications are
        /// wrapped by processor.CreateResult, in row order.
        /// </summary>
        internal static List<TResult> LoadNotifications<TResult, TDefinition>(IDb db, INotificationsLoadProcessor<TResult, TDefinition> processor)
            where TDefinition : NotificationDefinition, new()
        {
            if (db == null)
                throw new ArgumentNullException("db");
            if (processor == null)
                throw new ArgumentNullException("processor");

            var defs = new List<TDefinition>();
            var sql = new SqlSelect(DbSchema.Notifications);
            sql.AddField(DbSchema.Notifications.Id);
            sql.AddField(DbSchema.Notifications.Type);
            sql.AddField(DbSchema.Notifications.Definition);
            sql.Order.Add(new FieldOrder(DbSchema.Notifications.Type));
            sql.Order.Add(new FieldOrder(DbSchema.Notifications.Id));
            processor.UpdateSql(sql);

            using (var reader = db.CreateReader(sql))
            {
                while (reader.Read())
                {
                    // Columns are read by position, so the AddField order above (id, type as a
                    // byte, definition text) must be kept.
                    var def = new TDefinition { Id = reader.GetInt(0), Type = (NotificationType)reader.GetByte(1), Definition = reader.GetString(2), };
                    processor.UpdateDefinition(def, reader);
                    defs.Add(def);
                }
            }

            // Associations are read in a second pass, after the first reader is disposed, with one
            // stored procedure call per email definition.
            foreach (var emailNotification in defs.Where(n => n.Type == NotificationType.Email))
            {
                using (var reader = db.CreateReader("dbo.Console_ListNotificationAssociations", emailNotification.Id))
                {
                    while (reader.Read())
                        emailNotification.Associations.Add(new SecurityAssociation(reader.GetGuid(0), (SecurityAssociationType)reader.GetInt(1), reader.GetString(2)));
                }
            }

            var results = new List<TResult>();
            foreach (var def in defs)
            {
                // Rows whose text yields no notification produce no result.
                var notification = Deserialize(def.Definition, def.Type);
                if (notification != null)
                {
                    // Email associations are left out of the serialized text (see
                    // EmailNotification.SerializeInternal), so they are restored here from the
                    // rows read above.
                    if (notification.Type == NotificationType.Email)
                        ((EmailNotification)notification).Associations = def.Associations;
                    // Marking the notification Existing makes a later NotificationDefinition built
                    // from it skip reserializing.
                    notification.EditState = NotificationEditState.Existing;
                    notification.Id = def.Id;
                    results.Add(processor.CreateResult(notification, def));
                }
            }

            return results;
        }

        /// <summary>
        /// Concatenates tokens: strings are copied as is, and other tokens are looked up in
        /// variableValues. anyVariables becomes true when a value is substituted or a "&lt;T&gt;"
        /// marker is written. It stays false when the text holds only literals, or only a kept
        /// recipient placeholder. A null or empty token list returns null, not "". Example: ["Host
        /// ", X] with X absent gives "Host &lt;X&gt;" and anyVariables true.
        /// </summary>
        public static string ProcessText(List<object> tokens, Dictionary<object, object> variableValues, out bool anyVariables, bool resolveRecipientName = false)
        {
            if (variableValues == null)
                throw new ArgumentNullException("variableValues");
            anyVariables = false;

            if (tokens == null || tokens.Count == 0)
                return null;

            var s = new StringBuilder();
            foreach (var token in tokens)
            {
                // Null tokens are skipped and add nothing to the output.
                if (token == null)
                    continue;

                var text = token as string;
                if (text != null)
                {
                    s.Append(text);
                    continue;
                }

                object value;
                if (!variableValues.TryGetValue(token, out value) || value == null)
                {
                    // Without resolveRecipientName, a missing recipient name is kept as
                    // %RecipientName% and does not count as a variable, leaving it for
                    // ProcessTextForRecipientName.
                    if (resolveRecipientName || !Equals(token, NotificationExtraTextVariable.RecipientName))
                    {
                        s.AppendFormat(UnresolvedVariableFormat, token);
                        anyVariables = true;
                    }

                    else
                        s.AppendFormat(VariableFormat, token);
                }
                else
                {
                    // A substituted value is appended through StringBuilder.Append(object), so its
                    // ToString form is used.
                    anyVariables = true;
                    s.Append(value);
                }
            }

            return s.ToString();
        }

        /// <summary>
        /// Replaces only the recipient name variable in text that may already be processed. A null
        /// or empty name becomes "&lt;RecipientName&gt;".
        /// </summary>
        protected static string ProcessTextForRecipientName(string text, string recipientName)
        {
            var recipientNameVariable = NotificationExtraTextVariable.RecipientName.ToString();
            if (StringUtility.IsNullOrEmpty(recipientName))
                recipientName = string.Format(UnresolvedVariableFormat, recipientNameVariable);
            // Every token here is a string, so joining with an empty separator rebuilds the full
            // text.
            return SplitTextIntoTokens(text, rxRecipientName, variable => StringUtility.EqualsIgnoreCase(variable, recipientNameVariable) ? recipientName : string.Format(VariableFormat, variable)).Join(string.Empty);
        }

        /// <summary>
        /// Each name is tried as a NotificationExtraTextVariable first, then as a
        /// WorkflowRuleFilterId. A name matching neither throws InformationException, so templates
        /// with unrecognized variables are rejected while tokenizing.
        /// </summary>
        public static List<object> SplitTextIntoTokens(string text)
        {
            return SplitTextIntoTokens(text, rxVariables, variable =>
            {
                NotificationExtraTextVariable extraVariable;
                if (Enum.TryParse(variable, out extraVariable))
                    return extraVariable;

                WorkflowRuleFilterId filterVariableId;
                if (Enum.TryParse(variable, out filterVariableId))
                    return filterVariableId;

                throw new InformationException("The \"{0}\" variable was not recognized.", variable);
            });
        }

        /// <summary>
        /// Walks matches left to right, emitting the literal text before each match and then the
        /// parser's result for its trimmed group 1. Example: "a%X%b" gives ["a", parser("X"), "b"].
        /// Null or empty text gives an empty list.
        /// </summary>
        private static List<object> SplitTextIntoTokens(string text, Regex rx, Func<string, object> parser)
        {
            if (string.IsNullOrEmpty(text))
                return new List<object>();

            var tokens = new List<object>();

            var start = 0;
            foreach (Match match in rx.Matches(text))
            {
                var length = match.Index - start;
                if (length > 0)
                    tokens.Add(text.Substring(start, length));
                // Moving start past the match keeps the variable text out of the literals and
                // leaves only the tail for the check after the loop.
                start = match.Index + match.Length;
                tokens.Add(parser(match.Groups[1].Value.Trim()));
            }

            if (start < text.Length)
                tokens.Add(text.Substring(start));

            return tokens;
        }

        public List<object> GetUsedVariables()
        {
            // Keeps only variable tokens and drops the recipient name. Distinct uses Equals, so a
            // variable used in both subject and body appears once.
            return Parse().Where(t => !(t is string) && !Equals(t, NotificationExtraTextVariable.RecipientName)).Distinct().ToList();
        }

        /// <summary>
        /// Id and EditState are reset so the stored text does not carry them; with EmitDefaultValue
        /// false, Id 0 is omitted. The finally block restores both even if SerializeInternal
        /// throws.
        /// </summary>
        public string Serialize()
        {
            var id = Id;
            var editState = EditState;
            Id = 0;
            EditState = NotificationEditState.New;
            try
            {
                return SerializeInternal();
            }
            finally
            {
                Id = id;
                EditState = editState;
            }
        }

        /// <summary>
        /// Does nothing by default; subclasses override it to check their own settings.
        /// </summary>
        public virtual void Validate()
        {
        }
    }
}
