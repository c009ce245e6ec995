/*
 * Holds a SharePoint site entry for a policy: its Url is written both as a data-contract member
 * and as an XML attribute. The item always demands credentials. Two items are equal only when the
 * base item's equality holds and their Urls match exactly.
 */
namespace EvneNo.Console.Policies
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Serialization;
    using System.Xml;
    using System.Xml.Serialization;

    using EvneNo.Utilities;
    
    [DataContract(Namespace = XmlUtility.XmlNamespace)]
    public class SharePointSiteItem : PolicyItemWithCredentials, IEquatable<SharePointSiteItem>
    {
        /// <summary>
        /// Overridden to report that this item type always needs credentials.
        /// </summary>
        public override bool CredentialsRequired
        {
            get { return true; }
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as SharePointSiteItem);
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "CA limitation")]
        public bool Equals(SharePointSiteItem other)
        {
            if (!base.Equals(other))
            {
                return false;
            }

            // String == is ordinal and case-sensitive, so Urls that differ only in case are
            // unequal, and two null Urls are equal.
            return this.Url == other.Url;
        }

        /// <summary>
        /// Each item that is equal under Equals gets the same hash, because this uses only the base
        /// hash and the Url.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode()
                ^ TypeHelper.CalculateHashCode(this.Url);
        }

        [DataMember]
        [XmlAttribute]
        public string Url { get; set; }
    }
}
