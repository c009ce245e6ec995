/*
 * Writes the first table of a DataSet to a comma-separated, tab-separated or plain text file,
 * following a data file's settings. CreateCharDelimitedDataFile decides whether to append,
 * overwrite, ask the user or skip. It then maps the file type to a delimiter, with '\0' meaning
 * plain text, and calls CreateDelimFromDataTable, turning any exception into an Error result with
 * a message. CreateDelimFromDataTable takes per-column prefixes, suffixes, padding and lengths
 * from ResolvePrefixSuffix, writes an optional header block when not appending, then writes each
 * row through the formatter for its delimiter. Column 0 of the table is never written, so the
 * field settings at index i-1 belong to table column i.
 */
namespace Console.Core.Database2
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Text;

    using Console.Common;
    using Console.Core.Sync.ComPort;

    using Console.Model;

    using Console.MessageForm;

    internal class CsvHandler
    {
        /// <summary>Creates a character delimited data file</summary>
        /// <param name="dSet">The data set.</param>
        /// <param name="dataFile">The data file settings.</param>
        /// <param name="savePath">The save Path.</param>
        /// <param name="doNotOverwrite">if set to <c>true</c> [do not overwrite].</param>
        /// <param name="message">The message.</param>
        /// <returns>
        /// The result of the save
        /// </returns>
        public static SvrTaskResult CreateCharDelimitedDataFile(DataSet dSet, NetDCDataFile dataFile, string savePath, bool doNotOverwrite, ref string message)
        {
            bool fileExists = File.Exists(savePath);
            // Append is only possible when the setting asks for it and the file already exists;
            // with no file, a new file is created even if appending was requested.
            bool append = dataFile.App.DataAppend & fileExists; // appending to file happens only when the file exists

            // The conflict check only applies when overwriting would replace an existing file;
            // appending never triggers it.
            if (doNotOverwrite && fileExists && !append)
            {
                // For this data file type the user is asked; other types skip silently.
                if (dataFile is UsbDCDataFile)
                {
                    // The default button is the third one (Cancel), and any answer other than Yes,
                    // including No, cancels the save.
                    if (VALBERIOMsgBox.Show(
                        "File '" + savePath + "'\r\n" +
                        "already exists in this location.  Do you want to replace it?",
                        Path.GetFileName(savePath) + " File Save",
                        System.Windows.Forms.MessageBoxButtons.YesNoCancel,
                        System.Windows.Forms.MessageBoxIcon.Asterisk,
                        System.Windows.Forms.MessageBoxDefaultButton.Button3, false) != System.Windows.Forms.DialogResult.Yes)
                    {
                        message = "Canceled save.";
                        // save is aborted!                            
                        return SvrTaskResult.Cancel;
                    }
                }
                else
                {
                    message = "Skipped, file exists '" + savePath + "'";
                    return SvrTaskResult.Skip;
                }
            }

            // Exceptions from ResolvePrefixSuffix (column count mismatch) and from the file write
            // are both reported as Error through the message.
            try
            {
                char savedDelimiter;
                switch (dataFile.App.FileType)
                {
                    case DataFileType.Csv:
                    case DataFileType.CsvQuotesNotInHeader: // Does the same thing as comma separated (the only difference is that quotes are not put around headers
                        savedDelimiter = ',';
                        break;
                    case DataFileType.Tsv:
                        savedDelimiter = '\t';
                        break;
                    case DataFileType.PlainTxt:
                        // '\0' is used as a marker for plain text: CreateDelimFromDataTable writes
                        // no separators and no row line endings for it.
                        savedDelimiter = '\0';
                        break;
                    default:
                        // Returns before the file is opened, so an unsupported type leaves any
                        // existing file untouched.
                        message = "CreateCharDelimitedDataFile: DataFileType not supported.";
                        return SvrTaskResult.Unsupported;
                }

                CreateDelimFromDataTable(dSet, savePath, append, dataFile, savedDelimiter);
                if (append)
                {
                    message = "Appended to file '" + savePath + "'";
                }
                else
                {
                    message = "File saved '" + savePath + "'";
                }

                return SvrTaskResult.Ok;
            }
            catch (Exception e)
            {
                message = "Cannot write to file '" + savePath + "'. Error: " + e.Message;
                return SvrTaskResult.Error;
            }
        }

        public static void ResolvePrefixSuffix(NetDCDataFile dataFile, int colCount, out List<string> dataPrefix, out List<string> dataSuffix, out List<string> colPrefix, out List<string> colSuffix, out List<char> dataPadding, out List<byte> maxLength)
        {
            // The sorted capture fields must line up with table columns 1..colCount-1; column 0 is
            // never exported.
            FieldInfo[] userFields = dataFile.SortedCaptureFields;
            int length = userFields.Length;
            // Example: a table with 5 columns needs exactly 4 capture fields, or the export fails
            // with an exception.
            if (length != colCount - 1)
            {
                throw new Exception("Number of capture field properties does not match column count.");
            }

            dataPrefix = new List<string>(length);
            dataSuffix = new List<string>(length);
            colPrefix = new List<string>(length);
            colSuffix = new List<string>(length);
            dataPadding = new List<char>(length);
            maxLength = new List<byte>(length);
            // Each list is filled in field order, so index i-1 of every list describes table
            // column i.
            for (int i = 0; i < length; i++)
            {
                FieldInfo field = userFields[i];
                dataPrefix.Add(field.DataPrefix);
                dataSuffix.Add(field.DataSuffix);
                colPrefix.Add(field.ColPrefix);
                colSuffix.Add(field.ColSuffix);
                dataPadding.Add(field.DataPadding);
                maxLength.Add(field.MaxLength);
            }
        }

        /// <summary>
        /// Tokens that users can put in prefixes, suffixes or data; only the plain text formatter
        /// turns them into whitespace or a running counter.
        /// </summary>
        public const string SPACE = "[SPACE]";
        public const string TAB = "[TAB]";
        public const string ENTER = "[ENTER]";
        public const string INCREMENT = "[NN]";

        /// <summary>
        /// Create and append a file named on the 'filename' parameter with a 'delim'-delimited data field
        /// </summary>
        /// <param name="dSet"></param>
        /// <param name="filename"></param>
        /// <param name="append"></param>
        /// <param name="dataFile"></param>
        /// <param name="delim"></param>
        private static void CreateDelimFromDataTable(DataSet dSet, string filename, bool append, NetDCDataFile dataFile, char delim)
        {
            DataTable dataTable = dSet.Tables[0];

            // Running counter for the [NN] token; it is shared by the header and all rows of one
            // call and restarts at 1 on every call, appends included.
            int increment = 1;

            const int firstData = 1; // to compensate for 0-based index array, the first column is skipped

            int colCount = dataTable.Columns.Count;

            bool plainText = delim == '\0';
            object[] cells;
            string bow;
            char padding;
            StringBuilder sb = new StringBuilder();



            List<string> dataPrefix, dataSuffix, columnPrefix, columnSuffix;
            List<char> dataPadding;
            List<byte> maxLength;
            ResolvePrefixSuffix(dataFile, colCount, out dataPrefix, out dataSuffix, out columnPrefix, out columnSuffix, out dataPadding, out maxLength);

            using (StreamWriter writer = new StreamWriter(filename, append)) //automatically closes the stream
            {
                // The title line and column headers are written only when a new file is started,
                // so appended data gets no second header.
                if (!append)
                {
                    // When the set has more than one table, the third cell of the first row of the
                    // "valberioValTbl" table is written as a line above the headers.
                    if (dSet.Tables.Count > 1)
                    {
                        DataTable valTable = dSet.Tables["valberioValTbl"];
                        if (valTable.Rows.Count > 0)
                        {
                            cells = valTable.Rows[0].ItemArray;
                            writer.WriteLine(cells[2].ToString());
                        }
                    }
                    // Each header is the column name wrapped in that column's prefix and suffix,
                    // formatted like the data.
                    if (!dataFile.App.ColRemove)
                    {
                        for (int i = firstData; i < colCount; i++)
                        {
                            sb.Append(columnPrefix[i - 1]).Append(dataTable.Columns[i].ColumnName).Append(columnSuffix[i - 1]);
                            switch (delim)
                            {
                                case ',':
                                    // The separator goes before every column but the first, so no
                                    // trailing delimiter is written.
                                    if (i > firstData)
                                    {
                                        writer.Write(delim);
                                    }
                                    writer.Write(GetCSVFormatedField(sb.ToString()));
                                    break;
                                case '\t':
                                    if (i > firstData)
                                    {
                                        writer.Write(delim);
                                    }
                                    writer.Write(GetTSVFormatedField(sb.ToString()));
                                    break;
                                default: // PlainText
                                    writer.Write(GetPlainTXTFormatedField(sb.ToString(), ref increment));
                                    break;
                            }
                            // Clears the shared builder so the next column starts empty.
                            sb.Length = 0;
                        }
                        // The header line always ends with CRLF, even in plain text mode where
                        // data rows do not.
                        writer.Write("\r\n");
                    }
                }


                foreach (DataRow row in dataTable.Rows)
                {
                    cells = row.ItemArray;

                    for (int i = firstData; i < colCount; i++)
                    {
                        sb.Append(dataPrefix[i - 1]);
                        padding = dataPadding[i - 1];
                        // A '\0' padding means no padding. PadLeft only lengthens: "42" with
                        // length 5 and '0' becomes "00042", while a value longer than the maximum
                        // is written unchanged, not cut.
                        if (padding != '\0')
                        {
                            sb.Append(cells[i].ToString().PadLeft(maxLength[i - 1], padding));
                        }
                        else
                        {
                            sb.Append(cells[i].ToString());
                        }
                        sb.Append(dataSuffix[i - 1]);
                        
                        
                        // Prefix and suffix are part of the string being formatted, so they are
                        // escaped or quoted along with the value.
                        bow = sb.ToString();
                        switch (delim)
                        {
                            case ',':
                                if (i > firstData)
                                {
                                    writer.Write(delim);
                                }
                                writer.Write(GetCSVFormatedField(bow));
                                break;
                            case '\t':
                                if (i > firstData)
                                {
                                    writer.Write(delim);
                                }
                                writer.Write(GetTSVFormatedField(bow));
                                break;
                            default: // PlainText
                                writer.Write(GetPlainTXTFormatedField(bow, ref increment));
                                break;
                        }
                        sb.Length = 0;
                    }
                    // Plain text rows get no automatic line break; a line break there comes only
                    // from an [ENTER] token in a prefix, suffix or value.
                    if (!plainText)
                    {
                        writer.Write("\r\n");
                    }
                }
                writer.Flush();
            }
        }

        /// <summary>
        /// Removes \r and \n characters, doubles " characters and puts data in quotes if there's a comma or quote in the string
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        private static string GetCSVFormatedField(string field)
        {
            // Line breaks are dropped before quotes are doubled, so a field always stays on one
            // line.
            field = DbSafe.Replace(DbSafe.Replace(DbSafe.Replace(field, "\r", ""), "\n", ""), @"""", @"""""");
            // Once a quote has been doubled it still triggers quoting: a"b becomes a""b and is
            // written as "a""b".
            if (field.IndexOf(',') > -1 || field.IndexOf('"') > -1)
            {
                StringBuilder sb = new StringBuilder("\"");
                return sb.Append(field).Append("\"").ToString();
            }
            return field;
        }

        /// <summary>
        /// Escape sequences coversion to text
        /// </summary>
        /// <param name="field"></param>
        /// <param name="increment"></param>
        /// <returns></returns>
        private static string GetPlainTXTFormatedField(string field, ref int increment)
        {
            // Literal control characters are stripped before the tokens are expanded, so the tabs
            // and CRLFs the tokens produce are kept.
            string text = DbSafe.Replace(field, "\r", ""); //remove carriage returns
            text = DbSafe.Replace(text, "\n", ""); // remove line feeds
            text = DbSafe.Replace(text, "\t", ""); // remove tabs

            text = DbSafe.Replace(text, TAB, "\t");
            text = DbSafe.Replace(text, ENTER, "\r\n");
            text = DbSafe.Replace(text, SPACE, " ");

            // Every [NN] in one field gets the same number and the counter rises once per field.
            // Example: "ID[NN][ENTER]" with increment 3 gives "ID3" plus CRLF and leaves increment
            // at 4.
            if (field.IndexOf(INCREMENT) >= 0)
            {
                text = DbSafe.Replace(text, INCREMENT, increment.ToString());
                increment++;
            }
            return text;
        }

        /// <summary>
        /// Removes \r, \n and \t characters
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        private static string GetTSVFormatedField(string field)
        {
            // TSV fields are never quoted, so tabs and line breaks are removed rather than escaped
            // to keep the columns and rows aligned.
            return DbSafe.Replace(DbSafe.Replace(DbSafe.Replace(field, "\r", ""), "\n", ""), "\t", "");
        }
    }
}
