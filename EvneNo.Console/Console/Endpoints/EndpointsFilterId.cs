/*
 * Ids of endpoint list filters; values are implicit, from Endpoints = 0 to SearchInProgress = 11.
 */
namespace EvneNo.Console.Endpoints {
  public enum EndpointsFilterId {
    Endpoints,
    EndpointName,
    LastPoll,
    Tags,
    Platform,
    PlatformType,
    ClientVersion,
    MacAddress,
    IPAddress,
    Email,
    State,
    SearchInProgress
  }
}
