using System.Runtime.Serialization;

namespace EvneNo.Console.CustomTypes {
  /// <summary>
  /// Grouping operator used to connect multiple <see cref="LogicStatement"/> instances.
  /// </summary>
  [DataContract(Namespace = "http://www.evneno.com")]
  public enum LogicStatementGroupOperator {
    /// <summary>
    /// Not negates a group, unlike And and Or, which join statements.
    /// </summary>
    [EnumMember]
    And,
    [EnumMember]
    Or,
    [EnumMember]
    Not
  }
}
