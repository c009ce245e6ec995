// Stands in for the server's func_Console_FormatAuditLogInformation(type, information): an audit
// entry's information as the audit log shows it, its stored arguments put into the format its
// AuditType names (Audit.FormatInformation); the audit filter matches the information through it.
using System;
using System.Data.SQLite;
using System.Reflection;
using EvneNo.Console.Auditing;

namespace SqlServer
{
    [SQLiteFunction(Name = "func_Console_FormatAuditLogInformation", Arguments = 2, FuncType = FunctionType.Scalar)]
    class FormatAuditLogInformation : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            var information = args[1] as string;
            var type = args[0] is long number ? Enum.GetName(typeof(AuditType), (int)number) : null;
            var format = type == null ? null : typeof(AuditType).GetField(type).GetCustomAttribute<AuditTypeDescriptorAttribute>()?.Format;
            return Audit.FormatInformation(information, format);
        }
    }
}
