using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using EvneNo.Console.Reports.Design;

namespace EvneNo.Console.Reports
{
    /// <summary>
    /// Where count SQL is placed in the outall SQL.
    /// </summary>
    public enum CountSqlPlacement
    {
        /// <summary>
        /// Count SQL is kept separate.
        /// </summary>
        Separate,

        /// <summary>
        /// Count SQL appended right after the "SELECT".
        /// </summary>
        BeforeSelect,

        /// <summary>
        /// Count SQL appended right after the select statements.
        /// </summary>
        AfterSelect,

        None = Separate,

        Prepend = BeforeSelect,

        Append = AfterSelect,
    }

    /// <summary>Data destination</summary>
    public enum DataDestination
    {
        /// <summary>View</summary>
        View,

        /// <summary>Export</summary>
        Export,

        Data = View,

        Datagrid = View
    }

    /// <summary>
    /// Defines statement placement order.
    /// </summary>
    internal enum StatementPlacement
    {
        /// <summary>
        /// Placement order is beginning.
        /// </summary>
        Begin,

        /// <summary>
        /// Placement order is as is.
        /// </summary>
        AsProvided,

        /// <summary>
        /// Placement order is end.
        /// </summary>
        End
    }

    /// <summary>
    /// Report flags.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", MessageId = "Flags")]
    [DataContract(Namespace = "http://www.evneno.com")]
    [Flags]
    public enum ReportFlags
    {
        /// <summary>None.</summary>
        [EnumMember]
        None = 0x00,

        /// <summary>Don't show this in UI.</summary>
        [EnumMember]
        Invisible = 0x01,

        /// <summary>This is from a protected/owner entity.</summary>
        [EnumMember]
        Entity = 0x02,

        /// <summary>Created by the server.</summary>
        [EnumMember]
        BuiltIn = 0x04,

        /// <summary>
        /// Encrypt entry in configuration.
        /// </summary>
        [EnumMember]
        Encrypted = 0x08,

        /// <summary>
        /// Report queries should use temp table when using fields and filters from multiple locations
        /// </summary>
        [EnumMember]
        UseTempTables = 0x10,

        /// <summary>
        /// Report can be used as a filter in a workflow
        /// </summary>
        [EnumMember]
        CanUseInWorkflow = 0x20
    }

    /// <summary>
    /// Report tune flag.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", MessageId = "Flags")]
    [DataContract(Namespace = "http://www.evneno.com")]
    [Flags]
    public enum ReportTuneFlags
    {
        /// <summary>None.</summary>
        [EnumMember]
        None = 0x00,

        /// <summary>Automatic tune.</summary>
        [EnumMember]
        Auto = 0x01,

        /// <summary>Once tune.</summary>
        [EnumMember]
        Once = 0x02,

        /// <summary>Tuned.</summary>
        [EnumMember]
        Tuned = 0x04,
    }
}
