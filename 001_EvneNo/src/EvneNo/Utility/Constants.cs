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
