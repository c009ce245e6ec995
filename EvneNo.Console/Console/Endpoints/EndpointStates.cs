/*
 * Bit flags for an endpoint's state that may be combined, for example RecalculatePolicies |
 * HasPolicies = 3. The zero value None is displayed as Up to Date.
 */
using System;
using System.Runtime.Serialization;

namespace EvneNo.Console.Endpoints {
  [GenerateTypeScript("EndpointsClassesAuto", "Endpoints", null, false)]
  [Flags]
  [DataContract(Namespace = "http://www.evneno.com/Services/Management")]
  public enum EndpointStates {
    [EnumDisplay("Up to Date", true)]
    None = 0x0,
    [EnumMember]
    [EnumDisplay("Processing", true)]
    RecalculatePolicies = 0x1,
    [EnumMember]
    [EnumDisplay("Pending Update", true)]
    HasPolicies = 0x2,
    [EnumMember]
    [EnumDisplay("Pending Confirmation", true)]
    ConfirmPending = 0x4,
    [EnumMember]
    Failure = 0x8,
    [EnumMember]
    Removed = 0x10
  }
}
