using System;
using System.Runtime.Serialization;
using EvneNo.Data.SqlBuilder;
using EvneNo.Console.Security;
using System.Collections.Generic;
using System.Linq;

namespace EvneNo.Console.Reports.Filtering
{
    /// <summary>
    /// Tree of conditions and subgroups joined by LogicalOperator; it is turned into nested SQL
    /// conditions or EXISTS subqueries.
    /// </summary>
    [DataContract(Name = "Group", Namespace = "http://www.evneno.com")]
    public class FilterGroup
    {
        public FilterGroup()
            : this(SqlLogicalOperator.And)
        {
        }

        public FilterGroup(SqlLogicalOperator logicalOperator, bool useExists = false)
        {
            Groups = new List<FilterGroup>();
            Conditions = new List<IFilterCondition>();

            LogicalOperator = logicalOperator;
            UseExists = useExists;
        }

        [DataMember]
        public List<FilterGroup> Groups { get; private set; }

        [DataMember]
        public List<IFilterCondition> Conditions { get; private set; }

        // This members defines the condition to be split into exists condition if possible
        // It can be used with LogicalOperator == Or only to determine that Groups in
        // this filter group have to be processed one by one in case if some subgroups contain
        // one condition only.
        [DataMember]
        public bool UseExists { get; set; }

        [DataMember(Name = "Operator")] // Don't forget the name is now used for retrieval, so it's important.
        public SqlLogicalOperator LogicalOperator { get; set; }

        /// <remarks>
        /// Side effect - performs CleanUp.
        /// </remarks>
        public bool IsSetAfterCleanUp()
        {
            // Empty groups and unset conditions are removed before IsSet is read, so a group
            // holding only cleared items reports false.
            CleanUp();
            return IsSet;
        }

        public bool IsSet
        {
            get
            {
                return Conditions.Count > 0 || Groups.Count > 0;
            }
        }

        /// <summary>
        /// Cleans up all unused filters.
        /// </summary>
        public void CleanUp()
        {
            ProcessConditions(null);
        }

        public void Add(IFilterCondition condition)
        {
            Conditions.Add(condition);
        }

        public void Add(FilterGroup group)
        {
            Groups.Add(group);
        }

        /// <summary>
        /// Iterative breadth-first copy, so deep trees use no recursion. Each queued pair holds a
        /// source group and the clone it must be attached to; a null parent marks the root.
        /// </summary>
        public FilterGroup Clone()
        {
            FilterGroup clonedTopGroup = null;

            // Save parent to be able to attach subgroup to a parent
            var groups = new Queue<Pair<FilterGroup, FilterGroup>>();
            groups.Enqueue(new Pair<FilterGroup, FilterGroup>(this, null));

            do
            {
                var sourceAndParentGroups = groups.Dequeue();
                var source = sourceAndParentGroups.First;
                var parent = sourceAndParentGroups.Second;
                var newGroup = new FilterGroup
                {
                    LogicalOperator = source.LogicalOperator,
                    UseExists = source.UseExists,
                };

                source.Groups.ForEach(g => groups.Enqueue(new Pair<FilterGroup, FilterGroup>(g, newGroup)));

                // Clone each condition here
                newGroup.Conditions = source.Conditions.Select(c => c.Clone()).ToList();

                if (parent == null)
                {
                    // We start analyzing our condition, and the corresponding group is "parent" one
                    clonedTopGroup = newGroup;
                }
                else
                {
                    parent.Groups.Add(newGroup);
                }
            } while (groups.Count > 0);

            return clonedTopGroup;
        }

        /// <summary>
        /// Breadth-first and lazy: the root is yielded first, and children are queued before their
        /// parent is yielded.
        /// </summary>
        public IEnumerable<FilterGroup> GetAllGroups()
        {
            var queue = new Queue<FilterGroup>();
            queue.Enqueue(this);
            do
            {
                var current = queue.Dequeue();
                current.Groups.ForEach(queue.Enqueue);

                yield return current;
            } while (queue.Count > 0);
        }

        public IEnumerable<IFilterCondition> GetAllConditions()
        {
            foreach (var g in GetAllGroups())
            {
                foreach (var c in g.Conditions)
                {
                    yield return c;
                }
            }
        }

        /// <summary>
        /// Clean up null and clean (i.e. not set) items; calls action on all clean conditions.
        /// </summary>
        /// <param name="action">Action to be called on each group.</param>
        public void ProcessConditions(Action<List<IFilterCondition>> action)
        {
            // Clean up in all child groups and process condition items:
            var queue = new Stack<FilterGroup>();
            // All groups are pushed in breadth-first order and popped in reverse, so children are
            // cleaned before their parents. A parent's IsSet check then sees subgroups that are
            // already emptied.
            GetAllGroups().ForEach(queue.Push);
            while (queue.Count > 0)
            {
                var current = queue.Pop();

                // Remove empty (not used) conditions
                current.Groups.RemoveAll(g => !g.IsSet);
                // Null conditions and conditions without a value are dropped; IntFilterCondition
                // always counts as having a value.
                current.Conditions.RemoveAll(c => c == null || !c.HasValue);

                if (action != null)
                {
                    action(current.Conditions);
                }
            }
        }

        /// <summary>
        /// Distinct names of the conditions in use. Cleanup runs as a side effect.
        /// </summary>
        public List<string> GetUsedColumns()
        {
            var ret = new List<string>();
            ProcessConditions(conditions => conditions.ForEach(condition => ret.AddUnique(condition.Name)));
            return ret;
        }

        /// <summary>
        /// Clears filter item from used filters
        /// </summary>
        public void ClearItems()
        {
            // Detaches Filter from every condition; each condition keeps its name through the
            // stored copy.
            ProcessConditions(conditions => conditions.ForEach(item => item.Filter = null));
        }

        public SqlConditions CreateConditions(IConditionsCreator conditionsCreator)
        {
            if (conditionsCreator == null)
            {
                throw new ArgumentNullException("conditionsCreator");
            }

            // Only nested groups may use EXISTS; the top group must produce plain conditions.
            if (UseExists)
            {
                throw new NotSupportedException();
            }

            // Returns null rather than an empty condition set when nothing is left after cleanup.
            if (!IsSetAfterCleanUp())
            {
                return null;
            }

            // Must run after cleanup, because it relies on Conditions.Count of the cleaned
            // subgroups.
            SimplifyUseExistsGroupsStructure();

            var topConditions = new SqlConditions(LogicalOperator);
            CreateConditions(this, topConditions, conditionsCreator);

            return topConditions;
        }

        // Design drawback: current UseExists is generally about whole filter group and not about "UseExists for specific filter"
        // If one filter for a given field uses mixed UseExists, we don't know which filter should have UseExists set to true
        //
        // It we have two conditions in a filter, the UseExists condition should be set only for one of them.
        // This method fixes existing design drawback.
        private void SimplifyUseExistsGroupsStructure()
        {
            var queue = new Queue<FilterGroup>();
            queue.Enqueue(this);
            do
            {
                FilterGroup group = queue.Dequeue();
                if (group.LogicalOperator == SqlLogicalOperator.Or)
                {
                    // Get groups that should be "exists" and are simple (end filter one)
                    var endGroupsWithExists = new List<FilterGroup>();
                    foreach (var g in group.Groups)
                    {
                        // Get simple UseExists groups, combine them to one "exists" group if there are more than one.
                        // If there is only one, just process it.
                        if (g.UseExists)
                        {
                            // An EXISTS group must be a leaf; nested groups inside it are
                            // rejected.
                            if (g.Groups.Count > 0)
                            {
                                throw new NotSupportedException();
                            }

                            if (g.Conditions.Count > 0)
                            {
                                endGroupsWithExists.Add(g);
                            }
                        }
                    }

                    // In an OR group, two or more leaf EXISTS groups are merged into one OR'ed
                    // EXISTS group. For example, groups A{c1} and B{c2,c3} become one EXISTS group
                    // holding c1 directly plus B as a plain subgroup.
                    if (endGroupsWithExists.Count > 1)
                    {
                        var newGroup = new FilterGroup(SqlLogicalOperator.Or) { UseExists = true };

                        foreach (var g in endGroupsWithExists)
                        {
                            group.Groups.Remove(g);

                            // Remove the exists flag group if it contains only one item.
                            if (g.Conditions.Count > 1)
                            {
                                g.UseExists = false;
                                newGroup.Add(g);
                            }
                            else
                            {
                                newGroup.Conditions.Add(g.Conditions.First());
                            }
                        }

                        group.Groups.Add(newGroup);
                    }
                }

                // EXISTS groups are not walked further; they are leaves by the check above.
                group.Groups.Where(g => !g.UseExists).ForEach(queue.Enqueue);

            } while (queue.Count > 0);
        }

        /// <summary>
        /// Breadth-first over the group tree. Every group's own conditions go through the creator
        /// between the Before and After calls, which write them into that group's SqlConditions.
        /// EXISTS subgroups are built by a recursive call into a separate select.
        /// </summary>
        private static void CreateConditions(FilterGroup topGroup, SqlConditions topConditions, IConditionsCreator conditionsCreator)
        {
            var queue = new Queue<Pair<FilterGroup, SqlConditions>>();
            queue.Enqueue(new Pair<FilterGroup, SqlConditions>(topGroup, topConditions));
            do
            {
                var groupAndConditions = queue.Dequeue();
                FilterGroup group = groupAndConditions.First;
                SqlConditions currentConditions = groupAndConditions.Second;

                conditionsCreator.BeforeConditionsCreation();

                group.Conditions.ForEach(c => conditionsCreator.CreateCondition(c, topGroup));

                conditionsCreator.AfterConditionsCreation(currentConditions);

                group.Groups.ForEach(
                    g =>
                    {
                        // Creates subgroup
                        if (g.UseExists)
                        {
                            var existsSelect = new SqlSelect();
                            existsSelect.AddField("*");
                            existsSelect.Where.Aggregate = g.LogicalOperator;

                            CreateConditions(g, existsSelect.Where, conditionsCreator);
                            conditionsCreator.UpdateSqlForExistsClause(existsSelect);
                            currentConditions.Add(existsSelect.ToString(), SqlComparisonOperator.Exists);
                        }
                        else
                        {
                            var subgroup = new SqlConditions(g.LogicalOperator);
                            currentConditions.Add(subgroup);
                            queue.Enqueue(new Pair<FilterGroup, SqlConditions>(g, subgroup));
                        }
                    });
            } while (queue.Count > 0);
        }
    }
}
