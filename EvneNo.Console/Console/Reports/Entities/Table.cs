using System;
using System.Diagnostics;
using System.Linq;
using EvneNo.Data.SqlBuilder;
using System.Xml.Serialization;

namespace EvneNo.Console.Reports.Entities
{
	/// <summary>
	/// Definition of a table.
	/// </summary>
	[DebuggerDisplay("{Name}")]
	public class Table : NamedElement
	{
		/// <summary>
		/// Gets or sets a value indicating whether this table represents a
		/// tree border.
		/// </summary>
		[XmlAttribute]
		public bool Border { get; set; }

		/// <summary>
		/// Gets or sets a value indicating the definition of the query
		/// producing the table contents. The definition can be either a SQL
		/// statement executed on the database or a path to an xml file with
		/// the contents of the table; the decision what to do will be made
		/// at runtime based on whether the definition begins with '&lt;'.
		/// </summary>
		[XmlAttribute]
		public string Definition { get; set; }

		/// <summary>
		/// Gets all tables that can be joined to this one
		/// (this not meaningful for non-border tables.
		/// </summary>
		public NamedElementCollection<NamedElement> AllowedWhenBorder { get; set; }

		internal override void Verify()
		{
			// The base check rejects a table name containing '.'; the allowed names are then
			// checked for separators and duplicates, and an empty list is accepted.
			base.Verify();
			if (AllowedWhenBorder != null)
				AllowedWhenBorder.Verify(false);
		}

		/// <summary>
		/// Determines whether the specified table can be joined with this one.
		/// </summary>
		public bool IsAllowedWhenBorder(string table)
		{
			// Names match ignoring case, unlike the duplicate check in Verify; an empty list
			// admits no table, and the Border flag is not consulted here.
			return !AllowedWhenBorder.IsEmpty() && AllowedWhenBorder.Any(el => el.Name.EqualsIgnoreCase(table));
		}
	}
}
