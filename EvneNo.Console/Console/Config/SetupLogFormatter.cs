/*
 * Turns a logging entry into a single line: local ISO date, time, uppercased severity, a tab, then
 * the message indented by priority. Each extended property follows on its own padded line, and
 * there is no newline after the last one.
 */
using System;
using System.Diagnostics;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Microsoft.Practices.EnterpriseLibrary.Logging.Formatters;
using System.Text;

namespace EvneNo.Console.Config
{
    /// <summary>
    /// Formats the log message the way we like.
    /// </summary>
    public class SetupLogFormatter : ILogFormatter
    {
        public string Format(LogEntry log)
        {
            if (log == null)
            {
                // A null entry yields null, not an empty string.
                return null;
            }

            var localTimeStamp = log.TimeStamp.ToLocalTime();

            string eventTypeStr;

            switch (log.Severity)
            {
                case TraceEventType.Information:
                    eventTypeStr = "info";
                    break;
                case TraceEventType.Verbose:
                    eventTypeStr = "debug";
                    break;
                default:
                    // Other severities use their enum name, so Warning prints as WARNING.
                    eventTypeStr = log.Severity.ToString();
                    break;
            }

            var message = new StringBuilder();

            // Adds Priority − 1 four-space indents. For example, Priority 3 gives two indents, and
            // Priority 1 or lower gives none.
            Action<StringBuilder> idtnAdd = builder =>
        {
            for (var i = log.Priority - 1; i-- > 0;)
                builder.Append("    ");
        };

            idtnAdd(message);
            message.Append(log.Message);

            var logStr = $"{TextFormatter.FormatFixedIsoDate(localTimeStamp)} {TextFormatter.FormatFixedTime(localTimeStamp)} {eventTypeStr.ToUpper()}\t{message}";

            if (log.ExtendedProperties.IsEmpty())
            {
                return logStr;
            }

            var sb = new StringBuilder(logStr);
            sb.AppendLine();

            var last = log.ExtendedProperties.Count - 1;
            var i2 = 0;

            foreach (var prop in log.ExtendedProperties)
            {
                // The fixed padding lines property text up under the message column, followed by
                // the same priority indent as the message.
                sb.Append("                              \t\t");
                idtnAdd(sb);
                sb.AppendFormat("{0}: {1}", prop.Key, prop.Value);

                // Currently StringBuilder/Logger doesn't add a new line at the end, so we have to do this hack.
                if (i2++ != last)
                {
                    sb.AppendLine();
                }
            }

            return sb.ToString();
        }
    }    
}
