/*
 * Holds the grouping columns, the fields to summarise and the per-group results. Summaries count
 * as active only when both column lists are non-empty. Values stays null until the first AddGroup.
 */
namespace EvneNo.Console.Endpoints
{
  using System.Collections.Generic;


  public class SummaryState
  {
    public List<string> GroupBy { get; set; }
    public List<string> SummaryFields { get; set; }

    public List<SummaryValues> Values { get; private set; }

    /// <summary>
    /// Only SummaryFields is given an empty list; GroupBy starts as null until assigned.
    /// </summary>
    public SummaryState()
    {
      SummaryFields = new List<string>();
    }

    public bool IsActive
    {
      get
      {
        return !GroupBy.IsEmpty() && !SummaryFields.IsEmpty();
      }
    }

    /// <summary>
    /// Each call appends a new group without looking for an existing one with the same values.
    /// </summary>
    public SummaryValues AddGroup(List<object> groupsValues)
    {
      if (Values == null)
      {
        Values = new List<SummaryValues>();
      }

      var values = new SummaryValues(groupsValues);
      Values.Add(values);

      return values;
    }

    public bool HasSummaries
    {
      get
      {
        return !Values.IsEmpty();
      }
    }
  }
}
