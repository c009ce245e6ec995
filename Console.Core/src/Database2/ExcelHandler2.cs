/*
 * Reads a worksheet from a workbook file into a SQLite table, and writes DataSet contents out as
 * an .xls workbook, driving Excel through COM interop. All instances share one static
 * Excel.Application: the first constructor creates it, a count kept under _lock tracks the
 * instances, and Dispose quits it only when the last instance goes away. Every reader opens the
 * workbook, walks its sheets by 1-based index, and passes the sheets, book and workbooks wrappers
 * to DisposeBooks so the book is closed and released even on failure. Import runs GetValues or
 * GetExactValues first and then _ConvertNoRules_, whose start index must match the array base that
 * reader returned. Cancel sets a flag that is polled while rows are copied and once before
 * conversion.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Threading;
using Console.Common;
using Console.Model;
using Excel = Microsoft.Office.Interop.Excel;
using Console.Common.Database2;

namespace Console.Core.Database2
{
    class ExcelHandler2 : IDisposable
    {
        /// <summary>
        /// Set by Cancel. GetExactValues checks it before each row, and CreateSQLiteFromExcel
        /// checks it once before conversion; both stop by throwing.
        /// </summary>
        private bool m_cancel;

        /// <summary>
        /// _lock guards _app and _instanceCount together. _app is created once and shared by every
        /// live instance, and _instanceCount counts those instances so the last Dispose can quit
        /// the application.
        /// </summary>
        private static object _lock = new object();
        private static Excel.Application _app = null;
        private static int _instanceCount = 0;
        /// <summary>
        /// Per-instance flag, so a second Dispose call, explicit or from the finalizer, does not
        /// lower the shared count again.
        /// </summary>
        private bool _disposed;
        
        /// <summary>
        /// Always true, so the constructor's not-installed check never throws; any failure to start
        /// the application is reported by the catch around its creation instead.
        /// </summary>
        public static bool IsSupported
        {
            get
            // The workbook library ships beside the program; no Excel install is looked for.
            { return true; }
        }

        // The workbook objects are plain managed objects, so only real COM wrappers are released.
        private static int ReleaseComObject(object o)
        { return System.Runtime.InteropServices.Marshal.IsComObject(o) ? System.Runtime.InteropServices.Marshal.ReleaseComObject(o) : 0; }
                
        #region Class implementation

        public ExcelHandler2()
        {
            Monitor.Enter(_lock);
            try
            {
                if (_app == null)
                {
                    if (!IsSupported)
                    { throw new ExcelException("ExcelHandler2: Excel not installed on this computer."); }

                    try
                    {
                        _app = new Excel.Application();
                    }
                    catch (Exception ex)
                    { throw new ExcelException("ExcelHandler2: Could not create Excel.Application.", ex); }
                }
                // Reached only after the application exists, so a failed creation leaves the count
                // unchanged.
                _instanceCount++;
            }
            finally { Monitor.Exit(_lock); }
        }

        /// <summary>
        /// Runs Dispose if the caller never did; Dispose suppresses further finalization after its
        /// first run.
        /// </summary>
        ~ExcelHandler2()
        {
            this.Dispose();
        }

        /// <summary>
        /// Clean up unmanaged resources
        /// </summary>
        public void Dispose()
        {
            lock (_lock)
            {
                if (!_disposed)
                {
                    // The Excel instance might hang around for some reason when we 
                    // shut it down - especially if you have Excel being used from a
                    // loop constantly.
                    // This really makes sure it's shut down.
                    _instanceCount--;
                    // Only the last live instance quits Excel; earlier disposals just lower the
                    // count.
                    if (_instanceCount <= 0 && _app != null)
                    {
                        try
                        {
                            _app.Quit();
                            // ReleaseComObject returns the remaining reference count, so looping
                            // until 0 drops every reference this process holds on the application.
                            while (ReleaseComObject(_app) != 0)
                            { // Continue until the object is fully released
                            }
                            _app = null;

                            _instanceCount = 0;    // make sure this is zero
                            // Two collect-and-wait rounds let the finalizers of any leftover
                            // wrappers run, so the Excel process can exit.
                            GC.Collect();
                            GC.WaitForPendingFinalizers();
                            GC.Collect();
                            GC.WaitForPendingFinalizers();
                        }
                        catch
                        { _instanceCount = 0; }
                    }
                    // Finalization is suppressed and the flag set even when this instance was not
                    // the last one, so the finalizer cannot decrement the count a second time.
                    GC.SuppressFinalize(this);
                    _disposed = true;
                }
            }
        }

        public void Cancel()
        { m_cancel = true; }
        
        #endregion

        #region Privates

        /// <summary>
        /// Passes xml as null, so GetValuesAndXML takes the default-value branch and returns the
        /// used range as an object[,] indexed from 1; CreateSQLiteFromExcel pairs this with
        /// startIndex 1.
        /// </summary>
        private object[,] GetValues(string filename, string sheetName)
        {
            if (_disposed)
            { throw new ExcelException("ExcelHandler2 is disposed."); }

            object[,] values = null;
            string xml = null;
            GetValuesAndXML(filename, sheetName, ref values, ref xml);
            return values;
        }

        /// <summary>
        /// Finds the sheet whose name equals sheetName exactly, using a case-sensitive comparison;
        /// if no sheet matches, values and xml keep whatever was passed in. A null xml selects
        /// plain values, and a non-null xml selects the XML spreadsheet text instead.
        /// </summary>
        private void GetValuesAndXML(string filename, string sheetName, ref object[,] values, ref string xml)
        {
            Excel.Sheets m_sheets = null;
            Excel.Workbook m_book = null;
            Excel.Workbooks m_books = null;

            try
            {
                m_books = _app.Workbooks;
                m_book = m_books.Open(filename, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                m_sheets = m_book.Sheets;

                int sheetCount = m_sheets.Count;
                for (int i = 1; i <= sheetCount; i++)
                {
                    // Sheets can hold items that are not worksheets; for those the as-cast yields
                    // null and they are skipped.
                    Excel.Worksheet worksheet = m_sheets[i] as Excel.Worksheet;
                    if (worksheet != null)
                    {
                        if (worksheet.Name == sheetName)
                        {
                            Excel.Range range = worksheet.UsedRange;
                            if (xml == null)
                            { values = range.get_Value(Excel.XlRangeValueDataType.xlRangeValueDefault) as object[,]; }
                            else
                            { xml = range.get_Value(Excel.XlRangeValueDataType.xlRangeValueXMLSpreadsheet) as string; }
                            // Non-matching worksheets are released at the bottom of the loop; the
                            // matching one is released here because the break skips that line.
                            ReleaseComObject(range);
                            ReleaseComObject(worksheet);
                            break;
                        }
                        ReleaseComObject(worksheet);
                    }
                }
            }
            catch (Exception ex)
            { throw new ExcelException("ExcelHandler2.GetValuesAndXML", ex); }
            finally { DisposeBooks(filename, m_sheets, m_book, m_books); }
        }

        /// <summary>
        /// Copies each used cell's Text, which is the value as displayed with its number or date
        /// format, into a new 0-based array, so dates keep their on-sheet appearance. Cells are
        /// read one at a time through the 1-based Range.Cells, hence row + 1 and col + 1: a 2×3
        /// used range fills gridValues[0..1, 0..2].
        /// </summary>
        private object[,] GetExactValues(string filename, string sheetName)
        {
            if (_disposed)
            { throw new Exception("ExcelHandler2 is disposed."); }

            Excel.Sheets m_sheets = null;
            Excel.Workbook m_book = null;
            Excel.Workbooks m_books = null;
            object[,] gridValues = null;
            Excel.Worksheet worksheet = null;
            Excel.Range range = null;

            try
            {
                m_books = _app.Workbooks;
                m_book = m_books.Open(filename, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                m_sheets = m_book.Sheets;
                int sheetCount = m_sheets.Count;
                for (int i = 1; i <= sheetCount; i++)
                {
                    worksheet = m_sheets[i] as Excel.Worksheet;
                    if (worksheet != null)
                    {
                        if (worksheet.Name == sheetName)
                        {
                            range = worksheet.UsedRange;
                            int columnCount = range.Columns.Count;
                            int rowCount = range.Rows.Count;
                            gridValues = new object[rowCount, columnCount];
                            for (int row = 0; row < rowCount; row++)
                            {
                                // Checked once per row. The thrown exception is wrapped into an
                                // ExcelException by the catch below, and the finally block still
                                // closes the book.
                                if (m_cancel)
                                { throw new Exception("Canceled."); }

                                for (int col = 0; col < columnCount; col++)
                                { gridValues[row, col] = (range.Cells[row + 1, col + 1] as Excel.Range).Text; }
                            }
                            // Breaking leaves worksheet and range set so the finally block
                            // releases them; on non-matching sheets worksheet is nulled after
                            // release, so finally does not release it twice.
                            break;
                        }
                        ReleaseComObject(worksheet);
                        worksheet = null;
                    }
                }
            }
            catch (Exception ex)
            { throw new ExcelException("ExcelHandler2.GetExactValues", ex); }
            finally
            {
                if (range != null)
                { ReleaseComObject(range); }
                if (worksheet != null)
                { ReleaseComObject(worksheet); }
                DisposeBooks(filename, m_sheets, m_book, m_books);
            }
            // Null when no sheet had the requested name.
            return gridValues;
        }

        /// <summary>
        /// Releases in child-to-parent order: the sheets, then the book, then the workbooks
        /// collection. The book is closed without saving only when a filename is given, and each
        /// caller here passes the name of the file it opened.
        /// </summary>
        private void DisposeBooks(string filename, Excel.Sheets m_sheets, Excel.Workbook m_book, Excel.Workbooks m_books)
        {
            if (m_sheets != null)
            {
                ReleaseComObject(m_sheets);
                m_sheets = null;
            }
            if (m_book != null)
            {
                if (!string.IsNullOrEmpty(filename))
                { m_book.Close(false, filename, null); }
                ReleaseComObject(m_book);
                m_book = null;
            }
            if (m_books != null)
            {
                ReleaseComObject(m_books);
                m_books = null;
            }
        }

        #endregion.

        /// <summary>
        /// Returns sheets names from the specified Excel file.
        /// </summary>
        /// <param name="filename">The filename with full path.</param>
        public string[] GetSheetNames(string filename)
        {
            if (_disposed)
            { throw new ExcelException("ExcelHandler2 instance is disposed."); }

            Excel.Sheets m_sheets = null;
            Excel.Workbook m_book = null;
            Excel.Workbooks m_books = null;
            List<string> sheetNames = new List<string>();

            try
            {
                m_books = _app.Workbooks;
                m_book = m_books.Open(filename, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                m_sheets = m_book.Sheets;

                int sheetCount = m_sheets.Count;
                // Collects names in sheet order and leaves out entries that are not worksheets;
                // the finally block closes the book either way.
                for (int i = 1; i <= sheetCount; i++)
                {
                    Excel.Worksheet worksheet = m_sheets[i] as Excel.Worksheet;
                    if (worksheet != null)
                    {
                        sheetNames.Add(worksheet.Name);
                        ReleaseComObject(worksheet);
                    }
                }
            }
            catch (Exception ex)
            { throw new ExcelException("ExcelHandler2.GetSheetNames", ex); }
            finally { DisposeBooks(filename, m_sheets, m_book, m_books); }
            return sheetNames.ToArray();
        }

        #region Data Export Commands

        /// <summary>
        /// Builds a one-sheet workbook from dSet.Tables[0], writes every cell as text, and saves it
        /// in the Excel 97-2003 .xls format. Column 0 of the table is never written: table column
        /// iCol lands in sheet column iCol, and the per-column lists from ResolvePrefixSuffix are
        /// read at iCol - 1. Errors in the build and save steps come back through errorMsg and the
        /// returned code rather than as exceptions.
        /// </summary>
        public SvrTaskResult CreateExcelFromDataTable(NetDCDataFile dataFile, DataSet dSet, string savePath, bool doNotOverwrite, ref string errorMsg)
        {
            DataTable dtMain = dSet.Tables[0];
            errorMsg = null;
            if (_disposed)
            {
                errorMsg = "Excel disposed.";
                return SvrTaskResult.ExcelCreationFailed;
            }
            // Any data file that is not a USB data file counts as a network file. Only network
            // files get the up-front overwrite check; for USB files, overwriting is handled at
            // save time through the alert setting.
            bool netFile = !(dataFile is Console.Core.Sync.ComPort.UsbDCDataFile);
            if (netFile && File.Exists(savePath) && doNotOverwrite)
            {
                errorMsg = "'" + Path.GetFileName(savePath) + "' exists. Operation canceled";
                return SvrTaskResult.Canceled;
            }

            Excel.Workbook m_book = null;
            Excel.Worksheet worksheet = null;
            SvrTaskResult resultCode = SvrTaskResult.Success;
            try
            {
                m_book = _app.Workbooks.Add(1);
                worksheet = m_book.ActiveSheet as Excel.Worksheet;

                int colCount = dtMain.Columns.Count;
                // rowStart moves down as optional rows are written. With a meta row and visible
                // headers, the meta text sits in row 1, the headers in row 2, and the data starts
                // at row 3.
                int rowStart = 1;

                StringBuilder sb = new StringBuilder();
                List<string> prefixes = null;
                List<string> suffixes = null;
                List<string> checksumPrefixes = null;
                List<string> checksumSuffixes = null;
                List<char> leftPaddingChars = null;
                List<Byte> paddingLengths = null;
                CsvHandler.ResolvePrefixSuffix(dataFile, colCount, out prefixes, out suffixes, out checksumPrefixes, out checksumSuffixes, out leftPaddingChars, out paddingLengths);

                object[] values;
                // Write Meta Header if it exists
                if (dSet.Tables.Count > 1)
                {
                    // Whenever a second table exists, the meta table is looked up by this name;
                    // only the third field of its first row is written, into cell A1.
                    DataTable dtMeta = dSet.Tables["valberioValTbl"];
                    if (dtMeta.Rows.Count > 0)
                    {
                        values = dtMeta.Rows[0].ItemArray;
                        worksheet.Cells[rowStart++, 1] = values[2].ToString();
                    }
                }

                bool colRemove = dataFile.App.ColRemove;
                // Each written column is formatted as text ('@') before any value goes in, so
                // Excel stores the strings as they are instead of reinterpreting them as numbers
                // or dates.
                for (int iCol = 1; iCol < colCount; iCol++)
                {
                    (worksheet.Cells[1, iCol] as Excel.Range).EntireColumn.NumberFormat = "@";    // Text
                    // When ColRemove is set, the header row is left out and data starts one row
                    // higher. Header names are wrapped in the checksum prefix and suffix, not the
                    // data prefix and suffix.
                    if (!colRemove)
                    {
                        sb.Append(checksumPrefixes[iCol - 1]).Append(dtMain.Columns[iCol].ColumnName).Append(checksumSuffixes[iCol - 1]);
                        worksheet.Cells[rowStart, iCol] = sb.ToString();
                        // sb is reused across cells, so it is cleared after each one.
                        sb.Length = 0;
                    }
                }
                if (!colRemove)
                { rowStart++; }

                // Written as text 
                for (int iRow = 0; iRow < dtMain.Rows.Count; iRow++)
                {
                    values = dtMain.Rows[iRow].ItemArray;
                    for (int iCol = 1; iCol < colCount; iCol++)
                    {
                        sb.Append(prefixes[iCol - 1]);
                        // A non-default padding char pads the raw value on the left, and the
                        // prefix and suffix then wrap the result. For example, value 7 with '0'
                        // and length 3 becomes "007", and prefix "A" with an empty suffix gives
                        // "A007".
                        char leftChar = leftPaddingChars[iCol - 1];
                        if (leftChar != default(char))
                        {
                            sb.Append(values[iCol].ToString().PadLeft(paddingLengths[iCol - 1], leftChar));
                        }
                        else
                        { sb.Append(values[iCol].ToString()); }
                        sb.Append(suffixes[iCol - 1]);

                        (worksheet.Cells[iRow + rowStart, iCol] as Excel.Range).Value2 = sb.ToString();
                        sb.Length = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                // After a build failure the book is closed unsaved. resultCode then skips the save
                // block, but the wrapper is still released below.
                if (m_book != null)
                { m_book.Close(false, Type.Missing, Type.Missing); }
                errorMsg = "Excel error: " + ex.Message;
                resultCode = SvrTaskResult.ExcelCreationFailed;
            }

            // Write to file
            if (resultCode == SvrTaskResult.Success)
            {
                try
                {
                    // Network files have already passed the overwrite check, so alerts are turned
                    // off and SaveAs replaces an existing file without asking. For USB files,
                    // alerts are shown only when doNotOverwrite is set.
                    if (netFile)
                    { _app.DisplayAlerts = false; }
                    else
                    { _app.DisplayAlerts = doNotOverwrite; }

                    // xlExcel8 is the 97-2003 .xls format; after saving, the book is closed.
                    m_book.SaveAs(savePath, Excel.XlFileFormat.xlExcel8, Type.Missing, Type.Missing, false, false, Excel.XlSaveAsAccessMode.xlNoChange, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                    m_book.Close(true, Type.Missing, Type.Missing);                
                }
                catch (Exception ex)
                {
                    if (m_book != null)
                    { m_book.Close(false, Type.Missing, Type.Missing); }

                    // A save exception whose message contains "Cannot access" is reported as a
                    // creation failure; any other save exception is reported as a canceled save.
                    if (ex.Message.Contains("Cannot access"))
                    {
                        errorMsg = ex.Message;
                        resultCode = SvrTaskResult.ExcelCreationFailed;
                    }
                    else
                    {
                        errorMsg = "Canceled save.";
                        resultCode = SvrTaskResult.SaveCanceled;
                    }
                }
            }

            // Releases the book wrapper until its count reaches 0, whichever path was taken; the
            // loop starts from the count returned by the first release.
            if (m_book != null)
            {
                for (int i = ReleaseComObject(m_book); i != 0; )
                { i = ReleaseComObject(m_book); }
            }
            return resultCode;
        }
        
        #endregion

        #region Data Import Commands

        /// <summary>
        /// Reads one sheet and writes it into a new SQLite table in destFile, inside a single
        /// transaction. convertToText picks the reader and with it the array base: GetExactValues
        /// returns a 0-based array (startIndex 0) and GetValues a 1-based one (startIndex 1). Any
        /// failure after the database object exists rolls back, deletes destFile and rethrows the
        /// original exception.
        /// </summary>
        public void CreateSQLiteFromExcel(string sourceFile, string destFile, string tableName, string sheetName, bool hasColNames, bool overwrite, bool convertToText)
        {
            if (!File.Exists(sourceFile))
            { throw new Exception("'" + sourceFile + "' does not exist."); }

            // Create empty db.
            SQLiteHandler db2 = null;
            try
            {
                object[,] values = null;
                int startIndex;
                // The values are already copied from Excel. We cannot handle the rules see "_ConvertNoRules_"
                // Therefore we'll have to enforce text values, so date formatting isn't altered along the way.
                if (convertToText)
                {
                    // Text values:
                    values = this.GetExactValues(sourceFile, sheetName);
                    startIndex = 0;
                }
                else
                {
                    // General values:
                    values = this.GetValues(sourceFile, sheetName);
                    startIndex = 1;
                }
                // This check also covers a sheet name that matched nothing, since both readers
                // then return null.
                if (values == null || values.Length == 0)
                { throw new Exception("Excel sheet '" + sheetName + "' has no data."); }

                // An existing destination is deleted only when overwrite is true; otherwise the
                // import stops before any database is created.
                if (File.Exists(destFile))
                {
                    if (!overwrite)
                    { throw new Exception("'" + destFile + "' already exists."); }
                    else
                    { File.Delete(destFile); }
                }
                db2 = new SQLiteHandler();
                db2.DataSource = destFile;
                db2.CreateDB(overwrite);
                db2.Open();
                db2.BeginTransaction();

                if( m_cancel )
                { throw new Exception("Canceled."); }
                this._ConvertNoRules_(startIndex, values, hasColNames, db2, tableName);

                db2.CommitAndDisposeTrans();
                db2.Close();
            }
            catch
            {
                // db2 is still null if the failure happened while reading Excel or checking
                // destFile, so in those cases nothing is deleted and a destFile refused for lack
                // of overwrite stays untouched.
                if (db2 != null)
                {
                    db2.RollbackAndDisposeTrans();
                    db2.DeleteDB();
                }
                throw;
            }
        }

        #region Privates

        /// <summary>
        /// Turns the grid into a table. Column names come from the first grid row when hasColNames
        /// is set and are col1, col2 and so on otherwise. Every following row is inserted as
        /// strings through Convert.ToString, which turns null cells into empty strings.
        /// </summary>
        private void _ConvertNoRules_(int startIndex, object[,] values, bool hasColNames, SQLiteHandler database, string tableName)
        {
            int columnCount = values.GetLength(1);
            // Adding startIndex turns the row count into an exclusive upper bound for either base.
            // A 1-based grid with 4 rows has indexes 1..4 and GetLength(0) 4, so the bound is 5.
            int valueRowCount = values.GetLength(0) + startIndex;
            string[] colNames = new string[columnCount];

            int i = 0;
            if (hasColNames)
            {
                for (; i < columnCount; i++)
                { colNames[i] = Convert.ToString(values.GetValue(startIndex, i + startIndex)); }
            }
            else
            {
                for (; i < columnCount; i++)
                { colNames[i] = "col" + (i + 1).ToString(); }
            }
            database.CreateTable(tableName, colNames);
            database.SetInsertCommand(tableName, colNames);

            // Starts one row past the header when there is one: in a 1-based grid with headers,
            // row 1 holds the names and the data runs from row 2.
            for (int r = (hasColNames ? 1 : 0) + startIndex; r < valueRowCount; r++)
            {
                // Once the table and insert command are set up, colNames is reused as the buffer
                // for each row's values.
                for (i = 0; i < columnCount; i++)
                { colNames[i] = Convert.ToString(values.GetValue(r, i + startIndex)); }
                database.Insert(colNames);
            }
        }
       
        #endregion

        #endregion .
    }
}
