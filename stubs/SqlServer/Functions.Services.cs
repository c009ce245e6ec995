// Stands in for SQL Server's built-in DATALENGTH: the bytes of a value (a blob's length, text as
// UTF-16), bound to every connection of the stand-in database.
using System;
using System.Data.SQLite;
using System.Text;

namespace SqlServer
{
    [SQLiteFunction(Name = "DATALENGTH", Arguments = 1, FuncType = FunctionType.Scalar)]
    class DataLength : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            switch (args[0])
            {
                case byte[] bytes:
                    return (long)bytes.Length;
                case string text:
                    return (long)Encoding.Unicode.GetByteCount(text);
                case null:
                case DBNull _:
                    return null;
                default:
                    return (long)Encoding.Unicode.GetByteCount(Convert.ToString(args[0]));
            }
        }
    }
}
