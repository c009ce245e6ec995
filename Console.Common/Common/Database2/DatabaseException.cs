/*
 * Exception type the SQLite table builder throws for failed or unsupported definitions.
 */
using System;

namespace Console.Common.Database2
{
	public class DatabaseException : Exception
	{
		public DatabaseException() { }

		public DatabaseException(string msg) : base(msg) { }
	}
}
