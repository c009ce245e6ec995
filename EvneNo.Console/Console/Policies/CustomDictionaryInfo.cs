/*
 * Parses a plain-text custom dictionary made of a [HEADER] section with name and minreq tags and a
 * [WORDS] section with one word per line, and can package the result as SQLite database bytes.
 * FromString is the only way to build an instance, since the constructor is private and the
 * properties have private setters. ToSQLiteDb then writes the parsed name, minimum count and words
 * into a temporary database file and returns that file's contents.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;

namespace EvneNo.Console.Policies
{
    public class CustomDictionaryInfo
    {
        private const string HeaderSection = "[HEADER]";
        private const string WordsSection = "[WORDS]";
        private const string NameTag = "name";
        private const string MinReqTag = "minreq";

        /// <summary>
        /// Reads the text line by line, trimming each line and skipping blank ones. A line equal to
        /// a section name in any letter case starts that section; other lines are added to the
        /// current section, or dropped if no section has started yet. With excludeWords the read
        /// stops at the [WORDS] header, so [HEADER] must come before it, or the name is never seen
        /// and the call throws.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "MinReq", Justification = "We need to include the actual tag name in the error.")]
        public static CustomDictionaryInfo FromString(string contents, bool excludeWords=false)
        {
            if(contents == null)
                throw new ArgumentNullException(nameof(contents));

            var sections = new List<string> { HeaderSection, WordsSection };
            var parts = new Dictionary<string, List<string>>();
            using (var reader = new StringReader(contents))
            {
                string currentSection = null;
                while (true)
                {
                    string line = reader.ReadLine();
                    if(line == null)
                    {
                        //EOF
                        break;
                    }
                    
                    line = line.Trim();
                    if(line.Length == 0)
                        continue;

                    string uppercaseLine = line.ToUpper();
                    if(sections.Contains(uppercaseLine))
                    {
                        //Start new section
                        currentSection = uppercaseLine;
                        // A repeated section header replaces the list, so lines gathered under the
                        // earlier occurrence of that header are discarded.
                        parts[currentSection] = new List<string>();
                        if (currentSection == WordsSection && excludeWords)
                        {
                            break;
                        }
                        continue;
                    }
                    if (currentSection != null)
                    {
                        // Store line in current section
                        parts[currentSection].Add(line);
                    }
                }
            }
            // Fails when either header never appeared, even if the other section has content; a
            // header with no lines under it still counts as present.
            string[] missedSections = sections.Except(parts.Keys).ToArray();
            if(missedSections.Any())
                throw new BaseException($"The following sections are required: {String.Join(", ", sections.ToArray())}");

            var dictionary = new CustomDictionaryInfo();
            bool nameFound = false, minReqFound = false;
            foreach(string headerLine in parts[HeaderSection])
            {
                // A line such as "name = My List" splits into exactly two parts; lines with no '='
                // or with more than one, like "name=a=b", are skipped without error.
                string[] keyValue = headerLine.Split('=');
                if(keyValue.Length != 2)
                    continue;
                string tag = keyValue[0].Trim().ToLower();
                if(tag.Length == 0)
                    continue;

                string value = keyValue[1].Trim();

                // Only the first name tag counts and later name lines are ignored; a name tag with
                // an empty value throws.
                if(!nameFound && tag == NameTag)
                {
                    if(value.Length == 0)
                        throw new BaseException("Name is missing.");
                    dictionary.Name = value;
                    nameFound = true;
                    continue;
                }
                if(!minReqFound && tag == MinReqTag)
                {
                    uint minReq;
                    // TryParse rejects negatives, fractions and text, so "5" gives 5 while "-1" or
                    // "abc" throws; minreq is optional and stays 0 when absent.
                    if(!UInt32.TryParse(value, out minReq))
                        throw new BaseException("MinReq tag must have a value greater than or equal to zero or removed from the file.");
                    dictionary.MinRequired = minReq;
                    minReqFound = true;
                }
                // Scanning stops once both tags are known, so any header lines after them are
                // never examined.
                if(nameFound && minReqFound)
                    break;
            }

            // Words keep their case and any duplicates; under excludeWords this is the empty list
            // created at the [WORDS] header.
            dictionary.Words = parts[WordsSection];

            if(!nameFound)
                throw new BaseException("Name is required.");
            if (!excludeWords && dictionary.Words.IsEmpty())
                throw new BaseException($"The {WordsSection} section requires at least one entry.");

            return dictionary;
        }

        private CustomDictionaryInfo() { }

        public string Name { get; private set; }
        public uint MinRequired { get; private set; }
        public List<string> Words { get; private set; }

        /// <summary>
        /// Returns null rather than throwing when there is no usable name or no words, which is the
        /// case for a dictionary read with excludeWords.
        /// </summary>
        public byte[] ToSQLiteDb()
        {
            if(StringUtility.IsNullOrWhiteSpace(Name) || Words.IsEmpty())
                return null;
            using (var tempDb = new TempFile())
            {
                // The database is created at the temporary file's path with
                // PolicyAttachmentHelper.Data as the second argument, and all table creation and
                // inserts run inside one transaction that is committed at the end.
                using (var db = SQLiteDataHelper.Create(tempDb.Path, PolicyAttachmentHelper.Data, createNew: false, includeConfiguration: true, keepEmptyValuesForDefaultFields: false))
                {
                    db.OpenConnection();
                    db.BeginTransaction(System.Data.IsolationLevel.ReadCommitted, useSystemTransactionIfAble: false);
                    db.ExecuteNonQuery(new SqlSimpleClause("CREATE TABLE Dictionary(Word TEXT NOT NULL);" + "CREATE TABLE Info(Name TEXT NOT NULL, MinReq INT);"));
                    var sql = new SqlInsert("Info");
                    sql.AddField("Name", ValueMode.Text, Name);
                    sql.AddField("MinReq", MinRequired);
                    db.ExecuteNonQuery(sql);
                    // Each word becomes its own Dictionary row through a separate insert
                    // statement.
                    Words.ForEach(w =>
                    {
                        var ins = new SqlInsert("Dictionary");
                        ins.AddField("Word", ValueMode.Text, w);
                        db.ExecuteNonQuery(ins);
                    });
                    db.CommitTransaction(dbOnly: true);
                }
                // The file is read only after the database object has been disposed at the end of
                // its using block; an empty file is treated as a failed build.
                var data = File.ReadAllBytes(tempDb.Path);
                if(data.IsEmpty())
                    throw new BaseException("SQLite Db creation failed.");
                return data;
            }
        }
    }
}
