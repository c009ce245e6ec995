namespace EvneNo.Console.Reports
{
    /// <summary>The reports service: the namespace of the report model's data contracts.</summary>
    public static class ReportService
    {
        public const string Namespace = "http://www.evneno.com";
    }
}
