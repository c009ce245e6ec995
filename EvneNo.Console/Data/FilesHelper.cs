using System;
using System.IO;

namespace EvneNo.Data
{
    public static class FilesHelper
    {
        /// <summary>Copies the rest of the source stream into the destination.</summary>
        public static void CopyStreams(Stream source, Stream destination)
        {
            source.CopyTo(destination);
        }

        /// <summary>Deletes the file; with <paramref name="ignoreErrors"/> a file that cannot be deleted is left.</summary>
        public static void RemoveFile(string path, bool ignoreErrors)
        {
            try
            {
                File.Delete(path);
            }
            catch (Exception) when (ignoreErrors)
            {
            }
        }
    }
}
