/*
 * Bit flags for a service task's state and options, one bit per member from 0x02 to 0x40; no
 * member uses 0x01. For example, InProgress | RemoveWhenDone is 0x0C. ExecuteNow is the only
 * member without an EnumDisplay label.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace EvneNo.Console.ServiceTasks
{
    [SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", MessageId = "Flags"), Flags]
    public enum ServiceTaskFlags
    {
        None = 0x0000,
        ExecuteNow = 0x0002,
        [EnumDisplay("Remove when done")]
        RemoveWhenDone = 0x0004,
        [EnumDisplay("In progress")]
        InProgress = 0x0008,
        [EnumDisplay("Completed successfully")]
        Success = 0x0010,
        [EnumDisplay("Failed")]
        Failure = 0x0020,
        [EnumDisplay("Aborted")]
        Aborted = 0x0040
    }
}
