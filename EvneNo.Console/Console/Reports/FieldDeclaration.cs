/*
 * Holds a SQL expression (Inner) and an optional composite format string (Wrapper) placed around
 * it, and turns them into select fields. Without an SQL aggregation the whole formatted Sql is
 * selected. With one, the aggregate is applied to Inner, and the wrapper then goes around the
 * aggregate.
 */
using EvneNo.Console.Reports.Entities;
using EvneNo.Data.SqlBuilder;

namespace EvneNo.Console.Reports
{
    public class FieldDeclaration
    {
        public FieldDeclaration()
        {
        }

        public FieldDeclaration(string inner)
        {
            Inner = inner;
        }

        public string Inner { get; set; }

        public string Wrapper { get; set; }

        public SqlSelectField CreateField(Aggregation aggregation)
        {
            if (aggregation == null || !aggregation.IsSqlAggregation)
                return new SqlSelectField(Sql);

            SqlSelectField field = new SqlAggregateField(Inner, aggregation.GetAsSqlAggregation())
                                   {
                                       Distinct = aggregation.Distinct
                                   };

            if (!Wrapper.IsNullOrEmpty())
                field = new SqlSelectFieldRuntimeWrapper(field, Wrapper);

            return field;
        }

        public string Sql
        {
            get
            {
                // Wrapper uses {0} as the placeholder, so Wrapper "UPPER({0})" with Inner "Name"
                // gives "UPPER(Name)".
                return !Wrapper.IsNullOrEmpty() ? string.Format(Wrapper, Inner) : Inner;
            }
        }
    }
}
