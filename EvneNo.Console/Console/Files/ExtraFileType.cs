// ReSharper disable InconsistentNaming
namespace EvneNo.Console.Files
{
    /// <summary>
    /// Extra types defining what type of file it is, in addition to file size and CRC stored in
    /// the database.
    /// </summary>
    public enum ExtraFileType
    {
        /// <summary>
        /// Export file for download
        /// </summary>
        Export,

        /// <summary>
        /// URL for the export file for download
        /// </summary>
        ExportLink,

        /// <summary>
        /// File uploads
        /// </summary>
        FileUpload
    } 
}
