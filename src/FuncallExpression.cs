/*
 * Applies an ExpressionFunction to a fixed array of argument expressions, forming the inner nodes
 * of an expression tree. Evaluation hands the unevaluated arguments and the time to the function's
 * delegate, and dumping and element lookup recurse into each argument.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Circuit
{
	public class FuncallExpression : Expression
	{
		readonly ExpressionFunction _fun;
		readonly Expression[] _args;
		
		public FuncallExpression (ExpressionFunction fun, params Expression[] args)
		{
			if (fun == null) throw new ArgumentNullException ("fun");
			if (args == null) throw new ArgumentNullException("args");
			_fun = fun;
			_args = args;
		}
		
		public override double Eval (double time)
		{
			return _fun.Eval (_args, time);
		}
		protected override string InternalDump (System.IFormatProvider provider, List<ScopeTrack> tracks, List<CircuitElm> elms)
		{
			if (_fun.IsUnop) {
				// Unary operators print as name(arg), e.g. -(E0.1); binary ones print fully
				// parenthesised, e.g. ((2)+(E1.0)), so the text never depends on operator
				// precedence.
				return _fun.Name + "(" + _args[0].Dump(provider, tracks, elms) + ")";
			} else if (_fun.IsBinop) {
				return "((" + _args[0].Dump(provider, tracks, elms) + ")" + _fun.Name + "(" + _args[1].Dump(provider, tracks, elms) + "))";
			} else {
				var r = new StringBuilder ();
				r.Append (_fun.Name);
				r.Append ('(');
				var sep = "";
				foreach (var a in _args) {
					r.Append (sep);
					r.Append (a.Dump(provider, tracks, elms));
					sep = ",";
				}
				r.Append (')');
				return r.ToString ();
			}
		}
		
		public override IEnumerable<CircuitElm> Elements {
			get {
				// Concatenates each argument's elements in order without removing duplicates, so
				// an element used twice appears twice.
				var r = new List<CircuitElm> ();
				foreach (var a in _args) {
					r.AddRange (a.Elements);
				}
				return r;
			}
		}
	
		public override bool Equals (object obj)
		{
			var f = obj as FuncallExpression;
			// Function identity is by reference, since ExpressionFunction does not override
			// Equals; the arguments must match pairwise and in order.
			if (f == null || !f._fun.Equals(_fun) || f._args.Length != _args.Length)
				return false;
			for (int i = 0; i < _args.Length; i++) {
				if (!f._args[i].Equals(_args[i]))
					return false;
			}
			return true;
		}
		public override int GetHashCode ()
		{
			return _fun.GetHashCode () + _args.Sum(x => x.GetHashCode ());
		}
	}
}
