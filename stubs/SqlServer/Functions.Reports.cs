// Stands in for the server's date functions that a report's time series groups by (func_GetDay,
// func_GetFirstDayOf{Week,Month,Year}): the start of the day, week (Sunday, the invariant culture's
// first day, as the date filters count weeks), month or year of a date, as the database stores dates.
// The library renders them as dbo.name(...), which the stand-in's Db runs without the dbo. prefix.
using System;
using System.Data.SQLite;
using System.Globalization;
using EvneNo.Data;

namespace SqlServer
{
    static class ReportsFunctions
    {
        public static object Truncate(object value, Func<DateTime, DateTime> start)
        {
            if (value == null || value is DBNull)
            {
                return null;
            }
            var date = value is DateTime time ? time : DateTime.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            return SqlHelper.GetDateFullString(start(date.Date));
        }
    }

    [SQLiteFunction(Name = "func_GetDay", Arguments = 1, FuncType = FunctionType.Scalar)]
    class GetDay : SQLiteFunction
    {
        public override object Invoke(object[] args) => ReportsFunctions.Truncate(args[0], d => d);
    }

    [SQLiteFunction(Name = "func_GetFirstDayOfWeek", Arguments = 1, FuncType = FunctionType.Scalar)]
    class GetFirstDayOfWeek : SQLiteFunction
    {
        public override object Invoke(object[] args) => ReportsFunctions.Truncate(args[0],
            d => d.AddDays(-(((int)d.DayOfWeek - (int)CultureInfo.InvariantCulture.DateTimeFormat.FirstDayOfWeek + 7) % 7)));
    }

    [SQLiteFunction(Name = "func_GetFirstDayOfMonth", Arguments = 1, FuncType = FunctionType.Scalar)]
    class GetFirstDayOfMonth : SQLiteFunction
    {
        public override object Invoke(object[] args) => ReportsFunctions.Truncate(args[0], d => new DateTime(d.Year, d.Month, 1));
    }

    [SQLiteFunction(Name = "func_GetFirstDayOfYear", Arguments = 1, FuncType = FunctionType.Scalar)]
    class GetFirstDayOfYear : SQLiteFunction
    {
        public override object Invoke(object[] args) => ReportsFunctions.Truncate(args[0], d => new DateTime(d.Year, 1, 1));
    }
}
