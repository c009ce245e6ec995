using System.Collections.Generic;
using EvneNo.Data.SqlBuilder;

namespace EvneNo.Data
{
    /// <summary>What a grid or report asks for: a page of rows (<see cref="PagingData"/>) in an order.</summary>
    public class DataRequestParams : PagingData
    {
        public FieldOrderCollection Order { get; set; } = new FieldOrderCollection();

        /// <summary>The fields the rows are grouped by; they sort before <see cref="Order"/>.</summary>
        public List<FieldOrder> Groups { get; set; }
    }

    /// <summary>A page of rows and the total number of rows.</summary>
    public class PagedDataResult<T>
    {
        public List<T> Data { get; } = new List<T>();

        public int Total { get; set; }
    }

    public static class PagingInfo
    {
        /// <summary>The rows of the page by their row number (from 1): <c>Start &lt; n &lt;= Start + Limit</c>.</summary>
        public static ISqlWhereClause CreateCondition(DataRequestParams requestParams, string rowNumberField) => new SqlConditions
        {
            { rowNumberField, SqlComparisonOperator.Greater, requestParams.Start },
            { rowNumberField, SqlComparisonOperator.LessOrEqual, requestParams.Start + requestParams.Limit },
        };
    }
}
