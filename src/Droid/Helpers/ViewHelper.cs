using Android.Views;
using Android.Util;

namespace Circuit.Droid.Helpers
{
	/// <summary>
	/// Provides convenience methods for views.
	/// </summary>
	public static class ViewHelper
	{
		/// <summary>
		/// DPs to pixels.
		/// </summary>
		public static int DipToPixels(this View view, float dip)
		{
			// Converts using the view's display density. For example, 10 dp at a density of 2.0
			// gives 20 px, and any fractional result is truncated toward zero by the int cast.
			return (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, dip, view.Resources.DisplayMetrics);

		}
	}
}
