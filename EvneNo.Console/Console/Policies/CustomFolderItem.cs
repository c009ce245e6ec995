/*
 * Defines a custom folder entry in a policy list, identified by its path together with its include
 * type, with value equality over those two properties.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace EvneNo.Console.Policies
{
    [DataContract(Namespace = "http://www.evneno.com")]
    public class CustomFolderItem : PolicyBaseListItem, IEquatable<CustomFolderItem>
    {
        #region Overrides of Object

        public override bool Equals(object obj) {
            return Equals(obj as CustomFolderItem);
        }

        #endregion

        public override int GetHashCode() {
            // Both properties that Equals compares feed the hash, combined by XOR.
            return Type.GetHashCode() ^ this.CalculateHashCode(Path);
        }

        #region Implementation of IEquatable<CustomFolderItem>

        public bool Equals(CustomFolderItem other) {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Paths compare ordinally and case-sensitively, so two spellings of one folder that
            // differ only in case are treated as different items.
            return this.Path == other.Path
                && this.Type == other.Type;
        }

        #endregion

        [DataMember]
        [XmlAttribute]
        public String Path { get; set; }
        [DataMember]
        [XmlAttribute]
        public ItemIncludeType Type { get; set; }
    }
}
