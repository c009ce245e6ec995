namespace EvneNo.Console.Reports.Filtering
{
    /// <summary>Options for a filter condition operator value.</summary>
    public enum FilterOperatorOption
    {
        /// <summary>No specific options.</summary>
        None,

        /// <summary>Default options for current item type.</summary>
        Default,

        /// <summary>No value at all.</summary>
        NoValue,

        /// <summary>An integer value.</summary>
        IntValue,
    }
}
