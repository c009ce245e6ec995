using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using EvneNo.Serialization;

namespace EvneNo.ClientSettings.Core
{
    /// <summary>A group of categories of settings in a policy.</summary>
    public class PolicyContainer
    {
        [XmlAttribute]
        public ContainerTypes ContainerType { get; set; }

        [XmlElement("Category")]
        public CategoryCollection<PolicySetting> Categories { get; } = new CategoryCollection<PolicySetting>();
    }

    /// <summary>
    /// The client settings that a console sends to its endpoints, stored as XML. Id and Description are kept
    /// in their own columns and are not part of the XML.
    /// </summary>
    public class Policy
    {
        /// <summary>Priorities kept for policies outside the order the user sets.</summary>
        public enum SpecialPriorityLevels
        {
            Tasks = -2,
        }

        [XmlIgnore]
        public Guid Id { get; set; }

        [XmlIgnore]
        public string Description { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public long Version { get; set; }

        [XmlAttribute]
        public int Priority { get; set; }

        [XmlElement("Container")]
        public List<PolicyContainer> Containers { get; } = new List<PolicyContainer>();

        public PolicyContainer FirstContainer => Containers.FirstOrDefault();

        public void AddContainer(PolicyContainer container) => Containers.Add(container);

        /// <summary>The category of the path in the first container that holds it.</summary>
        public Category<PolicySetting> FindCategory(IEnumerable<string> path) =>
            Containers.Select(c => c.Categories.Find(path)).FirstOrDefault(c => c != null);

        /// <summary>A policy with one empty container of settings.</summary>
        public static Policy CreateHelperPolicy(int priority, string name)
        {
            var policy = new Policy { Name = name, Priority = priority };
            policy.AddContainer(new PolicyContainer());
            return policy;
        }

        public string Serialize() => Serializer.Serialize(this);

        /// <summary>The policy of the XML; null when the text is empty or not a policy.</summary>
        public static Policy FromXmlString(string xml)
        {
            Policy policy;
            try
            {
                policy = Serializer.Deserialize<Policy>(xml);
            }
            catch (InvalidOperationException)
            {
                return null;
            }
            policy?.Containers.ForEach(c => c.Categories.ForEach(category => category.Attach()));
            return policy;
        }
    }
}
