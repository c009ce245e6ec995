using System;

namespace EvneNo.Console.CustomTypes {
  /// <summary>
  /// Flags; All combines Policy and Reference.
  /// </summary>
  [Flags]
  public enum CustomTypesRelationTypes {
    None = 0x0,
    Policy = 0x1,
    Reference = 0x2,

    /// <summary>
    /// Get all types related to custom types: Policy and Reference.
    /// </summary>
    All = Policy | Reference
  }
}
