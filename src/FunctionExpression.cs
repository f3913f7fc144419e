/*
 * Holds a built-in function whose name appeared in parsed text. When an argument list follows, the
 * parser reads its Function to build a call. Otherwise it is returned as is, evaluates to 0, and
 * refers to no circuit element.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Circuit
{
	public class FunctionExpression : Expression
	{
		#region Properties
		public ExpressionFunction Function { get; private set; }
		#endregion

		public FunctionExpression(ExpressionFunction fun) { Function = fun; }
		public override Double Eval(Double time) { return 0; }
		protected override String InternalDump(IFormatProvider provider, List<ScopeTrack> tracks, List<CircuitElm> elms) { return Function.Name; }
		public override IEnumerable<CircuitElm> Elements { get { return Enumerable.Empty<CircuitElm>(); } }
		public override Boolean UsesElement(CircuitElm elm) { return false; }

		public override bool Equals(object obj)
		{
			FunctionExpression func = obj as FunctionExpression;
			// Two instances are equal when their Function values compare equal with ==.
			return func != null && func.Function == Function;
		}
		public override int GetHashCode() { return Function.GetHashCode(); }
	}
}
