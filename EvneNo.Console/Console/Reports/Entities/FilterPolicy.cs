namespace EvneNo.Console.Reports.Entities
{
    /// <summary>
    /// Defines policy for evaluating multiple filters.
    /// </summary>
    /// <remarks>Names of the enum items influence name of the entry stored in release config database.</remarks>
    public enum FilterPolicy
    {
        /// <summary>
        /// Uses values stored in release configuration.
        /// </summary>
        Default = 0,

        /// <summary>
        /// If no filter accepts the file, then it is accepted.  If one or more filter rejects the file, then it is rejected.
        /// </summary>
        Reject = 1,

        /// <summary>
        /// If no filter rejects the file, then it is accepted.  If one or more filter accepts the file, then it is accepted.
        /// </summary>
        Greedy = 2,
    }
}
