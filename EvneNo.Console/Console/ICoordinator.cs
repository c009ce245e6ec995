/*
 * Contract for choosing which service tasks and services to stop, and for console actions
 * bracketed by Begin and EndConsoleAction that others can wait on with a timeout.
 */
using EvneNo.Console.ServiceTasks;
using EvneNo.Console.Services;
using System;

namespace EvneNo.Console {
  public interface ICoordinator {
    ServiceTaskTypes ServiceTasksToStop { get; set; }

    ServiceType ServicesToStop { get; set; }

    bool ShouldStopServiceTask { get; }

    void Set(ServiceTaskTypes newServiceTasksToStop, ServiceType newServicesToStop);

    void BeginConsoleAction();

    void EndConsoleAction();

    bool WaitForConsoleAction(int timeout);

    void Reset(bool all = true);
  }
}
