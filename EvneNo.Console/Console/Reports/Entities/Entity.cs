using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using EvneNo.Console.Reports.Filtering;
using System.Xml.Serialization;
using EvneNo.Console.Security;
using System.Runtime.Serialization;

namespace EvneNo.Console.Reports.Entities
{
	/// <summary>
	/// Definition of an Entity.
	/// </summary>
	[DebuggerDisplay("{Name}")]
	[DataContract(Namespace = "http://www.evneno.com", IsReference = true)]
	public class Entity : NamedElement
    {
		public Entity() { Fields = new NamedElementCollection<Field>(); }

		/// <summary>
		/// Gets the entity's fields.
		/// </summary>
		[DataMember]
		public NamedElementCollection<Field> Fields { get; set; }

		/// <summary>
		/// Gets or sets the value indicating the entity's UI title.
		/// </summary>
		[XmlAttribute, DataMember]
		public string Title { get; set; }

		/// <summary>
		/// Gets or sets the value indicating whether the entity should be
		/// presented to the UI.
		/// </summary>
		[XmlAttribute]
		public bool Hidden { get; set; }

		/// <summary>
		/// Gets or sets the value indicating whether the entity is not defined
		/// in the definition file but instead it is a custom entity created
		/// at runtime.
		/// </summary>
		[XmlIgnore]
		[DataMember]
		public bool IsCustom { get; set; }

		/// <summary>
		/// Gets or sets the allowed permission for this entity.  
		/// </summary>
		[XmlAttribute]
		public Permission Permission { get; set; }

		/// <summary>
		/// Gets the definition which defined the entity.
		/// </summary>
		[XmlIgnore]
		public Definition Definition { get; internal set; }

		internal override void Verify()
		{
			if (StringUtility.IsNullOrEmpty(Name))
				throw new ApplicationException("The entity name cannot be empty.");

			base.Verify();

			if (Fields == null)
				throw new ApplicationException(string.Format("The '{0}' entity has no fields.", Name));

			Fields.Verify(true);
		}

		/// <summary>
		/// Initialize the entity and its fields.
		/// </summary>
		internal void Initialize()
		{
			if (StringUtility.IsNullOrEmpty(Title))
				Title = Name;

			// need to initialize all referenced fields first; we don't know
			// whether references are added after her/his refering field
			var refFields = Fields.ToList();

			refFields.Sort((f1, f2) =>
			{
				if (f1.HasRef)
					return f2.HasRef ? 0 : 1;

				return f2.HasRef ? -1 : 0;
			});

			refFields.ForEach(f => f.Initialize());
		}

		public List<Filter> GetFilters()
		{
			return Fields.SelectMany(f => f.Filters).ToList();
		}

		public bool CheckPermission(PermissionInfoCollection permissions)
		{
			if (permissions == null)
				throw new ArgumentNullException("permissions");

			return Permission == Permission.None || permissions.Check(Permission);
		}
    }
}
