using System.Runtime.Serialization;

namespace EvneNo.Console.Endpoints {
  /// <summary>
  /// Type of a related endpoint source.
  /// </summary>
  [GenerateTypeScript("EndpointsClassesAuto", "Endpoints", null, false)]
  [DataContract(Namespace = "http://www.evneno.com")]
  public enum DataAssociationType {
    /// <summary>
    /// Values are sent across the service contract, so they must stay fixed.
    /// </summary>
    [EnumMember]
    Endpoint = 0,

    [EnumMember]
    Tag = 1,
  }
}
