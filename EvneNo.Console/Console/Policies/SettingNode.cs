/*
 * Builds a tree of setting categories and settings that can be serialized as data contracts.
 * SettingCategoryNode holds child nodes, and SettingNode wraps a DefinitionSetting together with
 * its current value joined into a single string. The KnownType attributes let the serializer
 * handle both derived types inside the base-typed Nodes list. Parent and IsFilterMatch are not
 * data members, so they are lost in a round trip; Parent is set only by AddNode. FindSetting walks
 * a name path down through categories to a setting, and UpdateHasSetting must be run bottom-up.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using EvneNo.ClientSettings.Core;

namespace EvneNo.Console.Policies
{
  [KnownType(typeof(SettingCategoryNode))]
  [KnownType(typeof(SettingNode))]
  [DataContract(Namespace = "http://www.vendor.example")]
  public class SettingBaseNode
  {
    public SettingBaseNode()
    { }

    /// <summary>
    /// A name is required here, while the parameterless constructor used by the serializer leaves
    /// Name null.
    /// </summary>
    public SettingBaseNode(string name)
    {
      if (string.IsNullOrEmpty(name))
      {
        throw new ArgumentException("Name is null or empty.", "name");
      }

      Name = name;
    }

    [DataMember]
    public string Name { get; set; }

    public SettingCategoryNode Parent { get; set; }

    public bool IsFilterMatch { get; set; }
  }

  [DataContract(Namespace = "http://www.vendor.example")]
  public class SettingCategoryNode : SettingBaseNode
  {
    [DataMember(EmitDefaultValue = false)]
    public bool HasSettings { get; set; }

    public void AddNode(SettingBaseNode node)
    {
      if (node == null)
      {
        throw new ArgumentNullException("node");
      }

      // Adding straight to Nodes instead of calling this method leaves the child's Parent unset.
      Nodes.Add(node);
      node.Parent = this;
    }

    [DataMember]
    public List<SettingBaseNode> Nodes { get; set; }

    public SettingCategoryNode()
    {
      Nodes = new List<SettingBaseNode>();
    }

    public SettingCategoryNode(string name)
      : base(name)
    {
      Nodes = new List<SettingBaseNode>();
    }

    /// <summary>
    /// Does not recurse: it reads child categories' stored HasSettings, so call it on the deepest
    /// categories first. It stops at the first child with a value, gives false for empty Nodes, and
    /// throws for a child that is neither a category nor a setting.
    /// </summary>
    public void UpdateHasSetting()
    {
      bool hasSettings = false;
      foreach (var node in Nodes)
      {
        var cat = node as SettingCategoryNode;
        if (cat == null)
        {
          var setting = node as SettingNode;
          if (setting == null)
          {
            throw new ApplicationException();
          }

          if (setting.HasValue)
          {
            hasSettings = true;
            break;
          }
        }
        else if (cat.HasSettings)
        {
          hasSettings = true;
          break;
        }
      }

      HasSettings = hasSettings;
    }
  }

  [DataContract(Namespace = "http://www.vendor.example")]
  public class SettingNode : SettingBaseNode
  {
    [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Multi")]
    public const char MultiValueSeparator = ',';

    public const int BitFalseValue = 0;
    public const int BitTrueValue = 1;

    public static class SettingsPaths
    {
      /// <summary>
      /// Fixed three-level paths of two settings, in the form FindSetting expects.
      /// </summary>
      public static readonly ReadOnlyCollection<string> AllowOverrideSetting = new List<string>
      { "Initialization", "Configuration", "AllowConfigurationFileToOverrideSystemSetting" }.AsReadOnly();

      public static readonly ReadOnlyCollection<string> AlwaysUseFirstRunSetting = new List<string>
      { "Initialization", "Configuration", "AlwaysUseFirstRun" }.AsReadOnly();
    }

    /// <summary>
    /// Every path entry except the last must name a category and the last names a setting; for
    /// Initialization, Configuration, AlwaysUseFirstRun it descends two categories and then looks
    /// up the setting. A null collection or any missing category gives null, and a null or empty
    /// name throws.
    /// </summary>
    public static SettingNode FindSetting(List<SettingBaseNode> collection, IList<string> path)
    {
      if (collection == null)
      {
        return null;
      }

      var tmpNodes = collection;

      string name = null;
      // The lambdas passed to FirstOrDefault run at once, so they see the name set just before
      // them.
      Action<int> prepareNode = i =>
      {
        name = path[i];
        if (string.IsNullOrEmpty(name))
        {
          throw new ApplicationException("Name cannot be null or empty.");
        }
      };

      for (int i = 0; i < path.Count - 1; i++)
      {
        prepareNode(i);

        // Names are compared case-sensitively, and with duplicate names the first match wins.
        var cat = tmpNodes.OfType<SettingCategoryNode>().FirstOrDefault(c => c.Name == name);
        if (cat == null)
        {
          return null;
        }

        tmpNodes = cat.Nodes;
      }

      prepareNode(path.Count - 1);

      return tmpNodes.OfType<SettingNode>().FirstOrDefault(s => s.Name == name);
    }

    public static int GetBitValueFromBool(bool value)
    {
      return (value ? BitTrueValue : BitFalseValue);
    }

    [DataMember]
    public DefinitionSetting Setting { get; set; }

    [DataMember(EmitDefaultValue = false)]
    public string Value { get; set; }

    /// <summary>
    /// Only null means no value; an empty string still counts as a value.
    /// </summary>
    public bool HasValue
    {
      get { return Value != null; }
    }

    public SettingNode()
    { }

    /// <summary>
    /// The base constructor runs first, so a null setting throws ArgumentException for the name
    /// before the null check below is reached.
    /// </summary>
    public SettingNode(DefinitionSetting setting, IEnumerable<PolicySetting> categorySettings)
      : base(setting?.Name)
    {
      if (setting == null)
      {
        throw new ArgumentNullException("setting");
      }

      Setting = setting;

      // Value stays null, and HasValue false, when no policy setting matches or it has no values.
      var policySetting = categorySettings?.OneOrDefault(cs => cs.Name == setting.Name);
      if (policySetting?.Values.Count > 0)
      {
        // Multi-value free text without options is joined with newlines; every other kind uses
        // commas, so values a and b become "a,b".
        if (setting.SettingType == SettingType.Text && setting.AllowMultipleValues && setting.Options.Count == 0)
        {
          Value = policySetting.Values.Join(Environment.NewLine);
        }
        else
        {
          Value = policySetting.Values.Join(MultiValueSeparator.ToString());
        }
      }
    }
  }
}
