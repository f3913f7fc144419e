using System.Drawing;
using CrossGraphics;

namespace Circuit
{
	public interface IScrollableCircuitView : ICircuitView
	{
		/// <summary>
		/// The argument is a relative delta, not an absolute position.
		/// </summary>
		void Scroll(PointF superViewDelta);
	}
}
