/*
 * Carries one setting's changed value as a serializable data contract, filled from a
 * DefinitionSetting or by the serializer through the parameterless constructor. Path holds only
 * the parent categories of the setting, and GetFullPath appends Name to rebuild the whole path.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using EvneNo.ClientSettings.Core;

namespace EvneNo.Console.Policies
{
  [DataContract(Namespace = "http://www.vendor.example")]
  public class SaveSettingData
  {
    public SaveSettingData()
    { }

    public SaveSettingData(DefinitionSetting setting)
    {
      if (setting == null)
      {
        throw new ArgumentNullException("setting");
      }

      Name = setting.Name;
      IsMulti = setting.AllowMultipleValues;
      HasOptions = setting.HasOptions;
      Type = setting.SettingType;
      Platforms = setting.Platforms;

      // The last path element is dropped, so a source path of A, B, C stores A, B; a path of one
      // element leaves Path null.
      if (!setting.Path.IsEmpty())
      {
        int pathCount = setting.Path.Length - 1;
        if (pathCount > 0)
        {
          Path = setting.Path.Take(pathCount).ToList();
        }
      }
    }

    [DataMember]
    public List<string> Path { get; set; }

    /// <summary>
    /// With Path null the result is just the name; with Path A, B and Name C it is A, B, C.
    /// </summary>
    public List<string> GetFullPath()
    {
      var fullPath = new List<string>();

      if (Path != null)
      {
        fullPath.AddRange(Path);
      }

      fullPath.Add(Name);

      return fullPath;
    }

    [DataMember]
    public string Name { get; set; }

    [DataMember]
    public string Value { get; set; }

    [DataMember]
    public bool IsReset { get; set; }

    [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Multi")]
    [DataMember]
    public bool IsMulti { get; set; }

    [DataMember]
    public SettingType Type { get; set; }

    [DataMember]
    public bool HasOptions { get; set; }

    [DataMember]
    public List<SettingPlatform> Platforms { get; set; }
  }
}
