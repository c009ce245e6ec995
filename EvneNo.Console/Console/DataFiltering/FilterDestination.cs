namespace EvneNo.Console.DataFiltering {
  /// <summary>
  /// Filter configuration determining its visibility across the whole system.
  /// </summary>
  public enum FilterDestination {
    /// <summary>
    /// Default filter that's visible across whole application.
    /// </summary>
    All = 0,

    /// <summary>
    /// Filter visible only in description of data currently on screen.
    /// </summary>
    Data = 1,

    /// <summary>
    /// Filter visible only in purging definition.
    /// </summary>
    Purging = 2
  }
}
