using EvneNo.Console.Reports.Design;

namespace EvneNo.Console.Data {
  /// <summary>
  /// Access report row values using custom column's config.
  /// </summary>
  public interface IRowValues {
    /// <summary>
    /// Add column value.
    /// </summary>
    /// <param name="config">Column config</param>
    /// <param name="value">Column value</param>
    void Add(ColumnConfig config, object value);
  }
}
