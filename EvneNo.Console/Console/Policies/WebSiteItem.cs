/*
 * Holds a website entry for a policy: a Url and an include type, each written as a data-contract
 * member and an XML attribute. New instances start with IncludeInSearch. Equality needs the base
 * item's equality plus an exact Url and Type match, and the hash combines those same values.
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
    public class WebSiteItem : PolicyItemWithCredentials, IEquatable<WebSiteItem>
    {
        public WebSiteItem()
        {
            // A Type attribute read from XML later can replace this default.
            this.Type = ItemIncludeType.IncludeInSearch;
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as WebSiteItem);
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "CA limitation")]
        public bool Equals(WebSiteItem other)
        {
            if (!base.Equals(other))
            {
                return false;
            }

            // The Url check is ordinal and case-sensitive, and Type must also match, so the same
            // Url with different include types gives distinct items.
            return this.Url == other.Url
                && this.Type == other.Type;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode()
                ^ TypeHelper.CalculateHashCode(this.Url)
                ^ this.Type.GetHashCode();
        }

        [DataMember]
        [XmlAttribute]
        public string Url { get; set; }

        [DataMember]
        [XmlAttribute]
        public ItemIncludeType Type { get; set; }
    }
}
