using System;

namespace Console.Core.Database2
{
    /// <summary>
    /// Raised by ExcelHandler2 when the workbook engine cannot be started or a workbook cannot be read.
    /// </summary>
    class ExcelException : Exception
    {
        public ExcelException(string message) : base(message) { }
        public ExcelException(string message, Exception inner) : base(message, inner) { }
    }
}
