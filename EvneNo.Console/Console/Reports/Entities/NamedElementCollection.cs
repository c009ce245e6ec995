using System;
using System.Collections.Generic;
using System.Linq;
using EvneNo.Data.SqlBuilder;

namespace EvneNo.Console.Reports.Entities
{
	/// <summary>
	/// Specialized collection of NamedElements.
	/// </summary>
	public class NamedElementCollection<T> : List<T> where T : NamedElement
	{
		/// <summary>
		/// Verifies the correctness of the elements in the collection.
		/// </summary>
		internal void Verify(bool disallowEmpty)
		{
			// An empty collection passes unless disallowEmpty is set.
			if (disallowEmpty && Count == 0)
				throw new ApplicationException("The collection is empty.");

			var verifiedNames = new List<string>();

			foreach (var item in this)
			{
				// Each item checks its own name for the separator before its name is recorded.
				item.Verify();

				// the name can be empty: ignore empty names, but do not
				// allow duplicated empty names.
				if (!StringUtility.IsNullOrEmpty(item.Name))
				{
					// This comparison is case-sensitive while Find ignores case, so "Orders" and
					// "orders" both pass here but Find always returns the first.
					if (verifiedNames.Contains(item.Name))
						throw new ApplicationException(string.Format("The name '{0}' is duplicated in the collection.", item.Name));

					verifiedNames.Add(item.Name);
				}
			}
		}

		public NamedElementCollection() { }
		public NamedElementCollection(int capacity) : base(capacity) { }
		public NamedElementCollection(IEnumerable<T> collection) : base(collection) { }

		/// <summary>
		/// Find an element by name or throw an exception if it does not exitst.
		/// </summary>
		public T Find(string name, bool mustExist = true)
		{
			if (StringUtility.IsNullOrEmpty(name))
				throw new ArgumentException("name is null or empty.", "name");

			// The first case-insensitive match wins; when mustExist is false a missing name gives
			// null.
			var element = this.FirstOrDefault(e => e.Name.EqualsIgnoreCase(name));

			if (mustExist && element == null)
				throw new ApplicationException(string.Format("The element {0} does not exist in the collection.", name));

			return element;
		}
	}
}
