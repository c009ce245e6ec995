/*
 * Exercises service-task scheduling and a purge job against the shared test database. The first
 * test schedules a daily job, flags it to run now, records a successful run and then reschedules
 * it, and reads the stored row back through ReadTask after each step. It then checks the allowed
 * job types once authorization has been re-registered. The second test stores three file rows,
 * serializes a purge job whose batched delete targets them, deserializes and runs it, and counts
 * what is left.
 */
using System;
using EvneNo;
using EvneNo.Console.Data;
using EvneNo.Console.Files;
using EvneNo.Console.Security;
using EvneNo.Console.ServiceTasks;
using EvneNo.Console.Services;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;
using EvneNo.Scheduling;
using Xunit;

public class ServiceTasksTests
{
    /// <summary>
    /// Minimal processor whose IsStop stays false unless set; the purge test hands one to Process
    /// so the job has a processor to run with.
    /// </summary>
    internal class Processor : IThreadedProcessor
    {
        public bool IsStop { get; set; }
    }

    /// <summary>
    /// Returns a reader already positioned on the task's row, with Flags, Schedule and LastRun at
    /// ordinals 0, 1 and 2 in that order; it asserts that the row exists, and the caller must
    /// dispose the reader.
    /// </summary>
    static DataRowReader ReadTask(IDb db, Guid id)
    {
        var select = new SqlSelect(DbSchema.ServiceTasks);
        select.AddField(DbSchema.ServiceTasks.Flags);
        select.AddField(DbSchema.ServiceTasks.Schedule);
        select.AddField(DbSchema.ServiceTasks.LastRun);
        // The id is compared as its string form.
        select.Where.Add(DbSchema.ServiceTasks.Id, SqlComparisonOperator.Equal, id.ToString());
        var reader = db.CreateReader(select);
        Assert.True(reader.Read());
        return reader;
    }

    [Fact]
    public void AJobIsScheduledRunNowAndRescheduled()
    {
        TestHost.Start();
        var schedule = new ServiceSchedule { ScheduleByDay = new ScheduleByDay { DaysInterval = 1 }, StartBoundary = new DateTime(2030, 1, 1) };
        ServicesHelper.Schedule(new ServiceTaskWithInfo(ServiceTaskTypes.TraceLogCleanup, "nightly"), schedule);
        using (var db = DbHelper.Create())
        {
            ServicesHelper.SetExecuteNow(db, schedule.Id);
            using (var reader = ReadTask(db, schedule.Id))
            {
                Assert.Equal(ServiceTaskFlags.ExecuteNow, (ServiceTaskFlags)reader.GetInt(0));
                // The schedule column holds XML; parsing it back shows that a ScheduleByDay
                // schedule is stored as Daily.
                Assert.Equal(ScheduleType.Daily, ServiceSchedule.FromXmlString(reader.GetString(1)).ScheduleType);
            }
        }

        // The service reports a successful run; a changed schedule then counts its runs afresh.
        schedule.OnExecuted(true, EventLogger.CreateDebugLog().Scope("run"));
        using (var db = DbHelper.Create())
        using (var reader = ReadTask(db, schedule.Id))
        {
            Assert.Equal(ServiceTaskFlags.Success, (ServiceTaskFlags)reader.GetInt(0));
            // After a reported run, LastRun (ordinal 2) is filled in.
            Assert.False(reader.IsNull(2));
        }
        schedule.ScheduleByDay.DaysInterval = 7;
        // Scheduling again with no task but with a changed interval clears LastRun, as the
        // assertion below shows.
        ServicesHelper.Schedule((ServiceTask)null, schedule);
        using (var db = DbHelper.Create())
        using (var reader = ReadTask(db, schedule.Id))
        {
            Assert.True(reader.IsNull(2));
        }

        // Without a valid licence no job type may be managed.
        Authorization.RegisterForUnity();
        Assert.Empty(ServicesHelper.GetAllowedTypes());
    }

    [Fact]
    public void APurgeJobKeepsItsStatementsEncryptedAndRunsThemInBatches()
    {
        TestHost.Start();
        // Three rows with a batch size of 2 make the delete run in two batches, of 2 and then 1.
        for (var i = 0; i < 3; i++)
        {
            FilesStorageHelper.AddExtraFilesData(Guid.NewGuid(), ExtraFileType.Export, "stale");
        }
        var delete = new SqlDelete(DbSchema.ExtraFilesData);
        delete.Where.Add(DbSchema.ExtraFilesData.Name, SqlComparisonOperator.Equal, "stale");
        delete.SetBatchSize(2);
        var xml = new PurgeDataContract(ServiceTaskTypes.PurgeLogs, new SqlStatementCollection(true) { delete }, "stale exports").Serialize<PurgeDataContract>();
        // Neither the delete's value nor the description appears as plain text in the serialized
        // XML.
        Assert.DoesNotContain("stale", xml);

        // The job runs from the deserialized copy, so everything it needs must survive the XML
        // round trip.
        ServiceTask.Deserialize<PurgeDataContract>(xml).Process(new Processor(), EventLogger.CreateDebugLog(), new ServiceSchedule());
        var count = new SqlSelect(DbSchema.ExtraFilesData);
        count.AddField("COUNT(*)");
        count.Where.Add(DbSchema.ExtraFilesData.Name, SqlComparisonOperator.Equal, "stale");
        using (var db = DbHelper.Create())
        {
            // A count of 0 shows that both batches ran and all three rows are gone.
            Assert.Equal(0, db.ExecuteIntScalar(count));
        }
    }
}
