/*
 * String helpers: Trimmed turns null into an empty string, and GenerateRandomString builds n
 * lowercase letters a to z from the given Random.
 */
using System;

namespace Circuit
{
	public static class StringEx
	{
		public static string Trimmed (this string s)
		{
			return s != null ? s.Trim () : "";
		}

		public static string GenerateRandomString (int n, Random r)
		{
			var cs = new char[n];
			for (var i = 0; i < n; i++) {
				cs[i] = (char)((r.Next () % 26) + (int)'a');
			}
			return new string (cs);
		}
	}
}
