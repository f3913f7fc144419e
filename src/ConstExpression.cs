/*
 * Represents a fixed number in an expression tree. Evaluation ignores the time argument, dumping
 * prints the number with the caller's format provider, and it refers to no circuit elements.
 */
using System.Collections.Generic;
using System.Linq;

namespace Circuit
{
	public class ConstExpression : Expression
	{
		readonly double _value;
		
		public ConstExpression (double val)
		{
			_value = val;
		}
		
		public override double Eval (double time)
		{
			return _value;
		}
		protected override string InternalDump (System.IFormatProvider provider, List<ScopeTrack> tracks, List<CircuitElm> elms)
		{
			return _value.ToString (provider);
		}
		public override IEnumerable<CircuitElm> Elements
		{
			get { 
				return Enumerable.Empty<CircuitElm>();
			}
		}
		
		public override bool UsesElement (CircuitElm elm)
		{
			return false;
		}
		
		public override bool Equals (object obj)
		{
			// Equal only to another constant holding the same double; because == is used, a NaN
			// constant never equals itself.
			var c = obj as ConstExpression;
			return c != null && c._value == _value;
		}
		public override int GetHashCode ()
		{
			return _value.GetHashCode();
		}
	}
}
