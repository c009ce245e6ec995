using EvneNo.Data.SqlBuilder;
using System.Collections;

namespace EvneNo.Console.Reports.Filtering
{
    /// <summary>Defines a a filter conditions based on values from a list.</summary>
    public interface IListFilterCondition
    {
        /// <summary>Indicates which class property should be used as a value to filter.</summary>
        /// <see cref="ValueModeAttribute" />
        ValueMode ValueMode { get;  }

        /// <summary>Gets list of values to use.</summary>
        IEnumerable Value { get; }

        /// <summary>Gets list operator.</summary>
        ListConditionOperator Operator{ get; }
    }
}
