/*
 * Defines a cloud storage entry in a policy list, serialized by both DataContract and
 * XmlSerializer, whose identity is its provider Guid plus user account.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace EvneNo.Console.Policies
{
    [DataContract(Namespace = "http://www.evneno.com")]
    public class CloudStorageItem : PolicyBaseListItem, IEquatable<CloudStorageItem>
    {
        #region Overrides of Object

        /// <summary>
        /// Any object that is not a CloudStorageItem becomes null through the as cast, so it
        /// compares unequal.
        /// </summary>
        public override bool Equals(object obj) {
            return Equals(obj as CloudStorageItem);
        }

        #endregion

        public override int GetHashCode() {
            return Provider.GetHashCode() ^ this.CalculateHashCode(UserAccount);
        }

        #region Implementation of IEquatable<CloudStorageItem>

        public bool Equals(CloudStorageItem other) {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;
            // Guid equality compares values and string == compares ordinally and case-sensitively,
            // so accounts differing only in case are distinct items.
            return this.Provider == other.Provider
                && this.UserAccount == other.UserAccount;
        }

        #endregion

        [DataMember]
        [XmlAttribute]
        public Guid Provider { get; set; }
        [DataMember]
        [XmlAttribute]
        public String UserAccount { get; set; }
    }
}
