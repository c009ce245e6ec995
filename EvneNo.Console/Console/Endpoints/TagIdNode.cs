/*
 * Tag tree read from the tags table. Each node is a list of its child nodes, under a synthetic
 * root with id -1 that holds the tags with no parent. GetPermissions resolves a tag's rights by
 * walking up to the nearest tag with an explicit entry, or else the all-endpoints entry, and adds
 * the result to the collection for that tag. Breadth-first traversal of a subtree drives GetNodes,
 * GetAllIds and FindById. GetSafeIds combines these to expand requested tag ids into the permitted
 * ids beneath them.
 */
namespace EvneNo.Console.Endpoints
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Diagnostics.CodeAnalysis;
  using System.Linq;
  using System.Runtime.Serialization;
  using EvneNo.Console.Data;
  using EvneNo.Console.Reports;
  using EvneNo.Console.Security;
  using EvneNo.Data;
  using EvneNo.Data.SqlBuilder;
  using EvneNo.Unity;
  using global::Unity;

  [SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix", Justification = "Hierarchical structure.")]
  [DebuggerDisplay("Id = {Id}, Count = {Count}")]
  [DataContract(Namespace = "http://www.evneno.com")]
  public class TagIdNode : List<TagIdNode>
  {
    public const int RootNodeId = -1;
    public const int AllEndpointsId = 0;

    public static void RegisterForUnity()
    {
      // The tree is read once here, and that snapshot is the instance registered in the container.
      UnityContainerProvider.Instance.RegisterInstance(Read());
    }

    public TagIdNode() : this(RootNodeId)
    {
    }

    public TagIdNode(int id)
    {
      Id = id;
    }

    public int Id { get; }

    public TagIdNode Parent { get; set; }

    public bool IsRoot
    {
      get { return Id == RootNodeId; }
    }

    public EndpointPermissions GetPermissions(PermissionInfoCollection permissionsList)
    {
      if (permissionsList == null)
      {
        throw new ArgumentNullException("permissionsList");
      }

      if (IsRoot)
      {
        // The root has no tag entry of its own, so it uses the all-endpoints entry directly.
        return permissionsList.CheckTag(AllEndpointsId);
      }

      EndpointPermissions result;

      var node = this;
      while (true)
      {
        var permission = permissionsList.FindPermission(node.Id, true);
        if (permission != null)
        {
          result = (EndpointPermissions)permission.Value;
          break;
        }

        if (node.IsRoot)
        {
          result = permissionsList.CheckTag(AllEndpointsId);
          break;
        }

        node = node.Parent;
      }

      // When the answer came from an ancestor or the fallback, it is added to the collection under
      // this tag's id as a Tag permission.
      if (node != this)
      {
        permissionsList.Add(new PermissionInfo<int>(Id, PermissionType.Tag, (int)result));
      }

      return result;
    }

    /// <summary>
    /// Lazy breadth-first walk of this node and its descendants. The filter runs only on nodes that
    /// are not the root, and the root is never yielded, though its children are still visited.
    /// </summary>
    private IEnumerable<TagIdNode> ProcessTree(Func<TagIdNode, bool> filter)
    {
      var tags = new Queue<TagIdNode>();
      tags.Enqueue(this);

      while (tags.Count > 0)
      {
        TagIdNode tag = tags.Dequeue();

        if (!tag.IsRoot && filter(tag))
        {
          yield return tag;
        }

        tag.ForEach(tags.Enqueue);
      }
    }

    public List<int> GetAllIds(PermissionInfoCollection permissionsList, DataDestination destination = DataDestination.View)
    {
      return GetAllIds(permissionsList, EndpointsDataHandler.GetPermissionsByDestination(destination));
    }

    private List<int> GetAllIds(PermissionInfoCollection permissionsList, EndpointPermissions requiredPermissions)
    {
      return GetNodes(permissionsList, requiredPermissions).Select(t => t.Id).ToList();
    }

    public IEnumerable<TagIdNode> GetNodes(PermissionInfoCollection permissionsList, EndpointPermissions requiredPermissions)
    {
      return ProcessTree(t => t.GetPermissions(permissionsList).HasFlag(requiredPermissions));
    }

    /// <summary>
    /// FirstOrDefault stops the lazy walk at the first match. Because the root is never yielded,
    /// FindById(-1) returns null.
    /// </summary>
    public TagIdNode FindById(int id)
    {
      return ProcessTree(t => t.Id == id).FirstOrDefault();
    }

    /// <summary>
    /// A null ids means the whole tree. Each requested id expands to itself and its permitted
    /// descendants, and unknown ids are skipped. If nothing qualifies, the result is the single
    /// root id -1, so the list is never empty. Distinct removes repeats; for example, requesting
    /// tag 5 and its child 7 adds 7 twice before that step.
    /// </summary>
    public List<int> GetSafeIds(PermissionInfoCollection permissionsList, IEnumerable<int> ids, DataDestination destination)
    {
      var requiredPermissions = EndpointsDataHandler.GetPermissionsByDestination(destination);

      List<int> resultIds;

      if (ids != null)
      {
        resultIds = new List<int>();

        foreach (var id in ids)
        {
          var node = FindById(id);
          if (node != null)
          {
            resultIds.AddRange(node.GetAllIds(permissionsList, requiredPermissions));
          }
        }
      }
      else
      {
        resultIds = GetAllIds(permissionsList, destination);
      }

      if (resultIds.Count == 0)
      {
        resultIds.Add(RootNodeId);
      }

      return resultIds.Distinct().ToList();
    }

    public void Delete()
    {
      // Only the parent's child list is changed. This node keeps its Parent reference and its own
      // children, and a node with no Parent is left untouched.
      Parent?.Remove(this);
    }

    public static TagIdNode Read()
    {
      // Opens its own connection and reads inside a read-committed transaction, which is committed
      // before the tree is returned.
      using (var db = DbHelper.Create())
      {
        db.BeginTransaction(System.Data.IsolationLevel.ReadCommitted);
        var root = Read(db);
        db.CommitTransaction();

        return root;
      }
    }

    public static TagIdNode Read(IDb db)
    {
      if (db == null)
      {
        throw new ArgumentNullException(nameof(db));
      }

      TagIdNode root = new TagIdNode();

      SqlSelect query = new SqlSelect(DbSchema.Tags);
      query.AddField(DbSchema.Tags.Id);
      query.AddField(DbSchema.Tags.ParentId);

      Dictionary<int, int> dictionary = new Dictionary<int, int>();
      
      using (var reader = db.CreateReader(query))
      {
        while (reader.Read())
        {
          // A null parent id places the tag under the root. If an id appears twice, its last row
          // wins.
          dictionary[reader.GetInt(0)] = reader.GetNInt(1) ?? RootNodeId;
        }
      }

      // The root is stored under -1, so tags whose parent id was null attach to it in the loop
      // below.
      var nodes = new Dictionary<int, TagIdNode>()
      {
        {RootNodeId, root}
      };

      foreach (var item in dictionary)
      {
        nodes[item.Key] = new TagIdNode(item.Key);
      }

      foreach (var item in dictionary)
      {
        TagIdNode parent;
        // A tag whose parent id matches no row is not attached. It and any tags under it are then
        // unreachable from the root.
        if (!nodes.TryGetValue(item.Value, out parent))
        {
          continue;
        }

        TagIdNode node;
        if (!nodes.TryGetValue(item.Key, out node))
        {
          continue;
        }

        parent.Add(node);
        node.Parent = parent;
      }

      return root;
    }
  }
}
