/*
 * Wraps a file that Path.GetTempFileName creates empty on construction, and deletes it on Dispose,
 * ignoring an IOException from the delete.
 */
using System;
using System.IO;

namespace EvneNo
{
    /// <summary>A temporary file that is deleted on Dispose.</summary>
    public sealed class TempFile : IDisposable
    {
        public TempFile()
        {
            Path = System.IO.Path.GetTempFileName();
        }

        public string Path { get; }

        public void Dispose()
        {
            try
            {
                File.Delete(Path);
            }
            catch (IOException)
            {
            }
        }
    }
}
