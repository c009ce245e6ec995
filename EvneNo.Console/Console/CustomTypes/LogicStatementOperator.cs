/*
 * Comparison and proximity operators for building logic statements, serialized as data-contract
 * enum members; several carry display names.
 */
using System.Runtime.Serialization;

namespace EvneNo.Console.CustomTypes {
  /// <summary>
  /// Operators available when building an instance of <see cref="LogicStatement"/>.
  /// </summary>
  [DataContract(Namespace = "http://www.evneno.com")]
  public enum LogicStatementOperator {
    /// <summary>
    /// Values are implicit and follow declaration order, from Near = 0 to Allow = 11, so inserting
    /// a member shifts the number of every later one.
    /// </summary>
    [EnumMember]
    Near,
    [EnumMember]
    [EnumDisplay("Near with Distance", true)]
    NearWithDistance,
    [EnumMember]
    Far,
    [EnumMember]
    [EnumDisplay("Far with Distance", true)]
    FarWithDistance,
    [EnumMember]
    Equals,
    [EnumMember]
    DoesNotEqual,
    [EnumMember]
    [EnumDisplay("Less Than", true)]
    Less,
    [EnumMember]
    [EnumDisplay("Less Than or Equals", true)]
    LessOrEqual,
    [EnumMember]
    [EnumDisplay("Greater Than", true)]
    Greater,
    [EnumMember]
    [EnumDisplay("Greater Than or Equals", true)]
    GreaterOrEqual,
    [EnumMember]
    Require,
    [EnumMember]
    Allow
  }
}
