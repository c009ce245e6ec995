/*
 * Represents one row of the ServiceTasks table as a Schedule, holding the task type, id, location
 * and status flags. TaskEquals compares two schedules by task identity. OnExecuted records the
 * outcome of a run back to the database, retrying transient SQL errors. For one-time schedules,
 * OnExecuted hands off to UpdateFlags, which writes only the Flags column. IsSuccessful reads the
 * same Flags value that OnExecuted and UpdateFlags persist.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Security;
using System.Xml.Serialization;
using EvneNo.Console.Data;
using EvneNo.Console.Endpoints;
using EvneNo.Console.Replication;
using EvneNo.Console.Security;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;
using EvneNo.Scheduling;

namespace EvneNo.Console.ServiceTasks
{
    /// <summary>
    /// Contains all fields of the ServiceTask table
    /// </summary>
    [XmlType("Schedule")]
    [DataContract(Namespace = "http://www.evneno.com")]
    public class ServiceSchedule : Schedule
    {
        /// <summary>
        /// New schedules start enabled and with no recorded start or last run time.
        /// </summary>
        public ServiceSchedule()
        {
            Enabled = true;
            LastRun = null;
            StartRun = null;
        }

        public static ServiceSchedule FromXmlString(string xml)
        {
            return Serialization.Serializer.Deserialize<ServiceSchedule>(xml);
        }


        #region Properties

        /// <summary>
        /// Flags is excluded from the XML form, so it travels only through the database columns
        /// written below.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", MessageId = "Flags")]
        [XmlIgnore]
        [DebugLog]
        public ServiceTaskFlags Flags { get; set; }

        [XmlIgnore]
        [DebugLog]
        public bool HasDefinition { get; set; }

        #endregion

        /// <summary>
        /// Schedules must share Type and HasDefinition to match. Only when both have a definition
        /// is Id compared as well, so two schedules without a definition and of the same Type are
        /// equal whatever their Ids. Throws ArgumentNullException on null.
        /// </summary>
        public bool TaskEquals(ServiceSchedule schedule)
        {
            if (schedule == null)
            {
                throw new ArgumentNullException("schedule");
            }

            if (Type != schedule.Type || HasDefinition != schedule.HasDefinition)
            {
                return false;
            }

            return !HasDefinition || (Id == schedule.Id);
        }

        /// <summary>
        /// success true means the run succeeded, false means it failed, and null means it was
        /// aborted. Each attempt opens its own connection and serializable transaction.
        /// </summary>
        public void OnExecuted(Boolean? success, IEventLoggerScope scope)
        {
            if (scope == null)
            {
                throw new ArgumentNullException("scope");
            }
            
            // Attempt budget for retryable SQL errors. The counter is decremented before it is
            // tested, so there are five attempts in total: after the fifth failure n reaches 0 and
            // the error is logged instead of retried.
            int n = 5;
            Action<Exception> action1 = (Exception exceptionLocal) => ExceptionHelper.LogException(exceptionLocal, "The service job could not be updated.", scope);
            while (true)
            {
                try
                {
                    // One-time schedules skip the run-time update and write the current Flags
                    // unchanged. Passing false makes UpdateFlags rethrow, so its errors reach the
                    // catch blocks below and can be retried.
                    if (ScheduleType == ScheduleType.OneTime)
                    {
                        UpdateFlags(false);
                        break;
                    }

                    // Captured once per attempt and passed to UpdateRunTimes, so a retry uses a
                    // fresh timestamp.
                    DateTime now = DateTime.Now;
                    using (IDb db = DbHelper.Create())
                    {
                        db.BeginTransaction(System.Data.IsolationLevel.Serializable);
                        // A successful run of a task flagged RemoveWhenDone deletes the row
                        // instead of updating it. A failed or aborted run keeps the row.
                        if (success == true && Flags.HasFlag(ServiceTaskFlags.RemoveWhenDone))
                        {

#pragma warning disable 612, 618
                            var cs = new SqlDelete(DbSchema.ServiceTasks);
#pragma warning restore 612, 618
                            cs.Where.Add(DbSchema.ServiceTasks.Id, SqlComparisonOperator.Equal, Id.ToString());

                            db.ExecuteNonQuery(cs);
                        }
                        else
                        {
                            db.SetDeadlockPriority();

                            UpdateRunTimes(now);
#pragma warning disable 612, 618
                            var cs = new SqlUpdate(DbSchema.ServiceTasks);
#pragma warning restore 612, 618
                            // The flag edits only set or clear bits, so repeating them on a retry
                            // gives the same Flags value. InProgress is always cleared. Success
                            // and Failure are kept mutually exclusive, and an aborted run (null)
                            // clears both and sets Aborted.
                            Flags &= ~ServiceTaskFlags.InProgress;
                            if (success != null)
                            {
                                Flags &= ~ServiceTaskFlags.Aborted;
                                if (success == true)
                                {
                                    Flags |= ServiceTaskFlags.Success;
                                    Flags &= ~ServiceTaskFlags.Failure;
                                }
                                else
                                {
                                    Flags |= ServiceTaskFlags.Failure;
                                    Flags &= ~ServiceTaskFlags.Success;
                                }
                            }
                            else
                            {
                                // The mask ~Success & ~Failure clears both bits in one step.
                                Flags &= ~ServiceTaskFlags.Success & ~ServiceTaskFlags.Failure;
                                Flags |= ServiceTaskFlags.Aborted;
                            }

                            cs.AddField(DbSchema.ServiceTasks.Flags, (int)Flags);
                            // StartRun and LastRun are read with .Value after UpdateRunTimes, and
                            // both are converted to UTC before being formatted for storage.
                            cs.AddField(DbSchema.ServiceTasks.StartRun, SqlHelper.GetDateFullString(StartRun.Value.ToUniversalTime()));
                            cs.AddField(DbSchema.ServiceTasks.LastRun, SqlHelper.GetDateFullString(LastRun.Value.ToUniversalTime()));

                            cs.Where.Add(DbSchema.ServiceTasks.Id, SqlComparisonOperator.Equal, Id.ToString());

                            db.ExecuteNonQuery(cs);
                        }
                        db.CommitTransaction(true);
                    }
                    break;
                }
                catch (System.Data.SqlClient.SqlException sqlException)
                {
                    // Only errors that SqlHelper.IsSafeError accepts are retried. Any other
                    // SqlException or exception is logged once and ends the method without
                    // rethrowing.
                    if (SqlHelper.IsSafeError(sqlException))
                    {
                        if (--n > 0)
                        {
                            scope.Log("Retrying...");
                            continue;
                        }
                        action1(sqlException);
                        break;
                    }
                    action1(sqlException);
                    break;
                }
                catch(Exception exception)
                {
                    action1(exception);
                    break;
                }
            }
        }

        /// <summary>
        /// Any Flags value without the Failure bit counts as success, including Aborted and a
        /// schedule that has never run.
        /// </summary>
        protected override bool IsSuccessful()
        {
            return !Flags.HasFlag(ServiceTaskFlags.Failure);
        }

        [SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", MessageId = "Flags")]
        public void UpdateFlags(bool catchException = true)
        {
            using (IDb db = DbHelper.Create())
            {
                try
                {
                    db.BeginTransaction(System.Data.IsolationLevel.Serializable);

                    db.SetDeadlockPriority();

#pragma warning disable 612, 618
                    var cs = new SqlUpdate(DbSchema.ServiceTasks);
#pragma warning restore 612, 618
                    cs.AddField(DbSchema.ServiceTasks.Flags, (int)Flags);
                    cs.Where.Add(DbSchema.ServiceTasks.Id, SqlComparisonOperator.Equal, Id.ToString());

                    db.ExecuteNonQuery(cs);
                    db.CommitTransaction(true);
                }
                catch (Exception exception)
                {
                    if (!catchException)
                    {
                        throw;
                    }

                    ExceptionHelper.LogException(exception, "Service job flags could not be updated.");
                }
            }
        }


        /// <summary>
        /// Type, Id and Location are data-contract members but are left out of the XML form.
        /// </summary>
        [XmlIgnore]
        [DebugLog]
        [DataMember]
        public ServiceTaskTypes Type { get; set; }

        [XmlIgnore]
        [DebugLog]
        [DataMember]
        public Guid Id { get; set; }

        [XmlIgnore]
        [DebugLog]
        [DataMember]
        public ReplicationNodeType Location { get; set; }

        /// <summary>
        /// True while Id still holds Guid.Empty, the value a Guid has when it is never assigned.
        /// </summary>
        [XmlIgnore]
        [DebugLog]
        public bool IsNew
        {
            get
            {
                return Id == Guid.Empty;
            }
        }
    }
}
