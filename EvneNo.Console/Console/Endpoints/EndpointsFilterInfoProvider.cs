/*
 * Maps endpoint grid filter ids to database columns and rewrites conditions that need special SQL.
 * The filter configuration is a static list shared by every instance. GetFilterInfo turns a filter
 * id string into the column the filter targets. ProcessFilterSql intercepts the Tags, MacAddress
 * and IPAddress filters and returns any other condition's clause unchanged. CreateTablesHierarchy
 * describes how the endpoint tables join, with Endpoints as the root. The user passed to the
 * constructor is forwarded only to the tag filter builder.
 */
namespace EvneNo.Console.Endpoints
{
  using Console.Data;
  using Console.DataFiltering;
  using Console.Reports.Filtering;
  using Console.Security;
  using EvneNo.Data.SqlBuilder;
  using System;
  using System.Collections.Generic;
  using EvneNo.Console.Reports;

  public class EndpointsFilterInfoProvider : IFilterInfoProvider
  {
    #region static fields

    /// <summary>
    /// One entry per filter shown to the user. String, date and bool items are typed inputs, while
    /// the FromDbTable and FromEnum entries draw their choices from a table or an enum.
    /// </summary>
    private static readonly List<FilterConfigInfo> filterConfig = new List<FilterConfigInfo>
      {
        new FilterConfigInfo(new FilterItem(FilterItemType.String, EndpointsFilterId.EndpointName, "Endpoint Name")),
        FilterConfigInfo.FromDbTable(EndpointsFilterId.Endpoints, "Endpoints", DbSchema.Endpoints),
        new FilterConfigInfo(new FilterItem(FilterItemType.Date, EndpointsFilterId.LastPoll, "Last Poll Time")),
        FilterConfigInfo.FromDbTable(EndpointsFilterId.Tags, "Tags", DbSchema.Tags),
        new FilterConfigInfo(new FilterItem(FilterItemType.String, EndpointsFilterId.Platform, "Client Platform")),
        FilterConfigInfo.FromEnum<PlatformType>(EndpointsFilterId.PlatformType, "Client Platform Type"),
        new FilterConfigInfo(new FilterItem(FilterItemType.String, EndpointsFilterId.ClientVersion, "Client Version")),
        new FilterConfigInfo(new FilterItem(FilterItemType.String, EndpointsFilterId.MacAddress, "MAC Addresses")),
        new FilterConfigInfo(new FilterItem(FilterItemType.String, EndpointsFilterId.IPAddress, "IP Addresses")),
        new FilterConfigInfo(new FilterItem(FilterItemType.String, EndpointsFilterId.Email, "E-Mail Address")),
        FilterConfigInfo.FromEnum<EndpointStates>(EndpointsFilterId.State, "State"),
        new FilterConfigInfo(new FilterItem(FilterItemType.Bool, EndpointsFilterId.SearchInProgress, "Search in Progress"))
      };

    #endregion

    public EndpointsFilterInfoProvider(UserInfo user)
    {
      User = user;
    }

    public List<FilterConfigInfo> FilterConfig => filterConfig;

    public SqlFieldName GetFilterInfo(string id)
    {
      // The id string is parsed into EndpointsFilterId first, so the switch compares enum members
      // rather than strings.
      switch (EnumUtility.Parse<EndpointsFilterId>(id))
      {
        case EndpointsFilterId.LastPoll:
          return DbSchema.EndpointDetails.LastPoll;
        // Tags resolves to the endpoint id column, the same as Endpoints, because the tag match
        // itself is built in ProcessFilterSql against Endpoints.Id.
        case EndpointsFilterId.Tags:
          return DbSchema.Endpoints.Id;
        case EndpointsFilterId.EndpointName:
          return DbSchema.Endpoints.Name;
        case EndpointsFilterId.Endpoints:
          return DbSchema.Endpoints.Id;
        case EndpointsFilterId.Platform:
          return DbSchema.Endpoints.Platform;
        case EndpointsFilterId.PlatformType:
          return DbSchema.Endpoints.PlatformType;
        case EndpointsFilterId.ClientVersion:
          return DbSchema.EndpointDetails.ClientVersion;
        // MAC and IP filters resolve to the id columns of their link tables; ProcessFilterSql
        // builds the real comparison against the address columns.
        case EndpointsFilterId.MacAddress:
          return DbSchema.EndpointsMacs.Id;
        case EndpointsFilterId.IPAddress:
          return DbSchema.EndpointsIps.Id;
        case EndpointsFilterId.Email:
          return DbSchema.Endpoints.Email;
        case EndpointsFilterId.State:
          return DbSchema.Endpoints.State;
        case EndpointsFilterId.SearchInProgress:
          return DbSchema.SearchesProgress.IsActive;
        // Any enum member not listed above ends up here, so a filter added to the enum without a
        // case fails when it is used.
        default:
          throw new ApplicationException("The filter ID value is invalid.");
      }
    }

    public UserInfo User { get; }

    /// <summary>
    /// Returns the clause to use together with an optional field. A null field together with the
    /// original clause means the condition needs no rewriting.
    /// </summary>
    public Pair<ISqlWhereClause, SqlFieldName> ProcessFilterSql(IFilterCondition condition, ISqlWhereClause clause, SqlStatementCollection statements)
    {
      if (condition == null)
      {
        throw new ArgumentNullException(nameof(condition));
      }

      // Tag conditions are delegated in full, with the endpoint id column as the key and the
      // stored user for the tag lookup.
      if (condition.Name == EndpointsFilterId.Tags.ToString())
      {
        return DataGridState.CreateTagsEndpointsFilterCondition(condition, DbSchema.Endpoints.Id,
          statements, DataDestination.View, User, false);
      }

      if (condition.Name == EndpointsFilterId.MacAddress.ToString())
      {
        // Rebuilds each SQL condition so the stored MAC goes through dbo.func_MacToString before
        // it is compared. The user's operator, value mode and values still apply, but they are
        // matched against the text form of the address.
        Func<SqlCondition, ISqlWhereClause> convert = cond =>
        {
          var formattedMac = new SqlCondition(
              new SqlFuncCall("dbo.func_MacToString", ValueMode.Value,
                DbSchema.EndpointsMacs.MacAddress).ToString(),
              cond.ComparisonOperator,
              cond.ValueMode,
              Array.Empty<object>());

          // The new condition starts with an empty value array, so values are copied over only
          // when the original condition has some. An operator that takes no values keeps none.
          if (!cond.Values.IsEmpty())
          {
            formattedMac.Values.AddRange(cond.Values);
          }

          // The address test is tied to the endpoint through EndpointsMacs.EndpointId and
          // Endpoints.Id, and only the clause half of the returned pair is kept.
          return FilterInfoProviderHelper.ConvertConditionToExists(formattedMac,
            DbSchema.EndpointsMacs.EndpointId, DbSchema.Endpoints.Id).First;
        };

        return FilterInfoProviderHelper.ProcessFilterClauseWithConvert(condition.Name, clause, convert);
      }

      if (condition.Name == EndpointsFilterId.IPAddress.ToString())
      {
        // Same rebuild as for MAC addresses, but the IP address column is compared directly
        // without a formatting function.
        Func<SqlCondition, ISqlWhereClause> convert = cond =>
        {
          var formattedMac = new SqlCondition(
              DbSchema.EndpointsIps.Address,
              cond.ComparisonOperator,
              cond.ValueMode,
              Array.Empty<object>());

          if (!cond.Values.IsEmpty())
          {
            formattedMac.Values.AddRange(cond.Values);
          }

          return FilterInfoProviderHelper.ConvertConditionToExists(formattedMac,
            DbSchema.EndpointsIps.EndpointId, DbSchema.Endpoints.Id).First;
        };

        return FilterInfoProviderHelper.ProcessFilterClauseWithConvert(condition.Name, clause, convert);
      }

      return new Pair<ISqlWhereClause, SqlFieldName>(clause, null);
    }

    /// <summary>
    /// EndpointDetails joins on RegisteredId and SearchesProgress joins on the endpoint id.
    /// Together they supply the LastPoll, ClientVersion and IsActive columns that GetFilterInfo
    /// returns.
    /// </summary>
    public SqlTableInfoHierarchy CreateTablesHierarchy()
    {
      var endpointsInfo = new SqlTableInfo(DbSchema.Endpoints.Id);

      return new SqlTableInfoHierarchy(DbSchema.Endpoints, endpointsInfo,
        new SqlTableInfo(DbSchema.EndpointDetails.RegisteredId, endpointsInfo, DbSchema.Endpoints.RegisteredId),
        new SqlTableInfo(DbSchema.SearchesProgress.EndpointId, endpointsInfo, DbSchema.Endpoints.Id));
    }
  }
}
