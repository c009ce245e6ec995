using System;
using System.Collections.Generic;
using System.Linq;
using EvneNo.Unity;

namespace EvneNo.Config
{
    /// <summary>
    /// A group of settings: each public property holding a setting value is one setting, named
    /// "Section.Property", where the section name is the class name less "Configuration" or
    /// "Settings" (GeneralConfiguration is "General"). A section that subscribes to changes
    /// reloads its values when the repository reports changed settings.
    /// </summary>
    public abstract class SettingsSection : ISettingValueParent
    {
        readonly ISectionsAggregate aggregate;
        readonly bool subscribeChanges;
        List<ISettingValueStore> values;

        protected SettingsSection(ISectionsAggregate aggregate, bool subscribeChanges = true)
        {
            this.aggregate = aggregate;
            this.subscribeChanges = subscribeChanges;
            var name = GetType().Name;
            foreach (var suffix in new[] { "Configuration", "Settings" })
            {
                if (name.Length > suffix.Length && name.EndsWith(suffix, StringComparison.Ordinal))
                {
                    name = name.Substring(0, name.Length - suffix.Length);
                    break;
                }
            }
            Name = name;
            aggregate?.Sections.Add(this);
        }

        public string Name { get; }

        public Guid? UserId => aggregate?.UserId;

        internal IEnumerable<ISettingValue> Values => values;

        SettingsRepository Repository => aggregate?.Repository ?? throw new InvalidOperationException("No settings repository is set.");

        /// <summary>Names the settings, loads their stored values and subscribes to changes.</summary>
        internal void Initialize()
        {
            values = GetType().GetProperties()
                .Where(p => typeof(ISettingValueStore).IsAssignableFrom(p.PropertyType) && p.GetIndexParameters().Length == 0)
                .Select(p => new { Property = p, Value = (ISettingValueStore)p.GetValue(this) })
                .Where(p => p.Value != null)
                .Select(p =>
                {
                    p.Value.Attach(this, Name + "." + p.Property.Name);
                    return p.Value;
                }).ToList();
            var repository = aggregate?.Repository;
            if (repository != null)
            {
                repository.LoadSection(this);
                if (subscribeChanges)
                {
                    repository.Changed += (sender, e) => repository.Load(values.Where(v => !v.IsModified).Cast<ISettingValue>().ToList());
                }
            }
        }

        /// <summary>Stores the changed settings of this section.</summary>
        public void Save() => Repository.Save(values.Where(v => v.IsModified).Cast<ISettingValue>().ToList());

        /// <summary>Names a setting known only at run time and reads it; false when none is stored.</summary>
        internal bool Load(ISettingValue value, string name)
        {
            var store = (ISettingValueStore)value;
            store.Attach(this, Name + "." + name);
            aggregate?.Repository?.Load(new List<ISettingValue> { value });
            return store.IsStored;
        }

        /// <summary>Adds a setting known only at run time, to be stored with the others.</summary>
        internal void Add(ISettingValue value)
        {
            lock (values)
            {
                values.Add((ISettingValueStore)value);
            }
        }

        internal void Save(ISettingValue value) => Repository.Save(new List<ISettingValue> { value });
    }

    /// <summary>
    /// The sections of one owner. Without a repository of its own it uses the SettingsRepository
    /// registered in the Unity container; with none there, the settings keep their defaults.
    /// </summary>
    public class SectionsAggregate : ISectionsAggregate
    {
        public SectionsAggregate(Guid? userId, SettingsRepository repository)
        {
            UserId = userId;
            Repository = repository ?? UnityContainerProvider.Instance.TryResolve<SettingsRepository>();
        }

        public Guid? UserId { get; }

        public SettingsRepository Repository { get; }

        public IList<SettingsSection> Sections { get; } = new List<SettingsSection>();

        /// <summary>Called once every section is created: names and loads the settings.</summary>
        protected void Initialize()
        {
            foreach (var section in Sections)
            {
                section.Initialize();
            }
        }

        /// <summary>Stores the changed settings of all sections at once.</summary>
        public void Save()
        {
            if (Repository == null)
            {
                throw new InvalidOperationException("No settings repository is set.");
            }
            Repository.Save(Sections.SelectMany(s => s.Values).Where(v => ((ISettingValueStore)v).IsModified).ToList());
        }
    }
}
