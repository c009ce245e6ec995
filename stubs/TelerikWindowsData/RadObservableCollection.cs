// Stands in for the Telerik.Windows.Data package (not served): its observable collection, which the
// library's data contracts hold their lists in. Only what the library calls.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Telerik.Windows.Data
{
    /// <summary>A list that tells its watchers of each change.</summary>
    public class RadObservableCollection<T> : ObservableCollection<T>
    {
        public RadObservableCollection()
        {
        }

        public RadObservableCollection(IEnumerable<T> items) : base(items)
        {
        }
    }
}
