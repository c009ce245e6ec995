using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace EvneNo.Scheduling
{
    /// <summary>How a schedule starts its runs.</summary>
    public enum ScheduleType
    {
        /// <summary>No schedule is set.</summary>
        None,

        /// <summary>Runs only when asked to.</summary>
        Manual,

        /// <summary>Runs once, at its start boundary.</summary>
        OneTime,

        /// <summary>Runs every DaysInterval days from its start boundary.</summary>
        Daily,
    }

    /// <summary>A trigger by day: every DaysInterval days; 0 runs once.</summary>
    [DataContract(Namespace = DataContracts.Namespace)]
    public class ScheduleByDay
    {
        [XmlAttribute]
        [DataMember]
        public int DaysInterval { get; set; }
    }

    /// <summary>
    /// When a job runs: its start boundary, its day trigger, whether it is enabled, and when it last
    /// started and finished. Stored as XML.
    /// </summary>
    [XmlType("ScheduleBase")]
    [DataContract(Namespace = DataContracts.Namespace)]
    public class Schedule
    {
        ScheduleType type;

        [DataMember]
        public bool Enabled { get; set; }

        [DataMember]
        public DateTime StartBoundary { get; set; }

        [DataMember]
        public DateTime? EndBoundary { get; set; }

        /// <summary>When the job was put into the schedule (UTC).</summary>
        [DataMember]
        public DateTime ScheduleTime { get; set; }

        [DataMember]
        public ScheduleByDay ScheduleByDay { get; set; }

        /// <summary>With a day trigger, OneTime (interval 0) or Daily; without one, the type set.</summary>
        [DataMember]
        public ScheduleType ScheduleType
        {
            get => ScheduleByDay == null ? type : ScheduleByDay.DaysInterval == 0 ? ScheduleType.OneTime : ScheduleType.Daily;
            set => type = value;
        }

        /// <summary>When the last run started.</summary>
        [DataMember]
        public DateTime? StartRun { get; set; }

        /// <summary>When the last successful run ended.</summary>
        [DataMember]
        public DateTime? LastRun { get; set; }

        public bool ShouldSerializeEndBoundary() => EndBoundary.HasValue;

        public bool ShouldSerializeStartRun() => StartRun.HasValue;

        public bool ShouldSerializeLastRun() => LastRun.HasValue;

        /// <summary>Whether the last run succeeded.</summary>
        protected virtual bool IsSuccessful() => true;

        /// <summary>
        /// Records a run that ended now: a run with no start time starts now, and a successful run
        /// (or the first one) becomes the last run.
        /// </summary>
        public void UpdateRunTimes(DateTime now)
        {
            StartRun = StartRun ?? now;
            LastRun = IsSuccessful() || LastRun == null ? now : LastRun;
        }

        /// <summary>Whether the timing differs from the old schedule's, so runs count again from the new one.</summary>
        public bool NeedsReschedule(Schedule old)
        {
            if (old == null)
            {
                throw new ArgumentNullException(nameof(old));
            }

            return old.ScheduleType != ScheduleType || old.StartBoundary != StartBoundary
                || old.ScheduleByDay?.DaysInterval != ScheduleByDay?.DaysInterval || old.EndBoundary != EndBoundary;
        }

        public string Serialize() => Serialization.Serializer.Serialize(this);
    }
}
