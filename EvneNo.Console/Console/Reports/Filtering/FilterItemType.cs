namespace EvneNo.Console.Reports.Filtering
{
    /// <summary>Types of item to filter.</summary>
    public enum FilterItemType
    {
        /// <summary>Filter by int value.</summary>
        Int,

        /// <summary>Filter by string value.</summary>
        String,

        /// <summary>Filter by date value.</summary>
        Date,

        /// <summary>Filter by value form a list of int numbers.</summary>
        List,

        /// <summary>Filter by value form a list of strings.</summary>
        ListString,

        /// <summary>Filter by boolean value.</summary>
        Bool,
    }
}
