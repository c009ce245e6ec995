/*
 * Time units for the trace log cleanup period, from Hours = 0 to Years = 3.
 */
namespace EvneNo.Console.ServiceTasks
{
    public enum TraceLogCleanupPeriod
    {
        Hours,
        Days,
        Months,
        Years
    }
}
