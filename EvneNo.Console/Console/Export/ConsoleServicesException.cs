using System;

namespace EvneNo.Console.Services.Console
{
    /// <summary>An error of the console's services, told apart by its code (a cancelled operation, ...).</summary>
    public class ConsoleServicesException : Exception
    {
        public ConsoleServicesException(ErrorCode code, string message = null, Exception innerException = null)
            : base(message ?? code.ToString(), innerException)
        {
            Code = code;
        }

        public ErrorCode Code { get; }
    }
}
