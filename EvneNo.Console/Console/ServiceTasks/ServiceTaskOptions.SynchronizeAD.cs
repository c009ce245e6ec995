/*
 * Holds the options for the SynchronizeADUsers task: a fallback owner and a nullable number of
 * days to keep entries that were not found.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace EvneNo.Console.ServiceTasks
{
    [DataContract(Namespace = "http://www.evneno.com")]
    public class SynchronizeADUsersTaskOptions : ServiceTaskOptions, IFallbackOwnerProvider
    {
        public const int DefaultDaysToKeepNotFound = 30;

        [DataMember]
        public NameValuePair<System.Guid> FallbackOwner
        {
            get;
            set;
        }

        /// <summary>
        /// New instances start at DefaultDaysToKeepNotFound (30). The value is nullable and is
        /// always written to the serialized form.
        /// </summary>
        [DataMember]
        public int? DaysToKeepNotFound { get; set; } = DefaultDaysToKeepNotFound;
    }
}
