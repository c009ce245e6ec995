using System;

namespace EvneNo.Console.Replication
{
    /// <summary>
    /// Defines what type of replication node it is
    /// </summary>
    [GenerateTypeScript("ApplicationSettingsEnumsAuto", @"Admin\ApplicationSettings")]
    public enum ReplicationNodeType
    {
        /// <summary>
        /// Not defined or valid
        /// </summary>
        None,

        /// <summary>
        /// Data node
        /// </summary>
        [EnumDisplay("Data Node", true)]
        Data,

        /// <summary>
        /// Processing node
        /// </summary>
        [EnumDisplay("Processing Node", true)]
        Processing
    }
}
