// Stands in for the views and foreign keys of the library's SQL Server database: the DbSchema
// views the library reads, as SQLite views over the stand-in's tables with the columns DbSchema
// names, and the cascades that remove an endpoint's and a match location's own rows, and a tag's endpoint links, with them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SqlServer
{
    static class Schema
    {
        const string LoggedOn = "EXISTS (SELECT 1 FROM [Sessions] s WHERE s.[UserId] = u.[Id] AND s.[Expiration] > CURRENT_TIMESTAMP) AS [IsLoggedOn]";

        const string ResultsActions = "SELECT a.[ResultId], a.[ActionType], a.[PolicyListId], a.[ReasonId], IFNULL(r.[Reason], a.[ReasonText]) AS [ReasonText], a.[Confirmed]"
            + " FROM [ResultsActions] a LEFT JOIN [MatchActionsReasons] r ON r.[Id] = a.[ReasonId] WHERE a.[IsMatch] = ";

        /// <summary>The views by name, in the order they are made (a view after those it reads).</summary>
        public static readonly IList<KeyValuePair<string, string>> Views = new[]
        {
            View("AdminSystemUsers", "SELECT u.[Id], u.[Name], IFNULL(u.[IsLocked], 0) AS [IsLocked], u.[DisplayName], u.[Email], u.[LastLogOnTime], " + LoggedOn
                + " FROM [SystemUsers] u"),
            View("AdminActiveDirectoryUsers", "SELECT u.[Id], u.[Name], IFNULL(u.[IsLocked], 0) AS [IsLocked], u.[DisplayName], u.[Email], u.[LastLogOnTime], u.[Path], " + LoggedOn
                + ", IFNULL(u.[IsHidden], 0) AS [IsHidden] FROM [ActiveDirectoryUsers] u WHERE u.[ConsoleUser] = 1"),
            View("ClassificationRules", "SELECT [Id], [Name], [Version], [ClassificationId], [ResultsAction], [Definition], [Description], [OwnerId], [ClassifyOnClient], [SendToClient],"
                + " [NotificationsToSendAlways], [RunScriptInUserContext], [Script] FROM [WorkflowRules] WHERE [ClassificationId] IS NOT NULL"),
            View("ConsoleUsersAndRoles", "SELECT [Id], [Name] FROM [SystemUsers] UNION ALL SELECT [Id], [Name] FROM [ActiveDirectoryUsers] WHERE [ConsoleUser] = 1"
                + " UNION ALL SELECT [Id], [Name] FROM [Roles] WHERE IFNULL([Template], 0) = 0"),
            View("LocationsResultsActions", ResultsActions + "0"),
            View("MatchesResultsActions", ResultsActions + "1"),
            View("MatchLocationsAssignmentsIds", "SELECT [ElementId] AS [Id], [MatchLocationId] FROM [MatchLocationsAssignments]"),
            View("MatchLocationsAssignmentsTitles", "SELECT a.[MatchLocationId], group_concat(n.[Name], ', ') AS [Name] FROM [MatchLocationsAssignments] a"
                + " JOIN [ConsoleUsersAndRoles] n ON n.[Id] = a.[ElementId] GROUP BY a.[MatchLocationId]"),
            View("MatchLocationsClassificationsData", "SELECT x.[MatchLocationId] AS [Id], group_concat(x.[ClassificationId], ',') AS [Info], group_concat(x.[Name], ', ') AS [Names],"
                + " lower(group_concat(x.[Name], ', ')) AS [Sort], group_concat(x.[RuleName], ', ') AS [RulesNames], lower(group_concat(x.[RuleName], ', ')) AS [RulesSort]"
                + " FROM (SELECT m.[MatchLocationId], m.[ClassificationId], c.[Name], r.[Name] AS [RuleName] FROM [MatchLocationsClassifications] m"
                + " JOIN [Classifications] c ON c.[Id] = m.[ClassificationId] LEFT JOIN [WorkflowRules] r ON r.[Id] = m.[WorkflowRuleId] ORDER BY c.[Priority], c.[Name]) x"
                + " GROUP BY x.[MatchLocationId]"),
            View("SourceEndpoints", "SELECT [Id], [Name], [OriginalName], [Type], [RegisteredId], [State], [Email], [Platform], [PlatformType], [ActiveDirectoryId], [ActiveDirectoryPath]"
                + " FROM [Endpoints]"),
        };

        /// <summary>The tables whose rows belong to an endpoint (by EndpointId) and go with it.</summary>
        static readonly string[] EndpointRows = { "EndpointsIps", "EndpointsMacs", "ClientActivity", "TagsEndpoints", "EndpointsOwners", "PoliciesApplied" };

        /// <summary>The tables whose rows belong to a match location (by MatchLocationId) and go with it.</summary>
        static readonly string[] LocationRows = { "Matches", "MatchLocationDetails", "MatchLocationsAssignments", "MatchLocationsClassifications", "MatchLocationsToCheck", "MatchLocationsWorkflowRules", "Acls" };

        public static bool IsView(string name) => Views.Any(v => string.Equals(v.Key, name, StringComparison.OrdinalIgnoreCase));

        /// <summary>The views, then the cascades.</summary>
        public static IEnumerable<string> Statements() => Views.Select(v => "CREATE VIEW IF NOT EXISTS [" + v.Key + "] AS " + v.Value)
            .Concat(new[] { Cascade("Endpoints", "EndpointId", EndpointRows), Cascade("MatchLocations", "MatchLocationId", LocationRows),
                Cascade("Tags", "TagId", new[] { "TagsEndpoints" }) });

        static string Cascade(string table, string key, IEnumerable<string> rows) => "CREATE TRIGGER IF NOT EXISTS [" + table + "_Cascade] AFTER DELETE ON [" + table + "] BEGIN "
            + string.Concat(rows.Select(t => "DELETE FROM [" + t + "] WHERE [" + key + "] = OLD.[Id]; ")) + "END";

        static KeyValuePair<string, string> View(string name, string select) => new KeyValuePair<string, string>(name, select);
    }
}
