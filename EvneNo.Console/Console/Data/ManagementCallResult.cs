namespace EvneNo.Console.Data {
  /// <summary>
  /// Result of a call to the management service method.
  /// </summary>
  public enum ManagementCallResult {
    /// <summary>
    /// Command wasn't executed.
    /// </summary>
    NotExecuted = 1,

    /// <summary>
    /// Command executed successfully.
    /// </summary>
    Success = 0,

    /// <summary>
    /// No endpoint to execute the command on.
    /// </summary>
    EndpointNotFound = 2,

    /// <summary>
    /// Management service method call was canceled in the process.
    /// </summary>
    RemoteSearchCanceled = 3
  }
}
