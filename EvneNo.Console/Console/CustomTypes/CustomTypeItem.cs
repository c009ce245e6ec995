/*
 * Holds one custom identity type definition as a data contract and keeps its integer Type code and
 * its CustomTypeDataType category in step through UpdateDataType and UpdateType. The static
 * constructor reads the codes for the dictionary, keyword and regex kinds once and shares them as
 * static fields. For logic statement types, Value holds the serialized form of LogicStatement.
 * DeserializeLogicStatement fills the object from Value, SerializeLogicStatement writes it back,
 * and UpdateGuidsInLogicalStatement remaps referenced type ids between those two steps.
 * GetUsedTypesIds and SerializeUsedTypes collect the non-standard type ids a statement refers to,
 * while GetEncryptedValue and GetExtraData produce encrypted bytes from Value.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Serialization;
using EvneNo.Console;
using EvneNo.Console.Endpoints;
using EvneNo.Console.Policies;
using EvneNo.Data;
using EvneNo.Serialization;

namespace EvneNo.Console.CustomTypes
{
    /// <summary>
    /// Equality and hashing cover Id, Type, Value, FileName, Name, Icon, UniqueName and IsEditable.
    /// DataType, IsReferenced, IconDisplay and LogicStatement are left out, so two items that
    /// differ only in those fields compare equal.
    /// </summary>
    [DataContract(Namespace = "http://www.evneno.com")]
    public class CustomTypeItem : IEquatable<CustomTypeItem>
    {
        /// <summary>
        /// These are the type codes of the three custom match kinds, set once in the static
        /// constructor. UpdateDataType compares Type against them, and UpdateType assigns them to
        /// Type.
        /// </summary>
        public static readonly int DictionaryMatchType;
        public static readonly int KeywordMatchType;
        public static readonly int RegexMatchType;

        [SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline", Justification = "To avoid calling GetBasicInfos multiple times.")]
        static CustomTypeItem()
        {
            // GetBasicInfos is called a single time with false, and all three codes are looked up
            // in that one result.
            var infos = IdentityTypeHelper.GetBasicInfos(false);
            var dictionaryInfo = infos.FindByType(IdentityType.CustomDictionary);
            DictionaryMatchType = dictionaryInfo.TypeId;
            var keywordInfo = infos.FindByType(IdentityType.CustomKeyword);
            KeywordMatchType = keywordInfo.TypeId;
            var regexInfo = infos.FindByType(IdentityType.CustomRegex);
            RegexMatchType = regexInfo.TypeId;
        }

        public static List<IdentityTypeHelper.NameInfo> GetStandardIdentityTypes()
        {
            // Passing true and keeping only entries with IsAnyFind gives the set of ids that
            // GetUsedTypesIds treats as standard and leaves out.
            return IdentityTypeHelper.GetBasicInfos(true).Where(i => i.IsAnyFind).ToList();
        }

        public static List<Guid> GetStandardIdentityTypesIds()
        {
            return GetStandardIdentityTypes().Select(i => i.Id).ToList();
        }

        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public int Type { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Value { get; set; }

        [DataMember]
        public byte[] Icon { get; set; }

        [DataMember]
        public string FileName { get; set; }

        /// <summary>
        /// IsEditable, IsReferenced and IconDisplay travel in the data contract but are skipped by
        /// XML serialization.
        /// </summary>
        [DataMember, XmlIgnore]
        public bool IsEditable { get; set; }

        [DataMember, XmlIgnore]
        public bool IsReferenced { get; set; }

        [DataMember]
        public CustomTypeDataType DataType { get; set; }

        [DataMember, XmlIgnore]
        public byte[] IconDisplay { get; set; }

        [DataMember]
        public string UniqueName { get; set; }

        /// <summary>
        /// Both flags are worked out from Type on each read, so they follow any change to Type at
        /// once.
        /// </summary>
        public bool IsCustomDllType { get { return IdentityTypeHelper.IsCustomDllType(Type); } }

        public bool IsLogicStatementType { get { return IdentityTypeHelper.IsLogicStatementType(Type); } }

        /// <summary>
        /// Derives DataType from Type. The three custom match codes are tested first, then logic
        /// statement, then custom DLL. Any other code becomes BuiltIn.
        /// </summary>
        public void UpdateDataType()
        {
            if (Type == KeywordMatchType)
            {
                DataType = CustomTypeDataType.Keyword;
            }
            else if (Type == RegexMatchType)
            {
                DataType = CustomTypeDataType.RegularExpression;
            }
            else if (Type == DictionaryMatchType)
            {
                DataType = CustomTypeDataType.Dictionary;
            }
            else if (IsLogicStatementType)
            {
                DataType = CustomTypeDataType.LogicStatement;
            }
            else if (IsCustomDllType)
            {
                DataType = CustomTypeDataType.CustomDll;
            }
            else
            {
                DataType = CustomTypeDataType.BuiltIn;
            }
        }

        /// <summary>
        /// Reverses UpdateDataType by setting Type from DataType. CustomDll leaves Type unchanged,
        /// and BuiltIn or any other value throws, so a built-in item cannot be mapped back to a
        /// code here.
        /// </summary>
        public void UpdateType()
        {
            switch (DataType)
            {
                case CustomTypeDataType.Keyword:
                    Type = KeywordMatchType;
                    break;

                case CustomTypeDataType.RegularExpression:
                    Type = RegexMatchType;
                    break;

                case CustomTypeDataType.Dictionary:
                    Type = DictionaryMatchType;
                    break;

                case CustomTypeDataType.LogicStatement:
                    // An existing logic statement code is kept; any other code, including an unset
                    // code of zero, is replaced.
                    if (!IsLogicStatementType)
                    {
                        Type = IdentityTypeHelper.FirstLogicStatementType;
                    }

                    break;

                case CustomTypeDataType.CustomDll:
                    break;

                default:
                    throw new ApplicationException();
            }
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as CustomTypeItem);
        }

        /// <summary>
        /// Returns false for null and true for the same instance; otherwise it compares field by
        /// field, with Icon going through the Compare extension.
        /// </summary>
        public bool Equals(CustomTypeItem other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return Id == other.Id &&
                   Type == other.Type &&
                   Value == other.Value &&
                   FileName == other.FileName &&
                   Name == other.Name &&
                   Icon.Compare(other.Icon) &&
                   UniqueName == other.UniqueName &&
                   IsEditable == other.IsEditable;
        }

        public override int GetHashCode()
        {
            // XORs the hashes of the same fields that Equals compares, so equal items produce
            // equal hashes. String and byte array fields go through CalculateHashCode.
            return Id.GetHashCode() ^ Type.GetHashCode() ^ Value.CalculateHashCode() ^ FileName.CalculateHashCode() ^
                   Name.CalculateHashCode() ^ Icon.CalculateHashCode() ^ UniqueName.CalculateHashCode() ^ IsEditable.GetHashCode();
        }

        /// <summary>
        /// Parses the dictionary text, reports its Name through the out parameter and returns the
        /// bytes from ToSQLiteDb. Any parse or conversion failure is rethrown as
        /// InformationException carrying the inner message.
        /// </summary>
        private static byte[] ConvertDictionaryToLiteDb(string contents, out string name)
        {
            try
            {
                var info = CustomDictionaryInfo.FromString(contents, false);
                name = info.Name;
                return info.ToSQLiteDb();
            }
            catch (Exception ex)
            {
                throw new InformationException("There was an error processing the dictionary file. {0}", ex.Message);
            }
        }

        [DataMember(EmitDefaultValue = false), XmlIgnore]
        public LogicStatementGroup LogicStatement { get; set; }

        public byte[] GetEncryptedValue()
        {
            // Encodes Value with DefaultStringEncoding and encrypts it with the database password.
            // A null Value gives null, while an empty string is still encrypted.
            return Value == null ? null : EncryptionHelper.EncryptData(EncryptionHelper.DefaultStringEncoding.GetBytes(Value), EvneNo.Data.DbHelper.DatabasePassword);
        }

        public byte[] GetExtraData(out string name)
        {
            // Only a dictionary item with a non-empty Value yields extra data, which is the
            // converted dictionary encrypted with the database password. Every other item gets
            // null bytes and a null name.
            if (Type != DictionaryMatchType || Value.IsNullOrEmpty())
            {
                name = null;
                return null;
            }

            return EncryptionHelper.EncryptData(ConvertDictionaryToLiteDb(Value, out name), EvneNo.Data.DbHelper.DatabasePassword);
        }

        public void DeserializeLogicStatement(bool clearValue)
        {
            // LogicStatement is only touched for logic statement types, and an empty Value clears
            // it.
            if (!IsLogicStatementType)
            {
                return;
            }

            if (Value.IsNullOrEmpty())
            {
                LogicStatement = null;
            }
            else
            {
                try
                {
                    // If this throws, the exception is caught and LogicStatement keeps whatever it
                    // held before the call.
                    LogicStatement = Serializer.Deserialize<LogicStatementGroup>(Value);
                }
                catch
                {
                }
                finally
                {
                    // This runs whether or not deserialization threw, so a true clearValue nulls
                    // Value in both cases.
                    if (clearValue)
                    {
                        Value = null;
                    }
                }
            }
        }

        public void SerializeLogicStatement()
        {
            if (!IsLogicStatementType)
            {
                return;
            }

            // A missing statement, or one whose IsSet is not true, stores null, so Value is
            // cleared rather than holding an empty group.
            Value = LogicStatement?.IsSet == true ? Serializer.Serialize(LogicStatement) : null;
        }

        public List<Guid> GetUsedTypesIds()
        {
            // Returns null, not an empty list, when the item is not a logic statement or the
            // statement is unset.
            if (!IsLogicStatementType || LogicStatement?.IsSet != true)
            {
                return null;
            }

            var ret = new List<Guid>();
            // Standard ids are fetched once here rather than once for each id checked.
            var standardTypesIds = GetStandardIdentityTypesIds();
            // Adds each id that is not standard to ret through AddUnique. Lists for which IsEmpty
            // is true are skipped.
            Action<List<Guid>> arr = list =>
                                     {
                                         if (list.IsEmpty())
                                         {
                                             return;
                                         }

                                         foreach (var id in list)
                                         {
                                             if (!standardTypesIds.Contains(id))
                                             {
                                                 ret.AddUnique(id);
                                             }
                                         }
                                     };
            // Both the primary and the secondary type id lists of every value are scanned.
            LogicStatement.GetAllValues().ForEach(
                                                  v =>
                                                  {
                                                      arr(v.TypesIds);
                                                      arr(v.SecondaryTypesIds);
                                                  });
            return ret;
        }

        public string SerializeUsedTypes(List<Guid> list = null)
        {
            // With no list passed in, the ids come from GetUsedTypesIds; an empty result gives
            // null.
            if (list == null)
            {
                list = GetUsedTypesIds();
            }

            if (list.IsEmpty())
            {
                return null;
            }

            var ret = new StringBuilder();
            ret.Append("<list>");
            foreach (var id in list)
            {
                ret.AppendFormat("<id>{0}</id>", id);
            }

            ret.Append("</list>");
            // Wraps the ids as list and id elements, for example two ids give
            // <list><id>…</id><id>…</id></list>. ToLower then lowercases the tags and the Guid
            // text together.
            return ret.ToString().ToLower();
        }

        /// <summary>
        /// Replaces type ids in the logic statement using map, from old id to new id, and reports
        /// whether any id was replaced. A null map throws. A non-logic type or an empty map returns
        /// false and changes nothing.
        /// </summary>
        public bool UpdateGuidsInLogicalStatement(Dictionary<Guid, Guid> map)
        {
            if (map == null)
            {
                throw new ArgumentNullException("map");
            }

            if (!IsLogicStatementType || map.Count == 0)
            {
                return false;
            }

            if (LogicStatement == null)
            {
                // Loads the statement from Value without clearing Value, so Value stays in place
                // if no id matches.
                DeserializeLogicStatement(false);
            }

            var replaced = false;
            LogicStatement?.GetAllValues().ForEach(
                                                   i =>
                                                   {
                                                       // Rebuilds an id list, swapping ids found in map and
                                                       // keeping the rest, while a null list stays null.
                                                       // For example, map {A to B} on [A, C] gives [B, C]
                                                       // and sets replaced.
                                                       Func<List<Guid>, List<Guid>> r = list => list?.Select(
                                                                                                             id =>
                                                                                                             {
                                                                                                                 if (map.TryGetValue(id, out var newId))
                                                                                                                 {
                                                                                                                     replaced = true;
                                                                                                                     return newId;
                                                                                                                 }

                                                                                                                 return id;
                                                                                                             }).ToList();
                                                       i.TypesIds = r(i.TypesIds);
                                                       i.SecondaryTypesIds = r(i.SecondaryTypesIds);
                                                   });
            // Value is rewritten only when something changed, which keeps its serialized form in
            // step with the edited statement.
            if (replaced)
            {
                SerializeLogicStatement();
            }

            return replaced;
        }
    }
}
