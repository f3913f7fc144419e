/*
 * Models an array subscript for type analysis only. Its evaluated type is the element type when
 * the array operand evaluates to a CArrayType, and void otherwise. Emitting it always throws
 * NotSupportedException.
 */
using System;

namespace CLanguage
{
	public class ArrayElementExpression:Expression
	{
		public ArrayElementExpression (Expression array,Expression elementIndex)
		{
			Array = array;
			ElementIndex = elementIndex;
		}
		public Expression Array{ get; private set; }

		public Expression ElementIndex{ get; private set; }

		public override CType GetEvaluatedCType (EmitContext ec)
		{
			var arrayType = Array.GetEvaluatedCType (ec) as CArrayType;
			if (arrayType != null) {
				return arrayType.ElementType;
			}
			return CType.Void;
		}

		protected override void DoEmit (EmitContext ec)
		{
			throw new NotSupportedException ("Array element access cannot be emitted.");
		}

		public override string ToString ()
		{
			return string.Format ("{0}[{1}]", Array, ElementIndex);
		}
	}
}
