/*
 * Processes rows only if they carry this processor's column. The first row seen after Initialize
 * decides this once: later rows either all go to ProcessInternal or are all dropped, with no
 * further check.
 */
namespace EvneNo.Console.Endpoints
{
  using System;
  using System.Runtime.Serialization;
  using EvneNo.Console.Data;

  [DataContract(Namespace = "http://www.evneno.com")]
  public abstract class DataProcessor : IDataProcessor
  {
    protected enum Mode
    {
      Unknown,
      Process,
      Skip,
    }

    protected Mode mode;

    protected abstract string ProcessedColumn { get; }

    public virtual void Initialize()
    {
      // Resetting to Unknown makes the next row processed decide again whether the column is
      // present.
      mode = Mode.Unknown;
    }

    public void Process(RowNamedValues row)
    {
      if (row == null)
      {
        throw new ArgumentNullException(nameof(row));
      }

      switch (mode)
      {
        // Only the first row's keys are examined. Later rows are not checked for the column, even
        // if it is missing from them.
        case Mode.Unknown:
          if (row.ContainsKey(ProcessedColumn))
          {
            mode = Mode.Process;
          }
          else
          {
            mode = Mode.Skip;
            return;
          }
          break;
        case Mode.Skip:
          return; // no need to process this data target - this data is useless for this processor
      }

      ProcessInternal(row);
    }

    protected abstract void ProcessInternal(RowNamedValues row);
  }
}
