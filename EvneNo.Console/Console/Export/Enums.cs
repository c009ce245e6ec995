using System;
using System.Runtime.Serialization;

namespace EvneNo.Console.Export
{
    /// <summary>Data Range</summary>
    public enum DataRange
    {
        /// <summary>All</summary>
        All,

        /// <summary>Filtered</summary>
        Filtered,

        /// <summary>Only Visible</summary>
        [EnumDisplay("Only Visible", true)]
        Visible,
    }

    /// <summary>Output Format</summary>
    [DataContract(Namespace = "http://www.evneno.com")]
    public enum OutputFormat
    {
        /// <summary>None</summary>
        [EnumMember]
        [EnumDisplay(false)]
        None,

        /// <summary>Excel</summary>
        [EnumDisplay(false)]
        [EnumMember]
        Excel,

        /// <summary>Csv</summary>
        [EnumDisplay("CSV", true)]
        [EnumMember(Value = "CSV")]
        Csv,

        /// <summary>Pdf</summary>
        [EnumDisplay("PDF", true)]
        [EnumMember(Value = "PDF")]
        Pdf
    }
}
