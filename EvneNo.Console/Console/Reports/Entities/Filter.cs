/*
 * Defines a report filter attached to a field. Initialize resolves shared-filter and values-list
 * references from the owning Definition, settles Form and Type, and validates tables and any
 * Exists sub-filter. It must run before UpdateName and the condition and item factories, which
 * rely on Field, List and Form. GetFilterConfig turns permitted filters into UI filter items,
 * loading list values through a cache.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using EvneNo.Console.Reports.Design;
using EvneNo.Console.Reports.Entities;
using EvneNo.Console.Reports.Filtering;
using EvneNo.Console.Security;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;
using System.Xml.Serialization;

namespace EvneNo.Console.Reports.Entities
{
	[DebuggerDisplay("{Name}, Type = {Type}")]
	public class Filter : EntityElement
    {
		public const string PermissionsGroup = "Permissions";
		public const string TagPermissionsGroup = "TagPermissions";
		public const string TopTagPermissionsGroup = "TopTagPermissions";
		public const string LocationsPermissionsGroup = "LocationsPermissions";

		public static List<FilterItem> GetFilterConfig(IDb db, IEnumerable<Filter> filters, UserInfo user, IAuthorization auth = null, ValuesListCache valuesListCache = null)
		{
			if (db == null)
				throw new ArgumentNullException("db");

			if (filters == null)
				throw new ArgumentNullException("filters");

            // set defaults
			auth = auth ?? ServicesRegistry.Authorization;
			// With no cache supplied, each call creates a new one. ToList forces evaluation here,
			// so every list item is loaded before returning.
			valuesListCache = valuesListCache ?? new ValuesListCache(false);

			// Keeps only filters whose owning field passes the permission check, so Initialize
			// must already have set Field.
			return filters.Where(f => f.Field.CheckPermission(auth.Permissions)).Select(f =>
				{
					var fi = f.CreateFilterItem();

					if (fi.Type == FilterItemType.List)
						valuesListCache.Load((ListFilterItem)fi, db, user);

					return fi;
				}).ToList();
		}

		public Filter() { }

		public Filter(Filter filter) : base(filter)
		{
			if (filter == null)
				throw new ArgumentNullException("filter");

			Priority = filter.Priority;
			Form = filter.Form;
			Field = filter.Field;
			List = filter.List;
			Declaration = filter.Declaration;
			Available = filter.Available;
			Group = filter.Group;

			// Exists is deep-copied because Initialize rewrites Exists.Field and
			// Exists.Definition, which would otherwise alter the source filter.
			if (filter.Exists != null)
				Exists = new Filter(filter.Exists);
		}

		[XmlAttribute]
		public int Priority { get; set; }

		[XmlAttribute]
		public FilterForm Form { get; set; }

		[XmlAttribute("List")]
		public string ListRef { get; set; }

		/// <summary>
		/// Owning field.
		/// </summary>
		[XmlIgnore]
		public Field Field { get; protected set; }

		/// <summary>
		/// Values list resource.
		/// </summary>
		[XmlIgnore]
		public ValuesList List { get; private set; }

		public FilterDeclaration Declaration { get; set; }

		[XmlAttribute]
		public FilterAvailabilities Available { get; set; }

		/// <summary>
		/// Gets the value in the Priority element.
		/// </summary>
		[XmlIgnore]
		public string Group { get; private set; }

		/// <summary>
		/// This filter is in a group, depends the Priority element.
		/// </summary>
		[XmlIgnore]
		public bool IsInGroup { get { return !StringUtility.IsNullOrEmpty(Group); } }

		public Filter Exists { get; set; }

		/// <summary>
		/// Initialize the filter.
		/// </summary>
		/// <param name="field">Field the filter belongs to.</param>
		internal void Initialize(Field field)
		{
			Field = field;

			// Initialize field and fieldref attributes
			var definition = field.Entity.Definition;

			// Values set on this filter win. Form, ListRef and Available are taken from the shared
			// filter only where they are unset here.
			if (HasRef) // copy the filter by the reference
			{
				var refFilter = definition.SharedFilters.Find(Ref);
				AssignFromElement(refFilter);

				if (Form == FilterForm.Null)
					Form = refFilter.Form;

				if (StringUtility.IsNullOrEmpty(ListRef))
					ListRef = refFilter.ListRef;

				if (Available == FilterAvailabilities.Null)
					Available = refFilter.Available;

				Ref = null;
			}

			// An Exists element forces the Exists form regardless of the declared Form, and an
			// unset Form defaults to Condition.
			if (Exists != null)
				Form = FilterForm.Exists;
			else if (Form == FilterForm.Null)
				Form = FilterForm.Condition;

			if (!StringUtility.IsNullOrEmpty(ListRef)) // initialize the list reference
			{
				// A list filter with no type follows the field. A Guid field gives Guid and any
				// other field gives Int, so a String field yields Int. An explicit type other than
				// Int or Guid throws.
				if (Type == ColumnType.Null)
					Type = field.Type == ColumnType.Guid ? ColumnType.Guid : ColumnType.Int;

				if (Type != ColumnType.Int && Type != ColumnType.Guid)
					throw new ApplicationException("The list filter has an invalid type.");

				// Find throws if no values list has this name, ignoring case.
				List = definition.ValuesLists.Find(ListRef);
				ListRef = null;
			}

			if (Declaration != null)
				Declaration.Verify();

			// finalize the active field
			AssignFromElement(field);

			VerifyDefinition();

			// Without its own Definition the filter's table must exist in Tables, or Find throws.
			// With one, only the Condition form is allowed.
			if (StringUtility.IsNullOrEmpty(Definition))
				definition.Tables.Find(Table); // verify the table
			else
			{
				if (Form != FilterForm.Condition)
					throw new ApplicationException("A filter definition is allowed only for Condition filters.");
			}

			if (Form == FilterForm.Exists)
			{
				if (Exists == null)
					throw new ApplicationException("The Exists element is missing.");

				if (Exists.Exists != null)
					throw new NotSupportedException("The nested Exists element are unsupported.");

				if (StringUtility.IsNullOrEmpty(Exists.Definition))
					throw new ApplicationException("The definition on the Exists filter is missing.");

				if (StringUtility.IsNullOrEmpty(Exists.Column))
					throw new ApplicationException("The column on the Exists filter is missing.");

				definition.Tables.Find(Exists.Table); // verify the table

				// The Exists filter's Definition text becomes the Column of a synthetic Field on
				// its table, and is then cleared so it is not used as a definition.
				Exists.Field = new Field { Table = Exists.Table, Column = Exists.Definition };
				Exists.Definition = null;
			}
		}

		/// <summary>
		/// Update the filter name.
		/// </summary>
		public void UpdateName()
		{
			// A positive priority moves the short name into Group before Name is prefixed. For
			// field full name "Order.Date" and name "Range", Name becomes "Order.Date.Range". A
			// second call would prefix again.
			if (Priority > 0)
				Group = Name;

			Name = ConstructName(Field.FullName, Name);
		}

		public T CreateEmptyCondition<T>() where T : class, IFilterCondition
		{
			// Returns null when the built condition is not a T.
			return CreateEmptyCondition() as T;
		}

		public IFilterCondition CreateEmptyCondition()
		{
			switch (Type)
			{
				case ColumnType.String:
					return new StringFilterCondition(this);

				case ColumnType.Guid:
					// Guid without a list falls back to a string condition that may not be empty.
					// Int without a list gets a plain int condition.
					if (List == null)
						return new StringFilterCondition(this) { CanBeEmpty = false };

					return new GuidListFilterCondition(this);

				case ColumnType.Int:
					if (List == null) 
						return new IntFilterCondition(this);
					
					return new IntListFilterCondition(this);

				case ColumnType.Date:
					return new DateFilterCondition(this);

				case ColumnType.Boolean:
					return new BoolFilterCondition(this);

				default:
					throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Handle declaration.
		/// </summary>
		public IFilterCondition CreateConditionFromDeclaration()
		{
			if (Declaration == null)
				throw new ApplicationException("The filter declaration is not present.");

			// unsupported yet
			if (Type != ColumnType.Int || List == null)
				throw new NotSupportedException();

			var fc = new IntListFilterCondition(this) { Operator = Declaration.Operator.Parse<ListConditionOperator>() };
			Declaration.VerifyValues();
			fc.Value = Declaration.Values.Select(int.Parse).ToList();

			return fc;
		}

		public virtual string GetFieldDeclaration(RuntimeConfig config)
		{
			return Field.GetDeclaration();
		}

		public override FieldDeclaration GetSqlDefinition(RuntimeConfig config)
		{
			// An Exists filter yields the definition of its inner filter, built from the synthetic
			// Field set in Initialize.
			if (Exists != null)
				return Exists.GetSqlDefinition(config);

			return GetSqlDefinition(config, Field);
		}

		public bool IsApplicable(FilterAvailabilities? purpose)
		{
			if (purpose == null) // nothing requested
				return true;

			// Only purpose bits within Always count. A filter with Null availability applies just
			// when those bits equal Never; otherwise any shared bit makes it applicable.
			var usableAvailability = purpose.Value & FilterAvailabilities.Always;

			return Available == FilterAvailabilities.Null ?
				 usableAvailability == FilterAvailabilities.Never :
				 (usableAvailability & Available) != 0;
		}

		public FilterItem CreateFilterItem()
		{
			// The list check comes first, so any list filter becomes a ListFilterItem whatever its
			// type. A Guid without a list shows as a string item.
			if (List != null)
				return new ListFilterItem(this);

			switch (Type)
			{
				case ColumnType.String:
				case ColumnType.Guid:
					return new FilterItem(FilterItemType.String, this);

				case ColumnType.Int:
					return new FilterItem(FilterItemType.Int, this);

				case ColumnType.Date:
					return new FilterItem(FilterItemType.Date, this);

				case ColumnType.Boolean:
					return new FilterItem(FilterItemType.Bool, this);

				default:
					throw new ApplicationException("The filter type is not supported.");
			}


		}
    }
}
