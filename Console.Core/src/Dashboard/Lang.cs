/*
 * Returns the given name unchanged; no lookup or translation happens.
 */
using System;
using System.Windows.Forms;

namespace Console.Core.Dashboard
{
	public class Lang
	{
		public static String Get(string name)
		{
			return name;
		}
	}
}
