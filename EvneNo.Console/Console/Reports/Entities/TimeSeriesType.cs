namespace EvneNo.Console.Reports.Entities
{
    /// <summary>Supported time function types.</summary>
    public enum TimeSeriesType
    {
        /// <summary>Gets data grouped by day.</summary>
        Day,

        /// <summary>Gets data grouped by week.</summary>
        Week,

        /// <summary>Gets data grouped by month.</summary>
        Month,

        /// <summary>Gets data grouped by year.</summary>
        Year,
    }
}
