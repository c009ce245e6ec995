using System;
using System.Runtime.Serialization;

namespace EvneNo.Console.Endpoints {
  /// <summary>
  /// Flags determining which filters should be saved when positining to a result.
  /// </summary>
  [GenerateTypeScript("EndpointsClassesAuto", "Endpoints", null, false)]
  [DataContract(Namespace = "http://www.evneno.com")]
  [Flags]
  public enum GlobalFilterSaveModes {
    /// <summary>
    /// Flags; both filters may be saved at once.
    /// </summary>
    [EnumMember]
    None = 0,

    [EnumMember]
    SearchesFilter = 0x1,

    [EnumMember]
    DateFilter = 0x2
  }
}
