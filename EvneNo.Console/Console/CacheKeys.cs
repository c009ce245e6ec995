/*
 * Holds the string keys used for cache entries.
 */
namespace EvneNo.Console
{
    public static class CacheKeys
    {
        public const string License = "License";
        public const string ReportsDefinition = "ReportsDefinition";
        public const string SnmpMib = "SnmpMib";
        public const string CustomTypesInfos = "CustomTypes";
        public const string EndpointsListFilter = "EndpointsListFilter";

        /// <summary>
        /// Reading only these constants never runs this constructor, because C# inlines const
        /// values where they are used.
        /// </summary>
        static CacheKeys ()
        {
            ClassUtility.ValidateUniqueKeys(typeof(CacheKeys));
        }
    }
}
