/*
 * Holds the connection settings for one Exchange server entry, serializable through both data
 * contracts and XML attributes. Most setters go through the base class's ChangeProperty, while Id
 * and Password are plain auto-properties. A lazily created PasswordHandler accompanies the
 * password, and IsDuplicate decides whether two entries name the same server account.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using EvneNo.ClientSettings.Core;

namespace EvneNo.Console.Policies
{
    [DataContract(Namespace = "http://www.vendor.example")]
    public class ExchangeServerConfig : NotifyPropertyChanged, IElementWithPassword
    {
        private PasswordHandler passwordHandler;
        private ExchangeServerType type;
        private string hostUrl;
        private string adHost;
        private string user;
        private string ldapQuery;

        [DataMember, XmlAttribute]
        public int Id { get; set; }

        [DataMember, XmlIgnore]
        public PasswordHandler PasswordHandler
        {
            // The handler is created on first read, bound to this instance and reused afterwards;
            // the setter passes the incoming handler through Console.PasswordHandler.SetValue
            // instead of storing it directly.
            get => passwordHandler ?? (passwordHandler = new PasswordHandler(this));
            set => passwordHandler = Console.PasswordHandler.SetValue(this, value);
        }

        [DataMember, XmlAttribute]
        public ExchangeServerType Type
        {
            get => type;
            set => ChangeProperty(nameof(Type), ref type, value);
        }

        [Required]
        [DataMember, XmlAttribute]
        public string HostUrl
        {
            get => hostUrl;
            set => ChangeProperty(nameof(HostUrl), ref hostUrl, value);
        }

        [DataMember, XmlAttribute]
        public string AdHost
        {
            get => adHost;
            set => ChangeProperty(nameof(AdHost), ref adHost, value);
        }

        [Required]
        [DataMember, XmlAttribute]
        public string User
        {
            get => user;
            set => ChangeProperty(nameof(User), ref user, value);
        }

        [Required]
        [DataMember, XmlAttribute]
        public string Password { get; set; }

        [DataMember, XmlAttribute]
        public string LdapQuery
        {
            get => ldapQuery;
            set => ChangeProperty(nameof(LdapQuery), ref ldapQuery, value);
        }

        public bool IsDuplicate(ExchangeServerConfig config)
        {
            if (config == null)
            {
                throw new ArgumentNullException(nameof(config));
            }
            // Two entries count as duplicates when host URL and user match ignoring case and the
            // server type is equal; Id, AdHost, LdapQuery and Password are not compared.
            return config.hostUrl.EqualsIgnoreCase(hostUrl) && config.type == type && config.user.EqualsIgnoreCase(user);
        }

        /// <summary>
        /// Reading this creates the password handler if none exists yet.
        /// </summary>
        public bool ChangePassword => PasswordHandler.ChangePassword;
    }
}
