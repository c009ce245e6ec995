/*
 * Converts and checks settings text by trimming, comparing without case, and parsing to bool, int,
 * byte and colour; the parsers return a default instead of throwing on bad input.
 */
using System;
using System.Drawing;

namespace Console.Model
{
	/// <summary>
	/// Для работы с настройками
	/// </summary>
	public class XVH
	{
		public static bool IsNullOrWhiteSpace(string s)
		{
			// Only the plain space counts as blank, so a tab makes the string non-blank, while
			// null counts as blank.
			if (s != null)
				foreach (var c in s)
					if (c != ' ')
						return false;
			return true;
		}
		public static string Trim(string str)
		{
			return str == null ? null : str.Trim();
		}
		/// <summary>
		/// Is Equals strings
		/// </summary>
		public static bool EqualsIgnoreCase(string a, string b)
		{
			return String.Equals(a, b, StringComparison.OrdinalIgnoreCase);
		}
		public static bool StrToBool(string str)
		{
			// Only "1" after trimming is true; "true" or null give false.
			return str != null && str.Trim() == "1";
		}
		public static string BoolToStr(bool b)
		{
			return b ? "1" : "0";
		}
		public static int StrToInt(string str)
		{
			try { return Int32.Parse(str); } catch { return 0; }
		}
		public static byte StrToByte(string str)
		{
			try { return Byte.Parse(str); } catch { return 0; }
		}
		/// <summary>
		/// Преобразует строку вида R,G,B в объект цвета.
		/// </summary>
		/// <param name="rgb">Строка вида R,G,B</param>
		public static System.Drawing.Color StrToColor(string rgb, System.Drawing.Color defaultColor)
		{
			try
			{
				var ss = rgb.Split(',');
				// throw null raises an exception that the catch maps to defaultColor, as does a
				// component outside 0–255, for example "255,0,300".
				if (ss.Length != 3) throw null;
				var r = Int32.Parse(ss[0].Trim());
				var g = Int32.Parse(ss[1].Trim());
				var b = Int32.Parse(ss[2].Trim());
				return Color.FromArgb(r, g, b);
			}
			catch { return defaultColor; }
		}
		public static string ColorToStr(Color color)
		{
			return $"{color.R},{color.G},{color.B}";
		}
	}
}
