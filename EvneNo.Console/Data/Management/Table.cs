namespace EvneNo.Data.Management
{
    /// <summary>A table found in an existing database by the setup.</summary>
    public class Table
    {
        public string Name { get; set; }
    }
}
