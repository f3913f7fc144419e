/*
 * Splits a string into whitespace-separated tokens by moving a position forward. Whitespace is
 * skipped in the constructor and after every token, so hasMoreTokens is true exactly when a token
 * remains. The lowercase number readers throw when a token does not parse, while the capitalized
 * ones return the given default for a missing or bad token. Numbers are read with the given format
 * provider, which is the invariant culture by default.
 */
using System;
using System.Globalization;

namespace Circuit
{
	public class StringTokenizer
	{
		string _str;
		int _pos;
		IFormatProvider _format;

		public StringTokenizer (string s)
			: this (s, CultureInfo.InvariantCulture)
		{
		}

		public StringTokenizer (string s, IFormatProvider format)
		{
			_format = format;
			_pos = 0;
			_str = s ?? "";

			//
			// Eat whitespace
			//
			SkipWhite ();
		}

		public StringTokenizer ()
			: this ("")
		{
		}

		void SkipWhite ()
		{
			while (_pos < _str.Length && char.IsWhiteSpace (_str[_pos])) {
				_pos++;
			}
		}

		public bool hasMoreTokens ()
		{
			return _pos < _str.Length;
		}

		public string NextToken (string def)
		{
			var t = nextToken ();
			if (string.IsNullOrEmpty (t)) {
				return def;
			}
			else {
				return t;
			}
		}

		public string nextToken ()
		{
			if (_pos >= _str.Length) return "";

			//
			// Next starting at 1 because even if its whitespace, it goes there
			//
			var i = _pos + 1;
			while (i < _str.Length && !char.IsWhiteSpace (_str[i])) {
				i++;
			}
			var r = _str.Substring (_pos, i - _pos);
			_pos = i;
			SkipWhite ();
			return r;
		}

		public double nextDouble ()
		{
			var t = nextToken (); 
			return double.Parse (t, _format);
		}

		public double NextDouble (double def)
		{
			var t = nextToken ();
			double d;
			if (double.TryParse (t, NumberStyles.Float, _format, out d)) {
				return d;
			}
			else {
				return def;
			}
		}

		public int nextInt ()
		{
			var t = nextToken ();
			return int.Parse (t, _format);
		}

		public int NextInt (int def)
		{
			var t = nextToken ();
			int d;
			if (int.TryParse (t, NumberStyles.Integer, _format, out d)) {
				return d;
			}
			else {
				return def;
			}
		}

		public long nextLong ()
		{
			var t = nextToken ();
			return long.Parse (t, _format);
		}
	}
}
