/*
 * Serialisable result for one group: the group's values as passed in, and a map from summary name
 * to value that starts empty and is filled by callers.
 */
namespace EvneNo.Console.Endpoints
{
  using System.Collections.Generic;
  using System.Runtime.Serialization;

  [DataContract(Namespace = "http://www.evneno.com")]
  public class SummaryValues
  {
    public SummaryValues(List<object> groupsValues)
    {
      GroupsValues = groupsValues;
      Summaries = new Dictionary<string, object>();
    }

    [DataMember]
    public List<object> GroupsValues { get; set; }

    [DataMember]
    public Dictionary<string, object> Summaries { get; set; }
  }
}
