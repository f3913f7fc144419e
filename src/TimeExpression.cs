/*
 * Parsed from the name t (in any letter case); evaluation returns the time argument unchanged, it
 * dumps as "t", and it uses no circuit element.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Circuit
{
	// Indicates the current time
	public class TimeExpression : Expression
	{
		public TimeExpression() { }
		public override Double Eval(Double time) { return time; }
		protected override String InternalDump(IFormatProvider provider, List<ScopeTrack> tracks, List<CircuitElm> elms) { return "t"; }
		public override IEnumerable<CircuitElm> Elements { get { return Enumerable.Empty<CircuitElm>(); } }
		public override Boolean UsesElement(CircuitElm elm) { return false; }
		public override bool Equals(object obj) { return (obj is TimeExpression); }
		/// <summary>
		/// Every TimeExpression equals every other one, so a fixed hash code keeps equal objects
		/// hashing alike.
		/// </summary>
		public override int GetHashCode() { return 42; }
	}
}
