using System.IO;

namespace Console.Model
{
	public static class IOHelp
	{
		/// <summary>
		/// Deletes the file if it exists, read-only or not.
		/// </summary>
		public static void FileDelete(string path)
		{
			if (!File.Exists(path))
				return;
			File.SetAttributes(path, FileAttributes.Normal);
			File.Delete(path);
		}
	}

	public static class StringExtensions
	{
		public static bool EqualsIgnoreCase(this string a, string b)
		{
			return XVH.EqualsIgnoreCase(a, b);
		}
	}
}
