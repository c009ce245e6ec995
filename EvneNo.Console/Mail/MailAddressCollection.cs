using System.Collections.Generic;
using System.Linq;

namespace EvneNo.Mail
{
    /// <summary>Recipients typed as one text: addresses separated by ';' or ','.</summary>
    public class MailAddressCollection : List<MailAddress>
    {
        private static readonly char[] separators = { ';', ',' };

        /// <summary>Returns the addresses, or null when the text holds none or an invalid one.</summary>
        public static MailAddressCollection TryParse(string recipients)
        {
            if (StringUtility.IsNullOrWhiteSpace(recipients)) { return null; }

            var result = new MailAddressCollection();
            foreach (var part in recipients.Split(separators).Where(p => !StringUtility.IsNullOrWhiteSpace(p)))
            {
                var address = MailAddress.TryParse(part);
                if (address == null) { return null; }
                result.Add(address);
            }

            return result.Count == 0 ? null : result;
        }

        public static bool ValidateRecipients(string recipients) => TryParse(recipients) != null;
    }
}
