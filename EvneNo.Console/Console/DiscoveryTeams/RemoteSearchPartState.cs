/*
 * States of one part of a remote search, serialized as data-contract members.
 */
using System.Runtime.Serialization;

namespace EvneNo.Console.DiscoveryTeams {
  [DataContract(Namespace = "http://www.evneno.com")]
  public enum RemoteSearchPartState {
    /// <summary>
    /// The zero value is displayed as In Progress.
    /// </summary>
    [EnumMember]
    [EnumDisplay("In Progress", true)]
    None = 0,
    [EnumMember]
    Failed = 1,
    [EnumMember]
    [EnumDisplay("Task Executed", true)]
    Success = 2,
    [EnumMember]
    Done = 3
  }
}
