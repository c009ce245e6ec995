/*
 * A list condition over Guid values that reports ValueMode.Simple and clones itself by passing a
 * fresh instance to UpdateCopy.
 */
using EvneNo.Console.Reports.Entities;
using EvneNo.Data.SqlBuilder;
using System;

namespace EvneNo.Console.Reports.Filtering
{
    public class GuidListFilterCondition : ListFilterCondition<Guid>
    {
        public GuidListFilterCondition()
        { }

        public GuidListFilterCondition(Filter filter)
            : base (filter) 
        { }

        public GuidListFilterCondition(string name)
            : base(name) 
        { }

        /// <summary>
        /// Passed to SqlCondition by the base CreateCondition when it builds IN and NOT IN clauses.
        /// </summary>
        public override ValueMode ValueMode
        {
            get { return  ValueMode.Simple; }
        }

        public override IFilterCondition Clone()
        {
            return this.UpdateCopy(new GuidListFilterCondition());
        }
    }
}
