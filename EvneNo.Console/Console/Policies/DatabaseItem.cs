/*
 * Defines a database entry in a policy list whose equality rests only on its connection string,
 * serialized as a data member and XML attribute.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace EvneNo.Console.Policies
{
    [DataContract(Namespace = "http://www.evneno.com")]
    public class DatabaseItem : PolicyBaseListItem, IEquatable<DatabaseItem>
    {
        #region Overrides of Object

        public override bool Equals(object obj) {
            return Equals(obj as DatabaseItem);
        }

        #endregion

        public override int GetHashCode() {
            return this.CalculateHashCode(Connection);
        }

        #region Implementation of IEquatable<DatabaseItem>

        public bool Equals(DatabaseItem other) {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // String == compares the exact text, so connection strings that differ only in
            // whitespace or key order count as different items.
            return this.Connection == other.Connection;

        }

        #endregion

        [DataMember]
        [XmlAttribute]
        public String Connection { get; set; }
    }
}
