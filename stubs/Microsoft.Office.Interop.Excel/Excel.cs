// Stands in for Microsoft.Office.Interop.Excel (the Excel COM server), which cannot be had here.
// Only the members ExcelHandler2 calls; workbooks are read and written by NPOI (.xls and .xlsx).
// Indexes are 1-based as in a worksheet; a Range is a rectangle of one sheet.
using System;
using System.Collections.Generic;
using System.IO;
using NPOI.SS.UserModel;
using NPOI.HSSF.UserModel;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlFileFormat { xlExcel8 = 56 }
    public enum XlRangeValueDataType { xlRangeValueDefault = 10, xlRangeValueXMLSpreadsheet = 11 }
    public enum XlSaveAsAccessMode { xlNoChange = 1 }

    public class Application
    {
        public Application() { Workbooks = new Workbooks(this); }
        public Workbooks Workbooks { get; private set; }
        /// <summary>With alerts on, saving over an existing file is refused as a declined prompt would be.</summary>
        public bool DisplayAlerts { get; set; } = true;
        /// <summary>
        /// Quit does nothing in this stub, unlike Excel, which shuts the application down.
        /// </summary>
        public void Quit() { }
    }

    public class Workbooks
    {
        private readonly Application m_app;
        internal Workbooks(Application app) { m_app = app; }

        /// <summary>A new .xls book holding one empty sheet.</summary>
        public Workbook Add(object template)
        {
            // The template argument is ignored here, unlike Excel, which bases the new book on it.
            var wb = new HSSFWorkbook();
            wb.CreateSheet("Sheet1");
            return new Workbook(m_app, wb, null);
        }

        /// <summary>
        /// Only the file name is used; Excel's read-only, password and other options are ignored.
        /// </summary>
        public Workbook Open(string filename, params object[] options)
        {
            // Read into memory so the file is not held open.
            using (var ms = new MemoryStream(File.ReadAllBytes(filename)))
                return new Workbook(m_app, WorkbookFactory.Create(ms), filename);
        }
    }

    public class Workbook
    {
        private readonly Application m_app;
        private string m_path;
        internal readonly IWorkbook Book;

        internal Workbook(Application app, IWorkbook book, string path)
        {
            m_app = app; Book = book; m_path = path;
            Sheets = new Sheets(this);
        }

        public Sheets Sheets { get; private set; }
        public object ActiveSheet { get { return Sheets[Book.ActiveSheetIndex + 1]; } }

        public void SaveAs(object filename, object fileFormat, object password, object writeResPassword, object readOnlyRecommended,
            object createBackup, XlSaveAsAccessMode accessMode, object conflictResolution, object addToMru, object textCodepage,
            object textVisualLayout, object local)
        {
            // Only the file name is used. The book keeps the format it was made or read in, and
            // the passwords and other arguments Excel would apply are ignored.
            string path = (string)filename;
            if (m_app.DisplayAlerts && File.Exists(path))
                throw new IOException("A file named '" + path + "' already exists. Save declined.");
            Write(path);
            m_path = path;
        }

        public void Close(object saveChanges, object filename, object routeWorkbook)
        {
            // The file name and routing arguments are ignored, and a book never saved is closed
            // unsaved where Excel would ask for a name.
            if (saveChanges is bool && (bool)saveChanges && m_path != null)
                Write(m_path);
            Book.Close();
        }

        private void Write(string path)
        {
            // Failures surface as IOException here, not as the COMException Excel raises.
            try
            {
                using (var fs = new FileStream(path, FileMode.Create, FileAccess.Write))
                    Book.Write(fs, true);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            { throw new IOException("Cannot access '" + path + "'. " + ex.Message, ex); }
        }
    }

    public class Sheets
    {
        private readonly Workbook m_book;
        internal Sheets(Workbook book) { m_book = book; }
        public int Count { get { return m_book.Book.NumberOfSheets; } }
        public object this[object index] { get { return new Worksheet(m_book, m_book.Book.GetSheetAt(Convert.ToInt32(index) - 1)); } }
    }

    public class Worksheet
    {
        internal readonly Workbook Book;
        internal readonly ISheet Sheet;
        internal Worksheet(Workbook book, ISheet sheet) { Book = book; Sheet = sheet; }

        public string Name { get { return Sheet.SheetName; } }
        public Range Cells { get { return new Range(this, 1, 1, 1048576, 16384); } }

        /// <summary>From the first to the last cell that holds anything; A1 alone for an empty sheet.</summary>
        public Range UsedRange
        {
            get
            {
                int r1 = int.MaxValue, r2 = 0, c1 = int.MaxValue, c2 = 0;
                for (int r = Sheet.FirstRowNum; r <= Sheet.LastRowNum; r++)
                {
                    IRow row = Sheet.GetRow(r);
                    if (row == null || row.LastCellNum <= 0) continue;
                    r1 = Math.Min(r1, r + 1); r2 = r + 1;
                    c1 = Math.Min(c1, row.FirstCellNum + 1); c2 = Math.Max(c2, row.LastCellNum);
                }
                return r2 == 0 ? new Range(this, 1, 1, 1, 1) : new Range(this, r1, c1, r2, c2);
            }
        }
    }

    public class Range
    {
        private enum Part { Cells, Rows, Columns }
        private readonly Worksheet m_ws;
        private readonly int m_r1, m_c1, m_r2, m_c2;
        private readonly Part m_part;

        internal Range(Worksheet ws, int r1, int c1, int r2, int c2) : this(ws, r1, c1, r2, c2, Part.Cells) { }
        private Range(Worksheet ws, int r1, int c1, int r2, int c2, Part part)
        { m_ws = ws; m_r1 = r1; m_c1 = c1; m_r2 = r2; m_c2 = c2; m_part = part; }

        public Range Cells { get { return new Range(m_ws, m_r1, m_c1, m_r2, m_c2); } }
        public Range Rows { get { return new Range(m_ws, m_r1, m_c1, m_r2, m_c2, Part.Rows); } }
        public Range Columns { get { return new Range(m_ws, m_r1, m_c1, m_r2, m_c2, Part.Columns); } }
        public Range EntireColumn { get { return new Range(m_ws, 1, m_c1, 1048576, m_c2); } }

        public int Count
        {
            get
            {
                int rows = m_r2 - m_r1 + 1, cols = m_c2 - m_c1 + 1;
                return m_part == Part.Rows ? rows : m_part == Part.Columns ? cols : rows * cols;
            }
        }

        /// <summary>A cell relative to this range's top left; setting it sets the cell's value.</summary>
        public object this[object rowIndex, object columnIndex]
        {
            get { return new Range(m_ws, m_r1 + Convert.ToInt32(rowIndex) - 1, m_c1 + Convert.ToInt32(columnIndex) - 1, m_r1 + Convert.ToInt32(rowIndex) - 1, m_c1 + Convert.ToInt32(columnIndex) - 1); }
            set { ((Range)this[rowIndex, columnIndex]).Value2 = value; }
        }

        /// <summary>Setting "@" makes the columns text columns.</summary>
        public object NumberFormat
        {
            set
            {
                IWorkbook wb = m_ws.Book.Book;
                ICellStyle style = wb.CreateCellStyle();
                style.DataFormat = wb.CreateDataFormat().GetFormat(Convert.ToString(value));
                // The style goes to whole columns as their default, unlike Excel, which formats
                // just the range's cells; cells that already exist keep their style.
                for (int c = m_c1; c <= m_c2; c++)
                    m_ws.Sheet.SetDefaultColumnStyle(c - 1, style);
            }
        }

        /// <summary>The top-left cell's value as shown, by its number format.</summary>
        public object Text
        {
            get
            {
                ICell cell = GetCell(m_r1, m_c1, false);
                if (cell == null) return "";
                var fmt = new DataFormatter();
                return cell.CellType == CellType.Formula
                    ? fmt.FormatCellValue(cell, m_ws.Book.Book.GetCreationHelper().CreateFormulaEvaluator())
                    : fmt.FormatCellValue(cell);
            }
        }

        public object Value2
        {
            get { return ValueOf(GetCell(m_r1, m_c1, false), false); }
            set
            {
                ICell cell = GetCell(m_r1, m_c1, true);
                if (value == null) cell.SetBlank();
                else if (value is string) cell.SetCellValue((string)value);
                else if (value is bool) cell.SetCellValue((bool)value);
                else if (value is DateTime) cell.SetCellValue((DateTime)value);
                else if (value is IConvertible) cell.SetCellValue(Convert.ToDouble(value));
                else cell.SetCellValue(value.ToString());
            }
        }

        /// <summary>One cell gives its value; more give a 1-based [row, column] array.</summary>
        public object get_Value(object rangeValueDataType)
        {
            if (rangeValueDataType is XlRangeValueDataType && (XlRangeValueDataType)rangeValueDataType != XlRangeValueDataType.xlRangeValueDefault)
                throw new NotSupportedException("Only xlRangeValueDefault is supported.");
            if (m_r1 == m_r2 && m_c1 == m_c2)
                return ValueOf(GetCell(m_r1, m_c1, false), true);
            var values = (object[,])Array.CreateInstance(typeof(object), new[] { m_r2 - m_r1 + 1, m_c2 - m_c1 + 1 }, new[] { 1, 1 });
            for (int r = m_r1; r <= m_r2; r++)
                for (int c = m_c1; c <= m_c2; c++)
                    values[r - m_r1 + 1, c - m_c1 + 1] = ValueOf(GetCell(r, c, false), true);
            return values;
        }

        private ICell GetCell(int r, int c, bool create)
        {
            ISheet sheet = m_ws.Sheet;
            IRow row = sheet.GetRow(r - 1);
            if (row == null)
            {
                if (!create) return null;
                row = sheet.CreateRow(r - 1);
            }
            ICell cell = row.GetCell(c - 1);
            if (cell == null && create)
            {
                cell = row.CreateCell(c - 1);
                ICellStyle colStyle = sheet.GetColumnStyle(c - 1);
                if (colStyle != null) cell.CellStyle = colStyle;
            }
            return cell;
        }

        /// <summary>Numbers as double; with dates, date-formatted numbers as DateTime.</summary>
        private static object ValueOf(ICell cell, bool dates)
        {
            if (cell == null) return null;
            CellType type = cell.CellType == CellType.Formula ? cell.CachedFormulaResultType : cell.CellType;
            switch (type)
            {
                case CellType.String: return cell.StringCellValue;
                case CellType.Boolean: return cell.BooleanCellValue;
                case CellType.Numeric:
                    if (dates && DateUtil.IsCellDateFormatted(cell)) return cell.DateCellValue;
                    return cell.NumericCellValue;
                // Errors come back as NPOI's error code, not as the Int32 error values Excel
                // gives.
                case CellType.Error: return (int)cell.ErrorCellValue;
                default: return null;
            }
        }
    }
}
