/*
 * Links a security element id with an association type and an optional name, as a serializable
 * data contract. The copy constructor and Clone each copy all three members.
 */
using System;
using System.Runtime.Serialization;

namespace EvneNo.Console.Security
{
    [DataContract(Namespace = Core.Configuration.Namespace)]
    public class SecurityAssociation : ICloneable<SecurityAssociation>
    {
        public SecurityAssociation()
        {
        }

        public SecurityAssociation(Guid elementId, SecurityAssociationType type, string name = null)
        {
            ElementId = elementId;
            Type = type;
            Name = name;
        }

        public SecurityAssociation(SecurityAssociation association)
        {
            if (association == null)
                throw new ArgumentNullException("association");

            ElementId = association.ElementId;
            Type = association.Type;
            Name = association.Name;
        }

        [DataMember]
        public Guid ElementId { get; set; }

        [DataMember]
        public SecurityAssociationType Type { get; set; }

        /// <summary>
        /// EmitDefaultValue false leaves Name out of the serialized output when it is null.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string Name { get; set; }

        public SecurityAssociation Clone()
        {
            return new SecurityAssociation
                   {
                       ElementId = ElementId,
                       Type = Type,
                       Name = Name
                   };
        }
    }
}
