using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Circuit
{
	/// <summary>
	/// Base of the expression tree. Parse builds a tree from user text, Eval computes it at a given
	/// time, and Elements lists the circuit parts the tree reads from.
	/// </summary>
	public abstract class Expression
	{
		#region Properties
		public string SourceText { get; private set; }
		public bool HasElements { get { return Elements.Any(); } }
		public CirSim Circuit { get { CircuitElm elm = Elements.FirstOrDefault(); return elm == null ? null : elm.Circuit; } }
		#endregion

		public abstract Double Eval(Double time);
		public abstract IEnumerable<CircuitElm> Elements { get; }
		public virtual Boolean UsesElement(CircuitElm elm)
		{
			foreach (var expr in Elements)
				if (expr == elm) return true;
			return false;
		}

		public String Dump(IFormatProvider provider, List<ScopeTrack> tracks, List<CircuitElm> elms)
		{
			if (String.IsNullOrEmpty(SourceText))
				return InternalDump(provider, tracks, elms);
			else
				return SourceText;
		}

		protected abstract String InternalDump(IFormatProvider provider, List<ScopeTrack> tracks, List<CircuitElm> elms);

		public override string ToString()
		{
			if (String.IsNullOrEmpty(SourceText))
				return Dump(CultureInfo.CurrentCulture, new List<ScopeTrack>(), new List<CircuitElm>());
			else
				return SourceText;
		}
		public string Title { get { return ToString(); } }

		#region Parsing

		public static Expression Parse(String t, List<CircuitElm> elms, IFormatProvider formatProvider)
		{
			try
			{
				var env = new ParseEnvironment(t, formatProvider, elms);
				if (env.IsValid)
				{
					Expression expr = ParseExpression(env);
					if (env.IsValid) return null;
					if (expr != null)
					{
						// The user's text is kept so that Dump and ToString give it back as typed.
						// Only trees built in code fall back to InternalDump.
						expr.SourceText = t;
					}
					return expr;
				}
				return null;
			}
			catch (Exception e)
			{
				// Any exception thrown while tokenizing or parsing is logged and reported as null,
				// the same result as a formula that does not parse.
				Log.Error(e);
				return null;
			}
		}

		private static Expression ParseExpression(ParseEnvironment env)
		{
			return ParseAdditive(env);
		}
		private static Expression ParseAdditive(ParseEnvironment env)
		{
			Expression left = ParseMultiplicative(env);
			if (left == null) return null;
			while (env.IsValid && (env.CurrentToken.Operator == '+' || env.CurrentToken.Operator == '-'))
			{
				var op = env.CurrentToken.Operator;

				env.Next();

				if (env.IsValid)
				{
					Expression right = ParseMultiplicative(env);
					if (right == null) return null;
					left = new FuncallExpression(op == '+' ? ExpressionFunction.Add : ExpressionFunction.Subtract, left, right);
				}
				else
					return null;
			}
			return left;
		}
		private static Expression ParseMultiplicative(ParseEnvironment env)
		{
			Expression left = ParsePower(env);
			if (left == null) return null;
			while (env.IsValid && (env.CurrentToken.Operator == '*' || env.CurrentToken.Operator == '/'))
			{
				var op = env.CurrentToken.Operator;

				env.Next();

				if (env.IsValid)
				{
					Expression right = ParsePower(env);
					if (right == null) return null;
					left = new FuncallExpression(op == '*' ? ExpressionFunction.Multiply : ExpressionFunction.Divide, left, right);
				}
				else
					return null;
			}
			return left;
		}
		private static Expression ParsePower(ParseEnvironment env)
		{
			// The exponent is a single primary, so "2^-1" parses through the negation branch,
			// while "2^3" followed by another '^' is not folded into this node.
			Expression left = ParsePrimary(env);
			if (left == null) return null;
			if (env.IsValid && env.CurrentToken.Operator == '^')
			{
				env.Next();

				if (env.IsValid)
				{
					Expression right = ParsePrimary(env);
					if (right == null) return null;
					left = new FuncallExpression(ExpressionFunction.Pow, left, right);
				}
				else
					return null;
			}
			return left;
		}
		private static Expression ParsePrimary(ParseEnvironment env)
		{
			Token tok = env.CurrentToken;
			// Parenthesized expression
			if (tok.IsOperator && tok.Operator == '(')
			{
				env.Next();
				Expression result = ParseExpression(env);
				// This skips the token after the inner expression without checking what it is.
				env.Next();
				return result;
			}
			// Numerical negation
			if (tok.IsOperator && tok.Operator == '-')
			{
				env.Next();
				Expression expr = ParsePrimary(env);
				if (expr == null) return null;
				return new FuncallExpression(ExpressionFunction.Negate, expr);
			}
			// Number
			if (tok.IsPrimary && (Char.IsDigit(tok.PrimaryText[0]) || tok.PrimaryText[0] == env.DecimalSeparator))
			{
				return ParseNumber(env);
			}
			// A '.' after the first character marks an element reference. "E" followed only by
			// digits and dots, such as "E3.1", is read as element index 3, value index 1. Any
			// other text, such as "R1.voltage", is looked up by name.
			if (tok.IsPrimary && tok.PrimaryText.IndexOf('.') > 0)
			{
				// Check if this is an indexed element reference such as "E3.1"
				string input = tok.PrimaryText;
				// The match is case-sensitive, so "e3.1" is looked up as an element named "e3".
				bool isIndexed = input.StartsWith("E");
				for (int i = 1; isIndexed && i < input.Length; i++)
				{
					isIndexed = Char.IsDigit(input[i]) || input[i] == '.';
				}
				if (isIndexed)
					return ParseIndexedElementReference(env);
				else
					return ParseNamedElementReference(env);
			}
			else if (tok.IsPrimary)
			{
				Expression result = ParseNamedReference(env);
				FunctionExpression funRef = result as FunctionExpression;
				// A function name followed by '(' becomes a call. A bare function name stays a
				// FunctionExpression.
				if (env.IsValid && env.CurrentToken.Operator == '(' && funRef != null)
				{
					var args = new List<Expression>();

					env.Next();

					while (env.IsValid)
					{
						Expression arg = ParseExpression(env);
						if (arg == null) return null;
						args.Add(arg);
						if (env.IsValid)
						{
							// CurrentToken was already incremented by ParseExpression
							char ch = env.CurrentToken.Operator;
							// A ',' continues the argument list. Any other token is consumed and
							// ends it, which is where the closing ')' is taken.
							if (ch == ',')
								env.Next();
							else
							{
								// Any other token ends the argument list
								env.Next();
								break;
							}
						}
					}

					// Assume we have a function
					result = new FuncallExpression(funRef.Function, args.ToArray());
				}
				return result;
			}
			else
			{
				return null;
			}
		}

		private static Expression ParseNamedReference(ParseEnvironment env)
		{
			String text = env.CurrentToken.PrimaryText.ToLowerInvariant();
			// The token is consumed even when the name resolves to nothing and null is returned.
			env.Next();

			// Named constant!
			if (text == "t")
				return new TimeExpression();
			if (text == "pi")
				return new ConstExpression(Math.PI);
			if (text == "e")
				return new ConstExpression(Math.E);

			// Look for a named function
			foreach (var fun in ExpressionFunction.BuiltinFunctions)
			{
				if (fun.Name == text)
				{
					return new FunctionExpression(fun);
				}
			}

			return null;
		}

		private static int SkipWhite(String text, int start)
		{
			int pos = start;
			while (pos < text.Length && Char.IsWhiteSpace(text[pos]))
				pos++;
			return pos;
		}

		private static Expression ParseNumber(ParseEnvironment env)
		{
			String text = env.CurrentToken.PrimaryText; env.Next();

			// Skip over the first part of the number
			int start = 0, pos = start;
			// The numeric part runs over digits, signs, 'e'/'E' and the separator. "4.7k" stops at
			// 'k', and "2e3" is read whole as 2000.
			while (pos < text.Length && env.IsNumberChar(text[pos]))
				pos++;

			// Attempt to parse the number
			double value = 0;
			if (!Double.TryParse(text.Substring(start, pos - start), NumberStyles.Any, env.Format, out value))
			{
				return null;
			}

			// If there is a magnitude indicator, apply it
			double mult = 1;
			pos = SkipWhite(text, pos);
			if (pos < text.Length)
			{
				char ch = text[pos];
				// Only the first character after the number is compared against each scale prefix.
				// Whatever follows it is ignored as a unit, so "10mV" uses the prefix of 'm'
				// alone.
				foreach (var vs in Evaluator.Scales)
				{
					if (vs.Prefix.Length > 0 && vs.Prefix[0] == ch)
					{
						mult = vs.Scale;
						pos++;
						break;
					}
				}
			}

			// Ignore any units that follow

			// return the value
			return new ConstExpression(value * mult);
		}

		private static Expression ParseNamedElementReference(ParseEnvironment env)
		{
			String text = env.CurrentToken.PrimaryText; env.Next();
			int ndx = text.IndexOf('.');
			string elmName = text.Substring(0, ndx);
			string refName = text.Substring(ndx + 1).ToLowerInvariant();

			// Look up the element
			CircuitElm elm = env.ElementWithName(elmName);
			if (elm == null)
			{
				// This won't resolve, so abort now.
				return null;
			}

			// Look up the info the element requests
			int varNumber = -1;
			int j = 0;
			// This finds the position of the info whose name matches, ignoring case. If none
			// matches, -1 reaches CanScope, which decides whether a value exists.
			foreach (string str in elm.Infos)
			{
				if (CircuitElm.GetInfoName(str).ToLowerInvariant() == refName)
				{
					varNumber = j;
					break;
				}
				j++;
			}
			if (elm.CanScope(varNumber))
			{
				return new ElementValueExpression(elm, varNumber);
			}
			return null;
		}

		private static Expression ParseIndexedElementReference(ParseEnvironment env)
		{
			String text = env.CurrentToken.PrimaryText; env.Next();
			int ndx = text.IndexOf('.');
			// This takes the text between the leading 'E' and the '.' as the element index and
			// everything after the '.' as the value index. "E12.3" gives element 12, value 3.
			int elmNdx = int.Parse(text.Substring(1, ndx - 1));
			int refNdx = int.Parse(text.Substring(ndx + 1));

			// Look up the element
			CircuitElm elm = env.ElementAtIndex(elmNdx);
			if (elm == null)
			{
				// This won't resolve, so abort now.
				return null;
			}

			if (elm.CanScope(refNdx))
			{
				return new ElementValueExpression(elm, refNdx);
			}
			return null;
		}
		#endregion

		#region ParseEnvironment nested class
		private class ParseEnvironment
		{
			#region Properties
			public IFormatProvider Format { get; private set; }
			#endregion

			public readonly char DecimalSeparator;
			private char _chNegative;
			private char _chPositive;

			private int _pos;
			private List<Token> _tokens;
			private List<CircuitElm> _elms;

			public ParseEnvironment(String expression, IFormatProvider format, List<CircuitElm> elms)
			{
				Format = format;

				// Only the first character of the decimal separator and of each sign string is
				// used.
				NumberFormatInfo info = (NumberFormatInfo)Format.GetFormat(typeof(NumberFormatInfo));
				DecimalSeparator = info.NumberDecimalSeparator[0];
				_chNegative = info.NegativeSign[0];
				_chPositive = info.PositiveSign[0];
				_tokens = Token.Tokenize(expression, DecimalSeparator);
				_pos = 0;
				_elms = elms;
			}

			/// <summary>
			/// Callers must check IsValid first; past the end of the token list this indexer
			/// throws.
			/// </summary>
			public Token CurrentToken { get { return _tokens[_pos]; } }
			public void Next() { _pos++; }
			public Boolean IsValid { get { return _pos < _tokens.Count; } }

			public Boolean IsNumberChar(Char ch)
			{
				return Char.IsDigit(ch) || ch == DecimalSeparator || ch == _chNegative || ch == _chPositive || ch == 'e' || ch == 'E';
			}

			public CircuitElm ElementWithName(string name)
			{
				string lower = name.ToLowerInvariant();
				// Names are compared ignoring case, and the first element that matches is
				// returned.
				return _elms.FirstOrDefault(e => e.Name.ToLowerInvariant() == lower);
			}

			public CircuitElm ElementAtIndex(int index)
			{
				// An index outside the list, or a null list, gives null rather than throwing.
				if (_elms != null && 0 <= index && index < _elms.Count)
				{
					return _elms[index];
				}
				else
				{
					return null;
				}
			}
		}
		#endregion

		#region Token nested class
		private class Token
		{
			public Token(Char op) { Operator = op; PrimaryText = null; }
			public Token(String primaryText) { PrimaryText = primaryText; }

			public Char Operator { get; private set; }
			public String PrimaryText { get; private set; }

			public Boolean IsOperator { get { return !IsPrimary; } }
			/// <summary>
			/// A token is either an operator (PrimaryText null) or a primary, so IsOperator and
			/// IsPrimary are always opposite.
			/// </summary>
			public Boolean IsPrimary { get { return PrimaryText != null; } }

			public override string ToString()
			{
				return IsOperator ? Operator.ToString() : PrimaryText;
			}

            private static readonly Char[] SingleCharTokens = new Char[] { '(', ')', '+', '-', '*', '/', ',', '^' };
            private static readonly Char[] DigitChars = new Char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
            private static readonly Char[] FloatChars = new Char[] { 'e', 'E' };
            public static List<Token> Tokenize(String input, Char decimalSep)
			{
				int pos = 0;
				Action skipWhiteSpace = () =>
				{
					while (pos < input.Length && Char.IsWhiteSpace(input[pos]))
					{
						pos++;
					}
				};

                // This is true only when the culture's decimal separator is itself a
                // single-character token, such as ','. Only then does a separator need the extra
                // digit checks below to decide whether it is part of a number or an operator.
                Boolean hasDecimalSep = Array.IndexOf(SingleCharTokens, decimalSep) >= 0;
				Boolean lastHadDecimalPoint = false;
				List<Token> result = new List<Token>();
				while (pos < input.Length)
				{
					skipWhiteSpace();
					if (pos >= input.Length)
						break;
					Char ch = input[pos];
					Boolean added = false;
                    if (Array.IndexOf(SingleCharTokens, ch) >= 0)
					{
						// A decimal separator that starts a number is not an operator token
						if (hasDecimalSep && !lastHadDecimalPoint && ch == decimalSep && pos + 1 < input.Length && Char.IsDigit(input[pos + 1]))
						{
							// Ex: "," in ",5"
							// fall through to the code in the following if-block
						}
						else
						{
							// A token that already holds a decimal point sets lastHadDecimalPoint. The next
							// separator is then read as an operator, so with ',' as the separator,
							// "1,5,2" gives "1,5" ',' "2".
							lastHadDecimalPoint = false;
							result.Add(new Token(ch));
							pos++;
							added = true;
						}
					}

					if (!added)
					{
						StringBuilder sb = new StringBuilder();
						Boolean hasDecimalPoint = false;

						// Continue going until the end of input or the beginning of a one-character-token
						while (pos < input.Length)
						{
							if (Array.IndexOf(SingleCharTokens, input[pos]) < 0)
							{
								sb.Append(input[pos]);
								pos++;
								continue;
							}

							// Specially handle the '-' sign since it can be used within numbers in IEEE floating-point format
							var builtText = sb.ToString();
							// A '-' stays inside the token when the text so far is a number ending in
							// 'e' or 'E', so "1e-3" stays one token. In "x-1" or "R1.voltage-1" the
							// text is no number, so the '-' starts a new token.
							if (input[pos] == '-' && builtText.Length > 0 && (char.IsDigit(builtText[0]) || builtText[0] == '.') && builtText.IndexOfAny(FloatChars) == builtText.Length - 1)
							{
								sb.Append(input[pos]);
								pos++;
								continue;
							}

							// Optimistically handle the decimal point if it is present.  This can obscure
							// syntax errors, but that is secondary to allowing the correct parsing of
							// intended expressions.  For example, "V1/V2" should not be parsed incorrectly
							// such that the "/V" becomes part of a number/identifier token.
							if (hasDecimalSep && input[pos] == decimalSep)
								if (sb.Length == 0 || builtText.IndexOfAny(DigitChars) >= 0)
									if (pos + 1 < input.Length && Char.IsDigit(input[pos + 1]))
									{
										// A second separator ends the token, so "1,2,3" splits
										// after "1,2".
										if (hasDecimalPoint)
										{
											// Only allow one decimal point per number token
											break;
										}
										hasDecimalPoint = true;
										sb.Append(input[pos]);
										pos++;
										continue;
									}
							break;
						}

						// Trimming removes whitespace absorbed before the next operator, so "5 k
						// )" yields the token "5 k".
						String text = sb.ToString().Trim();
						lastHadDecimalPoint = hasDecimalPoint;

						result.Add(new Token(text));
						added = true;
					}
				}
				return result;
			}
		}
		#endregion
	}
}
