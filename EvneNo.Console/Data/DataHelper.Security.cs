using System;
using System.Collections.Generic;
using EvneNo.Data.SqlBuilder;

namespace EvneNo.Data
{
    public static class AdoNetHelper
    {
        public const SqlComparisonOperator Eq = SqlComparisonOperator.Equal;
    }

    public static class PagingExtensions
    {
        /// <summary>Adds the orders to the list; false when there are none.</summary>
        public static bool AddToList(this List<FieldOrder> order, List<FieldOrder> target)
        {
            if (order.IsEmpty())
            {
                return false;
            }
            target.AddRange(order);
            return true;
        }

        /// <summary>Limits the select to the page the request asks for.</summary>
        public static void SetPagingInfo(this SqlSelect select, PagingData info)
        {
            if (info != null && info.IsPaging)
            {
                select.Top = (uint)info.Limit;
                select.Offset = info.Start;
            }
        }

        /// <summary>The rows the select gives without its page: <paramref name="count"/> (the rows read) when the page held them all.</summary>
        public static int GetTotalCount(this IDb db, SqlSelect select, int count)
        {
            if (!select.IsTop || select.Offset == 0 && count < select.Top)
            {
                return count;
            }
            var top = select.Top;
            var offset = select.Offset;
            select.Top = 0;
            select.Offset = 0;
            try
            {
                return db.ExecuteIntScalar(new SqlSimpleClause("SELECT COUNT(*) FROM (" + select + ")"));
            }
            finally
            {
                select.Top = top;
                select.Offset = offset;
            }
        }
    }

    public static class ObjectExtensions
    {
        /// <summary>The selector's value of the object, or the fallback's when the object is null.</summary>
        public static TResult Return<T, TResult>(this T value, Func<T, TResult> selector, Func<T, TResult> fallback) where T : class =>
            value != null ? selector(value) : fallback(value);
    }
}

namespace EvneNo.Data.SqlBuilder
{
    /// <summary><c>SELECT dbo.f(...)</c>: the value of a scalar function.</summary>
    public class SqlSelectFunc : SqlSelect
    {
        public SqlSelectFunc(SqlFuncCall call, bool addGroupBy = false)
        {
            Call = call;
            Fields.Add(new SqlSelectField(call.ToString()));
        }

        public SqlFuncCall Call { get; }
    }
}
