/*
 * Column-name constants for endpoint data rows, grouped by result set: log rows, match history and
 * matches. Each value is the literal column name and matches its identifier, so renaming a column
 * means changing the string, not only the constant.
 */
namespace EvneNo.Console.Endpoints {
  public static class DataSchema {
    /// <summary>
    /// The same text as MatchHistory.Id, which repeats it inside that group.
    /// </summary>
    public const string Id = "Id";

    public static class Log {
      public const string Timestamp = "Timestamp";

      public const string Endpoint = "Endpoint";

      public const string User = "User";

      public const string LogType = "LogType";

      public const string Message = "Message";
    }

    /// <summary>
    /// Columns of a match history row; ActionType and ActionName have the same text as the columns
    /// of the same name in Matches.
    /// </summary>
    public static class MatchHistory {
      public const string Id = "Id";

      public const string Timestamp = "Timestamp";

      public const string ActionType = "ActionType";

      public const string ActionTime = "ActionTime";

      public const string ActionName = "ActionName";
    }

    /// <summary>
    /// Columns of a match row. Several concepts come as separate name and id columns, such as
    /// MatchType and MatchTypeId, CustomTypeName and CustomTypeId, Location and LocationId, and
    /// WorkflowStatus and WorkflowStatusName.
    /// </summary>
    public static class Matches {
      public const string MatchId = "MatchId";

      public const string Timestamp = "Timestamp";

      public const string Endpoint = "Endpoint";

      public const string SourceEndpoint = "SourceEndpoint";

      public const string FileOwner = "FileOwner";

      public const string User = "User";

      public const string MatchType = "MatchType";

      public const string CustomTypeName = "CustomTypeName";

      public const string Match = "Match";

      public const string Count = "Count";

      public const string LocationId = "LocationId";

      public const string Location = "Location";

      /// <summary>
      /// LocationType, InternalLocationType and LocationFileType are three distinct columns.
      /// </summary>
      public const string LocationType = "LocationType";

      public const string InternalLocationType = "InternalLocationType";

      public const string LocationFileType = "LocationFileType";

      public const string ActionType = "ActionType";

      public const string ActionName = "ActionName";

      public const string Assignee = "Assignee";

      public const string WorkflowStatus = "WorkflowStatus";

      public const string WorkflowStatusName = "WorkflowStatusName";

      public const string Classifications = "Classifications";

      public const string MatchTypeId = "MatchTypeId";

      public const string SearchId = "SearchId";

      /// <summary>
      /// Type of a change between 2 resutls.
      /// </summary>
      public const string DataHashType = "DataHashType";

      public const string AllowResultAction = "AllowResultAction";

      /// <summary>
      /// Id of a custom type.
      /// </summary>
      public const string CustomTypeId = "CustomTypeId";
    }
  }
}
