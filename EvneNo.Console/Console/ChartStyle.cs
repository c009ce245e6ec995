using System.Runtime.Serialization;

namespace EvneNo.Console {
  /// <summary>
  /// Chart visualization types
  /// </summary>
  [DataContract(Namespace = "http://www.evneno.com")]
  public enum ChartStyle {
    /// <summary>
    /// No chart style
    /// </summary>
    [EnumMember]
    None = 0,

    /// <summary>
    /// Use bars
    /// </summary>
    [EnumMember]
    Bar = 1,

    /// <summary>
    /// Use pie-chart
    /// </summary>
    [EnumMember]
    Pie = 2,

    /// <summary>
    /// Use line-chart
    /// </summary>
    [EnumMember]
    Line = 3,
  }
}
