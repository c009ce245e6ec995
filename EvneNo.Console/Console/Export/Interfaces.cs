using System;
using System.IO;
using EvneNo.Data;

namespace EvneNo.Console.Export
{
    /// <summary>
    /// A destination to which exported data is delivered.
    /// </summary>
    public interface IExportDestination
    {
        /// <summary>
        /// Delivers the exported data to the destination.
        /// </summary>
        /// <param name="data">The exported data.</param>
        /// <returns><c>true</c> if the data was delivered, <c>false</c> otherwise.</returns>
        bool Export(ExportedData data);

        /// <summary>
        /// Gets a description of the destination.
        /// </summary>
        /// <returns>The destination information.</returns>
        string GetInfo();

        /// <summary>
        /// Verifies that the destination can be used.
        /// </summary>
        /// <param name="error">The error text when verification fails.</param>
        /// <returns><c>true</c> if the destination is valid, <c>false</c> otherwise.</returns>
        bool Verify(out string error);
    }

    /// <summary>
    /// Supplies the rows to be exported.
    /// </summary>
    public interface IExportProcessor : IThreadedProcessor
    {
        /// <summary>
        /// Gets the export configuration.
        /// </summary>
        ExportConfig Config { get; }

        /// <summary>
        /// Passes each exported row to the given action.
        /// </summary>
        /// <param name="action">The action called for every row.</param>
        /// <returns><c>true</c> if all data was processed, <c>false</c> otherwise.</returns>
        bool ProcessData(Action<object[]> action);
    }

    /// <summary>
    /// Writes exported data in a specific output format.
    /// </summary>
    public interface IExporter
    {
        /// <summary>
        /// Writes the data of the processor to the stream.
        /// </summary>
        /// <param name="processor">The source of the exported rows.</param>
        /// <param name="stream">The output stream.</param>
        void Export(IExportProcessor processor, Stream stream);

        /// <summary>
        /// Gets the file extension of the output.
        /// </summary>
        string Extension { get; }

        /// <summary>
        /// Gets the content type of the output.
        /// </summary>
        string ContentType { get; }
    }
}
