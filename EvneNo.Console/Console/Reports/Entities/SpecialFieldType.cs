namespace EvneNo.Console.Reports.Entities
{
    /// <summary>
    /// Types of special column fields in report.
    /// </summary>
    /// <remarks>
    /// Should be here because interfaces use it. Otherwise could be in EvneNo.Console.Client.Reports
    /// </remarks>
    public enum SpecialFieldType
    {
        /// <summary>
        /// Not a special field.
        /// </summary>
        None,

        /// <summary>
        /// Row number field.
        /// </summary>
        RowNumber,
    }
}
