using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using EvneNo.Serialization;

namespace EvneNo.ClientSettings.Core
{
    /// <summary>A platform a setting applies to.</summary>
    [DataContract(Namespace = DataContracts.Namespace)]
    public class SettingPlatform
    {
        [XmlAttribute]
        [DataMember]
        public Platform Type { get; set; }
    }

    /// <summary>What a setting's definition and a policy's setting share.</summary>
    public abstract class BaseSetting
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public SettingType SettingType { get; set; }

        [XmlAttribute]
        public bool AllowMultipleValues { get; set; }

        /// <summary>The platforms the setting applies to; empty for all.</summary>
        [XmlElement("Platform")]
        public List<SettingPlatform> Platforms { get; set; } = new List<SettingPlatform>();
    }

    /// <summary>A setting that a policy sets: its values.</summary>
    public class PolicySetting : BaseSetting
    {
        [XmlElement("Value")]
        public List<string> Values { get; } = new List<string>();

        [XmlIgnore]
        internal Category<PolicySetting> Category { get; set; }

        /// <summary>Takes the setting out of its category.</summary>
        public void Remove() => Category?.Settings.Remove(this);
    }

    /// <summary>A setting as the definitions file describes it: where it stands and its options.</summary>
    public class DefinitionSetting : BaseSetting
    {
        /// <summary>The categories above the setting and its own name.</summary>
        [XmlElement("Path")]
        public string[] Path { get; set; }

        [XmlElement("Option")]
        public List<string> Options { get; set; } = new List<string>();

        public bool HasOptions => Options.Count > 0;
    }

    /// <summary>The settings of a category, found by name.</summary>
    public class SettingCollection<T> : List<T> where T : BaseSetting
    {
        public T Find(string name) => this.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>A named group of settings and of further categories.</summary>
    public class Category<T> where T : BaseSetting, new()
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlElement("Category")]
        public CategoryCollection<T> Categories { get; } = new CategoryCollection<T>();

        [XmlElement("Setting")]
        public SettingCollection<T> Settings { get; } = new SettingCollection<T>();

        public T CreateSetting(string name)
        {
            var setting = new T { Name = name };
            Settings.Add(setting);
            Attach();
            return setting;
        }

        /// <summary>Links each policy setting below to its category, so that it can remove itself.</summary>
        internal void Attach()
        {
            foreach (var setting in Settings.OfType<PolicySetting>())
                setting.Category = this as Category<PolicySetting>;
            foreach (var category in Categories)
                category.Attach();
        }
    }

    /// <summary>Categories found by their path of names.</summary>
    public class CategoryCollection<T> : List<Category<T>> where T : BaseSetting, new()
    {
        public Category<T> Find(IEnumerable<string> path)
        {
            Category<T> category = null;
            var categories = this;
            foreach (var name in path ?? Enumerable.Empty<string>())
            {
                category = categories.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
                if (category == null)
                    return null;
                categories = category.Categories;
            }
            return category;
        }

        /// <summary>The category of the path, created with those above it where missing.</summary>
        public Category<T> EnsureCategory(IEnumerable<string> path)
        {
            Category<T> category = null;
            var categories = this;
            foreach (var name in path ?? throw new ArgumentNullException(nameof(path)))
            {
                category = categories.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
                if (category == null)
                    categories.Add(category = new Category<T> { Name = name });
                categories = category.Categories;
            }
            return category ?? throw new ArgumentException("The path is empty.", nameof(path));
        }
    }

    /// <summary>The settings a client knows, read from the definitions file.</summary>
    public class Definitions
    {
        [XmlAttribute]
        public int Version { get; set; }

        [XmlElement("Setting")]
        public List<DefinitionSetting> Settings { get; } = new List<DefinitionSetting>();

        public static Definitions FromFile(string path) => Serializer.Deserialize<Definitions>(File.ReadAllText(path));
    }
}
