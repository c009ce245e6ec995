using System.CodeDom.Compiler;

// ReSharper disable once CheckNamespace
namespace EvneNo.Console.Logging
{
    /// <summary>
    /// Database column schema for Logs and Properties tables.
    /// </summary>
    internal static class LogDbSchema
    {
        /// <summary>Database column schema for Logs table.</summary>
        public static class LogTable
        {
            /// <summary>Name of the LogTable</summary>
            public const string TableName = "Log";

            /// <summary>Timestamp</summary>
            public const string Timestamp = "Timestamp";

            /// <summary>Id</summary>
            public const string Id = "Id";

            /// <summary>Parent ID</summary>
            public const string ParentId = "ParentId";

            /// <summary>Category</summary>
            public const string Category = "Category";

            /// <summary>Severity</summary>
            public const string Severity = "Severity";

            /// <summary>Message</summary>
            public const string Message = "Message";

            /// <summary>Source</summary>
            public const string Source = "Source";

            /// <summary>
            /// Additional information for the type of log.
            /// </summary>
            public const string Data = "Data";
        }

        /// <summary>Database column schema for Properties table.</summary>
        public static class PropertiesTable
        {
            /// <summary>Name of the PropertiesTable</summary>
            public const string TableName = "Properties";

            /// <summary>Key</summary>
            public const string Key = "Key";

            /// <summary>Value</summary>
            public const string Value = "Value";
        }

        /// <summary>
        /// Property key values for "properties" table
        /// </summary>
        public static class PropertyKeys
        {
            /// <summary>
            /// Key for log version.
            /// </summary>
            public const string Version = "Version";
        }
    }
}
