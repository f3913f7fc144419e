/*
 * Defines the named numeric functions and arithmetic operators that expression trees can call.
 * Each entry pairs a name with a delegate that receives the unevaluated argument expressions and
 * the time, evaluates them itself, and returns 0 when the argument count does not match. The
 * IsUnop and IsBinop flags only affect how FuncallExpression writes a call out. BuiltinFunctions
 * exposes the named functions but none of the operators.
 */
using System;
using System.Collections.Generic;

namespace Circuit
{
	public class ExpressionFunction
	{
		/// <summary>
		/// Text used when a call is dumped; Subtract and Negate both use '-', so the flags, not the
		/// name, tell them apart.
		/// </summary>
		public string Name;
		public bool IsUnop;
		public bool IsBinop;
		/// <summary>
		/// Takes the argument expressions rather than their values, so each function decides how
		/// many to evaluate; every function here evaluates all of them in order.
		/// </summary>
		public Func<Expression[], double, double> Eval;
		
		public static readonly ExpressionFunction Abs = new ExpressionFunction {
			Name = "abs",
			Eval = (args, time) => {
				// A wrong argument count is not an error: like every function here, abs silently
				// returns 0, e.g. abs() or abs(1,2) gives 0.
				if (args.Length == 1) {
					double a = args[0].Eval (time);
					return Math.Abs (a);
				}
				return 0;
			}
		};
		public static readonly ExpressionFunction Acos = new ExpressionFunction {
			Name = "acos",
			Eval = (args, time) => {
				if (args.Length == 1) {
					double a = args[0].Eval (time);
					// Math.Acos returns NaN for inputs outside -1 to 1, and that NaN is passed on
					// unchanged.
					return Math.Acos (a);
				}
				return 0;
			}
		};
		public static readonly ExpressionFunction Asin = new ExpressionFunction {
			Name = "asin",
			Eval = (args, time) => {
				if (args.Length == 1) {
					double a = args[0].Eval (time);
					return Math.Asin (a);
				}
				return 0;
			}
		};
		public static readonly ExpressionFunction Atan2 = new ExpressionFunction {
			Name = "atan2",
			Eval = (args, time) => {
				if (args.Length == 2) {
					double a = args[0].Eval (time);
					double b = args[1].Eval (time);
					// Argument order follows Math.Atan2(y, x): the first argument is the y
					// coordinate.
					return Math.Atan2 (a, b);
				}
				return 0;
			}
		};
		public static readonly ExpressionFunction Cos = new ExpressionFunction {
			Name = "cos",
			Eval = (args, time) => {
				if (args.Length == 1) {
					double a = args[0].Eval (time);
					return Math.Cos (a);
				}
				return 0;
			}
		};
		public static readonly ExpressionFunction Cosh = new ExpressionFunction {
			Name = "cosh",
			Eval = (args, time) => {
				if (args.Length == 1) {
					double a = args[0].Eval (time);
					return Math.Cosh (a);
				}
				return 0;
			}
		};
		public static readonly ExpressionFunction Exp = new ExpressionFunction {
			Name = "exp",
			Eval = (args, time) => {
				if (args.Length == 1) {
					double a = args[0].Eval (time);
					return Math.Exp (a);
				}
				return 0;
			}
		};
		public static readonly ExpressionFunction Log = new ExpressionFunction {
			Name = "log",
			Eval = (args, time) => {
				// With one argument this is the natural logarithm; with two, Math.Log(a, b) takes
				// the logarithm of a in base b, e.g. log(8, 2) gives 3.
				if (args.Length == 1) {
					double a = args[0].Eval (time);
					return Math.Log (a);
				} else if (args.Length == 2) {
					double a = args[0].Eval (time);
					double b = args[1].Eval (time);
					return Math.Log (a, b);
				}
				return 0;
			}
		};
		public static readonly ExpressionFunction Max = new ExpressionFunction {
			Name = "max",
			Eval = (args, time) => {
				// Folds any number of arguments from left to right. For example, max(1, 5, 3)
				// compares 1 with 5, then 5 with 3, and gives 5; with no arguments it gives 0.
				if (args.Length > 0) {
					double result = args[0].Eval (time);
					for (int i = 1; i < args.Length; i++) {
						result = Math.Max (result, args[i].Eval (time));
					}
					return result;
				}
				return 0;
			}
		};
		public static readonly ExpressionFunction Min = new ExpressionFunction {
			Name = "min",
			Eval = (args, time) => {
				// Same fold as max but keeping the smaller value; min() with no arguments gives 0.
				if (args.Length > 0) {
					double result = args[0].Eval (time);
					for (int i = 1; i < args.Length; i++) {
						result = Math.Min (result, args[i].Eval (time));
					}
					return result;
				}
				return 0;
			}
		};
		public static readonly ExpressionFunction Pow = new ExpressionFunction {
			Name = "pow",
			Eval = (args, time) => {
				if (args.Length == 2) {
					double a = args[0].Eval (time);
					double b = args[1].Eval (time);
					return Math.Pow (a, b);
				}
				return 0;
			}
		};
		public static readonly ExpressionFunction Sign = new ExpressionFunction {
			Name = "sign",
			Eval = (args, time) => {
				if (args.Length == 1) {
					double a = args[0].Eval (time);
					// Math.Sign returns -1, 0 or 1 as an int, which is widened to double here.
					return Math.Sign (a);
				}
				return 0;
			}
		};
		public static readonly ExpressionFunction Sin = new ExpressionFunction {
			Name = "sin",
			Eval = (args, time) => {
				if (args.Length == 1) {
					double a = args[0].Eval (time);
					return Math.Sin (a);
				}
				return 0;
			}
		};
		public static readonly ExpressionFunction Sinh = new ExpressionFunction {
			Name = "sinh",
			Eval = (args, time) => {
				if (args.Length == 1) {
					double a = args[0].Eval (time);
					return Math.Sinh (a);
				}
				return 0;
			}
		};
		public static readonly ExpressionFunction Sqrt = new ExpressionFunction {
			Name = "sqrt",
			Eval = (args, time) => {
				if (args.Length == 1) {
					double a = args[0].Eval (time);
					// Negative inputs give NaN from Math.Sqrt.
					return Math.Sqrt (a);
				}
				return 0;
			}
		};
		public static readonly ExpressionFunction Tan = new ExpressionFunction {
			Name = "tan",
			Eval = (args, time) => {
				if (args.Length == 1) {
					double a = args[0].Eval (time);
					return Math.Tan (a);
				}
				return 0;
			}
		};
		public static readonly ExpressionFunction Tanh = new ExpressionFunction {
			Name = "tanh",
			Eval = (args, time) => {
				if (args.Length == 1) {
					double a = args[0].Eval (time);
					return Math.Tanh (a);
				}
				return 0;
			}
		};

		/// <summary>
		/// IsBinop makes FuncallExpression print calls in infix form with both operands
		/// parenthesised.
		/// </summary>
		public static readonly ExpressionFunction Add = new ExpressionFunction {
			Name = "+",
			IsBinop = true,
			Eval = (args, time) => {
				if (args.Length == 2) {
					double a = args[0].Eval (time);
					double b = args[1].Eval (time);
					return a + b;
				}
				return 0;
			}
		};
		public static readonly ExpressionFunction Subtract = new ExpressionFunction {
			Name = "-",
			IsBinop = true,
			Eval = (args, time) => {
				if (args.Length == 2) {
					double a = args[0].Eval (time);
					double b = args[1].Eval (time);
					return a - b;
				}
				return 0;
			}
		};
		public static readonly ExpressionFunction Multiply = new ExpressionFunction {
			Name = "*",
			IsBinop = true,
			Eval = (args, time) => {
				if (args.Length == 2) {
					double a = args[0].Eval (time);
					double b = args[1].Eval (time);
					return a * b;
				}
				return 0;
			}
		};
		public static readonly ExpressionFunction Divide = new ExpressionFunction {
			Name = "/",
			IsBinop = true,
			Eval = (args, time) => {
				if (args.Length == 2) {
					double a = args[0].Eval (time);
					double b = args[1].Eval (time);
					// A zero divisor gives double.MaxValue rather than an infinity or NaN, so 1/0,
					// 0/0 and -1/0 all give double.MaxValue.
					if (b == 0) {
						return double.MaxValue;
					}
					else {
						return a / b;
					}
				}
				return 0;
			}
		};
		/// <summary>
		/// Shares the '-' name with Subtract; IsUnop makes calls print as -(x).
		/// </summary>
		public static readonly ExpressionFunction Negate = new ExpressionFunction {
			Name = "-",
			IsUnop = true,
			Eval = (args, time) => {
				if (args.Length == 1) return -args[0].Eval (time);
				return 0;
			}
		};
		/// <summary>
		/// Yields the named functions in alphabetical order each time the property is enumerated;
		/// the operator entries Add through Negate are not included.
		/// </summary>
		public static IEnumerable<ExpressionFunction> BuiltinFunctions
		{
			get
			{
				yield return Abs;
				yield return Acos;
				yield return Asin;
				yield return Atan2;
				yield return Cos;
				yield return Cosh;
				yield return Exp;
				yield return Log;
				yield return Max;
				yield return Min;
				yield return Pow;
				yield return Sign;
				yield return Sin;
				yield return Sinh;
				yield return Sqrt;
				yield return Tan;
				yield return Tanh;
			}
		}
	}
}
