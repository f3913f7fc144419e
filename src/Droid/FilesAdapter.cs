/*
 * Binds the chooser's list rows for circuit files, folders and a parent-directory entry, and loads
 * file thumbnails in the background. The first adapter creates and starts a static
 * ThumbnailService, and later adapters reuse it. A file row with no cached thumbnail shows a
 * placeholder and requests one. The result is stored on the file reference and applied on the UI
 * thread only if the row's tag still holds that request's token. SetItems replaces the whole list
 * and refreshes the view.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Field = Android.Provider.MediaStore.MediaColumns;
using Uri = Android.Net.Uri;
using Android.Graphics;
using Java.Lang;
using Message = Android.OS.Message;

namespace Circuit.Droid
{
	class FilesAdapter : BaseAdapter
	{
		private List<object> _items;
		private LayoutInflater _inflater;
		private ChooseCircuitActivity _activity;

		const int ThumbnailSize = 128;
		/// <summary>
		/// Shared by every instance; only a constructor that finds it null creates and starts it.
		/// </summary>
		static ThumbnailService _thumbs;
		Bitmap _placeholderThumbnail;

		public FilesAdapter(ChooseCircuitActivity activity)
		{
			_inflater = activity.LayoutInflater;
			_activity = activity;
			_items = new List<object>();

			// start up the thumbnail service
			if (_thumbs == null) {
				DisplayMetrics m = new DisplayMetrics();
				activity.WindowManager.DefaultDisplay.GetMetrics(m);
				// Cache folder is <external storage>/Android/data/<package name>/cache.
				var tempPath = System.IO.Path.Combine (Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, "Android", "data", activity.PackageName, "cache");
				_thumbs = new ThumbnailService(tempPath, ThumbnailSize, (int)m.DensityDpi);
				_thumbs.Start();
			}
			// Each adapter fetches its own placeholder from the shared service.
			_placeholderThumbnail = _thumbs.GetPlaceholder();
		}

		public static ThumbnailService Thumbs { get { return _thumbs; } }

		public void SetItems(IEnumerable<object> items)
		{
			_items = new List<object>(items);
			NotifyDataSetChanged();
		}

		/// <summary>
		/// Random token for one thumbnail request; comparing tokens lets a recycled row tell
		/// whether a finished load still belongs to it.
		/// </summary>
		private class TagObject : Java.Lang.Object {
			public TagObject() { _value = _rand.Next(); }
			public bool Equals(TagObject o) {
				return o != null && o._value == _value;
			}
			private int _value;
			static Random _rand = new Random();
		}

		#region IListAdapter implementation
		public override bool AreAllItemsEnabled ()
		{
			return true;
		}

		public override bool IsEnabled (int position)
		{
			return true;
		}
		#endregion
		#region IAdapter implementation
		public override Java.Lang.Object GetItem (int position)
		{
			// Items are not exposed as Java objects; callers use the indexer below.
			return null;
		}

		public object this [int index] {
			get {
				return _items[index];
			}
		}

		public override long GetItemId (int position)
		{
			return position;
		}

		/// <summary>
		/// Folder 2, file 1, anything else 0; all must stay below ViewTypeCount (3) so a recycled
		/// convertView matches its row's layout.
		/// </summary>
		public override int GetItemViewType (int position)
		{
			var item = _items [position];
			if (item is CircuitFolderReference)
				return 2;
			if (item is CircuitFileReference)
				return 1;
			return 0;
		}

		public override View GetView (int position, View convertView, ViewGroup parent)
		{
			View view = convertView;
			if (_items [position] is CircuitFileReference) {
				// file item
				CircuitFileReference fileref = (CircuitFileReference)_items [position];
				if (view == null)
					view = _inflater.Inflate (Resource.Layout.FilesListFileItem, null);

				TextView text = view.FindViewById<TextView> (Resource.Id.label);
				text.Text = fileref.Name;
				var iv = view.FindViewById<ImageView> (Resource.Id.thumb);
				if (_thumbs != null) {
					if (fileref.Thumbnail != null) {
						// Clearing the tag keeps a load pending from an earlier bind off this row.
						iv.SetTag (Resource.Id.thumb_image_view, null);
						iv.SetImageBitmap (fileref.Thumbnail);
					} else {
						iv.SetImageBitmap (_placeholderThumbnail);
						// A fresh token on each bind; if the row is rebound, the older callback
						// finds a different tag and does nothing.
						var tag = new TagObject ();
						iv.SetTag (Resource.Id.thumb_image_view, tag);
						_thumbs.GetThumbnailAsync (fileref).ContinueWith (task => {
							// A faulted or cancelled load leaves the placeholder and a null
							// Thumbnail, so a later bind asks again.
							if (task.Status == System.Threading.Tasks.TaskStatus.RanToCompletion) {
								// Cached on the reference from the background continuation, so
								// later binds take the direct branch above.
								fileref.Thumbnail = task.Result;
								_activity.RunOnUiThread (() => {
									object t = iv.GetTag (Resource.Id.thumb_image_view);
									// A cleared tag gives null from the cast, and Equals returns
									// false.
									if (tag.Equals (t as TagObject))
										iv.SetImageBitmap (task.Result);
								});
							}
						});
					}
				}
			} else if (_items [position] is CircuitFolderReference) {
				// folder item
				CircuitFolderReference folderref = (CircuitFolderReference)_items [position];
				if (view == null)
					view = _inflater.Inflate (Resource.Layout.FilesListFolderItem, null);

				TextView text = view.FindViewById<TextView> (Resource.Id.label);
				text.Text = folderref.Name;
			} else {
				// Parent directory item
				if (view == null)
					view = _inflater.Inflate (Resource.Layout.FilesListFileItem, null);
				TextView text = view.FindViewById<TextView> (Resource.Id.label);
				text.SetText (Circuit.Droid.Resource.String.ParentDirectory);
				ImageView iv = view.FindViewById<ImageView> (Resource.Id.thumb);
				// The parent entry reuses the file row layout, with the arrow in place of a
				// thumbnail.
				iv.SetImageResource (Resource.Drawable.arrowup);
				iv.SetScaleType (ImageView.ScaleType.CenterInside);
			}
			return view;
		}

		public override int Count {
			get {
				return _items.Count;
			}
		}

		public override bool HasStableIds {
			get {
				// Ids are just positions, which shift whenever SetItems replaces the list.
				return false;
			}
		}

		public override bool IsEmpty {
			get {
				return _items.Count == 0;
			}
		}
		#endregion
		public override int ViewTypeCount {
			get {
				return 3;
			}
		}

	}
}
