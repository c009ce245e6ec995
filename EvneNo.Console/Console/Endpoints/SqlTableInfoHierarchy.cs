/*
 * Finds the joins needed to bring a table into a query, given the tables it already has. The table
 * tree in List is searched from each table already present: first downward, then by climbing one
 * parent at a time and searching the other branches. The route with the fewest joins is chosen.
 * The chosen tables are appended to the shared added-table list, so later lookups start from them
 * and do not join them again.
 */
namespace EvneNo.Console.Endpoints
{
  using System;
  using System.Collections.Generic;
  using System.Linq;

  using EvneNo.Console.Data;
  using EvneNo.Data;
  using EvneNo.Data.SqlBuilder;

  public class SqlTableInfoHierarchy
  {
    private class TraceInfo
    {
      public TraceInfo(SqlTableInfo info, bool topToBottom)
      {
        if (info == null)
        {
          throw new ArgumentNullException(nameof(info));
        }

        Info = info;
        TopToBottom = topToBottom;
      }

      public bool TopToBottom { get; }

      public SqlTableInfo Info { get; }

      public SqlJoin CreateJoin()
      {
        return Info.CreateJoin(TopToBottom);
      }
    }

    public void AddJoins(List<ISqlJoin> joins, string tableName)
    {
      if (joins == null)
      {
        throw new ArgumentNullException(nameof(joins));
      }

      // The added-table list is built from the existing joins plus the main table, so CreateJoins
      // always receives at least one table.
      joins.AddRange(CreateJoins(GetAddedTablesList(joins), tableName));
    }

    private List<string> GetAddedTablesList(IEnumerable<ISqlJoin> joins)
    {
      if (joins == null)
      {
        throw new ArgumentNullException(nameof(joins));
      }

      // Cast throws if any entry in joins is not a SqlJoin.
      var addedTables = joins.Cast<SqlJoin>().Select(j => j.TableName).ToList();

      addedTables.Add(MainTable.TableName);

      return addedTables.Distinct().ToList();
    }

    public void AddJoins(List<ISqlJoin> joins, List<string> tableNames)
    {
      if (joins == null)
      {
        throw new ArgumentNullException(nameof(joins));
      }

      if (tableNames == null)
      {
        throw new ArgumentNullException(nameof(tableNames));
      }

      if (tableNames.Count == 0)
      {
        return;
      }

      // One list is shared across all targets: tables joined for an earlier name count as present
      // for the later ones.
      var addedTables = GetAddedTablesList(joins);

      foreach (string tableName in tableNames)
      {
        joins.AddRange(CreateJoins(addedTables, tableName));
      }
    }

    public SqlTableInfoHierarchy(DbTable mainTable, params SqlTableInfo[] list) : this(mainTable, (IList<SqlTableInfo>)list)
    {
    }

    public SqlTableInfoHierarchy(DbTable mainTable, IList<SqlTableInfo> list)
    {
      if (mainTable == null)
      {
        throw new ArgumentNullException(nameof(mainTable));
      }

      if (list == null)
      {
        throw new ArgumentNullException(nameof(list));
      }

      List = list;
      MainTable = mainTable;
    }

    public IList<SqlTableInfo> List { get; }

    public DbTable MainTable { get; }

    public List<SqlJoin> CreateJoins(List<string> addedTables, string tableName)
    {
      // The caller must supply at least one starting table, because routes can only begin at
      // tables already in the query.
      if ((addedTables == null) || (addedTables.Count == 0))
      {
        throw new ArgumentException("The addedTables list needs to contain at least one table.");
      }

      // A table already present needs no joins, so an empty list is returned.
      if (addedTables.Contains(tableName))
      {
        return new List<SqlJoin>();
      }

      // for each of the added table can be several possible routes
      // some of them can have less table to join
      // so we should try to pick the smallest route
      var paths = new List<List<TraceInfo>>();

      foreach (var addedTable in addedTables)
      {
        List<TraceInfo> partialPath = new List<TraceInfo>();
        // Added tables that are not in the hierarchy cannot start a route and are skipped.
        var startTable = List.OneOrDefault(i => (i.TableName == addedTable));

        if (startTable == null)
        {
          // added table should be present in the hierarchy
          continue;
        }

        // child holds the node just climbed from, so its branch is not searched a second time from
        // the parent.
        SqlTableInfo child = null;
        do
        {
          var queue = new Queue<SqlTableInfo>();
          foreach (var ch in startTable.Children)
          {
            if ((child == null) || (ch != child))
            {
              queue.Enqueue(ch);
            }
          }

          List<TraceInfo> path = null;
          while (queue.Count > 0)
          {
            var item = queue.Dequeue();

            // The target is checked before the added-table test below. A route is therefore found
            // even when the target sits directly under an added table.
            if (item.TableName == tableName)
            {
              path = new List<TraceInfo>();
              do
              {
                path.Add(new TraceInfo(item, true));
                // The path is built from the target back up to the start, with a downward join for
                // each node. For a start at A and target C under B, it yields C then B, which is
                // reversed below.
                item = item.ParentJoin.Parent;
              } while (item != startTable);
              break;
            }

            // The search does not pass through an added table. The route through it is tried when
            // the loop starts from that table itself.
            if (!addedTables.Contains(item.TableName))
            {
              item.Children.ForEach(queue.Enqueue);
            }
          }

          if (path != null)
          {
            var fullPath = new List<TraceInfo>(partialPath);
            // need to reverse because the path is built from the initial destination table to the original
            path.Reverse();
            fullPath.AddRange(path);

            paths.Add(fullPath);
            break;
          }
          else
          {
            // At the root, with no downward route found, this start table gives no route.
            if (!startTable.HasParent)
            {
              break;
            }

            child = startTable;
            startTable = startTable.ParentJoin.Parent;

            // Climbing into an already added table ends this start's search. That table is the
            // start of its own, shorter attempt.
            if (addedTables.Contains(startTable.TableName))
            {
              // this path branch is going through an already added table
              // don't need to follow it as what we are looking for
              // is original table or a table not added yet
              break;
            }

            // Each upward step joins the parent's table. For example, with main table B under A
            // and target D also under A, the route is (B up) then (D down): an inner join to A,
            // then a join to D.
            partialPath.Add(new TraceInfo(child, false));
          }
        } while (startTable.TableName != tableName);

        // The loop also ends when climbing reaches the target itself. The upward steps alone then
        // form the route.
        if (startTable.TableName == tableName)
        {
          paths.Add(partialPath);
        }
      }

      if (paths.Count == 0)
      {
        return new List<SqlJoin>();
      }

      // The first route of the smallest length wins, so ties go to the earlier start table in
      // addedTables order.
      var shortestPath = paths.First();
      foreach (var path in paths)
      {
        if (path.Count < shortestPath.Count)
        {
          shortestPath = path;
        }
      }

      // The table named by each step is the one its SqlJoin adds: the node's own table going down
      // and the parent's table going up.
      addedTables.AddRange(shortestPath.Select(t => t.TopToBottom ? t.Info.TableName : t.Info.ParentJoin.Parent.TableName));

      return shortestPath.Select(i => i.CreateJoin()).ToList();
    }
  }
}
