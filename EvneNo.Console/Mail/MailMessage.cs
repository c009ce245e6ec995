using System.IO;
using System.Net;

namespace EvneNo.Mail
{
    /// <summary>An e-mail message over System.Net.Mail, as the exports and notifications compose it.</summary>
    public class MailMessage : System.Net.Mail.MailMessage
    {
        /// <summary>Turns the plain-text body into HTML: the text encoded, line breaks kept.</summary>
        public void ConvertBodyToHtml()
        {
            if (IsBodyHtml) { return; }

            Body = WebUtility.HtmlEncode(Body ?? string.Empty).Replace("\r\n", "\n").Replace("\n", "<br />\r\n");
            IsBodyHtml = true;
        }
    }

    public class Attachment : System.Net.Mail.Attachment
    {
        public Attachment(Stream contentStream, string name, string contentType) : base(contentStream, name, contentType)
        {
        }
    }

    public class MailAddress : System.Net.Mail.MailAddress
    {
        public MailAddress(string address) : base(address)
        {
        }

        /// <summary>Returns the address, or null when the text is no valid e-mail address.</summary>
        public static MailAddress TryParse(string address)
        {
            if (StringUtility.IsNullOrWhiteSpace(address)) { return null; }

            try
            {
                return new MailAddress(address.Trim());
            }
            catch (System.FormatException)
            {
                return null;
            }
        }
    }
}
