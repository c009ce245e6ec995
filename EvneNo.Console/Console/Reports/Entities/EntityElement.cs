using System;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;
using EvneNo.Console.Security;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;

namespace EvneNo.Console.Reports.Entities
{
    /// <summary>
    /// Base class for Entity, Field and Page.
    /// </summary>
    [DataContract(Namespace = ReportService.Namespace, IsReference = true)]
    public abstract class EntityElement : NamedElement
    {
        /// <summary>
        /// Gets the reference id.
        /// </summary>
        /// <value>The reference id.</value>
        [XmlAttribute]
        public string Ref { get; set; }

        /// <summary>
        /// Gets element title. Typically, element header in data grid or title on the filter page.
        /// </summary>
        /// <value>The element's title.</value>
        [XmlAttribute]
        [DataMember]
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the type of the data stored in this namedElement.
        /// </summary>
        /// <value>The type of the data stored in this namedElement.</value>
        [XmlAttribute]
        [DataMember]
        public ColumnType Type { get; set; }

        /// <summary>
        /// Gets or sets the name of the table.
        /// </summary>
        /// <value>The name of the table.</value>
        [XmlAttribute]
        public string Table { get; set; }

        /// <summary>
        /// Gets or sets column.
        /// </summary>
        /// <value>The column.</value>
        [XmlAttribute]
        public string Column { get; set; }

        /// <summary>
        /// Gets or sets definition.
        /// </summary>
        /// <value>The definition.</value>
        [XmlAttribute]
        public string Definition { get; set; }

        /// <summary>
        /// Gets a value indicating whether this element has a reference.
        /// </summary>
        /// <value><c>true</c> if this instance has ref; otherwise, <c>false</c>.</value>
        internal bool HasRef
        {
            get { return !StringUtility.IsNullOrEmpty(Ref); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EntityElement"/> class.
        /// </summary>
        protected EntityElement() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="EntityElement"/> class.
        /// </summary>
        /// <param name="element">The element.</param>
        protected EntityElement(EntityElement element)
            : base(element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            Type = element.Type;
            Title = element.Title;
            Table = element.Table;
            Column = element.Column;
            Definition = element.Definition;
        }

        /// <summary>
        /// Gets the SQL declaration of the element.
        /// </summary>
        /// <param name="config">The config.</param>
        /// <returns>The SQL declaration.</returns>
        public abstract FieldDeclaration GetSqlDefinition(RuntimeConfig config);

        /// <summary>
        /// Assigns not yet assigned values from the specified element.
        /// </summary>
        /// <param name="element">The element.</param>
        protected void AssignFromElement(EntityElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            // Each member is filled in only when it is still empty, so values set on this element
            // win over those of the referenced element.
            if (StringUtility.IsNullOrEmpty(Name))
            {
                Name = element.Name;
            }

            if (StringUtility.IsNullOrEmpty(Title))
            {
                Title = element.Title;
            }

            if (StringUtility.IsNullOrEmpty(Table))
            {
                Table = element.Table;
            }

            // Column and Definition are copied together, and only when both are empty, so an
            // element never ends up with its own Column and an inherited Definition, or the other
            // way round.
            if (StringUtility.IsNullOrEmpty(Column)
                && StringUtility.IsNullOrEmpty(Definition))
            {
                Column = element.Column;
                Definition = element.Definition;
            }

            if (Type == ColumnType.None)
            {
                Type = element.Type;
            }
        }

        /// <summary>
        /// Gets the SQL declaration for the element.
        /// </summary>
        /// <returns>SQL declaration</returns>
        public virtual String GetDeclaration()
        {
            // A Definition is wrapped in parentheses so it can be used as one operand inside
            // larger SQL; otherwise the qualified table and column name is used.
            return StringUtility.IsNullOrEmpty(Definition)
                   ? SqlHelper.GetFieldName(Table, Column)
                   : String.Format(CultureInfo.InvariantCulture, "({0})", Definition);
        }

        /// <summary>
        /// Verifies the definition.
        /// </summary>
        protected void VerifyDefinition()
        {
            if (StringUtility.IsNullOrEmpty(Table))
            {
                throw new ApplicationException("The table name is required.");
            }
            if (StringUtility.IsNullOrEmpty(Column)
            && StringUtility.IsNullOrEmpty(Definition))
            {
                throw new ApplicationException("Either column or definition needs to be specified.");
            }
        }

        /// <summary>
        /// Gets the SQL definition.
        /// </summary>
        /// <param name="config">The config.</param>
        /// <returns>The field declaration.</returns>
        /// <exception cref="ApplicationException">The filter definition is different from the encrypted field definition.</exception>
        protected FieldDeclaration GetSqlDefinition(RuntimeConfig config, Field field)
        {
            if (config == null)
            {
                throw new ArgumentNullException("config");
            }

            var result = new FieldDeclaration(GetDeclaration());

            if (null == field)
            {
                return result;
            }

            if (field.Flags.HasFlag(FieldFlags.Encrypted))
            {
                // A filter over an encrypted field must point at exactly the same source as the
                // field, because the decryption below is applied to this element's own
                // declaration.
                if (!ReferenceEquals(field, this)
                    && ((Table != field.Table)
                    || (Column != field.Column)
                    || (Definition != field.Definition)))
                {
                    throw new ApplicationException("The filter definition is different from the encrypted field definition.");
                }

                result.Inner = SqlHelper.GetDecryptField(result.Inner, null, true);
            }

            var processor = field.Processor;
            if ((processor != null)
                && (processor.Type == FieldProcessorType.Mask))
            {
                // AlwaysMaskData forces masking whatever the user's permissions are.
                var maskApply = config.AlwaysMaskData;

                if (!maskApply)
                {
                    // When the tag-0 check gives no permissions, the user's minimal endpoint
                    // permissions are used instead, so masking still follows whatever rights the
                    // user has.
                    var permissions = config.User.Permissions.CheckTag(0);

                    // fallback to minimal
                    if (permissions == EndpointPermissions.None)
                    {
                        permissions = config.User.Permissions.GetMinimalEndpointsPermissions();
                    }

                    // Masking depends on where the data goes: View needs UnmaskView and Export
                    // needs UnmaskExport. Any other destination is not masked here.
                    maskApply = ((config.Destination == DataDestination.View)
                                 && !permissions.HasFlag(EndpointPermissions.UnmaskView))
                                || ((config.Destination == DataDestination.Export)
                                    && !permissions.HasFlag(EndpointPermissions.UnmaskExport));
                }

                if (maskApply)
                {
                    // Masking wraps the value after any decryption, so the mask function is given
                    // the plain value together with the column named by the processor's "Column"
                    // argument in the same table.
                    result.Inner =
                        (new SqlFuncCall("dbo.func_MaskMatch", ValueMode.Raw,
                        new object[]
                        {
                            result.Inner,
                            SqlHelper.GetFieldName(Table, processor.GetArg("Column"))
                        })).ToString();
                }
            }

            // The local-time wrapper is kept apart from Inner, so it is applied on top of the
            // decrypted or masked expression.
            if (field.Type == ColumnType.Date
                && config.UseLocalTimes)
            {
                result.Wrapper = SqlGenerator.GetLocalTimeWrapper();
            }

            return result;
        }
    }
}
