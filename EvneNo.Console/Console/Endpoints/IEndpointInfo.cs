using EvneNo.ClientSettings.Core;
using System;

namespace EvneNo.Console.Endpoints {
  /// <summary>
  /// Information about a single endpoint.
  /// </summary>
  public interface IEndpointInfo {
    /// <summary>
    /// Last date an endpoint polled the server.
    /// </summary>
    DateTime? LastPoll { get; set; }

    /// <summary>
    /// Endpoint's platform type.
    /// </summary>
    Platform? Platform { get; set; }

    /// <summary>
    /// Endpoint registration status.
    /// </summary>
    bool IsRegistered { get; set; }

    /// <summary>
    /// State of an endpoint.
    /// </summary>
    EndpointStates State { get; set; }
  }
}
