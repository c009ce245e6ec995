using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EvneNo.Data.SqlBuilder;

namespace EvneNo.Data
{
    /// <summary>A page of rows: the rows before it (Start) and its size (Limit).</summary>
    public class PagingData
    {
        /// <summary>The rows before the page.</summary>
        public int Start { get; set; }

        /// <summary>The rows of the page; 0 or less for all.</summary>
        public int Limit { get; set; }

        public bool IsPaging => Start >= 0 && Limit > 0;

        /// <summary>Sets the page; with no arguments the request takes all rows.</summary>
        public void SetPagingParams(int start = 0, int limit = 0)
        {
            Start = start;
            Limit = limit;
        }

        /// <summary>Takes the page of another request.</summary>
        public void SetPagingParams(PagingData requestParams) => SetPagingParams(requestParams.Start, requestParams.Limit);

        /// <summary>The count of a paged request: the total of all rows, read after the page.</summary>
        public SqlStatementCollection WrapCountSql(SqlStatementCollection countSql) => countSql;
    }

    public static partial class DataHelper
    {
        /// <summary>
        /// A page of items of the select, in the request's order (else by the id field), with the total
        /// of all rows. Each row becomes an item through <paramref name="create"/>.
        /// </summary>
        public static PagedDataResult<T> LoadItems<T>(IDb db, DataRequestParams info, SqlSelect sql, SqlFieldName idField, Func<DataRowReader, T> create)
        {
            if (db == null)
                throw new ArgumentNullException(nameof(db));
            sql.Order.Clear();
            if (info == null || !info.Order.AddToList(sql.Order))
                sql.Order.Add(new FieldOrder(idField.ToString()));
            sql.SetPagingInfo(info);
            var result = new PagedDataResult<T>();
            using (var reader = db.CreateReader(sql))
            {
                while (reader.Read())
                    result.Data.Add(create(reader));
            }
            result.Total = db.GetTotalCount(sql, result.Data.Count);
            return result;
        }
    }

    public static class FieldOrderExtensions
    {
        /// <summary>Sorts each field by what <paramref name="map"/> gives for it; a null keeps the field.</summary>
        public static void UpdateFields(this List<FieldOrder> order, Func<string, string> map)
        {
            foreach (var o in order)
                o.Field = map(o.Field) ?? o.Field;
        }

        /// <summary>Sorts the enum field by the names of its values rather than the numbers stored.</summary>
        public static void UpdateEnumField<T>(this List<FieldOrder> order, SqlFieldName field) where T : struct =>
            order.UpdateEnumFields(new[] { new Pair<SqlFieldName, Type>(field, typeof(T)) });

        public static void UpdateEnumFields(this List<FieldOrder> order, IEnumerable<Pair<SqlFieldName, Type>> fields)
        {
            foreach (var field in fields)
            {
                var names = Enum.GetValues(field.Second).Cast<object>()
                    .Select(v => new { Value = Convert.ToInt64(v), Name = ((Enum)v).GetNameFromValue() })
                    .OrderBy(v => v.Name, StringComparer.CurrentCultureIgnoreCase).ToList();
                var sort = "CASE " + field.First + string.Concat(names.Select((v, i) => " WHEN " + v.Value + " THEN " + i)) + " END";
                order.UpdateFields(f => f == field.First.FieldName || f == field.First.ToString() ? sort : null);
            }
        }
    }
}
