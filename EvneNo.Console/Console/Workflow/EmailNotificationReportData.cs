/*
 * Data contract holding the ids of an email notification report, with a validity check.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace EvneNo.Console.Workflow
{
    [DataContract (Namespace = "http://www.evneno.com")]
    public class EmailNotificationReportData
    {
        [DataMember]
        public Guid FileId { get; set; }

        [DataMember]
        public int? SearchId { get; set; }

        [DataMember]
        public Guid? OwnerId { get; set; }

        [DataMember]
        public List<int> EndpointsIds { get; set; }

        /// <summary>
        /// FileId is not checked. OwnerId and SearchId must be set and IsEmpty must report
        /// EndpointsIds as non-empty, so an empty list makes this false.
        /// </summary>
        public bool IsValid
        {
            get { return OwnerId.HasValue && SearchId.HasValue && !EndpointsIds.IsEmpty(); }
        }
    }
}
