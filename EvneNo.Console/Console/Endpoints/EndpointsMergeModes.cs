using System;
using System.Diagnostics.CodeAnalysis;

namespace EvneNo.Console.Endpoints {
  /// <summary>
  /// Endpoint merge modes selection.
  /// </summary>
  [GenerateTypeScript("ApplicationSettingsEnumsAuto", @"Admin\ApplicationSettings", null, false)]
  [Flags]
  public enum EndpointsMergeModes {
    /// <summary>
    /// Don't merge any endpoints.
    /// </summary>
    [EnumDisplay(false)]
    None = 0,

    /// <summary>
    /// Merge endpoints based on hostnames.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1702:CompoundWordsShouldBeCasedCorrectly", MessageId = "Hostname", Justification = "This is a valid word.")]
    Hostname = 0x1,

    /// <summary>
    /// Merge endpoints based IP addresses.
    /// </summary>
    IPAddress = 0x2,

    /// <summary>
    /// Merge endpoints based mac addresses.
    /// </summary>
    MacAddress = 0x4,

    /// <summary>
    /// Hidden from display, as None is, so only the single modes show as choices.
    /// </summary>
    [EnumDisplay(false)]
    All = Hostname | IPAddress | MacAddress
  }
}
