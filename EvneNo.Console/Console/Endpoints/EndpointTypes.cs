using System;

namespace EvneNo.Console.Endpoints {
  /// <summary>
  /// Endpoint type definition flags<para>Values: All, Database, WebSite, Exchange, Remote, SharePointSite</para>.
  /// </summary>
  [GenerateTypeScript("EndpointsClassesAuto", "Endpoints", null, false)]
  [Flags]
  public enum EndpointTypes {
    /// <summary>
    /// Flags; All leaves out Remote, so Remote must be asked for on its own.
    /// </summary>
    None = 0x0,
    Database = 0x1,

    [EnumDisplay("Website", true)]
    WebSite = 0x2,
    Exchange = 0x4,
    Remote = 0x8,

    [EnumDisplay("SharePoint Site", true)]
    SharePointSite = 0x10,
    CloudStorage = 0x20,
    /// <summary>
    /// Excludes Remote.
    /// </summary>
    All = Database | WebSite | Exchange | SharePointSite | CloudStorage
  }
}

namespace EvneNo.Console.Endpoints {
  /// <summary>Endpoint kinds by the <see cref="EndpointTypes"/> bits of an endpoint's Type.</summary>
  [Flags]
  public enum EndpointType {
    /// <summary>Endpoints that are no machine of their own: databases, web sites, Exchange, SharePoint sites, cloud storage.</summary>
    Virtual = EndpointTypes.All
  }
}
