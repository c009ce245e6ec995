/*
 * One bit per kind of service task, from 0x00001 up to 0x100000, so any set of kinds fits in one
 * int. For example, PurgeLogs | PurgeMatches is 0x00C00. The next new kind would take 0x200000.
 */
using System;

namespace EvneNo.Console.ServiceTasks
{
    [Flags]
    public enum ServiceTaskTypes
    {
        None = 0x00000,
        SynchronizeTags = 0x00001,
        UpdatePolicyStates = 0x00002,
        Importing = 0x00004,
        [EnumDisplay("Synchronize AD Users")]
        SynchronizeADUsers = 0x00008,
        RunWorkflowRules = 0x00010,
        TuneReports = 0x00020,
        Replication = 0x00040,
        RemoveEndpoints = 0x00080,
        PruneEndpoints = 0x00100,
        PurgeResults = 0x00200,
        PurgeLogs = 0x00400,
        PurgeMatches = 0x00800,
        PurgeClientActivity = 0x01000,
        PurgeMessages = 0x02000,
        EndpointsMerging = 0x04000,
        DataCleanUp = 0x08000,
        ExportReport = 0x10000,
        /// <summary>
        /// ExportSql below reuses this bit. Once the value is stored as a number the two names
        /// can't be told apart, and turning it back into text gives a single name for both.
        /// </summary>
        ExportData = 0x20000,
        /// <summary>The name the export of an SQL query schedules the data export under.</summary>
        ExportSql = ExportData,
        DatabaseMaintenance = 0x40000,
        TraceLogCleanup = 0x80000,
        PurgeMatchPreviews = 0x100000

    }
}
