/*
 * Shows a start screen with a fixed list of four entries. BindAdapter is static and takes the
 * activity, the list and a restore-examples action, so any activity can fill a list this way.
 * HomeActivity passes an empty action, so restore does nothing here. A click opens the circuit
 * editor, runs the action, or opens a web page through a view intent.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Circuit.Droid.Helpers;
using CrossGraphics;
using System.IO;

namespace Circuit.Droid
{
	[Activity (Label = "iCircuit")]			
	public class HomeActivity : Activity
	{
		public HomeActivity ()
		{
		}

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			SetContentView(Resource.Layout.Start);

			var lv = FindViewById<ListView>(Resource.Id.listView);
			// The empty action makes the restore-examples entry do nothing on this screen.
			BindAdapter (this, lv, () => { });
		}

		public static void BindAdapter(Activity c, ListView lv, Action restoreExamples)
		{
			// The order of this array sets the positions that the click handler tests.
			var items = new [] {
				new HomeItem
			    {
			                ImageId = Resource.Drawable.metroopencircuit256,
			                Title = c.GetString (Resource.String.OpenCircuitMetroTitle),
			           },
				new HomeItem
				{
					ImageId = Resource.Drawable.metrorestore256,
					Title = c.GetString (Resource.String.RestoreExamplesTitle),
				},
				new HomeItem {
					ImageId = Resource.Drawable.metroviewmanual256,
					Title = c.GetString (Resource.String.UserManualTitle),
				},
				new HomeItem {
					ImageId = Resource.Drawable.metrogetsupport256,
					Title = c.GetString (Resource.String.SupportTitle),
				},
			};
			lv.Adapter = new HomeAdapter (c, items);
			lv.ItemClick += (sender, e) => {				
				// The adapter's row 0 is its header, so item i is at row i + 1. Item 0 (open
				// circuit) starts the editor with no path, so it reopens the last circuit. The
				// branch for item 4 is never reached.
				var position = e.Position - 1;
				if (position == 0)
				{
					c.StartActivity (new Intent (c, typeof (EditCircuitActivity)));
				}
				else if (position == 1) // restore examples
				{
					restoreExamples();
				}
				else if (position == 2)
				{
					// A view intent lets the system choose an app to open the page.
					var i = new Intent (Intent.ActionView, Android.Net.Uri.Parse("http://manual.example/usermanual"));
					c.StartActivity (i);
				}
				else if (position == 3)
				{
					var i = new Intent (Intent.ActionView, Android.Net.Uri.Parse("http://support.example"));
					c.StartActivity (i);
				}
				else if (position == 4)
				{
					// Builds a send intent whose subject and body carry the app version and code,
					// the Android release and SDK level, and the device maker and model, offered
					// through a chooser.
					var packageInfo = c.PackageManager.GetPackageInfo(c.PackageName, 0);
					var i = new Intent (Intent.ActionSend);
					i.SetType ("plain/text");
					i.PutExtra(Intent.ExtraEmail, new[] { "tickets@support.example" });
					i.PutExtra(Intent.ExtraSubject, string.Format ("iCircuit Android {0} Support", packageInfo.VersionName));
					var w = new StringWriter();
					w.WriteLine();
					w.WriteLine();
					w.WriteLine("iCircuit: {0} ({1})", packageInfo.VersionName, packageInfo.VersionCode);
					w.WriteLine("Android: {0} ({1})", Build.VERSION.Release, Build.VERSION.Sdk);
					w.WriteLine("Device: {0} {1}", Build.Manufacturer, Build.Model);
					i.PutExtra(Intent.ExtraText, w.ToString());
					c.StartActivity(Intent.CreateChooser(i, "Email support..."));
				}
			};
		}
	}
}
