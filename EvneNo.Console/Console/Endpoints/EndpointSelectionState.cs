/*
 * Serializable data contract that pairs a panel's Guid with a list of integer paths, each path
 * itself a list of ints; the constructor keeps the given list reference as it is.
 */
namespace EvneNo.Console.Endpoints
{
  using System;
  using System.Collections.Generic;
  using System.Runtime.Serialization;

  [DataContract(Namespace = Constants.ClientWebNamespace)]
  public class EndpointSelectionState
  {
    public EndpointSelectionState(Guid panelId, List<List<int>> paths)
    {
      PanelId = panelId;
      Paths = paths;      
    }

    [DataMember]
    public Guid PanelId { get; set; }

    [DataMember]
    public List<List<int>> Paths { get; set; }
  }
}
