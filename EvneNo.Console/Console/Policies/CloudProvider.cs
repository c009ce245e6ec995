/*
 * Describes one cloud provider entry by its Guid and authentication type, both marked for
 * data-contract serialization and written as XML attributes.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using EvneNo.ClientSettings.Core;
using System.ComponentModel.DataAnnotations;

namespace EvneNo.Console.Policies
{
    public class CloudProvider
    {
        [DataMember, XmlAttribute]
        public Guid Id { get; set; }
        [DataMember, XmlAttribute]
        public CloudAuthenticationType Type { get; set; }
    }
}
