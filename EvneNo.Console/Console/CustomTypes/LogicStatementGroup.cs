/*
 * A group is a node in a tree of logic statements: Values holds leaf items and nested groups, and
 * Operator joins them. Process walks the tree breadth-first, and GetAllItems builds flat lists on
 * top of that walk. ToString renders the tree as a text expression, looking up type names in the
 * map that GenerateTypesMap builds from a data reader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using EvneNo.Console.Endpoints;
using EvneNo.Data;
using Telerik.Windows.Data;

namespace EvneNo.Console.CustomTypes
{
    [DataContract(Namespace = "http://www.evneno.com")]
    [System.Xml.Serialization.XmlInclude(typeof(LogicStatementItem))]
    public class LogicStatementGroup : LogicStatementBaseItem
    {
        /// <summary>
        /// The initializer does not run when DataContractSerializer creates the object, so Values
        /// can still be null after deserialization; EnsureValues, Remove and ToString all check for
        /// null for this reason.
        /// </summary>
        [DataMember]
        public RadObservableCollection<LogicStatementBaseItem> Values { get; set; } = new RadObservableCollection<LogicStatementBaseItem>();

        private LogicStatementGroupOperator @operator;
        [DataMember]
        public LogicStatementGroupOperator Operator
        {
            get
            {
                return @operator;
            }
            set
            {
                ChangeProperty(nameof(Operator), ref this.@operator, value);
            }
        }

        #region Queries

        public bool IsSet
        {
            get
            {
                return !Values.IsEmpty();
            }
        }
        /// <summary>
        /// Visits this group first, then nested groups level by level in queue order. If the action
        /// returns false, the walk stops at once and any queued groups are never visited.
        /// </summary>
        public void Process(Func<LogicStatementGroup, bool> action)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));

            var queue = new Queue<LogicStatementGroup>();
            queue.Enqueue(this);
            do
            {
                var group = queue.Dequeue();
                // Runs before the action so that both the action and the enqueue step below can
                // read Values without a null check.
                group.EnsureValues();
                if (!action(group))
                    return;
                // Only nested groups are queued; plain items are left for the action to read from
                // group.Values.
                group.Values
                    .OfType<LogicStatementGroup>()
                    .ForEach(queue.Enqueue);
            } while (queue.Count > 0);
        }

        private void EnsureValues()
        {
            if (Values == null)
                Values = new RadObservableCollection<LogicStatementBaseItem>();
        }

        public void Remove(LogicStatementBaseItem item)
        {
            Values?.Remove(item);
        }
        public List<LogicStatementItem> GetAllValues()
        {
            return GetAllItems<LogicStatementItem>();
        }

        public List<LogicStatementBaseItem> GetAllItems()
        {
            return GetAllItems<LogicStatementBaseItem>();
        }

        /// <summary>
        /// Adds this group first when it is a T, then the T-typed direct children of every visited
        /// group in breadth-first order. With T as LogicStatementBaseItem the result holds the
        /// root, every nested group and every item; GetAllValues returns only leaf items, because a
        /// group is never a LogicStatementItem.
        /// </summary>
        public List<T> GetAllItems<T>() where T: LogicStatementBaseItem
        {
            var ret = new List<T>();
            var item = this as T;
            if (item != null)
                ret.Add(item);

            Process(group =>
            {
                ret.AddRange(group.Values.OfType<T>());
                return true;
            });

            return ret;
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Standard identity types go in first with the flag set to false. Each reader row, read as
        /// column 0 id, column 1 name and column 2 flag, then overwrites any entry with the same
        /// id. LogicStatementItem renders a type's bare name only when this flag is true.
        /// </summary>
        public static Dictionary<Guid, NameValuePair<bool>> GenerateTypesMap(DataRowReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException(nameof(reader));

            var map = new Dictionary<Guid, NameValuePair<bool>>();
            foreach (var type in CustomTypeItem.GetStandardIdentityTypes())
            {
                map[type.Id] = new NameValuePair<bool>(type.Code, false);
            }
            while (reader.Read())
            {
                map[reader.GetGuid(0)] = new NameValuePair<bool>(reader.GetString(1), reader.GetBool(2));
            }
            return map;
        }

        public string ToString(Dictionary<Guid, NameValuePair<bool>> typesMap)
        {
            var builder = new StringBuilder();
            ToString(builder, typesMap);
            return builder.ToString();
        }

        /// <summary>
        /// A null or empty group writes nothing.
        /// </summary>
        public override void ToString(StringBuilder builder, Dictionary<Guid, NameValuePair<bool>> typesMap)
        {
            if (Values == null || Values.Count == 0)
                return;

            var firstActionSkipper = new FirstActionSkipper();
            // The operator text is the enum member name in upper case, for example Not becomes
            // "NOT".
            var oper = Operator.ToString().ToUpper();
            var isNotOperator = Operator == LogicStatementGroupOperator.Not;
            foreach(var item in Values)
            {
                Action appendOperator = () => builder.Append($" {oper} ");
                // The first lambda writes the operator only for a NOT group. The second lambda
                // writes " AND " and then the operator for NOT, giving " AND  NOT ", and just the
                // operator for other operators.
                firstActionSkipper.Action(
                    () =>
                    {
                        if (isNotOperator)
                            appendOperator();
                    },
                    () =>
                    {
                        if (isNotOperator)
                            builder.Append(" AND ");
                        appendOperator();
                    });
                // In a NOT group every item is bracketed; otherwise only nested groups are
                // bracketed. For example, an AND group holding items x and y and a group g renders
                // as x AND y AND (g).
                var needBrackets = isNotOperator || item is LogicStatementGroup;
                if (needBrackets)
                    builder.Append("(");
                item.ToString(builder, typesMap);
                if (needBrackets)
                    builder.Append(")");
            }
        }

        #endregion
    }
}
