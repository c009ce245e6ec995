/*
 * Covers several console pieces: the coordinator that lets the console hold back service tasks
 * over IPC, database and disk file storage, linked-server location detection, nested logic
 * statements, custom type items, Windows service start-up and first-run database setup. Tests that
 * touch the database or settings call TestHost.Start first so the shared container and database
 * exist. The coordinator test builds its own IPC channels, mutex and event, and disconnects the
 * coordinator before they are disposed.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using System.ServiceProcess;
using EvneNo;
using EvneNo.Console;
using EvneNo.Console.CustomTypes;
using EvneNo.Console.Data;
using EvneNo.Console.Files;
using EvneNo.Console.Policies;
using EvneNo.Console.Replication;
using EvneNo.Console.Remoting;
using EvneNo.Console.ServiceTasks;
using EvneNo.Console.Services;
using EvneNo.Data;
using Xunit;

public class ServicesTests
{
    [Fact]
    public void TheConsoleHoldsBackTheServicesOverIpc()
    {
        using (var coordinator = new Coordinator())
        using (new IpcServerChannelWrapper(Coordinator.IpcChannelPortName))
        using (new IpcClientChannelWrapper())
        using (var mutex = Coordinator.CreateConsoleActionMutex(true))
        using (var serviceEvent = Coordinator.CreateEventWaitHandle(ServiceType.ServerService))
        {
            // Marshalling the coordinator publishes it on the IPC URI, so RemoteInstance reaches
            // it through a remoting proxy and not through the local object.
            RemotingServices.Marshal(coordinator, Coordinator.IpcUri);
            var remote = Coordinator.RemoteInstance;
            remote.BeginConsoleAction();
            // The mask combines two task types; the current task PurgeLogs is in it, so during the
            // console action the service is told to stop.
            remote.Set(ServiceTaskTypes.PurgeLogs | ServiceTaskTypes.PurgeMatches, ServiceType.ServerService);
            coordinator.CurrentServiceTask = ServiceTaskTypes.PurgeLogs;
            Assert.True(remote.ShouldStopServiceTask);
            // A zero timeout polls without waiting: the console action is still running, so this
            // returns false.
            Assert.False(coordinator.WaitForConsoleAction(0));
            remote.EndConsoleAction();
            // Once EndConsoleAction is called, the wait succeeds at once and the stop request
            // clears.
            Assert.True(coordinator.WaitForConsoleAction(0));
            Assert.False(remote.ShouldStopServiceTask);
            Assert.True(mutex.Wait(0));
            // The service event is not signalled until Handle.Set is called just below.
            Assert.False(serviceEvent.Wait(0));
            serviceEvent.Handle.Set();
            Assert.True(serviceEvent.Wait(0));
            RemotingServices.Disconnect(coordinator);
        }
    }

    [Fact]
    public void FilesAreStoredInTheDatabaseAndOnDisk()
    {
        TestHost.Start();
        var id = Guid.NewGuid();
        // GetTempFileName creates an empty file; "upload" is then written to it, six characters
        // and six bytes in UTF-8, which is the length asserted below.
        var source = Path.GetTempFileName();
        File.WriteAllText(source, "upload");
        var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        using (var db = DbHelper.Create())
        {
            // The same sequence runs against the database-backed storage and against a folder on
            // disk.
            foreach (var storage in new IFilesStorage[] { FilesStorageHelper.CreateFilesStorage(db), new DiskFilesStorage(folder) })
            {
                storage.ReplaceWithFile(id, source);
                Assert.Equal(6UL, storage.Length(id));
                using (var file = new TempFile())
                {
                    storage.CopyToTempFile(id, file);
                    Assert.Equal("upload", File.ReadAllText(file.Path));
                }
                Assert.Contains(id, storage.GetAllFilesIds());
                storage.RemoveFiles(new[] { id });
                Assert.False(storage.Exists(id));
                // The source is written again so the next storage in the loop starts from the same
                // six-byte file.
                File.WriteAllText(source, "upload");
            }
        }
        Assert.True(FilesStorageHelper.UseDbFilesStorage);
    }

    [Fact]
    public void WithoutReplicationEveryJobIsLocal()
    {
        TestHost.Start();
        using (var db = DbHelper.Create())
        {
            // Single asserts that one id yields exactly one result; its Second value true marks
            // the element as local.
            Assert.Equal(true, LinkedServersHelper.DetectElementsLocations(db, DbSchema.ServiceTasks, new[] { Guid.NewGuid() }).Single().Second);
        }
    }

    [Fact]
    public void ALogicStatementVisitsItsNestedGroups()
    {
        var inner = new LogicStatementGroup();
        var outer = new LogicStatementGroup();
        outer.Values.Add(inner);
        var visited = 0;
        // The callback increments and always returns true; a count of 2 means the outer group and
        // its nested group were each visited once.
        outer.Process(g => ++visited > 0);
        Assert.Equal(2, visited);
        outer.Remove(inner);
        // With its only child removed, the outer group no longer reports itself as set.
        Assert.False(outer.IsSet);
    }

    [Fact]
    public void AKeywordTypeTurnedIntoALogicStatementStoresItsStatement()
    {
        var item = new CustomTypeItem { DataType = CustomTypeDataType.Keyword };
        // UpdateType runs once for the Keyword type and again after the switch to LogicStatement,
        // before the statement is serialized into Value.
        item.UpdateType();
        item.DataType = CustomTypeDataType.LogicStatement;
        item.LogicStatement = new LogicStatementGroup();
        item.LogicStatement.Values.Add(new LogicStatementItem { TypesIds = new System.Collections.Generic.List<Guid> { Guid.NewGuid() } });
        item.UpdateType();
        item.SerializeLogicStatement();
        Assert.NotNull(item.Value);
    }

    [Fact]
    public void StartsTheProductsServicesUnlessDisabled()
    {
        // A fresh temp folder for ServiceManager on each run keeps installed services from earlier
        // runs out of the way.
        ServiceManager.Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        ServiceManager.Install(ServicesHelper.ServerServiceName, ServiceStartMode.Manual);
        // The IIS service is installed as disabled, which is why starting it below throws
        // BaseException, while an unknown name throws ApplicationException.
        ServiceManager.Install(ServicesHelper.IISServiceName, ServiceStartMode.Disabled);
        var messages = new System.Collections.Generic.List<string>();
        using (var controller = ServicesHelper.GetServiceController())
        {
            // Progress messages go to the list through messages.Add; the last one reports the
            // started server service.
            ServicesHelper.StartService(controller, messages.Add);
            Assert.Equal(ServiceControllerStatus.Running, controller.Status);
        }
        Assert.Equal("Started: " + ServicesHelper.ServerServiceName, messages.Last());
        // The parameterless overload is expected only not to throw here.
        ServicesHelper.StartService();
        Assert.Throws<BaseException>(() => ServicesHelper.StartService(ServicesHelper.IISServiceName));
        Assert.Throws<ApplicationException>(() => ServicesHelper.StartService("NoSuchService"));
    }

    [Fact]
    public void SetsUpTheDatabaseAtFirstStart()
    {
        TestHost.Start();
        DataSetup.Bootstrap(true, false, true, false);
        // Without the first admin password the setup refuses, and runs again once it is set.
        Assert.Throws<BaseException>(() => DataSetup.InitializeDatabase(true));
        // The refused setup leaves Initialized false.
        Assert.False(EvneNo.Console.Config.GlobalSettings.Current.Setup.Initialized);
        // The installer sets the first admin password (as CAT does).
        EvneNo.Console.Config.GlobalSettings.Current.Auth.AdminUserPassword.Value = "Adm1n-pass";
        DataSetup.InitializeDatabase(true);
        var setup = EvneNo.Console.Config.GlobalSettings.Current.Setup;
        Assert.True(setup.Initialized);
        // A successful setup records its date and generates an RSA public key.
        Assert.NotNull(setup.Date.Value);
        Assert.False(string.IsNullOrEmpty(EvneNo.Console.Config.GlobalSettings.Current.General.RsaPublicKey.Value));
    }
}
