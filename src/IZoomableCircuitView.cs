using System.Drawing;
using Android.App;
using Android.Media;
using Android.OS;
using Android.Views;
using CrossGraphics;

namespace Circuit
{
	/// <summary>
	/// Adds zoom to a scrollable circuit view: it reports the current zoom and sets a new scale
	/// together with a superview delta.
	/// </summary>
	public interface IZoomableCircuitView : IScrollableCircuitView
	{
		double CurrentZoom { get; }
		void SetZoom(float scale, PointF superViewDelta);
	}
}
