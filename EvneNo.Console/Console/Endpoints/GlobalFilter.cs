/*
 * Global endpoint filter sent to and from the client. It covers the selected nodes, a date range,
 * and a list of endpoint and search id pairs. The helper properties decide whether any filter is
 * active and whether one or several distinct searches are selected. The Add methods then emit
 * matching conditions into either a FilterGroup or SqlConditions. SaveSettings writes the searches
 * and date parts to user settings, depending on the SaveMode flags.
 */
namespace EvneNo.Console.Endpoints
{
  using Config.Constants;
  using EvneNo.Data.SqlBuilder;
  using Reports.Filtering;
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Runtime.Serialization;

  [DataContract(Namespace = Constants.ClientWebNamespace)]
  [GenerateTypeScript(TypeScriptFiles.EndpointsClassesAuto, TypeScriptNamespace.Endpoints, null, true)]
  public class GlobalFilter
  {
    /// <summary>
    /// All three members start non-null, so a freshly built filter can be read without null checks.
    /// </summary>
    public GlobalFilter()
    {
      Nodes = new NodesState();
      Range = new DateRange();
      SearchFilterIds = new List<SearchFilterPair>();
    }

    /// <summary>
    /// Gets or sets a list of nodes.
    /// </summary>
    [DataMember]
    public NodesState Nodes { get; set; }

    [DataMember]
    public DateRange Range { get; set; }

    [DataMember]
    public List<SearchFilterPair> SearchFilterIds { get; set; }

    [DataMember]
    public GlobalFilterSaveModes SaveMode { get; set; }

    /// <summary>
    /// Searches count only when specific endpoints are selected. If all endpoints are selected, or
    /// Nodes is null, this is false even when pairs exist.
    /// </summary>
    [GenerateTypeScript(false)]
    public bool HasSearches => Nodes != null && Nodes.NodesType == NodeType.Endpoint && SearchFilterIds != null && SearchFilterIds.Count > 0;

    [GenerateTypeScript(false)]
    public bool HasDateRange => Range?.Operator != null;

    [GenerateTypeScript(false)]
    public List<int> NodesIds => Nodes.Nodes;

    /// <summary>
    /// With no nodes or all endpoints selected, HasSearches is always false, so the result reduces
    /// to HasDateRange. Any other node selection counts as set by itself.
    /// </summary>
    [GenerateTypeScript(false)]
    public bool IsSet => Nodes == null || Nodes.NodesType == NodeType.AllEndpoints ? HasSearches || HasDateRange : true;

    public bool HasMultipleSearches()
    {
      if (HasSearches)
      {
        // Counts distinct search ids, not pairs. For pairs (5,10) and (6,10) only the single id 10
        // remains, so the result is false.
        return SearchFilterIds.Select(s => s.SearchId).Distinct().Count() > 1;
      }

      return false;
    }

    public int GetSingleSearchId()
    {
      // Throws when there are no pairs. When several distinct ids are present, the first pair's id
      // is returned.
      if (SearchFilterIds.IsEmpty())
      {
        throw new ApplicationException();
      }

      return SearchFilterIds.First().SearchId;
    }

    public void AddMultipleSearchesFilter(
      FilterGroup filter,
      Func<IntFilterCondition> endpointIdConditionGenerator,
      Func<IntFilterCondition> searchIdConditionGenerator)
    {
      if (filter == null)
      {
        throw new ArgumentNullException(nameof(filter));
      }

      if (endpointIdConditionGenerator == null)
      {
        throw new ArgumentNullException(nameof(endpointIdConditionGenerator));
      }

      if (searchIdConditionGenerator == null)
      {
        throw new ArgumentNullException(nameof(searchIdConditionGenerator));
      }
                      
      FilterGroup searchGroup = new FilterGroup(SqlLogicalOperator.Or, false);
      // Each pair becomes its own group holding an endpoint condition and a search condition, and
      // all the pair groups are OR-ed together.
      foreach (var pair in SearchFilterIds)
      {
        // The generators are called once per pair so every group gets fresh condition objects. A
        // shared instance would end up with the last pair's values in every group.
        IntFilterCondition endpointCondition = endpointIdConditionGenerator();
        endpointCondition.Value = pair.EndpointId;              
                         
        IntFilterCondition searchIdCondition = searchIdConditionGenerator();
        searchIdCondition.Value = pair.SearchId;

        FilterGroup pairGroup = new FilterGroup();
        pairGroup.Add(endpointCondition);
        pairGroup.Add(searchIdCondition);
       
        searchGroup.Add(pairGroup);
      }

      filter.Add(searchGroup);
    }

    public void AddSingleSearchFilter(FilterGroup filter, IntFilterCondition condition)
    {
      if (filter == null)
      {
        throw new ArgumentNullException(nameof(filter));
      }

      if (condition == null)
      {
        throw new ArgumentNullException(nameof(condition));
      }

      // Overwrites whatever operator and value the caller set on the condition.
      condition.Operator = IntConditionOperator.Equals;
      condition.Value = GetSingleSearchId();
      filter.Add(condition);
    }

    public void AddEndpointsOrSearchesFilter(
      SqlConditions where,
      SqlFieldName endpointIdField,
      SqlFieldName searchIdField)
    {
      if (@where == null)
      {
        throw new ArgumentNullException(nameof(where));
      }

      // Several distinct searches produce an OR of (endpoint = x AND search = y) pairs, so each
      // search applies only to its own endpoint.
      if (HasMultipleSearches())
      {
        var searchesConditions = new SqlConditions(SqlLogicalOperator.Or);
        foreach (var pair in SearchFilterIds)
        {
          var searchConditions = new SqlConditions(and: true)
          {
            {endpointIdField, SqlComparisonOperator.Equal, pair.EndpointId},
            {searchIdField, SqlComparisonOperator.Equal, pair.SearchId},
          };

          searchesConditions.Add(searchConditions);
        }

        where.Add(searchesConditions);
      }
      else
      {
        where.Add(endpointIdField, SqlComparisonOperator.InSet, ValueMode.Value, NodesIds);
        // With one search, endpoints come from the selected node ids rather than from the pairs,
        // and the search id is ANDed on only when HasSearches holds.
        if (HasSearches)
        {
          where.Add(searchIdField, SqlComparisonOperator.Equal, GetSingleSearchId());
        }
      }
    }

    public void SaveSettings()
    {
      var endpointsSettings = ServicesRegistry.UserSettings.Endpoints;
      // SaveMode is a flags value, so either part, both or neither may be stored. Save runs in
      // every case.
      if (SaveMode.HasFlag(GlobalFilterSaveModes.SearchesFilter))
      {
        endpointsSettings.SearchesFilter.Value = SearchFilterIds;
      }

      if (SaveMode.HasFlag(GlobalFilterSaveModes.DateFilter))
      {
        endpointsSettings.DateFilter.Value = Range;
      }

      endpointsSettings.Save();
    }
  }
}
