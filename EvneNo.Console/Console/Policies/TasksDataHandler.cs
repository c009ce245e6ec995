/*
 * Stores client tasks and links them to policies. A task is kept as a serialized definition plus
 * separate name, discovery team and distributed search type columns; loading parses the definition
 * and then overwrites those fields from the columns. Creating a task inserts it through a stored
 * procedure and then adds it to a policy as a ClientTask element, and one overload first builds a
 * task policy and associates it with an element. Removing a task or changing its version can
 * refresh associated policies, which must happen before the row changes. GetClientTasks returns
 * TaskInfo rows for one endpoint.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EvneNo.ClientSettings.Core;
using EvneNo.Console.Data;
using EvneNo.Console.Endpoints;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;

namespace EvneNo.Console.Policies
{
  public class TaskInfo
  {
    public TaskInfo(Guid id, Guid policyId, ClientActivityState lastState)
    {
      Id = id;
      PolicyId = policyId;
      LastState = lastState;
    }

    public Guid Id { get; private set; }

    public Guid PolicyId { get; private set; }

    public ClientActivityState LastState { get; private set; }
  }

  public static class TasksDataHandler
  {
    /// <summary>
    /// Index of the nullable last-state column in Console_GetClientTasks rows; the task id is
    /// column 0 and the policy id is column 2.
    /// </summary>
    private const int LastStateColumn = 1;

    /// <summary>
    /// Returns the policy holding this task as a ClientTask element, or null when there is no such
    /// row; only one row is read.
    /// </summary>
    private static Guid? GetTaskPolicyId(IDb db, Guid taskId)
    {
      var select = new SqlSelect(DbSchema.PolicyElements);
      select.AddField(DbSchema.PolicyElements.PolicyId);

      select.Where.Add(DbSchema.PolicyElements.ElementId, SqlComparisonOperator.Equals, taskId.ToString());
      select.Where.Add(DbSchema.PolicyElements.Type, SqlComparisonOperator.Equals, (int)PolicyElementType.ClientTask);

      using (var reader = db.CreateReader(select, CommandBehavior.SingleRow))
      {
        if (reader.Read())
        {
          return reader.GetNGuid(0);
        }
      }

      return null;
    }

    /// <summary>
    /// Returns false without deleting when refreshing policies fails; otherwise true only when
    /// exactly one row was deleted, so an unknown id gives false.
    /// </summary>
    public static bool RemoveTask(IDb db, Guid id, bool updatePolicies)
    {
      if (db == null)
      {
        throw new ArgumentNullException("db");
      }

      if (updatePolicies)
      {
        // NOTE:  Must update before the delete because the serialized policy can be updated eliminating the need to deserialize and go through
        //        each one.
        if (!PoliciesDataHandler.UpdateAssociatedPolicies(db, id, PolicyElementType.ClientTask))
        {
          return false;
        }
      }

      var delete = new SqlDelete(DbSchema.ClientTasks);
      delete.Where.Add(DbSchema.ClientTasks.Id, SqlComparisonOperator.Equals, id.ToString());

      return db.ExecuteNonQuery(delete) == 1;
    }

    public static bool UpdateTask(IDb db, ClientTask task, bool updatePolicies)
    {
      if (db == null)
      {
        throw new ArgumentNullException("db");
      }

      if (task == null)
      {
        throw new ArgumentNullException("task");
      }

      // LoadTask throws when the task is missing or cannot be parsed, so that case ends in an
      // exception rather than a false result.
      var oldTask = LoadTask(db, task.Id);

      var update = new SqlUpdate(DbSchema.ClientTasks);

      if (!task.Name.Equals(oldTask.Name))
      {
        update.AddField(DbSchema.ClientTasks.Name, task.Name);
      }

      // The definition and team columns are rewritten only when IsVersionChange reports a change,
      // so a change of name alone updates just the Name column.
      bool policyUpdateRequired = task.IsVersionChange(oldTask);
      if (policyUpdateRequired)
      {
        if (updatePolicies)
        {
          if (!PoliciesDataHandler.UpdateAssociatedPolicies(db, task.Id, PolicyElementType.ClientTask))
          {
            return false;
          }
        }

        // The flag is set before Serialize, as in CreateTask, and it stays set on the caller's
        // task afterwards.
        task.DbSerialization = true;

        update.AddField(DbSchema.ClientTasks.Definition, task.Serialize());

        if (task.Configuration != null)
        {
          var teamId = task.Configuration.DiscoveryTeam;
          update.AddField(DbSchema.ClientTasks.DiscoveryTeamId, teamId);
          // Without a team, Normal is stored whatever search type the configuration holds.
          update.AddField(DbSchema.ClientTasks.DistributedSearchType, teamId.HasValue ? (byte)task.Configuration.DistributedSearchType : (byte)DistributedSearchType.Normal);
        }
      }

      // When no field changed, no query runs and the result is true.
      if (update.Fields.Count > 0)
      {
        update.Where.Add(DbSchema.ClientTasks.Id, SqlComparisonOperator.Equals, task.Id.ToString());

        if (db.ExecuteNonQuery(update) != 1)
        {
          return false;
        }

        if (policyUpdateRequired)
        {
          // Both follow-up flags need both configurations present: the second argument is true
          // when a team was removed (for example old team 5, new none), and the third when the
          // team options differ.
          bool teamChanged = oldTask.Configuration != null && task.Configuration != null;
          db.ExecuteStoredProcedure("dbo.Data_OnTaskUpdated", task.Id, teamChanged && oldTask.Configuration.DiscoveryTeam != null && task.Configuration.DiscoveryTeam == null, teamChanged && !task.Configuration.DiscoveryTeamOptionsEqual(oldTask.Configuration));
        }
      }

      return true;
    }

    /// <summary>
    /// The search type is reset to Normal while serializing, so the definition carries Normal and
    /// the real value goes only to its own column; it is restored afterwards, and the id returned
    /// by the procedure is written back to the task.
    /// </summary>
    private static void CreateTask(IDb db, ClientTask task)
    {
      task.DbSerialization = true;

      var configuration = task.Configuration;
      int? teamId = null;
      var distributedSearchType = DistributedSearchType.Normal;
      if (configuration != null)
      {
        teamId = configuration.DiscoveryTeam;
        distributedSearchType = configuration.DistributedSearchType;
        configuration.DistributedSearchType = DistributedSearchType.Normal;
      }

      task.Id =
        db.ExecuteStoredProcedureScalar<Guid>(
          "dbo.Console_CreateClientTask",
          task.Name,
          task.Serialize(),
          task.TaskType,
          task.PolicyLink,
          teamId,
          distributedSearchType);

      if (configuration != null)
      {
        configuration.DistributedSearchType = distributedSearchType;
      }
    }

    /// <summary>
    /// The task row is inserted before the link, so when AddPolicyElement fails the task stays
    /// stored and the result is false.
    /// </summary>
    public static bool CreateTask(IDb db, ClientTask task, Guid policyId, bool updatePolicy)
    {
      if (task == null)
      {
        throw new ArgumentNullException("task");
      }

      CreateTask(db, task);
      return PoliciesDataHandler.AddPolicyElement(db, policyId, task.Id, PolicyElementType.ClientTask, updatePolicy);
    }

    /// <summary>
    /// Reuses the policy that already holds the task; otherwise it uses a new policy with one Tasks
    /// container, or the given policy with every container switched to Tasks, then names it, gives
    /// it the Tasks priority, creates it and links the task. Returns null only when that link
    /// fails, and the association with elementId is added on both paths.
    /// </summary>
    public static Guid? CreateTask(IDb db, ClientTask task, string name, int elementId, Policy policy, DataAssociationType type)
    {
      if (task == null)
      {
        throw new ArgumentNullException("task");
      }

      CreateTask(db, task);
      var policyId = GetTaskPolicyId(db, task.Id);
      if (policyId == null)
      {
        if (policy == null)
        {
          policy = new Policy();
          policy.AddContainer(new PolicyContainer { ContainerType = ContainerTypes.Tasks });
        }
        else
        {
          foreach (var container in policy.Containers)
          {
            container.ContainerType = ContainerTypes.Tasks;
          }
        }

        policy.Name = name;
        policy.Priority = (int)Policy.SpecialPriorityLevels.Tasks;
        PoliciesDataHandler.CreatePolicy(db, policy, false, true, true, null, null);
        // The id is read from the policy after CreatePolicy.
        policyId = policy.Id;

        if (!PoliciesDataHandler.AddPolicyElement(db, policyId.Value, task.Id, PolicyElementType.ClientTask, false))
        {
          return null;
        }
      }

      PoliciesDataHandler.AddPolicyAssociation(db, policyId.Value, elementId, type);
      return policyId.Value;
    }

    /// <summary>
    /// Never returns null: a missing row or a definition that fails to parse throws
    /// ApplicationException. The columns read are name, definition, team id and search type, in
    /// that order.
    /// </summary>
    public static ClientTask LoadTask(IDb db, Guid id)
    {
      if (db == null)
      {
        throw new ArgumentNullException("db");
      }

      var select = new SqlSelect(DbSchema.ClientTasks);
      select.AddField(DbSchema.ClientTasks.Name);
      select.AddField(DbSchema.ClientTasks.Definition);
      select.AddField(DbSchema.ClientTasks.DiscoveryTeamId);
      select.AddField(DbSchema.ClientTasks.DistributedSearchType);

      select.Where.Add(DbSchema.ClientTasks.Id, SqlComparisonOperator.Equals, id.ToString());

      using (var reader = db.CreateReader(select, CommandBehavior.SingleRow))
      {
        if (reader.Read())
        {
          var task = ClientTask.FromXmlString(reader.GetString(1));
          if (task != null)
          {
            task.Id = id;
            task.Name = reader.GetString(0);
            // The team and search type columns override whatever the parsed definition holds.
            task.Configuration.DiscoveryTeam = reader.GetNInt(2);
            task.Configuration.DistributedSearchType = (DistributedSearchType)reader.GetByte(3);
            return task;
          }
        }
      }

      throw new ApplicationException(string.Format("The task with ID {0} could not be found or serialized", id));
    }

    /// <summary>
    /// Joins tasks to this policy's ClientTask element rows and orders them by name. Definitions
    /// that fail to parse are logged and skipped, so one bad row does not fail the whole list.
    /// </summary>
    public static List<ClientTask> GetTasksForPolicy(IDb db, Guid policyId)
    {
      if (db == null)
      {
        throw new ArgumentNullException("db");
      }

      var select = new SqlSelect(DbSchema.ClientTasks);
      select.AddField(DbSchema.ClientTasks.Id);
      select.AddField(DbSchema.ClientTasks.Name);
      select.AddField(DbSchema.ClientTasks.Definition);
      select.AddField(DbSchema.ClientTasks.DiscoveryTeamId);
      select.AddField(DbSchema.ClientTasks.DistributedSearchType);
      select.Joins.Add(new SqlJoin(DbSchema.PolicyElements, DbSchema.ClientTasks.Id, DbSchema.PolicyElements.ElementId));
      select.Where.Add(DbSchema.PolicyElements.PolicyId, SqlComparisonOperator.Equals, policyId.ToString());
      select.Where.Add(DbSchema.PolicyElements.Type, SqlComparisonOperator.Equals, (int)PolicyElementType.ClientTask);
      select.Order.Add(new FieldOrder(DbSchema.ClientTasks.Name, true));

      var tasks = new List<ClientTask>();
      using (var reader = db.CreateReader(select, CommandBehavior.Default))
      {
        while (reader.Read())
        {
          var id = reader.GetGuid(0);
          var task = ClientTask.FromXmlString(reader.GetString(2));
          if (task == null)
          {
            var log = EventLogger.CreateInternalLog();
            log.Context.Add("Task ID: ", id);
            log.LogError("The task could not be deserialized.");
            continue;
          }

          task.Id = id;
          task.Name = reader.GetString(1);
          task.Configuration.DiscoveryTeam = reader.GetNInt(3);
          task.Configuration.DistributedSearchType = (DistributedSearchType)reader.GetByte(4);

          tasks.Add(task);
        }
      }

      return tasks;
    }

    public static List<TaskInfo> GetClientTasks(IDb db, TaskType type, int endpointId)
    {
      if (db == null)
      {
        throw new ArgumentNullException("db");
      }

      var tasks = new List<TaskInfo>();
      using (var reader = db.CreateReader("dbo.Console_GetClientTasks", type, endpointId))
      {
        while (reader.Read())
        {
          var lastState = reader.GetNInt(LastStateColumn);
          // A null last state becomes ClientActivityState.None.
          tasks.Add(new TaskInfo(reader.GetGuid(0), reader.GetGuid(2), lastState.HasValue ? (ClientActivityState)lastState.Value : ClientActivityState.None));
        }
      }

      return tasks;
    }
  }
}
