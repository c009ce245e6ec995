using System;
using System.Linq;
using System.Text;

namespace Console.Model
{
	/// <summary>
	/// Helper class to get safe Strings for SQL statements.
	/// </summary>
	public static class DbSafe
	{
		#region Fields

		/// <summary>
		/// Replaced or rejected in every name. The same list feeds HasIllegalChar, GetSafeString
		/// and RemoveIllegalChar, so adding a character changes all three at once.
		/// </summary>
		private static readonly char[] ILLEGAL_CHARS = { '\\', '/', ':', '*', '?', '"', '<', '>', '|', ',', '%', '=', '@', '$', '+', '^' };
		/// <summary>
		/// Only rejected for file names, on top of ILLEGAL_CHARS. '.' is here because
		/// NetDCDataFile splits file names on dots.
		/// </summary>
		private static readonly char[] FILE_ONLY_ILL_CHARS = { '#', '.', ' ' };

		public const string DB_EXT = "db";
		public const string DB_EXT_DOT = ".db";

		#endregion

		#region Public Statics

		public static bool IsIllegalChar(char c)
		{
			return ILLEGAL_CHARS.Contains(c);
		}

		/// <summary>
		/// Checks string for illegal characters for filenames.
		/// </summary>
		/// <param name="str">The string to check.</param>
		/// <returns>True if any illegal characters are found.</returns>
		public static bool HasIllegalChar(string str)
		{
			foreach (char c in ILLEGAL_CHARS)
			{
				if (str.Contains(c))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Returns the first bad character found, checking ILLEGAL_CHARS before
		/// FILE_ONLY_ILL_CHARS, or '\0' if there is none. "a.b*c" gives '*' rather than '.'.
		/// </summary>
		public static char GetIllegalFileChar(string str)
		{
			foreach (char c in ILLEGAL_CHARS)
			{
				if (str.Contains(c))
					return c;
			}
			foreach (char c in FILE_ONLY_ILL_CHARS)
			{
				if (str.Contains(c))
					return c;
			}
			return '\0';
		}

		/// <summary>
		/// Replace all illegal characters in string with underscore.
		/// </summary>
		/// <param name="str">The string to process.</param>
		/// <returns>A string with all illegal characters replaced with underscores.</returns>
		public static string GetSafeString(string str)
		{
			foreach (char c in ILLEGAL_CHARS)
				str = Replace(str, c.ToString(), "_");
			return str;
		}

		/// <summary>
		/// Removes all illegal characters in string.
		/// </summary>
		/// <param name="str">The string to process.</param>
		/// <returns>A string with all illegal characters removed.</returns>
		public static string RemoveIllegalChar(string str)
		{
			foreach (char c in ILLEGAL_CHARS)
				str = Replace(str, c.ToString(), "");
			return str;
		}

		/// <summary>
		/// Every illegal or file-only character becomes one underscore, so "my file.x" becomes
		/// "my_file_x".
		/// </summary>
		public static string GetSafeFileString(string str)
		{
			foreach (char c in ILLEGAL_CHARS)
				str = Replace(str, c.ToString(), "_");
			foreach (char c in FILE_ONLY_ILL_CHARS)
				str = Replace(str, c.ToString(), "_");
			return str;
		}

		/// <summary>
		/// Wraps the value in double quotes and doubles any embedded quote, so my"col becomes
		/// "my""col".
		/// </summary>
		public static string GetSafeIdentifier(string val)
		{
			var sb = new StringBuilder("\"");
			return sb.Append(Replace(val, "\"", "\"\"")).Append("\"").ToString();
		}

		/// <summary>
		/// Wraps the value in single quotes and doubles any embedded quote, so O'Neil becomes
		/// 'O''Neil'.
		/// </summary>
		public static string GetSafeStringLiteral(string val)
		{
			StringBuilder sb = new StringBuilder("'");
			return sb.Append(Replace(val, "'", "''")).Append("'").ToString();
		}

		#endregion

		#region Public Extensions

		/// <summary>
		/// Performs a case insensitive replace search on a source String.
		/// </summary>
		/// <param name="original">The source String to modify.</param>
		/// <param name="pattern">The search pattern.</param>
		/// <param name="replacement">The replacement value.</param>
		/// <returns>A new String with the searched pattern replaced, if found.</returns>
		public static string Replace(string original, string pattern, string replacement)
		{
			if (original == null)
				return null;

			// An empty pattern would match at every position and never advance, so it returns the
			// input unchanged.
			if (String.IsNullOrEmpty(pattern))
				return original;

			var position0 = 0;
			var patternLength = pattern.Length;

			var position = original.IndexOf(pattern, StringComparison.OrdinalIgnoreCase);

			// The starting capacity is capped at 4096; the builder grows past that when it needs
			// to.
			var sb = new StringBuilder(Math.Min(4096, original.Length));

			while (position >= 0)
			{
				sb.Append(original, position0, position - position0);

				sb.Append(replacement);
				// The search resumes after the match, so a replacement that contains the pattern
				// is never matched again.
				position0 = position + patternLength;

				position = original.IndexOf(pattern, position0, StringComparison.OrdinalIgnoreCase);
			}

			// Appends the tail after the last match, or the whole string when nothing matched.
			sb.Append(original, position0, original.Length - position0);

			return sb.ToString();
		}

		#endregion
	}
}
