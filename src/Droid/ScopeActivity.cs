/*
 * Shows the shared oscilloscope on a canvas and lets the user add formula tracks or open an
 * inspector for it. The scope comes through the static SharedScope field, which OnCreate reads, so
 * it should hold the scope before this activity starts. The canvas starts and stops with the
 * activity.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

using System.Collections.Generic;
using System.IO;

using CrossGraphics.Android;
using System.Globalization;
using Android.Graphics;
using System.Diagnostics;
using Java.Util;

namespace Circuit.Droid {
	[Activity (Label="Scope", Theme="@style/DarkTheme")]
	public class ScopeActivity : BaseActivity {
			
		AndroidGraphicsCanvas _canvas;
		
		public static Scope SharedScope;
		
		protected override int LayoutResource {
			get { return Resource.Layout.Scope; }
		}

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			
			_canvas = FindViewById<AndroidGraphicsCanvas> (Resource.Id.canvas);
			// The scope draws its own background here; a null scope leaves the canvas with null
			// content.
			if (SharedScope != null) {
				SharedScope.DrawBackground = true;
			}
			_canvas.Content = SharedScope;
		}
		
		protected override void OnStart ()
		{
			base.OnStart ();
			_canvas.Start ();
		}
		protected override void OnStop ()
		{
			base.OnStop ();
			_canvas.Stop ();
		}
		
		public override bool OnCreateOptionsMenu (IMenu menu)
		{
			var inflater = MenuInflater;
			inflater.Inflate (Resource.Menu.ScopeActivity, menu);
			return true;
		}
		
		public override bool OnOptionsItemSelected (IMenuItem item)
		{
			switch (item.ItemId) {
			case Android.Resource.Id.Home:
				Finish ();
				return true;
			case Resource.Id.addTrack:
				AddTrack ();
				return true;
			case Resource.Id.inspect:
				ShowInspector ();
				return true;
			}
			return base.OnOptionsItemSelected (item);
		}
		
		void AddTrack ()
		{
			var view = LayoutInflater.Inflate (Resource.Layout.AddTrackDialog, null);			
			var builder = new AlertDialog.Builder (this);
			builder.SetPositiveButton (Resource.String.OKLabel, HandleAddTrack);
			builder.SetNegativeButton (Resource.String.CancelLabel, (s, e) => { (s as AlertDialog).Cancel (); });
			builder.SetCancelable (true);
			builder.SetView (view);
			var dialog = builder.Create ();
			dialog.Show ();
		}
		
		void HandleAddTrack (object sender, DialogClickEventArgs e)
		{
			var dialog = sender as AlertDialog;
			var text = dialog.FindViewById<EditText> (Resource.Id.formulaEdit).Text;
			var circuit = SharedScope.Circuit;
			// With no circuit, the formula is parsed against an empty element list; when Parse
			// returns null no track is added and the dialog just closes.
			var valueLookup = circuit == null ? new List<CircuitElm>() : circuit.GetAllElements ();
			var ex = Expression.Parse (text, valueLookup, CultureInfo.CurrentCulture);
			if (ex != null) {
				SharedScope.AddTrack (ex, ScopeTrackRetentionPolicy.Permanent);
			}
		}
		
		void ShowInspector ()
		{
			var intent = new Intent (this, typeof (InspectActivity));
			// The scope is stored in the InspectActivity registry, and only the returned id
			// travels in the intent under the ItemId key.
			intent.PutExtra ("ItemId", InspectActivity.ItemsToInspect.Store (SharedScope));
			StartActivity (intent);
		}
	}
}
