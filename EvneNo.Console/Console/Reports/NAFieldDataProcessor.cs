/*
 * Replaces null cell values with the text N/A and passes other values through.
 */
namespace EvneNo.Console.Reports
{
    public class NAFieldDataProcessor : IFieldDataProcessor
    {
        public object Process(object value)
        {
            return value ?? "N/A";
        }
    }
}
