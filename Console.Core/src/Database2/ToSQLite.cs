/*
 * Converts a delimited text file into a new SQLite database holding one table.
 * ToSQLite.FromDelimitedFile builds a SQLiteFromDelimitedFile and runs Convert. Convert opens the
 * source, removes or refuses an existing destination, creates and opens the database, and wraps
 * every insert in one transaction. It then either splits each line on the delimiter or parses
 * quoted fields. In quoted mode, SetFirstRow must run first: it fills m_fields, whose length fixes
 * the column count that HandleFirstRow and ProcessRemainingRows reuse. On any exception the
 * transaction is rolled back and DeleteDB is called before rethrowing.
 */
using Console.Common.Database2;
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Console.Core.Database2
{
	class ToSQLite
	{
		public static void FromDelimitedFile(string source, string destination, char delimiter, string tableName,
											 bool hasColumnNames, bool overwrite, bool useRFC4180, int rowCount)
		{
			// A rowCount of 0 means no row limit.
			SQLiteFromDelimitedFile conversion = new SQLiteFromDelimitedFile(source, destination, delimiter, tableName, hasColumnNames, overwrite, useRFC4180, rowCount);
			conversion.Convert();
		}
	}

	class SQLiteFromDelimitedFile
	{
		/// <summary>
		/// Caps how many physical lines one quoted record may span. The loops test ++count &lt;
		/// 100, so 99 lines without a closing quote end parsing with an error.
		/// </summary>
		private const int MAX_LINES_FOR_ROW = 100;
		private const char DOUBLE_QUOTES = '\"';

		private readonly string SOURCE_FILE;
		private readonly string DEST_FILE;
		private readonly char DELIMITER;
		private readonly string TABLE_NAME;
		private readonly bool HAS_COLUMN_NAMES;
		private readonly bool OVERWRITE;
		private readonly bool RFC4180;
		/// <summary>
		/// Counts inserted data rows, including the first line when there is no header. Zero
		/// disables the limit.
		/// </summary>
		private readonly int MAX_ROWS;


		private SQLiteHandler m_database;
		private StreamReader m_sr;
		/// <summary>
		/// Sized by the first record and reused for every later record.
		/// </summary>
		private string[] m_fields;
		private bool m_cancel;


		public SQLiteFromDelimitedFile(string source, string destination, char delimiter, string tableName,
									   bool hasColumnNames, bool overwrite, bool useRFC4180)
		{
			SOURCE_FILE = source;
			DEST_FILE = destination;
			DELIMITER = delimiter;
			TABLE_NAME = tableName;
			HAS_COLUMN_NAMES = hasColumnNames;
			OVERWRITE = overwrite;
			RFC4180 = useRFC4180;
			MAX_ROWS = 0;
		}
		public SQLiteFromDelimitedFile(string source, string destination, char delimiter, string tableName,
									   bool hasColumnNames, bool overwrite, bool useRFC4180, int rowCount)
		{
			SOURCE_FILE = source;
			DEST_FILE = destination;
			DELIMITER = delimiter;
			TABLE_NAME = tableName;
			HAS_COLUMN_NAMES = hasColumnNames;
			OVERWRITE = overwrite;
			RFC4180 = useRFC4180;
			MAX_ROWS = rowCount;
		}


		/// <summary>
		/// The flag is only checked in ProcessRemainingRows, so cancelling has effect only in
		/// quoted mode.
		/// </summary>
		public void Cancel()
		{
			m_cancel = true;
		}


		public void Convert()
		{

			if (!File.Exists(SOURCE_FILE))
			{
				throw (new Exception("'" + SOURCE_FILE + "' does not exist."));
			}

			try
			{
				using (m_sr = new StreamReader(SOURCE_FILE))
				{
					// With overwrite false this throws before m_database is set, so the catch
					// leaves the existing file alone.
					if (File.Exists(DEST_FILE))
					{
						if (!OVERWRITE)
						{
							throw (new Exception("'" + DEST_FILE + "' already exists."));
						}
						else
						{
							File.Delete(DEST_FILE);
						}
					}

					m_database = new SQLiteHandler() { DataSource = DEST_FILE };
					m_database.CreateDB(OVERWRITE);
					m_database.Open();
					m_database.BeginTransaction();


					if (RFC4180)
					{
						int insertCount = 0;

						SetFirstRow();
						HandleFirstRow(ref insertCount);
						ProcessRemainingRows(insertCount);
					}
					else
					{
						ConvertNoRules();
					}

					m_database.CommitAndDisposeTrans();
					m_database.Close();
				}
			}
			catch
			{
				if (m_database != null)
				{
					m_database.RollbackAndDisposeTrans();
					m_database.DeleteDB();
				}

				throw;
			}
		}


		private void ConvertNoRules()
		{
			long rowCount = 0;

			if (!m_sr.EndOfStream)
			{
				// No quote handling here: each physical line is one row, so "a,b,c" gives three
				// fields even if a field contained quotes.
				string[] row = m_sr.ReadLine().Split(DELIMITER);
				int count = row.Length;
				string[] fieldNames;

				if (HAS_COLUMN_NAMES)
				{
					fieldNames = row.ToArray();
				}
				else
				{
					fieldNames = new string[count];

					for (int n = 0; n < count; n++)
					{
						fieldNames[n] = "col" + (n + 1).ToString();
					}
				}

				m_database.CreateTable(TABLE_NAME, fieldNames);
				m_database.SetInsertCommand(TABLE_NAME, fieldNames);

				// Without a header the first line is data and counts toward MAX_ROWS.
				if (!HAS_COLUMN_NAMES)
				{
					m_database.Insert(row);
					rowCount++;
				}

				while (!m_sr.EndOfStream && (MAX_ROWS == 0 || rowCount < MAX_ROWS))
				{
					row = m_sr.ReadLine().Split(DELIMITER);

					m_database.Insert(row);
					rowCount++;
				}
			}
		}


		/// <summary>
		/// Parses later records with quoted fields. For the line "a,b",c, the opening quote (sb
		/// empty) enters quoted mode and the comma is kept. The closing quote followed by a comma
		/// yields "a,b". End of line then yields "c". A doubled quote inside quotes becomes one
		/// quote character.
		/// </summary>
		private void ProcessRemainingRows(int insertCount)
		{
			StringBuilder sb = new StringBuilder();
			string line = "";
			int ix = 0;
			int count = 0;
			char thischar;
			bool embeddedCRLF = false;

			try
			{
				while (!m_sr.EndOfStream && ++count < MAX_LINES_FOR_ROW)
				{
					if (m_cancel)
					{
						throw (new Exception("Canceled."));
					}

					line = m_sr.ReadLine();

					for (int n = 0; n < line.Length; n++)
					{
						thischar = line[n];

						if (thischar == DELIMITER)
						{
							if (embeddedCRLF)
							{
								sb.Append(thischar);
							}
							else
							{
								m_fields[ix++] = sb.ToString();
								sb.Length = 0;
							}
						}
						else if (thischar == DOUBLE_QUOTES)
						{
							if (embeddedCRLF)
							{
								if (n + 1 < line.Length)
								{
									thischar = line[++n];

									if (thischar == DOUBLE_QUOTES)
									{
										sb.Append(DOUBLE_QUOTES);
									}
									else if (thischar == DELIMITER)
									{
										embeddedCRLF = false;
										m_fields[ix++] = sb.ToString();
										sb.Length = 0;
									}
									else
									{
										throw (new Exception("Invalid use of double quotes. Data format " +
																	"is not RFC 4180 compliant."));
									}
								}
								else
								{
									embeddedCRLF = false;
									m_fields[ix++] = sb.ToString();
									sb.Length = 0;

								}
							}
							else if (sb.Length == 0)
							{
								embeddedCRLF = true;
							}
							else
							{
								throw (new Exception("Invalid use of double quotes. Data format " +
															"is not RFC 4180 compliant."));
							}
						}
						else
						{
							sb.Append(thischar);
						}
					}

					if (embeddedCRLF)
					{
						// ReadLine strips the line ending, so a field spanning lines gets
						// Environment.NewLine in its place.
						sb.Append(Environment.NewLine);
					}

					if (!embeddedCRLF)
					{
						// An empty trailing field, as in a line ending with the delimiter, is not
						// stored and stays null.
						if (sb.Length > 0)
						{
							m_fields[ix++] = sb.ToString();
							sb.Length = 0;
						}

						// The line just parsed is dropped once the limit is reached.
						if (MAX_ROWS != 0 && insertCount >= MAX_ROWS)
						{
							break;
						}

						m_database.Insert(m_fields);
						insertCount++;
						// Clearing makes fields missing from the next record insert as null
						// instead of stale values.
						Array.Clear(m_fields, 0, m_fields.Length);
						ix = 0;
						// Resetting count makes the line cap apply per record rather than to the
						// whole file.
						count = 0;
					}
				}
			}
			catch (ArgumentOutOfRangeException)
			{
				throw (new Exception("Too many fields in row."));
			}

			if (count == MAX_LINES_FOR_ROW)
			{
				throw (new Exception("First row contains too many lines, or is not RFC 4180 compliant."));
			}

			// After a normal end the array was already cleared. This inserts only a record left
			// pending when the stream ended inside an open quote, and only if the limit allows.
			if (m_fields[0] != null && m_fields[0].Length > 0)
			{
				if (MAX_ROWS == 0 || insertCount < MAX_ROWS)
				{
					m_database.Insert(m_fields);
					insertCount++;
				}
			}
		}


		/// <summary>
		/// insertCount is passed by ref so a first row inserted as data counts toward MAX_ROWS in
		/// ProcessRemainingRows.
		/// </summary>
		private void HandleFirstRow(ref int insertCount)
		{
			string[] fieldNames = new string[m_fields.Length];

			if (HAS_COLUMN_NAMES)
			{
				Array.Copy(m_fields, fieldNames, fieldNames.Length);
			}
			else
			{
				for (int n = 0; n < fieldNames.Length; n++)
				{
					// Three fields give column names col1, col2, col3.
					fieldNames[n] = "col" + (n + 1).ToString();
				}
			}

			m_database.CreateTable(TABLE_NAME, fieldNames);
			m_database.SetInsertCommand(TABLE_NAME, fieldNames);

			if (!HAS_COLUMN_NAMES)
			{
				m_database.Insert(m_fields);
				insertCount++;
			}

			// Clears header values so they are not carried into the first data record.
			Array.Clear(m_fields, 0, m_fields.Length);


		}


		/// <summary>
		/// Uses the same quote rules as ProcessRemainingRows but collects into a growable list,
		/// because the field count is not known yet. It stops after the first complete record.
		/// </summary>
		private void SetFirstRow()
		{

			System.Collections.Generic.List<string> fields = new System.Collections.Generic.List<string>();
			StringBuilder sb = new StringBuilder();
			string line = "";
			int count = 0;
			char thischar;
			bool embeddedCRLF = false;

			while (!m_sr.EndOfStream && ++count < MAX_LINES_FOR_ROW)
			{
				line = m_sr.ReadLine();

				for (int n = 0; n < line.Length; n++)
				{
					thischar = line[n];

					if (thischar == DELIMITER)
					{
						if (embeddedCRLF)
						{
							sb.Append(thischar);
						}
						else
						{
							fields.Add(sb.ToString());
							sb.Length = 0;
						}
					}
					else if (thischar == DOUBLE_QUOTES)
					{
						if (embeddedCRLF)
						{
							if (n + 1 < line.Length)
							{
								thischar = line[++n];

								if (thischar == DOUBLE_QUOTES)
								{
									sb.Append(DOUBLE_QUOTES);
								}
								else if (thischar == DELIMITER)
								{
									embeddedCRLF = false;
									fields.Add(sb.ToString());
									sb.Length = 0;
								}
								else
								{
									throw (new Exception("Invalid use of double quotes. Data format " +
																"is not RFC 4180 compliant."));
								}
							}
							else
							{
								embeddedCRLF = false;
								fields.Add(sb.ToString());
								sb.Length = 0;
							}
						}
						else if (sb.Length == 0)
						{
							embeddedCRLF = true;
						}
						else
						{
							throw (new Exception("Invalid use of double quotes. Data format " +
														"is not RFC 4180 compliant."));
						}
					}
					else
					{
						sb.Append(thischar);
					}
				}

				if (embeddedCRLF)
				{
					sb.Append(Environment.NewLine);
				}

				if (!embeddedCRLF)
				{
					if (sb.Length > 0)
					{
						fields.Add(sb.ToString());
					}
					// Stops after the first complete record; a record spanning lines continues
					// only while a quote is open.
					break;
				}
			}

			if (count == MAX_LINES_FOR_ROW)
			{
				throw (new Exception("First row contains too many lines, or is not RFC 4180 compliant."));
			}

			// A blank first line also ends here with no fields, so it is reported as no data.
			if (fields.Count == 0)
			{
				throw (new Exception("No data found in file."));
			}

			m_fields = fields.ToArray();
		}
	}
}
