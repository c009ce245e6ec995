// Stands in for the server's scalar functions that the search results grid calls (conv_IdentityType,
// conv_MatchActions, conv_WorkflowStatus, func_Console_GetCustomTypeName, func_MaskMatch): the library
// renders them as dbo.name(...), which the stand-in's Db runs without the dbo. prefix.
using System;
using System.Data.SQLite;
using System.Linq;
using EvneNo;
using EvneNo.ClientSettings.Common.Masking;
using EvneNo.Console.Endpoints;
using EvneNo.Console.Workflow;

namespace SqlServer
{
    static class ResultsFunctions
    {
        /// <summary>The identity type whose attributes carry the number the clients report.</summary>
        public static IdentityType? FindType(object typeId) => typeId is long id
            ? EnumUtility.GetValuesAsList<IdentityType>().Cast<IdentityType?>().FirstOrDefault(t => typeof(IdentityType).GetField(t.ToString())
                .GetCustomAttributes(typeof(IdentityTypeIdAttribute), false).Cast<IdentityTypeIdAttribute>().Any(a => a.Id == id))
            : null;

        public static string Name<T>(object value) where T : struct =>
            value is long number ? ((Enum)Enum.ToObject(typeof(T), number)).GetNameFromValue() : null;
    }

    [SQLiteFunction(Name = "conv_IdentityType", Arguments = 1, FuncType = FunctionType.Scalar)]
    class ConvIdentityType : SQLiteFunction
    {
        public override object Invoke(object[] args) => ResultsFunctions.FindType(args[0])?.GetNameFromValue();
    }

    [SQLiteFunction(Name = "conv_MatchActions", Arguments = 1, FuncType = FunctionType.Scalar)]
    class ConvMatchActions : SQLiteFunction
    {
        public override object Invoke(object[] args) => ResultsFunctions.Name<MatchActions>(args[0]);
    }

    [SQLiteFunction(Name = "conv_WorkflowStatus", Arguments = 1, FuncType = FunctionType.Scalar)]
    class ConvWorkflowStatus : SQLiteFunction
    {
        public override object Invoke(object[] args) => ResultsFunctions.Name<WorkflowStatus>(args[0]);
    }

    /// <summary>The name stored with a match of a custom type.</summary>
    [SQLiteFunction(Name = "func_Console_GetCustomTypeName", Arguments = 2, FuncType = FunctionType.Scalar)]
    class GetCustomTypeName : SQLiteFunction
    {
        public override object Invoke(object[] args) => args[1] as string;
    }

    /// <summary>A match as its type's mask shows it: every character a '*', save the last four for LeaveLastFour.</summary>
    [SQLiteFunction(Name = "func_MaskMatch", Arguments = 2, FuncType = FunctionType.Scalar)]
    class MaskMatch : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            if (!(args[0] is string match))
            {
                return null;
            }
            var type = ResultsFunctions.FindType(args[1]);
            var mask = type == null ? MaskType.Nothing
                : TypeHelper.GetCustomAttribute<IdentityTypeConfigAttribute>(typeof(IdentityType).GetField(type.ToString()), false)?.MaskType ?? MaskType.Nothing;
            var keep = mask == MaskType.LeaveLastFour ? Math.Min(4, match.Length) : 0;
            return new string('*', match.Length - keep) + match.Substring(match.Length - keep);
        }
    }
}
