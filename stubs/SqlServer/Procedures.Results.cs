// Stands in for the results procedure of the library's SQL Server database: Console_PurgeResultsFinalize,
// which the results purge (ResultsGridState) runs after its own statement. That statement has removed the
// filtered history rows (their MatchId and SearchId kept in #PurgeResultsAffectedData), matches or locations,
// or, when the searches go with the purge, only kept the ids of those matches or locations in
// #PurgeResultsAffectedIds. The procedure removes those, and the results left incomplete by the purge:
// history rows without their match, matches without their location or history, locations without matches,
// and (with @PurgeSearches) the searches of the purged results that have no history left; batch by batch.
using System;
using System.Collections.Generic;
using EvneNo.Console.Data;
using EvneNo.Console.Endpoints;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;

namespace SqlServer
{
    static class ResultsProcedures
    {
        public static void Register(IDictionary<string, StoredProcedure> procedures)
        {
            procedures[DbSchema.SpConsolePurgeResultsFinalize] = (db, a) => PurgeResultsFinalize(db, Convert.ToInt32(a[0]), Convert.ToBoolean(a[1]), (PurgeFilterType)Convert.ToInt32(a[2]));
        }

        static object PurgeResultsFinalize(IDb db, int batchSize, bool purgeSearches, PurgeFilterType filterType)
        {
            object searches = null;
            if (filterType == PurgeFilterType.History)
            {
                // A match whose last action was removed takes its latest remaining one; a match with none left goes.
                db.ExecuteNonQuery(new SqlSimpleClause("UPDATE [Matches] SET [LastActionId] = (SELECT MAX(h.[Id]) FROM [MatchDataHistory] h WHERE h.[MatchId] = [Matches].[Id])"
                    + " WHERE [Id] IN (SELECT [MatchId] FROM [#PurgeResultsAffectedData]) AND [LastActionId] NOT IN (SELECT [Id] FROM [MatchDataHistory])"));
                var empty = Without(DbSchema.Matches, DbSchema.MatchDataHistory, DbSchema.MatchDataHistory.MatchId, DbSchema.Matches.Id);
                empty.Where.Add(DbSchema.Matches.Id, SqlComparisonOperator.In, new SqlSimpleClause("SELECT [MatchId] FROM [#PurgeResultsAffectedData]"));
                Delete(db, batchSize, empty);
                if (purgeSearches)
                {
                    searches = new SqlSimpleClause("SELECT [SearchId] FROM [#PurgeResultsAffectedData]");
                }
            }
            else if (purgeSearches)
            {
                var target = filterType == PurgeFilterType.Match ? DbSchema.Matches : (DbTableWithId)DbSchema.MatchLocations;
                var affected = new SqlSimpleClause("SELECT [Id] FROM [#PurgeResultsAffectedIds]");
                var found = new SqlSelect(DbSchema.MatchDataHistory) { Distinct = true };
                found.AddField(DbSchema.MatchDataHistory.SearchId);
                found.Joins.Add(new SqlJoin(DbSchema.Matches, DbSchema.Matches.Id, DbSchema.MatchDataHistory.MatchId));
                found.Where.Add(filterType == PurgeFilterType.Match ? DbSchema.Matches.Id : DbSchema.Matches.MatchLocationId, SqlComparisonOperator.In, affected);
                var ids = new List<object>();
                using (var reader = db.CreateReader(found))
                {
                    while (reader.Read())
                    {
                        ids.Add(reader.GetValue(0));
                    }
                }
                searches = ids;
                var delete = new SqlDelete(target);
                delete.Where.Add(target.Id, SqlComparisonOperator.In, affected);
                Delete(db, batchSize, delete);
            }

            Delete(db, batchSize, Without(DbSchema.Matches, DbSchema.MatchLocations, DbSchema.MatchLocations.Id, DbSchema.Matches.MatchLocationId));
            Delete(db, batchSize, Without(DbSchema.MatchDataHistory, DbSchema.Matches, DbSchema.Matches.Id, DbSchema.MatchDataHistory.MatchId));
            Delete(db, batchSize, ResultsGridState.GetDeleteAbandonedLocationsSql());
            if (searches != null)
            {
                var emptySearches = Without(DbSchema.SearchDetails, DbSchema.MatchDataHistory, DbSchema.MatchDataHistory.SearchId, DbSchema.SearchDetails.Id);
                emptySearches.Where.Add(DbSchema.SearchDetails.Id, SqlComparisonOperator.In, searches);
                Delete(db, batchSize, emptySearches);
            }
            return null;
        }

        /// <summary>Deletes the rows of <paramref name="table"/> that no row of <paramref name="other"/> belongs with (<paramref name="otherField"/> = <paramref name="field"/>).</summary>
        static SqlDelete Without(DbTable table, DbTable other, SqlFieldName otherField, SqlFieldName field)
        {
            var rows = new SqlSelect(other);
            rows.AddField("*");
            rows.Where.Add(otherField, SqlComparisonOperator.Equal, ValueMode.Constant, field);
            var delete = new SqlDelete(table);
            delete.Where.Add(rows.ToString(), SqlComparisonOperator.NotExists);
            return delete;
        }

        static void Delete(IDb db, int batchSize, ISqlClause delete)
        {
            ((SqlClauseWithWhere)delete).SetBatchSize(batchSize);
            db.ExecuteInBatches(delete, null);
        }
    }
}
