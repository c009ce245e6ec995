using System;
using System.Diagnostics;
using EvneNo.Data.SqlBuilder;
using System.Xml.Serialization;

namespace EvneNo.Console.Reports.Entities
{
	/// <summary>
	/// Definition of a join.
	/// </summary>
	[DebuggerDisplay("{ForeignTable} -> {PrimaryTable}")]
	public class Join : NamedElement
	{
		/// <summary>
		/// PrimaryKey defaults to "Id" so the attribute can be left out of the XML; an explicit
		/// attribute overrides it, since the serializer sets properties after construction.
		/// ForeignKey has no default.
		/// </summary>
		public Join() { PrimaryKey = "Id"; }

		/// <summary>
		/// Gets or sets the join's primary table.
		/// </summary>
		[XmlAttribute]
		public string PrimaryTable { get; set; }
		/// <summary>
		/// Gets or sets the primary table's key column.
		/// </summary>
		[XmlAttribute]
		public string PrimaryKey { get; set; }

		/// <summary>
		/// Gets or sets the foreign table.
		/// </summary>
		[XmlAttribute]
		public string ForeignTable { get; set; }
		/// <summary>
		/// Gets or sets the foreign table's key column.
		/// </summary>
		[XmlAttribute]
		public string ForeignKey { get; set; }

		/// <summary>
		/// Gets or sets the definition of the join - additional condiditions.
		/// This property has a higher precedence than the table and key
		/// definitions.
		/// </summary>
		[XmlAttribute]
		public string Definition { get; set; }

		/// <summary>
		/// Gets the join type.
		/// </summary>
		[XmlAttribute]
		public SqlJoinType Type { get; set; }
	}
}
