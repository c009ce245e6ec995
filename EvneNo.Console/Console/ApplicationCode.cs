namespace EvneNo.Console {
  /// <summary>
  /// Codes to distinguish different applications running.
  /// </summary>
  public enum ApplicationCode {
    /// <summary>
    /// Console application.
    /// </summary>
    Console = 0,

    /// <summary>
    /// A platform dependent instance of a <b>ServiceBase</b> class.
    /// </summary>
    Services = 1,

    /// <summary>
    /// An SDS service.
    /// </summary>
    ServerService = 2,

    /// <summary>
    /// CAT (Classification Analytics and Tagging).
    /// </summary>
    [EnumDisplay("CAT", true)]
    Cat = 3
  }
}
