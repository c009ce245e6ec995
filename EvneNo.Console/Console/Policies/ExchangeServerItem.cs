/*
 * Defines a server mailbox entry in a policy list, identified by an integer server id plus a
 * mailbox name, with Equals and GetHashCode built on both.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace EvneNo.Console.Policies
{
    [DataContract(Namespace = "http://www.evneno.com")]
    public class ExchangeServerItem : PolicyBaseListItem, IEquatable<ExchangeServerItem>
    {
        #region Overrides of Object

        public override bool Equals(object obj) {
            return Equals(obj as ExchangeServerItem);
        }

        #endregion

        public override int GetHashCode() {
            // An Int32 hashes to its own value, which is XORed with the mailbox hash so both
            // compared fields contribute.
            return ServerId.GetHashCode() ^ this.CalculateHashCode(Mailbox);
        }

        #region Implementation of IEquatable<ExchangeServerItem>

        public bool Equals(ExchangeServerItem other) {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Two items whose Mailbox values are both null compare equal, since string == treats
            // two nulls as equal.
            return this.ServerId == other.ServerId
                && this.Mailbox == other.Mailbox;
        }

        #endregion

        [DataMember]
        [XmlAttribute]
        public Int32 ServerId { get; set; }
        [DataMember]
        [XmlAttribute]
        public String Mailbox { get; set; }
    }
}
