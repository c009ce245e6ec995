/*
 * The labels describe how much of each match a purge keeps. Values are explicit, 0 to 3, so
 * reordering the members keeps them. PurgeAll, at 0, is what an unset field holds.
 */
namespace EvneNo.Console.ServiceTasks
{
    public enum PurgeMatchesMaskOption
    {
        [EnumDisplay("No mask (purge entire match)")]
        PurgeAll = 0,
        [EnumDisplay("All but last four for all types")]
        KeepLastFour = 1,
        [EnumDisplay("All but last four (all but first six for CCN)")]
        KeepLastFourFirstSix = 2,
        [EnumDisplay("All but last four for SSN, CCN, Bank, Phone, Passport (all for other types)")]
        KeepLastFourPurgeAll = 3
    }
}
