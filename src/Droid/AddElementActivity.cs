/*
 * Shows a grid of circuit element templates, each with a cached thumbnail drawn in the theme named
 * by the "Theme" intent extra, and returns the tapped element to the caller. OnCreate picks the
 * theme and attaches the adapter. The adapter's static element list is built once from a template
 * circuit, and it supplies both the grid cells and the element that HandleItemSelected looks up by
 * position. The result intent carries the element's type name and its dump() string.
 */
using System;
using Android.App;
using System.IO;
using Android.Widget;
using Android.Views;
using CrossGraphics.Android;
using CrossGraphics;
using Android.Hardware.Display;
using System.Collections.Generic;
using System.Linq;
using Android.Graphics;

namespace Circuit.Droid
{
	[Activity (Label = "Add Element", Theme = "@style/DarkTheme")]
	public class AddElementActivity : BaseActivity
	{
		
		protected override int LayoutResource { get { return Resource.Layout.AddElement; } }

		protected override void OnCreate(Android.OS.Bundle bundle)
		{
			base.OnCreate(bundle);

			var gridView = FindViewById<GridView>(Resource.Id.AddElement_gridView);
			var theme = (Intent.GetStringExtra("Theme") ?? "White");
			var allThemes = new Theme[]{ new BlackTheme(), new WhiteTheme(), new PaperTheme() };
			// A missing extra becomes "White", and an unmatched name falls back to allThemes[1],
			// which is also the white theme.
			var useTheme = allThemes.FirstOrDefault(x => x.Name == theme) ?? allThemes[1];
			gridView.SetBackgroundColor(useTheme.BackgroundColor.ToAndroidColor());
			gridView.Adapter = new AddElementData(this, useTheme);
			gridView.ItemClick += HandleItemSelected;
		}

		public override bool OnOptionsItemSelected (IMenuItem item)
		{
			switch (item.ItemId) {
			// The Home button closes the activity without setting a result.
			case Android.Resource.Id.Home:
					Finish();
				return true;
			}
			return base.OnOptionsItemSelected (item);
		}

		void HandleItemSelected (object sender, Android.Widget.AdapterView.ItemClickEventArgs e)
		{
			// The grid position indexes the same static list the adapter draws from, so the tapped
			// cell and the returned element match.
			var circuitElm = AddElementData.GetElementAtPosition(e.Position);
			var result = new Android.Content.Intent();
			result.PutExtra("TypeName", circuitElm.ElementTypeName);
			result.PutExtra("Dump", circuitElm.dump());
			this.SetResult(Android.App.Result.Ok, result);
			Finish();
		}

		class AddElementData : BaseAdapter
		{
			/// <summary>
			/// Static fields are shared by every adapter instance and by GetElementAtPosition; the
			/// static constructor fills them once.
			/// </summary>
			static AddElementViewModel _vm;
			static List<CircuitElm> _elements;

			AddElementActivity _c;
			Theme theme;

			public AddElementData(AddElementActivity c, Theme theme)
			{
				_c = c;
				this.theme = theme;
			}

			/// <summary>
			/// Thumbnails are keyed by (position, theme name), so one element gets a separate
			/// bitmap per theme, and the cache outlives the activity.
			/// </summary>
			static Dictionary<Tuple<int, string>, Bitmap> _bmps;

			static AddElementData()
			{
				_vm = new AddElementViewModel(new BlackTheme(), true, true, false, true, true);
				_elements = _vm.TemplateCircuit.GetAllElements();
				_bmps = new Dictionary<Tuple<int, string>, Bitmap>();
			}

			public static CircuitElm GetElementAtPosition(int pos)
			{
				return _elements[pos];
			}

			public override int Count {
				get {
					return _elements.Count;
				}
			}

			public override Java.Lang.Object GetItem (int position)
			{
				return null;
			}

			public override long GetItemId (int position)
			{
				return 0;
			}

			public override Android.Views.View GetView (int position, Android.Views.View convertView, Android.Views.ViewGroup parent)
			{
				int desiredSize = 100;

				var circuitElm = _elements[position];

				var key = Tuple.Create(position, theme.Name);
				Bitmap b;
				if (!_bmps.TryGetValue(key, out b))
				{
					// The template circuit's theme is switched before drawing so the thumbnail
					// uses this adapter's colours; this happens only on a cache miss.
					circuitElm.Circuit.Theme = theme;
					b = ThumbnailService.GenerateThumbnailForElement(circuitElm, desiredSize, 8);
					_bmps[key] = b;
				}

				var view = convertView;

				// A recycled cell is reused when the grid passes one in; otherwise a new cell is
				// inflated.
				if (view == null) {
					view = _c.LayoutInflater.Inflate (Resource.Layout.AddElementCell, null);
				}

				var txt = view.FindViewById<TextView>(Resource.Id.AddElement_text);

				var img = view.FindViewById<ImageView>(Resource.Id.AddElement_icon);

				img.SetImageBitmap(b);

				txt.Text = circuitElm.ElementTypeName;

				txt.SetTextColor(theme.ElementTextColor.ToAndroidColor());

				return view;
			}
		}
	}
}
