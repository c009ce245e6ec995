using System;
using System.IO;

namespace Console.Model
{
	/// <summary>
	/// Names shared by the company's programs and the root of their storage folders.
	/// </summary>
	public static class RootConst
	{
		public const string ACRONYM = "DC";
		public const string COMPANY = "VALBERIO";
		public const bool BETA = false;

		/// <summary>
		/// The folder of the program's data (under the user's application data), with subDir
		/// below it, always ending with a directory separator. Paths written with '\' work on any
		/// system.
		/// </summary>
		public static string GetRootStorageDir2(string name, string subDir, bool create)
		{
			string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), COMPANY, name);
			if (!string.IsNullOrEmpty(subDir))
				dir = Path.Combine(dir, subDir.Replace('\\', Path.DirectorySeparatorChar));
			dir = dir.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
			if (create)
				Directory.CreateDirectory(dir);
			return dir;
		}
	}
}
