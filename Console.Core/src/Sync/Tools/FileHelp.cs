/*
 * Static file helpers for the suite-file workflow. The directory helpers clear or copy only the
 * top-level files of a folder. The zip helpers use the Ionic.Zip library: PackZip stores files at
 * the archive root, and UnpackZip checks each entry's resolved path against the target folder
 * before extracting it. Either zip method replaces any failure with a plain Exception that carries
 * a fixed message and no inner exception.
 */
using System;
using System.Windows.Forms;
using Console.Model;
using Console.Common;
using Console.Controls;
using System.IO;
using Ionic.Zip;

namespace Console.Core.Sync.Tools
{
    internal static class FileHelp
    {
        /// <summary>
        /// Deletes only the files directly inside path; subdirectories and their contents are left
        /// alone. A delete that fails stops the loop, and any files already deleted stay deleted.
        /// </summary>
        public static void ClearDirFiles(string path)
        {
            string[] files = Directory.GetFiles(path);

            foreach (string filePath in files)
            {
                File.Delete(filePath);
            }
        }

        /// <summary>
        /// The target is joined to each file name by plain concatenation, not Path.Combine, so it
        /// must already end with a directory separator. File.Copy throws if a file with that name
        /// already exists at the target.
        /// </summary>
        internal static void CopyAllFiles(string source, string target)
        {
            string[] files = Directory.GetFiles(source);

            foreach (string filePath in files)
            {
                File.Copy(filePath, target + Path.GetFileName(filePath));
            }
        }

        public static void PackZip(string sourceDir, string targetFile)
        {
            PackZip(Directory.GetFiles(sourceDir), targetFile);
        }

        public static void PackZip(string[] files, string targetFile)
        {
            try
            {
                using (ZipFile zip = new ZipFile())
                {
                    foreach (string file in files)
                    {
                        // The empty directory-in-archive argument stores each file under its bare
                        // name, so files from different folders that share a name would clash in
                        // the archive.
                        zip.AddFile(file, "");
                    }

                    zip.Save(targetFile);
                }
            }
            catch
            {
                throw new Exception("Error packing suite file.");
            }
        }

        public static void UnpackZip(string sourceFile, string targetDir)
        {
            try
            {
                using (ZipFile zip = ZipFile.Read(sourceFile))
                {
                    foreach (ZipEntry entry in zip)
                    {
                        // Each entry is checked before it is extracted. An entry such as
                        // '../x.txt' resolves outside targetDir and aborts the whole unpack, but
                        // entries extracted before it stay on disk.
                        if (!IsInsideDirectory(targetDir, entry.FileName))
                        {
                            throw new IOException("Entry '" + entry.FileName + "' lies outside the target directory.");
                        }

                        entry.Extract(targetDir, ExtractExistingFileAction.OverwriteSilently);
                    }
                }
            }
            catch
            {
                throw new Exception("Could not unpack suite file.  File may be corrupted.");
            }
        }

        /// <summary>
        /// Resolves baseDir to an absolute path ending in a separator, using the current directory
        /// when baseDir is null or empty. It then tests whether the entry's resolved path starts
        /// with that root, ignoring case. The trailing separator keeps a sibling such as
        /// 'C:\out2\a' from matching the root 'C:\out'.
        /// </summary>
        private static bool IsInsideDirectory(string baseDir, string entryName)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString())) { root += Path.DirectorySeparatorChar; }

            string fullPath = Path.GetFullPath(Path.Combine(root, entryName));
            return fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
    }
}
