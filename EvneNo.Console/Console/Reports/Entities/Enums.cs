using System;
using System.Runtime.Serialization;

namespace EvneNo.Console.Reports.Entities
{
    /// <summary>
    /// Data aggregation types.
    /// </summary>
    [DataContract(Namespace = "http://www.evneno.com")]
    public enum AggregationType
    {
        /// <summary>No aggregation</summary>
        [EnumMember]
        None,

        /// <summary>Count(*)</summary>
        [EnumMember]
        Count,

        /// <summary>Sum(arg)</summary>
        [EnumMember]
        Sum,

        /// <summary>Max(arg)</summary>
        [EnumMember]
        Max,

        /// <summary>Min(arg)</summary>
        [EnumMember]
        Min,

        /// <summary>Avg(arg)</summary>
        [EnumMember]
        Avg,

        /// <summary>Day(arg)</summary>
        [EnumMember]
        Day,

        /// <summary>Week(arg)</summary>
        [EnumMember]
        Week,

        /// <summary>Month(arg)</summary>
        [EnumMember]
        Month,

        /// <summary>Year(arg)</summary>
        [EnumMember]
        Year,

        /// <summary>Custom</summary>
        [EnumMember]
        Custom,
    }

    /// <summary>
    /// The values of a column's (filter or field) data type.
    /// </summary>
    [GenerateTypeScript("FilterClassesAuto", "Reports")]
    public enum ColumnType
    {
        /// <summary>
        /// Auto-deduct type from value..
        /// </summary>
        Auto,

        /// <summary>String.</summary>
        String,

        /// <summary>Integer.</summary>
        Int,

        /// <summary>Floating.</summary>
        Float,

        /// <summary>Boolean.</summary>
        Boolean,

        /// <summary>Date.</summary>
        Date,

        /// <summary>Unique identifier.</summary>
        Guid,

        None = Auto,

        Null = Auto,
    }

    /// <summary>
    /// Valid type options for an exclude definition.
    /// </summary>
    public enum ExcludeType
    {
        /// <summary>Exclude by Entity</summary>
        Entity,

        /// <summary>Exclude by column name.</summary>
        Field,

        /// <summary>Exclude by Join</summary>
        Join,
    }

    /// <summary>
    ///  How to alignment that this field's data.
    /// </summary>
    [DataContract(Namespace = "http://www.evneno.com")]
    public enum FieldAlignment
    {
        /// <summary>Right Aligned</summary>
        [EnumMember]
        Right,

        /// <summary>Left Aligned</summary>
        [EnumMember]
        Left,

        /// <summary>Center Aligned</summary>
        [EnumMember]
        Center
    }

    /// <summary>
    /// Field option flags.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", MessageId = "Flags")]
    [Flags]
    public enum FieldFlags
    {
        /// <summary>No flags.</summary>
        None = 0x00,

        /// <summary>Key field.</summary>
        Key = 0x01,

        /// <summary>Field can be sorted.</summary>
        Sortable = 0x02,

        /// <summary>Field can be grouped.</summary>
        Groupable = 0x04,

        /// <summary>Summary field.</summary>
        Summary = 0x08,

        /// <summary>Field data is encrypted.</summary>
        Encrypted = 0x10,

        /// <summary>Field is hidden.</summary>
        Hidden = 0x20,

        /// <summary>Field data can be formatted.</summary>
        AllowFormat = 0x40,
    }

    /// <summary>
    /// Specifies how to process a fields' data.
    /// </summary>
    public enum FieldProcessorType
    {
        /// <summary>
        /// Match data required masking.
        /// </summary>
        MaskMatch,

        /// <summary>
        /// No Processing Required.
        /// </summary>
        NA,

        Mask = MaskMatch
    }

    /// <summary>
    /// Specifies where a filter is available.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2217:DoNotMarkEnumsWithFlags")]
    [Flags]
    public enum FilterAvailabilities
    {
        /// <summary>Never available.</summary>
        Never = 0x00,

        /// <summary>Available at runtime.</summary>
        Runtime = 0x01,

        /// <summary>Available in code.</summary>
        Code = 0x02,

        /// <summary>Available at runtime and in code.</summary>
        Always = Runtime | Code,

        /// <summary>Available for columns.</summary>
        Columns = 0x04,

        /// <summary>All column filters.</summary>
        AllColumnFilters = 0x0C,

        /// <summary>Available at runtime for columns.</summary>
        RuntimeColumns = Runtime | Columns,

        /// <summary>Engine values.</summary>
        EngineValues = Runtime | Code,

        Null = Never,

        Server = Always,

        Custom = Always | Columns,

        /// <summary>The filters of the grids' columns (exports of contracts before version 1).</summary>
        LocationFilter = RuntimeColumns,

        All = Always | AllColumnFilters,
    }

    /// <summary>
    /// Form of a filter.
    /// </summary>
    public enum FilterForm
    {
        /// <summary>Undefined.</summary>
        Undefined,

        /// <summary>Condition.</summary>
        Condition,

        /// <summary>Field.</summary>
        Field,

        /// <summary>Exists.</summary>
        Exists,

        Null = Undefined,
    }
}
