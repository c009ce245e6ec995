using System;
using System.Linq;
using System.Xml.Serialization;
using EvneNo.Console.Security;
using EvneNo.Data.SqlBuilder;

namespace EvneNo.Console.Reports.Entities
{
	/// <summary>
	/// Definition of a report's data source.
	/// </summary>
	public class Definition
	{
		public Definition()
		{
			Entities = new NamedElementCollection<Entity>();
			Tables = new NamedElementCollection<Table>();
			Joins = new NamedElementCollection<Join>();
			SharedFilters = new NamedElementCollection<Filter>();
			ValuesLists = new NamedElementCollection<ValuesList>();
		}

		/// <summary>
		/// Entities loaded from the definition file, see <see cref="Initialize"/>.
		/// </summary>
		public NamedElementCollection<Entity> Entities { get; set; }
		/// <summary>
		/// Tables and their definitions.
		/// </summary>
		public NamedElementCollection<Table> Tables { get; set; }
		/// <summary>
		/// Joins definitions.
		/// </summary>
		public NamedElementCollection<Join> Joins { get; set; }
		/// <summary>
		/// Shared filters definitions.
		/// </summary>
		public NamedElementCollection<Filter> SharedFilters { get; set; }
		/// <summary>
		/// Values lists definitions.
		/// </summary>
		public NamedElementCollection<ValuesList> ValuesLists { get; set; }

		internal NamedElementCollection<Table> BorderTables { get; private set; }

		/// <summary>
		/// Initialize object structure and relationships among objects.
		/// </summary>
		internal void Initialize()
		{
			// 1. Set up references on an entity from its fields and vice versa
			foreach (var entity in Entities)
			{
				entity.Definition = this;

				foreach (var field in entity.Fields)
					field.Entity = entity;
			}

			// 2. Verify the structure
			Entities.Verify(true);
			Tables.Verify(true);
			Joins.Verify(true);
			SharedFilters.Verify(true);
			ValuesLists.Verify(true);

			BorderTables = new NamedElementCollection<Table>(Tables.Where(t => t.Border));

			foreach (var entity in Entities)
			{
				entity.Initialize();
			}

			foreach (var list in ValuesLists)
			{
				list.Initialize();
			}
		}

		/// <summary>
		/// Find a field by its full name.
		/// </summary>
		public Field FindField(string name)
		{
			var parts = NamedElement.SplitName(name);

			return Entities.Find(parts[0]).Fields.Find(parts[1]);
		}

		/// <summary>
		/// Find a filter by its full name.
		/// </summary>
		public Filter FindFilter(string name)
		{
			var parts = NamedElement.SplitName(name, 3);

			return Entities.Find(parts[0]).Fields.Find(parts[1]).Filters.FirstOrDefault(f => f.Name.EqualsIgnoreCase(name));
		}

		/// <summary>
		/// Find a table by name in <see cref="BorderTables"/>.
		/// </summary>
		public Table FindBorderTable(string name)
		{
			return BorderTables.FirstOrDefault(t => t.Name.EqualsIgnoreCase(name));
		}

		/// <summary>
		/// Determines whether two tables can be joined. Border tables can join
		/// only tables that are allowed to them.
		/// </summary>
		public bool IsJoinAllowed(string joinedTable, string tableToJoin)
		{
			var borderTable = FindBorderTable(joinedTable);

			if (borderTable == null)
				return true;

			if (borderTable.IsAllowedWhenBorder(tableToJoin))
				return true;

			borderTable = FindBorderTable(tableToJoin);

			return borderTable != null && borderTable.IsAllowedWhenBorder(joinedTable);
		}
	}
}
