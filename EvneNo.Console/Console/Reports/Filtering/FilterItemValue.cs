/*
 * Holds one saved filter entry: the item Id, an operator stored as int, a value and an optional
 * extra value. Each setter raises change notifications through ChangeProperty. Clone and Equals
 * treat list values by content. CreateCondition copies operator, value and extra value onto an
 * empty condition built by a FilterItem or a Filter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using EvneNo.Console.Reports.Entities;

namespace EvneNo.Console.Reports.Filtering
{
    [GenerateTypeScript("FilterClassesAuto", "Reports")]
    [DataContract(Namespace = "http://schemas.vendor.example")]
    [KnownType(typeof(List<object>))]
    [KnownType(typeof(List<int>))]
    public class FilterItemValue : BaseFilterItemValue, IEquatable<FilterItemValue>
    {
        private object val;

        /// <summary>
        /// Holds an operator enum as int; the group extension methods convert it with
        /// Convert.ToInt32 before storing it.
        /// </summary>
        private int oper;
        private string id;
        private object extraValue;

        [DataMember]
        public string Id
        {
            get { return this.id; }
            set { this.ChangeProperty("Id", ref this.id, value); }
        }

        [DataMember]
        public object Value
        {
            get { return this.val; }
            set { this.ChangeProperty("Value", ref this.val, value); }
        }

        [DataMember]
        public int Operator
        {
            get { return this.oper; }
            set { this.ChangeProperty("Operator", ref this.oper, value); }
        }

        /// <summary>
        /// EmitDefaultValue false leaves a null extra value out of the serialized data.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public object ExtraValue
        {
            get { return this.extraValue; }
            set { this.ChangeProperty("ExtraValue", ref this.extraValue, value); }
        }

        public FilterItemValue Clone()
        {
            // Fields are set directly, so building the clone raises no change notifications. A
            // list value is copied into a new List<object>, so editing the clone's list leaves the
            // original alone, while other values are shared.
            var clone = new FilterItemValue
                {
                    id = id,
                    oper = oper,
                    extraValue = extraValue,
                    val = val is IList ? new List<object>(((IList)val).Cast<object>()) : val
                };

            // Lets subclasses copy their own state onto the clone; the base hook does nothing.
            this.UpdateCloneInternal(clone);
            return clone;
        }

        public bool Equals(FilterItemValue other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            if (this.id != other.id || this.oper != other.oper || !Equals(this.extraValue, other.extraValue))
                return false;

            var thisList = this.val as IList;
            var otherList = other.val as IList;

            // Lists compare by count, then element by element in order. For example, [1,2] as a
            // List<int> equals [1,2] as a List<object>, since boxed ints compare by value, but
            // [1,2] does not equal [2,1].
            if (thisList != null && otherList != null)
            {
                if (thisList.Count != otherList.Count)
                    return false;

                return thisList.Cast<object>().SequenceEqual(otherList.Cast<object>());
            }

            // A list against a non-list, or two non-lists, falls back to object.Equals.
            return Equals(this.val, other.val);
        }

        public FilterItemValue()
        { }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "oper")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "val")]
        public FilterItemValue(object id, int oper, object val = null)
        {
            if (id == null)
            {
                throw new ArgumentNullException("id");
            }

            // The id is stored as text, so an id of 5 and an id of "5" give the same Id.
            this.id = id.ToString();
            this.oper = oper;
            this.val = val;
        }

        public IFilterCondition CreateCondition(FilterItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            IFilterCondition condition = item.CreateCondition();
            this.UpdateCondition(condition);
            return condition;
        }

        public IFilterCondition CreateCondition(Filter item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            IFilterCondition condition = item.CreateEmptyCondition();
            this.UpdateCondition(condition);
            return condition;
        }

        /// <summary>
        /// Shared by both CreateCondition overloads, so the same three values reach the condition
        /// whichever source built it.
        /// </summary>
        private void UpdateCondition(IFilterCondition condition)
        {
            condition.Operator = this.Operator;
            condition.Value = this.Value;
            condition.ExtraValue = this.extraValue;
        }
    }
}
