namespace EvneNo.Data
{
    /// <summary>A file the console generated (an export, a download): where it lies, the name it is given, its content type.</summary>
    public class GeneratedData
    {
        public GeneratedData(string sourcePath, string name, string contentType)
        {
            SourcePath = sourcePath;
            Name = name;
            ContentType = contentType;
        }

        public string SourcePath { get; }

        public string Name { get; set; }

        public string ContentType { get; }
    }
}
