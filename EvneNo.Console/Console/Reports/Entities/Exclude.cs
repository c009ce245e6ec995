using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;
using EvneNo.Console.Security;

namespace EvneNo.Console.Reports.Entities
{
    /// <summary>
    /// Represents an element to exclude.
    /// </summary>
    [DataContract(Namespace = ReportService.Namespace)]
    [KnownType(typeof(Field))]
    [KnownType(typeof(Entity))]
    [DebuggerDisplay("{Element.Name}, {Type}")]
    public class Exclude
    {
        /// <summary>
        /// Gets the reference.
        /// </summary>
        /// <value>The reference.</value>
        [XmlAttribute]
        public string Ref { get; set; }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>The type.</value>
        [XmlAttribute]
        [DataMember]
        public ExcludeType Type { get; set; }

        /// <summary>
        /// Gets the element.
        /// </summary>
        /// <value>The element.</value>
        [XmlIgnore]
        [DataMember]
        public NamedElement Element { get; set; }

        /// <summary>
        /// Verifies this instance.
        /// </summary>
        internal void Verify()
        {
            if (StringUtility.IsNullOrEmpty(Ref))
            {
                throw new ApplicationException("The exclude reference cannot be empty.");
            }
        }

        /// <summary>
        /// Initializes an exclude element.
        /// </summary>
        /// <param name="definition"></param>
        internal void Initialize(Definition definition)
        {
            // An empty Ref means the exclude was already resolved, because Ref is cleared once it
            // is used, or that nothing needs resolving. Calling Initialize again therefore does no
            // harm.
            if (StringUtility.IsNullOrEmpty(Ref))
            {
                return;
            }

            switch (Type)
            {
                case ExcludeType.Entity:
                    // The true argument asks Find to require a match; Joins.Find below is called
                    // the same way.
                    Element = definition.Entities.Find(Ref, true);
                    break;
                case ExcludeType.Field:
                    Element = definition.FindField(Ref);
                    break;
                case ExcludeType.Join:
                    Element = definition.Joins.Find(Ref, true);
                    break;
                default:
                    throw new ApplicationException("The exclude type is invalid.");
            }

            // Ref is cleared so a later call does not look the element up a second time.
            Ref = null;
        }
    }

    /// <summary>
    /// Contains information about a field.
    /// </summary>
    [DebuggerDisplay("{FullName}, Type = {Type}")]
    [DataContract(Namespace = ReportService.Namespace, IsReference = true)]
    public class Field : EntityElement
    {
        /// <summary>
        /// Gets or sets the field processor.
        /// </summary>
        /// <value>The field processor.</value>
        public FieldProcessor Processor { get; set; }

        /// <summary>
        /// Gets or sets the filters.
        /// </summary>
        /// <value>The filters.</value>
        public NamedElementCollection<Filter> Filters { get; set; }

        /// <summary>
        /// Gets or sets the width.
        /// </summary>
        /// <value>The width.</value>
        [XmlAttribute]
        public int Width { get; set; }

        /// <summary>
        /// Gets or sets the align.
        /// </summary>
        /// <value>The align.</value>
        [XmlAttribute]
        public FieldAlignment Align { get; set; }

        /// <summary>
        /// Gets or sets the type of the special.
        /// </summary>
        /// <value>The type of the special.</value>
        [XmlAttribute]
        public SpecialFieldType SpecialType { get; set; }

        /// <summary>
        /// Gets or sets the permission.
        /// </summary>
        /// <value>The permission.</value>
        [XmlAttribute]
        public EvneNo.Console.Security.Permission Permission { get; set; }

        /// <summary>
        /// Gets or sets the sort field.
        /// </summary>
        /// <value>The sort field.</value>
        [XmlAttribute]
        public string SortFieldRef { get; set; }

        /// <summary>
        /// Gets or sets the sort field.
        /// </summary>
        /// <value>The sort field.</value>
        [XmlIgnore]
        public Field SortField { get; set; }

        /// <summary>
        /// Gets or sets a reference to the custom aggregation field.
        /// </summary>
        /// <value>The custom aggregation field reference.</value>
        [XmlAttribute]
        public string CustomAggregationFieldRef { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Field"/> class.
        /// </summary>
        public Field()
        {
            Aggregations = new List<Aggregation>();
            Excludes = new List<Exclude>();
            Filters = new NamedElementCollection<Filter>();
            Align = FieldAlignment.Left;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Field"/> class.
        /// </summary>
        /// <param name="field">The field.</param>
        public Field(Field field)
            : base(field)
        {
            if (field == null)
            {
                throw new ArgumentNullException("field");
            }

            // The lists, the processor and the referenced fields are shared with the source, not
            // copied, so a change to the copy's Aggregations or Excludes also shows on the source.
            Aggregations = field.Aggregations;
            Excludes = field.Excludes;
            Entity = field.Entity;
            Flags = field.Flags;
            Processor = field.Processor;
            Filters = field.Filters;
            Width = field.Width;
            Align = field.Align;
            SpecialType = field.SpecialType;
            Permission = field.Permission;
            SortFieldRef = field.SortFieldRef;
            SortField = field.SortField;
            CustomAggregationFieldRef = field.CustomAggregationFieldRef;
            CustomAggregationField = field.CustomAggregationField;
        }

        /// <summary>
        /// Gets the aggregations which apply to this field.
        /// </summary>
        /// <value>The aggregations.</value>
        [DataMember]
        public List<Aggregation> Aggregations { get; set; }

        /// <summary>
        /// Gets all excludes which apply to this field.
        /// </summary>
        /// <value>The excludes.</value>
        [DataMember]
        public List<Exclude> Excludes { get; set; }

        /// <summary>
        /// Gets the entity.
        /// </summary>
        /// <value>The entity.</value>
        [XmlIgnore]
        [DataMember]
        public Entity Entity { get; set; }

        /// <summary>
        /// Gets the flags.
        /// </summary>
        /// <value>The flags.</value>
        [SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", MessageId = "Flags")]
        [XmlAttribute]
        [DataMember]
        public FieldFlags Flags { get; set; }

        /// <summary>
        /// Gets the custom aggregation field.
        /// </summary>
        /// <value>The custom aggregation field.</value>
        [DataMember]
        [XmlIgnore]
        public Field CustomAggregationField { get; set; }

        /// <summary>
        /// Special fields, such as RowNumber, have no table or column, so only ordinary fields are
        /// checked against the definition and the table list.
        /// </summary>
        internal void VerifyInternal()
        {
            if (SpecialType == SpecialFieldType.None)
            {
                VerifyDefinition();
                Entity.Definition.Tables.Find(Table, true);
            }
        }

        /// <summary>
        /// Verifies this instance.
        /// </summary>
        internal override void Verify()
        {
            if (StringUtility.IsNullOrEmpty(Name))
            {
                throw new ApplicationException("The field name cannot be empty.");
            }

            base.Verify();

            foreach (var exclude in Excludes)
            {
                exclude.Verify();
            }

            // A field that refers to another field is checked after Initialize fills in its table
            // and column, when VerifyInternal runs again.
            if (!HasRef)
            {
                VerifyInternal();
            }

            // Encrypted values are decrypted in SQL as strings, so an encrypted field must be of
            // string type.
            if (Flags.HasFlag(FieldFlags.Encrypted)
                && (Type != ColumnType.String))
            {
                throw new ApplicationException("The encrypted field must be of string type.");
            }
        }

        /// <summary>
        /// Gets the full name.
        /// </summary>
        /// <value>The full name.</value>
        [XmlIgnore]
        public String FullName
        {
            get { return ConstructName(Entity.Name, Name); }
        }

        /// <summary>
        /// Finds the filter for the current field.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns><see cref="Filter"/></returns>
        public Filter FindFilter(String name)
        {
            // Filter names are kept qualified by the field's full name, so a short name is
            // qualified before the case-insensitive lookup. First throws if no filter matches.
            name = ConstructName(FullName, name);

            return Filters.First((f) => StringUtility.EqualsIgnoreCase(f.Name, name));
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        internal void Initialize()
        {
            var definition = Entity.Definition;

            if (HasRef)
            {
                // Members the referring field already set are kept; Width, Align, Permission, the
                // sort field and the custom aggregation field are always taken from the referenced
                // field.
                var field = Entity.Fields.Find(Ref, true);

                AssignFromElement(field);
                // Aggregations and excludes of the referenced field are appended to this field's
                // own, not substituted for them.
                Aggregations.AddRange(field.Aggregations);
                Excludes.AddRange(field.Excludes);
                if (Processor == null)
                {
                    Processor = field.Processor;
                }
                Width = field.Width;
                Align = field.Align;
                if (Flags == FieldFlags.None)
                {
                    Flags = field.Flags;
                }
                Permission = field.Permission;
                SortFieldRef = field.SortFieldRef;
                SortField = field.SortField;
                CustomAggregationFieldRef = field.CustomAggregationFieldRef;
                CustomAggregationField = field.CustomAggregationField;

                // The definition is checked only after AssignFromElement fills in the table and
                // column. Ref is cleared after that so the field is resolved only once.
                VerifyInternal();
                Ref = null;
            }

            if (StringUtility.IsNullOrEmpty(Title))
            {
                Title = Name;
            }

            if (!StringUtility.IsNullOrEmpty(SortFieldRef))
            {
                SortField = Entity.Fields.Find(SortFieldRef, true);
                SortFieldRef = null;
            }

            // A custom aggregation field and a Custom-type aggregation must be set together;
            // having only one of the two is an error in either direction.
            bool hasCustom = Aggregations.Any(a => a.Type == AggregationType.Custom);
            if (!StringUtility.IsNullOrEmpty(CustomAggregationFieldRef))
            {
                CustomAggregationField = Entity.Fields.Find(CustomAggregationFieldRef, true);
                CustomAggregationFieldRef = null;

                if (!hasCustom)
                {
                    throw new ApplicationException("Custom aggregation field is defined, but Aggregations collection do not contain an aggregation with a Custom type.");
                }
            }
            else if (hasCustom)
            {
                throw new ApplicationException("Custom aggregation field is not defined, but Aggregations collection contains an aggregation with a Custom type.");
            }

            var once = false;
            foreach (var filter in Filters)
            {
                // At most one filter per field may be shown in-line; a second one throws before it
                // is initialized.
                if (filter.Form == FilterForm.Field)
                {
                    if (!once)
                    {
                        once = true;
                    }
                    else
                    {
                        throw new ApplicationException("There is only one in-line filter allowed per column.");
                    }
                }
                filter.Initialize(this);
            }
            // Names are updated only after every filter has been initialized and the collection
            // has been checked.
            Filters.Verify(false);

            foreach (var filter in Filters)
            {
                filter.UpdateName();
            }

            Excludes.ForEach(e => e.Initialize(definition));
        }

        /// <summary>
        /// Checks whether the specified permissions are allowed to reference the Filter.
        /// </summary>
        /// <param name="permissions">The permissions.</param>
        /// <returns><c>true</c> if the Filter can be referenced; otherwise, <c>false</c>.</returns>
        public bool CheckPermission(PermissionInfoCollection permissions)
        {
            if (permissions == null)
            {
                throw new ArgumentNullException("permissions");
            }

            // A field with no entity skips the entity check, and Permission.None means the field
            // needs no permission of its own.
            return (Entity == null || Entity.CheckPermission(permissions))
                   && (Permission == Permission.None || permissions.Check(Permission));
        }

        /// <summary>
        /// Gets the SQL declaration of the field.
        /// </summary>
        /// <returns>The SQL declaration.</returns>
        public override FieldDeclaration GetSqlDefinition(RuntimeConfig config) { return GetSqlDefinition(config, this); }

        /// <summary>
        /// Gets the SQL declaration for the element.
        /// </summary>
        /// <returns>SQL declaration</returns>
        public override String GetDeclaration()
        {
            switch (SpecialType)
            {
                case SpecialFieldType.RowNumber:
                    // A row-number field has no column of its own, so it uses a fixed constant in
                    // place of a column.
                    return "-1";
            }

            return base.GetDeclaration();
        }
    }
}
