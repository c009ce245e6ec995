/*
 * Describes a named list of choices for a report, which can come from a database query, an enum
 * type or a class implementing IValuesListProvider. Verify checks that the settings needed by the
 * chosen source are present and must run before IsEnumFlags is read. Database-backed lists build
 * their query with GetSql and are read through Load with a database, after the current user's
 * identifiers are put into the definition text. Enum and code lists are read through the
 * parameterless Load, which resolves Definition as a type name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;

namespace EvneNo.Console.Reports.Entities
{
    [XmlType("List")]
    [DataContract(Namespace = "http://www.vendor.example", IsReference = true)]
    public class ValuesList : NamedElement, IEquatable<ValuesList>
    {
        private const string UserIdToken = "USER_ID";
        private const string UsersServiceKeyToken = "USERS_SERVICE_KEY";

        [SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "IValuesListProvider")]
        internal override void Verify()
        {
            if (StringUtility.IsNullOrEmpty(Name))
                throw new ApplicationException("The list name cannot be empty.");
            
            base.Verify();

            switch (Type)
            {
                case ValuesListType.Db:
                case ValuesListType.PagedData:
                    // Database lists need both columns because the query selects exactly these
                    // two.
                    if (StringUtility.IsNullOrEmpty(KeyColumn) || StringUtility.IsNullOrEmpty(DisplayColumn))
                        throw new ApplicationException("The key and display columns must be specified.");

                    break;

                default:
                    if (StringUtility.IsNullOrEmpty(Definition))
                        throw new ApplicationException("The definition is required.");

                    // Type.GetType is called with throwOnError set, so a definition that does not
                    // name a loadable type throws here.
                    Type t = CreateType();

                    if (Type == ValuesListType.Enum)
                    {
                        if (!t.IsEnum)
                            throw new ApplicationException("The type needs to be Enum.");

                        // IsEnumFlags has a private setter and is assigned only here.
                        IsEnumFlags = FlagsOverrideAttribute.IsFlags(t);
                    }
                    else if (Type == ValuesListType.Code)
                    {
                        if (!t.GetInterfaces().Contains(typeof(IValuesListProvider)))
                            throw new ApplicationException("The type needs to implement IValuesListProvider.");
                    }

                    break;
            }
        }

        [SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", MessageId = "Flags")]
        [XmlIgnore]
        public bool IsEnumFlags { get; private set; }

        public SqlSelect GetSql(Security.UserInfo user)
        {
            SqlSelect result = new SqlSelect(ReplaceUserTokens(Definition, user));

            // The display column is added first and the key column second; Load reads them back by
            // position 0 and 1, so this order must stay.
            result.AddField(DisplayColumn, null);
            result.AddField(KeyColumn, null);
            // Without a SortColumn, rows are ordered by the display column.
            result.Order.Add(new FieldOrder(StringUtility.IsNullOrEmpty(SortColumn) ? DisplayColumn : SortColumn, true));

            return result;
        }

        public static string ReplaceUserTokens(string definition, Security.UserInfo user)
        {
            // With a null user the definition is returned unchanged, so the tokens remain in the
            // text.
            if (user != null)
            {
                definition = SqlTokenHandler.Replace(definition, UserIdToken, user.Id.ToString());
                definition = SqlTokenHandler.Replace(definition, UsersServiceKeyToken, user.UsersService);
            }

            return definition;
        }

        public bool NeedsDbToLoad => Type == ValuesListType.Db || Type == ValuesListType.PagedData;

        public List<NameValuePair<object>> Load()
        {
            if (NeedsDbToLoad)
                throw new NotSupportedException();

            switch (Type)
            {
                case ValuesListType.Enum:
                    // Enum members become name/value pairs ordered by name, ignoring case under
                    // the current culture.
                    return CreateType().GetValuesAsList().Select(p => new NameValuePair<object>(p.Name, p.Value)).OrderBy(p => p.Name, StringComparer.CurrentCultureIgnoreCase).ToList();

                case ValuesListType.Code:
                    // The provider type needs a public parameterless constructor for
                    // CreateInstance to succeed.
                    IValuesListProvider provider = Activator.CreateInstance(CreateType()) as IValuesListProvider;

                    if (provider == null)
                        throw new ApplicationException();

                    return provider.GetValues().OrderBy(p => p.Name, StringComparer.CurrentCultureIgnoreCase).ToList();
            }
            
            // Reached for any list type other than Enum or Code that is not database-backed.
            throw new ApplicationException();
        }

        public List<NameValuePair<object>> Load(IDb db, Security.UserInfo user, List<object> filter = null)
        {
            if (db == null)
                throw new ArgumentNullException("db");

            if (!NeedsDbToLoad)
                throw new NotSupportedException();

            SqlSelect query = GetSql(user);

            // The value mode of the first filter item is used for the whole IN list, so all filter
            // values are expected to be of the same kind.
            if (!filter.IsEmpty())
                query.Where.Add(KeyColumn, SqlComparisonOperator.In, filter.First().GetValueMode(), filter);

            List<NameValuePair<object>> results = new List<NameValuePair<object>>();

            using (var reader = db.CreateReader(query))
            {
                while (reader.Read())
                    results.Add(new NameValuePair<object>(reader.GetString(0), reader.GetValue(1)));
            }

            return results;
        }

        private Type CreateType()
        {
            return System.Type.GetType(Definition, true);
        }

        internal void Initialize()
        {
            // A list without a Definition falls back to its own name, e.g. a list named Country
            // gets the definition Country.
            if (StringUtility.IsNullOrEmpty(Definition))
                Definition = Name;
        }

        public ValuesList()
        {
            // These defaults let a table with Id and Name columns need no column settings.
            KeyColumn = "Id";
            DisplayColumn = "Name";
        }

        [XmlAttribute]
        [DataMember(EmitDefaultValue = false)]
        public string Definition { get; set; }
        [XmlAttribute]
        [DataMember(EmitDefaultValue = false)]
        public string KeyColumn { get; set; }
        [XmlAttribute]
        [DataMember(EmitDefaultValue = false)]
        public string DisplayColumn { get; set; }
        [XmlAttribute]
        [DataMember(EmitDefaultValue = false)]
        public string SortColumn { get; set; }
        [XmlAttribute]
        [DataMember(EmitDefaultValue = false)]
        public ValuesListType Type { get; set; }
        [XmlAttribute]
        [DataMember(EmitDefaultValue = false)]
        public string Editor { get; set; }

        #region IEquatable<ValuesList> Members

        public bool Equals(ValuesList other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Editor is not compared, so lists that differ only in editor are equal.
            return Object.Equals(Name, other.Name) &&
                Object.Equals(Definition, other.Definition) &&
                Object.Equals(KeyColumn, other.KeyColumn) &&
                Object.Equals(DisplayColumn, other.DisplayColumn) &&
                Object.Equals(SortColumn, other.SortColumn) &&
                Object.Equals(Type, other.Type);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ValuesList);
        }

        public override int GetHashCode()
        {
            // Combines the same fields that Equals compares, so equal lists get equal hash codes.
            return
                Name.CalculateHashCode() ^
                Definition.CalculateHashCode() ^
                KeyColumn.CalculateHashCode() ^
                DisplayColumn.CalculateHashCode() ^
                SortColumn.CalculateHashCode() ^
                Type.GetHashCode();
        }

        #endregion
    }
}
