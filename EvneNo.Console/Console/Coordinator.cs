/*
 * Coordinates console actions with background work across processes, and other processes reach an
 * instance through a .NET remoting IPC proxy from RemoteInstance. BeginConsoleAction and
 * EndConsoleAction keep a nesting counter and a manual-reset event that is unsignalled while any
 * action is open, and WaitForConsoleAction blocks on it. The ServiceTasksToStop and ServicesToStop
 * flags carry stop requests, which are read through ShouldStopServiceTask. They are cleared when
 * the last action ends or on Reset. The static helpers create the named cross-process mutex and
 * event.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using EvneNo.Console.ServiceTasks;
using EvneNo.Console.Services;

namespace EvneNo.Console
{
    public sealed class Coordinator : MarshalByRefObject, ICoordinator, IDisposable
    {
        public const string IpcChannelPortName = "EvneNo Console IPC";
        public const string IpcUri = "Coordinator";

        /// <summary>
        /// PublicationOnly lets racing threads each build a proxy but publishes the first, and a
        /// thrown exception is not cached, so a failed lookup is retried on the next read.
        /// GetObject only creates a proxy, so an unreachable server surfaces on the first call.
        /// </summary>
        static readonly Lazy<ICoordinator> remoteInstance = new Lazy<ICoordinator> (() =>
        {
            var instance = Activator.GetObject(typeof (ICoordinator), String.Format("ipc://{0}/{1}", IpcChannelPortName, IpcUri)) as ICoordinator;
            if (instance == null)
                throw new ApplicationException();
            return instance;
        }, LazyThreadSafetyMode.PublicationOnly);

        public static ICoordinator RemoteInstance
        {
            get { return remoteInstance.Value; }
        }

        /// <summary>
        /// Named from ApplicationCode.Console; initial ownership applies only when this call
        /// creates the mutex.
        /// </summary>
        public static MutexHolder CreateConsoleActionMutex (bool initiallyOwned)
        {
            return new MutexHolder(ApplicationCode.Console, initiallyOwned: initiallyOwned);
        }

        /// <summary>
        /// Only ServerService and Management map to an application code; any other value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static EventWaitHandleHolder CreateEventWaitHandle (ServiceType serviceType, bool initialState = false)
        {
            ApplicationCode code;
            switch (serviceType)
            {
            case ServiceType.ServerService:
                code = ApplicationCode.ServerService;
                break;
            case ServiceType.Management:
                code = ApplicationCode.Services;
                break;
            default:
                throw new ArgumentOutOfRangeException("serviceType");
            }
            return new EventWaitHandleHolder(code, initialState: initialState);
        }

        /// <summary>
        /// Starts signalled, meaning no console action is open; manual reset keeps it open for
        /// every waiter until the next Reset.
        /// </summary>
        EventWaitHandle consoleActionWaitHandle = new EventWaitHandle(initialState: true, mode: EventResetMode.ManualReset);
        readonly object consoleActionLocker = new object();
        /// <summary>
        /// Begin calls not yet matched by End; changed only under consoleActionLocker together with
        /// the event.
        /// </summary>
        int consoleActionCounter;

        readonly object serviceTasksToStopLocker = new object();
        ServiceTaskTypes serviceTasksToStop;

        readonly object servicesToStopLocker = new object();
        ServiceType servicesToStop;

        readonly object currentServiceTaskLocker = new object();
        ServiceTaskTypes currentServiceTask;

        public ServiceTaskTypes ServiceTasksToStop
        {
            get
            {
                lock (serviceTasksToStopLocker)
                {
                    return serviceTasksToStop;
                }
            }
            set
            {
                lock (serviceTasksToStopLocker)
                {
                    serviceTasksToStop = value;
                }
            }
        }

        public ServiceType ServicesToStop
        {
            get
            {
                lock (servicesToStopLocker)
                {
                    return servicesToStop;
                }
            }
            set
            {
                lock (servicesToStopLocker)
                {
                    servicesToStop = value;
                }
            }
        }

        public ServiceTaskTypes CurrentServiceTask
        {
            get
            {
                lock (currentServiceTaskLocker)
                {
                    return currentServiceTask;
                }
            }
            set
            {
                lock (currentServiceTaskLocker)
                {
                    currentServiceTask = value;
                }
            }
        }

        /// <summary>
        /// The None check is needed because HasFlag with a zero value is always true. Otherwise the
        /// result is true when the current task's flag is among those set to stop.
        /// </summary>
        public bool ShouldStopServiceTask
        {
            get
            {
                var taskType = CurrentServiceTask;
                if (taskType == ServiceTaskTypes.None)
                    return false;
                var toStop = ServiceTasksToStop;
                return toStop.HasFlag(taskType);
            }
        }

        /// <summary>
        /// The two flags are written under separate locks, so a reader can briefly see the new task
        /// flags with the old service flags.
        /// </summary>
        public void Set (ServiceTaskTypes newServiceTasksToStop, ServiceType newServicesToStop)
        {
            ServiceTasksToStop = newServiceTasksToStop;
            ServicesToStop = newServicesToStop;
        }

        /// <summary>
        /// Only the 0 to 1 step resets the event, so nested or overlapping actions keep waiters
        /// blocked until all have ended.
        /// </summary>
        public void BeginConsoleAction ()
        {
            lock (consoleActionLocker)
            {
                bool first = consoleActionCounter == 0;
                ++consoleActionCounter;
                if (first)
                {
                    consoleActionWaitHandle.Reset();
                }
            }
        }

        public void EndConsoleAction ()
        {
            lock (consoleActionLocker)
            {
                --consoleActionCounter;
                if (consoleActionCounter == 0)
                {
                    // Stop flags are cleared before the event is signalled, so released waiters
                    // see no pending stop request.
                    Set(ServiceTaskTypes.None, ServiceType.None);
                    consoleActionWaitHandle.Set();
                    return;
                }
                // More End than Begin calls: a full Reset zeroes the counter and signals the event
                // before throwing.
                if (consoleActionCounter < 0)
                {
                    Reset();
                    throw new ApplicationException("Console Action synchronization problem.");
                }
            }
        }

        /// <summary>
        /// The timeout is in seconds and is converted to milliseconds, e.g. 30 waits 30000 ms. The
        /// result is false on timeout, and 0 only polls.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2233:OperationsShouldNotOverflow", MessageId = "timeout*1000", Justification = "It won't overflow.")]
        public bool WaitForConsoleAction (int timeout)
        {
            return consoleActionWaitHandle.WaitOne(timeout * 1000);
        }

        /// <summary>
        /// With all true, open actions are abandoned: the counter drops to zero, the event is
        /// signalled, and the stop flags are cleared. With all false, the flags are cleared only
        /// when no action is open, so a running action keeps its stop request.
        /// </summary>
        public void Reset (bool all = true)
        {
            Action cleaner = () =>
            {
                if (serviceTasksToStop != ServiceTaskTypes.None)
                    ServiceTasksToStop = ServiceTaskTypes.None;
                if (servicesToStop != ServiceType.None)
                    ServicesToStop = ServiceType.None;
            };
            if (all)
            {
                if (consoleActionCounter != 0)
                {
                    lock (consoleActionLocker)
                    {
                        consoleActionCounter = 0;
                        consoleActionWaitHandle.Set();
                    }
                }
                cleaner();
                return;
            }
            lock (consoleActionLocker)
            {
                if (consoleActionCounter == 0)
                {
                    cleaner();
                }
            }
        }
        // Keep this object running forever. Otherwise remoting client will not work after the lease time expires.
        public override object InitializeLifetimeService ()
        {
            return null;
        }

        /// <summary>
        /// The field is nulled, so a second Dispose does nothing.
        /// </summary>
        public void Dispose ()
        {
            if (consoleActionWaitHandle != null)
            {
                consoleActionWaitHandle.Dispose();
                consoleActionWaitHandle = null;
            }
        }
    }
}
