/*
 * Carries the per-run state of report SQL generation: destination, user, paging and sorting
 * requests, masking, and counters that number generated CTEs, tables and series. The counters
 * start at zero and ResetCreationData sets them back to zero. Each GetNext call increments before
 * returning, so the first reference after a reset is 1.
 */
using System;

using EvneNo.Console.Endpoints;
using EvneNo.Console.Security;
using EvneNo.Data;

namespace EvneNo.Console.Reports
{
    public class RuntimeConfig
    {
        private int cteRef;
        private int tableRef;
        private int seriesRef;
        private TagIdNode tagsInfo;

        public RuntimeConfig(DataDestination destination, UserInfo userInfo)
        {
            if (userInfo == null)
                throw new ArgumentNullException("userInfo");

            Destination = destination;
            RequestParams = new DataRequestParams();
            User = userInfo;
        }

        public DataDestination Destination { get; private set; }

        public UserInfo User { get; }

        public DataRequestParams RequestParams { get; set; }

        public virtual bool UseLocalTimes => (bool)User.Profile.Data.DisplayLocalTime;

        protected virtual TagIdNode CreateTagsHierarchy()
        {
            return TagIdNode.Read();
        }

        /// <summary>
        /// The tags hierarchy is read once on first access and reused for the life of this config.
        /// </summary>
        public TagIdNode TagsHierarchy => tagsInfo ?? (tagsInfo = CreateTagsHierarchy());

        public bool AlwaysMaskData { get; set; }

        /// <summary>
        /// Start and Limit both at -1 also count as paging; that is the state EnsureAliasGeneration
        /// sets.
        /// </summary>
        public bool HasPaging => !ReferenceEquals(RequestParams, null) && (RequestParams.IsPaging || (RequestParams.Limit == -1 && RequestParams.Start == -1));

        public void EnsureAliasGeneration()
        {
            // A paging request is left untouched; otherwise Start and Limit are both set to -1.
            if (ReferenceEquals(RequestParams, null))
                RequestParams = new DataRequestParams();
            else if (RequestParams.IsPaging)
                return;

            RequestParams.Start = RequestParams.Limit = -1;
        }

        public bool HasSort => !ReferenceEquals(RequestParams, null) && !RequestParams.Order.IsEmpty();

        #region Internal members

        internal void ResetCreationData()
        {
            cteRef = 0;
            tableRef = 0;
            seriesRef = 0;
        }

        internal int GetNextCteRef()
        {
            return ++cteRef;
        }

        internal int GetNextTableRef()
        {
            return ++tableRef;
        }

        internal int GetNextSeriesRef()
        {
            return ++seriesRef;
        }

        internal GenerationResult CurrentResult { get; set; }

        #endregion
    }
}
