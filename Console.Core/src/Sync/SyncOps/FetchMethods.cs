/*
 * Exports one data file's dataset to disk as a spreadsheet or a character-delimited file.
 * SetDCDataFile first binds the data file to its matching app record, which gives it the friendly
 * name, app settings and sorted capture fields that the save step reads. SaveDataFileAsFileType
 * then loads the dataset and picks a save folder. It builds the file name by expanding placeholder
 * tokens such as [SN], [DT=format], [Desktop], [My Documents] and [Increment], and hands the
 * result to the Excel or CSV writer. The Excel handler and the increment counter are passed by
 * reference, so a caller saving several files reuses one handler and carries the numbering on.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Console.Common;
using Console.Common.Database2;
using Console.Controls;
using Console.Core.Database2;
using Console.Core.Sync.ComPort;
using Console.Core.USB;
using Console.Model;
using System.Text;

namespace Console.Core.Sync.SyncOps
{
    static class FetchMethods
    {
        /// <summary>
        /// Default counter token. A [Increment] placeholder is rewritten to it, and
        /// FormatPredefinedFileName also accepts longer forms with up to six N's, one zero-padded
        /// digit per N.
        /// </summary>
        public const string INCREMENT = "[NN]";


        /// <summary>
        /// Early exits and caught exceptions set message alongside the result code. Any exception
        /// not handled inside ends as ERROR with the exception text. It reads dataFile.App and
        /// FriendlyName, which SetDCDataFile sets.
        /// </summary>
        internal static SvrTaskResult SaveDataFileAsFileType(string localFilePath, string defaultSavePath, NetDCDataFile dataFile, ref ExcelHandler2 excel, bool overrideSavePath, bool doNotOverwrite, DateTime dtForSaveFolder, string serialNumber, ref int increment, ref string message)
        {
            try
            {
                // The dataset is disposed on every return path, including the writer calls below.
                using (DataSet ds = VALBERIOSqliteDatabase.GetDataSet(Path.Combine(localFilePath, dataFile.FileName), dataFile.AssociatedApp))
                {
                    if (ds == null)
                    {
                        message = "Data file in use.";
                        return SvrTaskResult.FETCH_INUSE;
                    }

                    // Rows are read from the table named after the associated app. An empty table
                    // marks NoDataRows on the data file as well as returning NODATAROWS.
                    if (ds.Tables[dataFile.AssociatedApp].Rows.Count <= 0)
                    {
                        dataFile.NoDataRows = true;
                        message = "No data.";
                        return SvrTaskResult.NODATAROWS;
                    }

                    string savePath;
                    if (overrideSavePath || String.IsNullOrEmpty(dataFile.App.SavePath))
                    {
                        savePath = defaultSavePath;
                    }
                    else
                    {
                        // Folder tokens are expanded with dtForSaveFolder, while file-name tokens
                        // later use the current time, so the two can differ.
                        savePath = FormatPredefinedSavePath(dataFile.App.SavePath, dtForSaveFolder, serialNumber);

                        if (!Directory.Exists(savePath))
                        {
                            // A predefined folder that cannot be created falls back to the default
                            // path instead of failing the save.
                            try
                            {
                                Directory.CreateDirectory(savePath);
                            }
                            catch
                            {
                                savePath = defaultSavePath;
                            }
                        }
                    }

                    // Example: the friendly name "Readings" gets the default extension for the
                    // file type, but "Readings.txt" keeps its own extension whatever the type.
                    string filename = SetExtension(dataFile.FriendlyName, dataFile.App.FileType);
                    if (dataFile.HasPredefinedFileName)
                        filename = FormatPredefinedFileName(filename, savePath, serialNumber, ref increment);

                    // The file name is appended with no separator added, so savePath must already
                    // end with one.
                    savePath = savePath + filename;

                    if (dataFile.App.FileType == DataFileType.XLS)
                    {
                        // The Excel handler is created only once and handed back through the ref
                        // parameter, so later calls reuse it. A failure to create it ends this
                        // call as EXCEPTIONERROR.
                        if (excel == null)
                        {
                            try
                            {
                                excel = new ExcelHandler2();
                            }
                            catch (ExcelException e)
                            {
                                message = e.Message;
                                return SvrTaskResult.EXCEPTIONERROR;
                            }
                        }

                        SvrTaskResult sr = excel.CreateExcelFromDataTable(dataFile, ds, savePath, doNotOverwrite, ref message);
                        if (sr == SvrTaskResult.PROCEED)
                            message = "File saved '" + savePath + "'";
                        return sr;
                    }

                    // Any file type other than XLS goes to the character-delimited writer.
                    return CsvHandler.CreateCharDelimitedDataFile(ds, dataFile, savePath, doNotOverwrite, ref message);
                }
            }
            catch (Exception e)
            {
                message = e.Message;
                return SvrTaskResult.ERROR;
            }
        }

        /// <summary>
        /// Expands the folder placeholders first, then the [SN] and [DT=...] tokens, then drops
        /// characters that are invalid in paths.
        /// </summary>
        private static string FormatPredefinedSavePath(string path, DateTime dtDateTime, string serialNumber)
        {
            path = DbSafe.Replace(path, "[Desktop]", Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
            path = DbSafe.Replace(path, "[My Documents]", Environment.GetFolderPath(Environment.SpecialFolder.Personal));

            path = SetFileOrPathDateTime(path, dtDateTime, serialNumber);

            path = RemoveCharArray(path, Path.GetInvalidPathChars());

            return path;
        }

        /// <summary>
        /// Example traces: "Data" has no dot and gets the extension appended. "Data." has its
        /// trailing dot trimmed first. "Data.csv" is returned unchanged. ".hidden" has its dot at
        /// index 0, which does not count, so the extension is appended.
        /// </summary>
        private static string SetExtension(string filename, DataFileType type)
        {
            int index = filename.LastIndexOf('.');

            if (index > 0)
            {
                if (index < filename.Length - 1)
                    return filename;
                if (index == filename.Length - 1)
                    filename = filename.Substring(0, filename.Length - 1);
            }

            return filename + SaveFile.GetDefaultFileExt(type);
        }

        private static string FormatPredefinedFileName(string filename, string path, string serialNumber, ref int increment)
        {
            filename = SetFileOrPathDateTime(filename, DateTime.Now, serialNumber);

            // Invalid characters are stripped after date expansion, so any such characters
            // produced by a date format are removed too.
            filename = RemoveCharArray(filename, Path.GetInvalidFileNameChars());

            // [Increment] is normalised to the default token here. Brackets survive the character
            // removal above.
            filename = filename.Replace("[Increment]", INCREMENT);

            StringBuilder inc = new StringBuilder(INCREMENT);
            int index;
            // Searches for [NN] first and widens the token one N at a time up to [NNNNNN] (length
            // 8). A name holding [NNNN] is found on the third try. If no form is present, index
            // stays -1 and the name is returned without a number.
            while ((index = filename.IndexOf(inc.ToString())) < 0 && inc.Length < 8)
                inc.Insert(1, 'N');

            if (index >= 0)
            {
                string saveFile = null;

                string oldIncrement = inc.ToString();
                
                // count is the number of digits and maxIncrement is the first value that no longer
                // fits. For example, [NNN] gives 3 digits and 1000.
                int count = oldIncrement.Length - 2;
                
                int maxIncrement = (int)Math.Pow(10, count);

                // Candidates are tried from the current increment upward until one names a file
                // that does not exist in path, and increment ends one past the number used.
                // Example: increment 7 with [NNN] yields 007, or 008 if 007 exists. If every
                // candidate below maxIncrement exists, the last one tried is kept. If increment
                // has already reached maxIncrement, saveFile stays null and the token remains in
                // the name.
                while (increment < maxIncrement)
                {
                    saveFile = DbSafe.Replace(filename, oldIncrement, increment.ToString().PadLeft(count, '0'));
                    increment++;
                    if (!File.Exists(path + saveFile))
                        break;
                }

                if (saveFile != null)
                    filename = saveFile;
            }

            return filename;
        }

        /// <summary>
        /// Keeps the characters of str that are not in chars, in their original order.
        /// </summary>
        private static string RemoveCharArray(string str, char[] chars)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var character in str.ToCharArray())
            {
                if (!chars.Contains(character))
                    sb.Append(character);
            }

            return sb.ToString();
        }

        private static string SetFileOrPathDateTime(string savePath, DateTime dtDateTime, string serialNumber)
        {
            // [SN] is replaced before the copy is taken, so the fallback below still has the
            // serial number filled in.
            savePath = savePath.Replace("[SN]", serialNumber);

            string saveCopy = savePath;
            int originalLength = savePath.Length;

            int startPos = 0;
            // Each pass finds the next "[DT=", takes the text up to the following "]" as a .NET
            // date format, and replaces the whole token with the formatted value. Example: for
            // [DT=yyyy], endPos is 4 counted from just after "[DT=", so the format is yyyy and the
            // replaced span is endPos + 5 characters. An unclosed token, or one at the very end,
            // stops the scan and is left as text.
            while (startPos < savePath.Length)
            {
                startPos = savePath.IndexOf("[DT=", startPos);
                if (startPos <= -1)
                    break;

                startPos += 4;
                if (startPos >= savePath.Length)
                    break;

                int endPos = savePath.Substring(startPos).IndexOf(']');
                if (endPos <= -1)
                    break;

                string format = savePath.Substring(startPos, endPos);
                string datetimeval = dtDateTime.ToString(format);
                savePath = DbSafe.Replace(savePath, savePath.Substring(startPos - 4, endPos + 5), datetimeval);

                // Scanning resumes just after the inserted value, so that value is not searched
                // again.
                startPos = startPos - 4 + datetimeval.Length;

                //Deamon protection
                if (savePath.Length > originalLength + 1000)
                {
                    // If expansion grows the string by more than 1000 characters, all date tokens
                    // are abandoned and the text with only the serial number expanded is returned.
                    savePath = saveCopy;
                    break;
                }
            }

            return savePath;
        }

        /// <summary>
        /// Binds the data file to the first app whose name equals its associated app. It copies the
        /// trimmed data file name, the app record and the app's sorted capture fields. When no app
        /// matches, it returns false and leaves the data file unchanged.
        /// </summary>
        internal static bool SetDCDataFile(NetDCDataFile dataFile, List<AppInfo> apps)
        {
            foreach (AppInfo ai in apps)
            {
                if (ai.AppName == dataFile.AssociatedApp)
                {
                    dataFile.FriendlyName = ai.DataFileName.Trim();

                    dataFile.App = ai;

                    dataFile.SortedCaptureFields = ai.GetSortedCaptureFields();

                    return true;
                }
            }

            return false;
        }
    }
}
