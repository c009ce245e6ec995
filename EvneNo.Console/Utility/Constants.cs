using System.Collections.Generic;

namespace EvneNo
{
    public static class DataContracts
    {
        public const string Namespace = "http://www.evneno.com";
    }

    public static class Core
    {
        public static class Configuration
        {
            public const string Namespace = "http://www.evneno.com";
        }
    }
}

namespace EvneNo
{
    /// <summary>Names the data contracts and generated scripts share.</summary>
    public static class WellKnown
    {
        public const string Namespace = DataContracts.Namespace;
        public const string EndpointsClassesAutoNamespace = "EndpointsClassesAuto";
        public const string EndpointsNamespace = "Endpoints";
    }
}

namespace EvneNo.Console
{
    public static class Constants
    {
        /// <summary>The data-contract namespace of the classes the web client reads.</summary>
        public const string ClientWebNamespace = DataContracts.Namespace;
    }
}

namespace EvneNo.Console.Config.Constants
{
    /// <summary>The script files and namespaces the web client's generated classes go to.</summary>
    public static class TypeScriptFiles
    {
        public const string EndpointsClassesAuto = WellKnown.EndpointsClassesAutoNamespace;
    }

    public static class TypeScriptNamespace
    {
        public const string Endpoints = WellKnown.EndpointsNamespace;
    }
}

namespace EvneNo.Console.ComponentModel
{
    public static class WebServiceNames
    {
        public const string Namespace = DataContracts.Namespace;
    }
}

namespace EvneNo.Utilities
{
    public static class XmlUtility
    {
        public const string XmlNamespace = DataContracts.Namespace;
    }

    /// <summary>The enum helpers as the files that use this namespace call them.</summary>
    public static class EnumUtility
    {
        /// <summary>The members of <typeparamref name="T"/> with their names.</summary>
        public static List<NameValuePair<T>> GetValuesAsList<T>() where T : struct => global::EvneNo.EnumUtility.GetValuesAsEnumList<T>();

        /// <summary>The value by name (ignoring case) or number, or null when it is not a defined one.</summary>
        public static T? TryParse<T>(string value) where T : struct => global::EvneNo.EnumUtility.TryParse<T>(value);
    }
}

// Named by the ServerServiceCommands alias; inside the EvneNo namespaces that alias gives way to
// EvneNo.Utilities, whose EnumUtility the file calls.
namespace EvneNo.Utility.Utility
{
}
