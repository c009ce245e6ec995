/*
 * Supplies export and reporting helpers for endpoints. A data processor fills empty file owner
 * values in exported rows. Two value-list providers expose fixed subsets of MatchActions for
 * pickers. A filter info provider for client activity maps filter ids to SQL columns, rewrites the
 * Tags condition into an endpoint filter and builds the table hierarchy that joins client activity
 * to endpoints.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using EvneNo.Console.Data;
using EvneNo.Console.Export;
using EvneNo.Console.Security;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;

namespace EvneNo.Console.Endpoints
{
    [SuppressMessage("Microsoft.Design", "CA1053:StaticHolderTypesShouldNotHaveConstructors", Justification="It's used on both Server and Silverlight side")]
    [DataContract(Namespace = WellKnown.Namespace)]
    public class FileOwnerDataProcessor : DataProcessor
    {
        /// <summary>
        /// Placeholder written into rows whose file owner is null or empty, unless the processor
        /// was built with setEmptyOwner.
        /// </summary>
        public const string EmptyFileOwnerName = "N/A";
        private const string FileOwnerColumn = "FileOwner";
        /// <summary>
        /// When true, empty owners become a single space instead of the placeholder, and Initialize
        /// forces processing mode.
        /// </summary>
        private readonly bool setEmptyOwner;

        public FileOwnerDataProcessor(bool setEmptyOwner = false)
        {
            this.setEmptyOwner = setEmptyOwner;
        }
        
        protected override string ProcessedColumn => FileOwnerColumn;

        /// <summary>
        /// With setEmptyOwner the inherited mode is set to Mode.Process directly, and
        /// base.Initialize is not called, so the base class does not choose the mode.
        /// </summary>
        public override void Initialize()
        {
            if (this.setEmptyOwner)
            {
                this.mode = Mode.Process;
            }
            else
            {
                base.Initialize();
            }
        }

        /// <summary>
        /// Only null or empty owner values change. For example, an empty FileOwner becomes "N/A" by
        /// default, or " " with setEmptyOwner; a row whose owner is already set is left as it is.
        /// </summary>
        protected override void ProcessInternal(RowNamedValues row)
        {
            if (row == null)
            {
                throw new ArgumentNullException(nameof(row));
            }

            if (string.IsNullOrEmpty(row.Get<string>(FileOwnerColumn)))
            {
                row[FileOwnerColumn] = this.setEmptyOwner ? " " : EmptyFileOwnerName;
            }
        }
    }


    [DisplayName("MatchPendingActions")]
    internal class MatchPendingActionValuesListProvider : Reports.Entities.IValuesListProvider
    {
        public List<NameValuePair<object>> GetValues()
        {
            // Keeps only the Ignore action, so the list has at most one pair: its name and its
            // value cast to int.
            return (from p in EnumUtility.GetValuesAsEnumList<MatchActions>() where p.Value == MatchActions.Ignore select new NameValuePair<object>(p.Name, (int)p.Value)).ToList();
        }
    }
    
    [DisplayName("LocationPendingActions")]
    public class LocationPendingActionValuesListProvider : Reports.Entities.IValuesListProvider
    {
        public List<NameValuePair<object>> GetValues()
        {
            // Same shape as the match provider, but it keeps three actions: Ignore, Quarantine and
            // Shred.
            return (from p in EnumUtility.GetValuesAsEnumList<MatchActions>() where p.Value == MatchActions.Ignore || p.Value == MatchActions.Quarantine || p.Value == MatchActions.Shred select new NameValuePair<object>(p.Name, (int)p.Value)).ToList();
        }
    }

    public class ClientActivityFilterInfoProvider : DataFiltering.IFilterInfoProvider
    {
        /// <summary>
        /// GetFilterInfo parses these names from string ids, and ProcessFilterSql compares
        /// condition names with FilterId.Tags.ToString(). Renaming a member therefore changes the
        /// ids that callers must send.
        /// </summary>
        private enum FilterId
        {
            Endpoints,
            EndpointName,
            TimeStamp,
            Tags,
            State,
            Code,
            Information
        }

        /// <summary>
        /// Static, so every provider instance returns the same list object. Each entry targets
        /// FilterDestination.All.
        /// </summary>
        private static readonly List<DataFiltering.FilterConfigInfo> filterConfig = new List<DataFiltering.FilterConfigInfo>
        {
            new DataFiltering.FilterConfigInfo(new Reports.Filtering.FilterItem(Reports.Filtering.FilterItemType.String, FilterId.EndpointName, "Endpoint Name"), null, DataFiltering.FilterDestination.All),
            DataFiltering.FilterConfigInfo.FromDbTable(FilterId.Endpoints, "Endpoints", DbSchema.Endpoints, null, DataFiltering.FilterDestination.All),
            new DataFiltering.FilterConfigInfo(new Reports.Filtering.FilterItem(Reports.Filtering.FilterItemType.Date, FilterId.TimeStamp, "Date / Time"), null, DataFiltering.FilterDestination.All),
            DataFiltering.FilterConfigInfo.FromDbTable(FilterId.Tags, "Tags", DbSchema.Tags, null, DataFiltering.FilterDestination.All),
            DataFiltering.FilterConfigInfo.FromEnum<Policies.ClientActivityState>(FilterId.State, "State", destination: DataFiltering.FilterDestination.All),
            DataFiltering.FilterConfigInfo.FromEnum<Policies.ClientActivityCode>(FilterId.Code, "Code", destination: DataFiltering.FilterDestination.All),
            new DataFiltering.FilterConfigInfo(new Reports.Filtering.FilterItem(Reports.Filtering.FilterItemType.String, FilterId.Information, "Information"), null, DataFiltering.FilterDestination.All)
        };

        /// <summary>
        /// The user is kept for the Tags filter, which passes it when it builds the endpoints
        /// condition.
        /// </summary>
        public ClientActivityFilterInfoProvider(UserInfo user)
        {
            this.User = user;
        }

        public List<DataFiltering.FilterConfigInfo> FilterConfig => filterConfig;

        /// <summary>
        /// Both Endpoints and Tags resolve to ClientActivity.EndpointId, because tags are filtered
        /// through the endpoints they contain. A parsed value with no case here throws
        /// ApplicationException.
        /// </summary>
        public SqlFieldName GetFilterInfo(string id)
        {
            var ttid = EnumUtility.Parse<FilterId>(id);
            switch (ttid)
            {
                case FilterId.TimeStamp:
                    return DbSchema.ClientActivity.Timestamp;
                case FilterId.EndpointName:
                    return DbSchema.Endpoints.Name;
                case FilterId.Endpoints:
                    return DbSchema.ClientActivity.EndpointId;
                case FilterId.Tags:
                    return DbSchema.ClientActivity.EndpointId;
                case FilterId.State:
                    return DbSchema.ClientActivity.State;
                case FilterId.Code:
                    return DbSchema.ClientActivity.Code;
                case FilterId.Information:
                    return DbSchema.ClientActivity.Information;
                default:
                    throw new ApplicationException("The filter Id value is invalid.");
            }
        }

        public UserInfo User { get; }

        /// <summary>
        /// Only a Tags condition is replaced by the endpoints condition built from tags. Any other
        /// condition returns the given clause unchanged, paired with a null field.
        /// </summary>
        public Pair<ISqlWhereClause, SqlFieldName> ProcessFilterSql(Reports.Filtering.IFilterCondition condition, ISqlWhereClause clause, SqlStatementCollection statements)
        {
            if (condition == null)
            {
                throw new ArgumentNullException(nameof(condition));
            }

            if (condition.Name == FilterId.Tags.ToString())
            {
                return DataGridState.CreateTagsEndpointsFilterCondition(condition, DbSchema.ClientActivity.EndpointId, statements, Reports.DataDestination.View, this.User);
            }

            return new Pair<ISqlWhereClause, SqlFieldName>(clause, null);
        }

        /// <summary>
        /// The root is ClientActivity keyed by Id. Endpoints is linked by matching Endpoints.Id to
        /// ClientActivity.EndpointId, which is the join the EndpointName filter column relies on.
        /// </summary>
        public SqlTableInfoHierarchy CreateTablesHierarchy()
        {
            var main = new SqlTableInfo(DbSchema.ClientActivity.Id, null);

            return new SqlTableInfoHierarchy(DbSchema.ClientActivity, main,
                new SqlTableInfo(DbSchema.Endpoints.Id, main, DbSchema.ClientActivity.EndpointId));
        }
    }
}
