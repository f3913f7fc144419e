/*
 * Extends ICircuitView with scrolling by a delta given in superview coordinates.
 */
using System.Drawing;
using Android.App;
using Android.Media;
using Android.OS;
using Android.Views;
using CrossGraphics;

namespace Circuit
{
	public interface IScrollableCircuitView : ICircuitView
	{
		void Scroll(PointF superViewDelta);
	}
}
