namespace EvneNo.Console.Endpoints
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using EvneNo.Data;
    using EvneNo.Data.SqlBuilder;
    using EvneNo.Serialization;

    /// <summary>Contains helper methods for imported exclude handling.</summary>
    public static class ImportExcludesHandler
    {
        /// <summary>The wildcard character used in exclude texts.</summary>
        public const char WildcardCharacter = '*';

        /// <summary>The index in the deserialized excludes tables of the match match types table.</summary>
        public const int MatchTypeTableIndex = 0;
        
        /// <summary>The index in the deserialized excludes tables of the location file type.</summary>
        public const int LocationFileTypeTableIndex = 1;

        /// <summary>Escapes special characters.</summary>
        /// <param name="input">A string.</param>
        /// <returns>The escaped string.</returns>
        private static string EscapeString(IEnumerable<char> input)
        {
            // Exclude wildcards become a LIKE pattern that uses '*' as its escape character. Every
            // literal '*' turns into '%', so any '*' left in the output always escapes the
            // character after it.
            System.Text.StringBuilder builder = new System.Text.StringBuilder();

            foreach (char chr in input)
            {
                if (chr == '*')
                {
                    builder.Append('%');
                }
                else if (SqlCondition.IsSpecialLikeCharacter(chr))
                {
                    // Special LIKE characters are escaped so they match literally. For example,
                    // "a_b*" becomes "a*_b%".
                    builder.Append('*');
                    builder.Append(chr);
                }
                else
                {
                    builder.Append(chr);
                }
            }

            return builder.ToString();
        }

        /// <summary>Adds a condition that is supposed to match an exclude text.</summary>
        /// <param name="conditions">The conditions.</param>
        /// <param name="text">The exclude text.</param>
        /// <param name="field">The database field.</param>
        public static void AddTextCondition(SqlConditions conditions, string text, string field)
        {
            if (conditions == null)
            {
                throw new ArgumentNullException(nameof(conditions));
            }

            // A null or empty exclude text adds no condition, so it does not narrow the filter.
            if (!string.IsNullOrEmpty(text))
            {
                // Texts without a wildcard use equality, so characters such as '%' or '_' are
                // compared literally and need no escaping.
                if (text.IndexOf('*') != -1)
                {
                    text = EscapeString(text);
                    
                    // The escape character must be '*' to match the escaping done by EscapeString.
                    SqlCondition condition = new SqlCondition(field, SqlComparisonOperator.Like, text)
                        {
                            EscapeChar = '*'
                        };

                    conditions.Add(condition);
                }
                else
                {
                    SqlCondition condition = new SqlCondition(field, SqlComparisonOperator.Equals, text);
                    conditions.Add(condition);
                }
            }
        }

        /// <summary>Creates a serializer for string type IDs.</summary>
        /// <returns>The serializer.</returns>
        public static EvneNo.Serialization.XmlDataContractSerializer<List<string>> CreateStringTypesSerializer()
        {
            return new EvneNo.Serialization.XmlDataContractSerializer<List<string>>();
        }

        /// <summary>Creates a serializer for GUID type IDs.</summary>
        /// <returns>The serializer.</returns>
        public static EvneNo.Serialization.XmlDataContractSerializer<List<Guid>> CreateGuidTypesSerializer()
        {
            return new EvneNo.Serialization.XmlDataContractSerializer<List<Guid>>();
        }

        /// <summary>Iterates over all match data excludes.</summary>
        /// <param name="db">The database.</param>
        /// <param name="action">
        ///     The action to invoke for every exclude. The parameters are the ID, the match, the IDs of the match types
        ///     in the unified type ID scheme, the location and the location file types of the exclude, respectively.
        /// </param>
        public static void EnumerateMatchDataExcludes(IDb db, Action<int, string, List<int>, string, List<string>> action)
        {
            if (db == null)
            {
                throw new ArgumentNullException(nameof(db));
            }

            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            // The field order here sets the reader indexes 0 to 4 used below; keep the two in step
            // when fields change.
            SqlSelect select = new SqlSelect(EvneNo.Console.Data.DbSchema.MatchDataImportExclude);
            select.AddField(EvneNo.Console.Data.DbSchema.MatchDataImportExclude.Id);
            // The match column is read through a decrypting select field rather than as a plain
            // column.
            select.Fields.Add(new SqlDecryptSelectField(EvneNo.Console.Data.DbSchema.MatchDataImportExclude.Match, null, true));
            select.AddField(EvneNo.Console.Data.DbSchema.MatchDataImportExclude.MatchType);
            select.AddField(EvneNo.Console.Data.DbSchema.MatchDataImportExclude.Location);
            select.AddField(EvneNo.Console.Data.DbSchema.MatchDataImportExclude.LocationType);
            // Maps match type GUIDs to unified type IDs. It is built once before reading instead
            // of once per row.
            Dictionary<Guid, int> matchTypeIds = IdentityTypeHelper.GetInfos().ToDictionary(i => i.Id, i => i.TypeId);

            using (DataRowReader reader = db.CreateReader(select, System.Data.CommandBehavior.Default))
            {
                // The serializers are created once and reused for every row of this enumeration.
                XmlDataContractSerializer<List<Guid>> matchTypesSerializer = CreateGuidTypesSerializer();
                XmlDataContractSerializer<List<string>> locationFileTypesSerializer = CreateStringTypesSerializer();
                
                while (reader.Read())
                {
                    List<int> matchTypes = new List<int>();
                    List<Guid> serializedMatchTypes = matchTypesSerializer.Read(reader.GetNString(2));

                    if (!serializedMatchTypes.IsEmpty())
                    {
                        foreach (Guid matchType in serializedMatchTypes)
                        {
                            int id;

                            // GUIDs with no registered match type are dropped without error, so
                            // the action may receive an empty type list.
                            if (matchTypeIds.TryGetValue(matchType, out id))
                            {
                                matchTypes.Add(id);
                            }
                        }
                    }

                    // Location file types are passed on as deserialized strings and are not mapped
                    // to IDs.
                    action(reader.GetInt(0), reader.GetNString(1), matchTypes, reader.GetNString(3), locationFileTypesSerializer.Read(reader.GetNString(4)));
                }
            }
        }

        /// <summary>Iterates over all log data excludes.</summary>
        /// <param name="db">The database.</param>
        /// <param name="action">The action to invoke for every exclude. The first parameter is the ID of the exclude, the second parameter is the message.</param>
        public static void EnumerateLogDataExcludes(IDb db, Action<int, string> action)
        {
            if (db == null)
            {
                throw new ArgumentNullException(nameof(db));
            }

            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            SqlSelect select = new SqlSelect(EvneNo.Console.Data.DbSchema.LogDataImportExclude);
            select.AddField(EvneNo.Console.Data.DbSchema.LogDataImportExclude.Id);
            select.AddField(EvneNo.Console.Data.DbSchema.LogDataImportExclude.Message);

            using (DataRowReader reader = db.CreateReader(select, System.Data.CommandBehavior.Default))
            {
                while (reader.Read())
                {
                    action(reader.GetInt(0), reader.GetString(1));
                }
            }
        }

        /// <summary>Contains the name and GUID of the registered match types and the ID and name of all location file types.</summary>
        public class TypesTables
        {
            /// <summary>Initializes a new instance of the <see cref="EvneNo.Console.Endpoints.ImportExcludesHandler.TypesTables" /> class.</summary>
            /// <param name="db">The database.</param>
            public TypesTables(IDb db)
            {
                // Keyed by unified type ID; if two infos share a TypeId, the later one replaces
                // the earlier.
                this.MatchTypes = new Dictionary<int, NameValuePair<Guid>>();

                foreach (IdentityTypeHelper.NameInfo info in IdentityTypeHelper.GetInfos())
                {
                    this.MatchTypes[info.TypeId] = new NameValuePair<Guid>(info.Title, info.Id);
                }

                this.LocationFileTypes = new EvneNo.Console.Data.NameToIdMap(EvneNo.Console.Data.DbSchema.LocationFileTypes, db).Map;
            }

            /// <summary>Gets the name and GUID of the registered match types.</summary>
            public Dictionary<int, NameValuePair<Guid>> MatchTypes { get; private set; }

            /// <summary>Gets the ID and name of all location file types.</summary>
            public Dictionary<string, int> LocationFileTypes { get; private set; }
        }
    }
}
