using System;
using System.Diagnostics;
using System.Linq;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace EvneNo.Console.Reports.Entities
{
	/// <summary>
	/// Definition of an XML element that has an unique name in a collection.
	/// </summary>
	[XmlType("Item")]
	[DataContract(Namespace = "http://www.evneno.com", IsReference = true)]
	[DebuggerDisplay("{Name}")]
	public class NamedElement
	{
		/// <summary>
		/// Element separator used to separate name parts, e. g. table name and
		/// a column name.
		/// </summary>
		public const char ElementsSeparator = '.';

		/// <summary>
		/// Parameterless constructor needed by XmlSerializer.
		/// </summary>
		public NamedElement() { }

		/// <summary>
		/// Only Name is copied.
		/// </summary>
		public NamedElement(NamedElement element)
		{
			if (element == null)
				throw new ArgumentNullException("element");

			Name = element.Name;
		}

		/// <summary>
		/// Construct a name from parts.
		/// </summary>
		/// <param name="names">Names to combine.</param>
		/// <returns>Combined name.</returns>
		protected static string ConstructName(params string[] names)
		{
			return names.Join(ElementsSeparator.ToString());
		}

		/// <summary>
		/// Verifies the correctness of the element.
		/// </summary>
		internal virtual void Verify()
		{
			// Empty names pass; a name containing '.' is rejected because SplitName would cut it
			// into extra parts.
			if (!StringUtility.IsNullOrEmpty(Name) && Name.Contains(ElementsSeparator))
				throw new ApplicationException(string.Format("The name '{0}' contains the elements separator.", Name));
		}

		/// <summary>
		/// Parse a name denoting multiple parts divided by the elements
		/// separator.
		/// </summary>
		/// <param name="name">The name to split.</param>
		/// <param name="requiredParts">How many parts are required.</param>
		/// <returns>Split name parts.</returns>
		public static string[] SplitName(string name, int requiredParts = 2)
		{
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("name cannot be null or empty.", "name");

			// Empty parts are kept: with requiredParts 2, "Orders.Id" gives ["Orders", "Id"],
			// "Orders." gives ["Orders", ""] and passes, while "a.b.c" gives three parts and
			// fails.
			var parts = name.Split(ElementsSeparator);

			if (parts.Length != requiredParts)
				throw new ArgumentException(string.Format("The name '{0}' is invalid.", name), "name");

			return parts;
		}

		/// <summary>
		/// Name of the element - must be unique in a collection.
		/// </summary>
		[XmlAttribute]
		[DataMember]
		public string Name { get; set; }
	}
}
