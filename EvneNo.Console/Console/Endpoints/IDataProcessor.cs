/*
 * Contract for handling data rows one at a time, with a separate Initialize step.
 */
using EvneNo.Console.Data;

namespace EvneNo.Console.Endpoints {
  public interface IDataProcessor {
    void Initialize();

    void Process(RowNamedValues row);
  }
}
