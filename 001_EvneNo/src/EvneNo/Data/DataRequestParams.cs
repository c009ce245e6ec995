using System.Collections.Generic;
using EvneNo.Data.SqlBuilder;

namespace EvneNo.Data
{
    /// <summary>What a grid or report asks for: a page of rows (Start, Limit) in an order.</summary>
    public class DataRequestParams
    {
        /// <summary>The rows before the page.</summary>
        public int Start { get; set; }

        /// <summary>The rows of the page; 0 or less for all.</summary>
        public int Limit { get; set; }

        public bool IsPaging => Start >= 0 && Limit > 0;

        public List<FieldOrder> Order { get; set; } = new List<FieldOrder>();

        /// <summary>Sets the page; with no arguments the request takes all rows.</summary>
        public void SetPagingParams(int start = 0, int limit = 0)
        {
            Start = start;
            Limit = limit;
        }

        /// <summary>The count of a paged request: the total of all rows, read after the page.</summary>
        public SqlStatementCollection WrapCountSql(SqlStatementCollection countSql) => countSql;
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
