namespace EvneNo.Console.Policies
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Serialization;
    using System.Xml;
    using System.Xml.Serialization;

    using EvneNo.Utilities;

    /// <summary>
    /// Equality covers the base fields and every field of this class, including ContextId, which is
    /// never serialized.
    /// </summary>
    [DataContract(Namespace = XmlUtility.XmlNamespace)]
    public class RemoteComputerItem : PolicyItemWithCredentials, IEquatable<RemoteComputerItem>
    {
        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns>
        /// true if the specified object  is equal to the current object; otherwise, false.
        /// </returns>
        public override bool Equals(object obj)
        {
            // Any other type becomes null here, so the typed overload decides.
            return this.Equals(obj as RemoteComputerItem);
        }

        /// <summary>
        /// No DataMember and skipped in XML, so ContextId is lost on both save paths. A reloaded
        /// copy has null and compares unequal to one that had a value.
        /// </summary>
        [XmlIgnore]
        public int? ContextId { get; set; }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "CA limitation")]
        public bool Equals(RemoteComputerItem other)
        {
            // The base comparison receives other before any of its members is read here.
            if (!base.Equals(other))
            {
                return false;
            }

            // Culture-sensitive, case-sensitive compare; two null addresses count as equal.
            return string.Compare(this.Address, other.Address) == 0
                && this.Type == other.Type
                && this.Mode == other.Mode
                && this.SortOrder == other.SortOrder
                && this.ContextId == other.ContextId;
        }

        /// <summary>
        /// Serves as a hash function for a particular type. 
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object"/>.
        /// </returns>
        /// <filterpriority>2</filterpriority>
        public override int GetHashCode()
        {
            // Every field Equals compares is hashed, so equal items hash alike. A null Type or
            // Mode hashes to 0.
            return base.GetHashCode()
                ^ this.Type.GetHashCode()
                ^ this.Mode.GetHashCode()
                ^ TypeHelper.CalculateHashCode(this.Address)
                ^ this.SortOrder.GetHashCode()
                ^ TypeHelper.CalculateHashCode(this.ContextId);
        }

        [DataMember]
        [XmlIgnore]
        public RemoteComputerType? Type { get; set; }

        [XmlAttribute("Type")]
        public string XmlType
        {
            // Null gives a null attribute value, which XmlSerializer leaves out.
            get { return this.Type == null ? null : this.Type.ToString(); }
            set
            {
                // A blank or whitespace attribute clears the value instead of being parsed.
                this.Type = string.IsNullOrWhiteSpace(value) ? null : EnumUtility.TryParse<RemoteComputerType>(value);
            }
        }

        [DataMember]
        [XmlIgnore]
        public RemoteComputerMode? Mode { get; set; }

        [XmlAttribute("Mode")]
        public string XmlMode
        {
            get { return this.Mode == null ? null : this.Mode.ToString(); }
            set
            {
                this.Mode = string.IsNullOrWhiteSpace(value) ? null : EnumUtility.TryParse<RemoteComputerMode>(value);
            }
        }

        [DataMember]
        [XmlAttribute]
        public string Address { get; set; }

        [DataMember]
        [XmlAttribute]
        public int SortOrder { get; set; }
    }
}
