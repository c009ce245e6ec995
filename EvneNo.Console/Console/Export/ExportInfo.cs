/*
 * Describes one export job on top of the base format settings: its data range, schedule,
 * destinations and masking. Destination problems are collected from each destination's own Verify,
 * and timestamp tokens in text can be expanded when the export runs.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Runtime.Serialization;
using System.Security.AccessControl;
using System.Text.RegularExpressions;
using EvneNo.Console.Config;
using EvneNo.Console.ServiceTasks;
using EvneNo.Scheduling;
using EvneNo.Security;

namespace EvneNo.Console.Export
{
    [DataContract(Namespace = "http://www.evneno.com"), KnownType(typeof(FolderExportDestination)), KnownType(typeof(MailExportDestination))]
    public class ExportInfo : ExportConfigBase
    {
        private static readonly Regex timestampRegex = new Regex("%timestamp%", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        private static readonly Regex customTimestampRegex = new Regex(@"\%timestamp:(.*?)\%", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        private const string TimestampFormat = "yyyy-MM-dd hh.mm.ss";
        
        public ExportInfo()
        {
            Destinations = new List<IExportDestination>();
        }

        [DataMember]
        public DataRange Range { get; set; }

        [DataMember]
        public ServiceSchedule Schedule { get; set; }

        [DataMember]
        public List<IExportDestination> Destinations { get; set; }

        [DataMember]
        public bool Mask { get; set; }


        /// <summary>
        /// A manual or missing schedule, or an empty destination list, makes the export count as
        /// unscheduled.
        /// </summary>
        public bool IsScheduled { get { return Schedule != null && Schedule.ScheduleType != ScheduleType.Manual && !Destinations.IsEmpty(); } }

        /// <summary>
        /// Replaces "%timestamp%" with the local time in the default format, then each
        /// "%timestamp:FORMAT%" with that FORMAT, both from one captured time; "%timestamp:%" gets
        /// the default format. Matching ignores case. If formatting throws, the exception is
        /// handled and the text replaced so far is returned.
        /// </summary>
        public static string ApplyTimestampReplacement(string input)
        {
            if (string.IsNullOrWhiteSpace(input)) { return input; }

            string result = input;
            try
            {
                var now = DateTime.Now;
                result = timestampRegex.Replace(result, now.ToString(TimestampFormat));
                // processing the custom timestamp format
                result = customTimestampRegex.Replace(result, m => now.ToString(m.Groups[1].Value.IsNullOrWhiteSpace() ? TimestampFormat : m.Groups[1].Value));
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandleException(ex, false);
            }
            return result;
        }

        /// <summary>
        /// Returns null, not an empty list, when there are no destinations or when all of them
        /// verify.
        /// </summary>
        public static List<string> GetErrors(List<IExportDestination> destinations)
        {
            if (destinations == null || destinations.Count == 0) { return null; }

            var list = new List<string>();
            foreach (IExportDestination destination in destinations)
            {
                string error;
                if (!destination.Verify(out error))
                {
                    list.Add(error);
                }
            }

            return list.Count == 0 ? null : list;
        }
        
        public List<string> GetErrors()
        {
            return GetErrors(Destinations);
        }

        public bool IgnoreTotal { get; set; }

        /// <summary>
        /// Totals are counted only for unscheduled exports, only when the global progress setting
        /// is on and IgnoreTotal is false.
        /// </summary>
        public bool CalculateTotal { get { return !IgnoreTotal && !IsScheduled && GlobalSettings.Current.Export.ShowProgress; } }
    }
}
