/*
 * Backs a home menu list with a header row at position 0 showing the app name and installed
 * version name. Each later row shows a HomeItem's title and image. Adapter positions are offset by
 * one from the item list: position p shows item p-1, Count is the item count plus one, and the
 * header has its own view type and cannot be selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Field = Android.Provider.MediaStore.MediaColumns;
using Uri = Android.Net.Uri;
using Android.Graphics;
using Java.Lang;
using Message = Android.OS.Message;
using Android.Content.PM;

namespace Circuit.Droid
{
    class HomeItem
    {
        public string Title;
        public int ImageId;
    }

    class HomeAdapter : BaseAdapter
    {
        private List<HomeItem> _items;
        private LayoutInflater _inflater;
        /// <summary>
        /// Read once in the constructor; the header's version text comes from it.
        /// </summary>
        private PackageInfo pinfo;

        public HomeAdapter(Activity activity, IEnumerable<HomeItem> items)
        {
            _inflater = activity.LayoutInflater;
            _items = items.ToList();
            pinfo = activity.PackageManager.GetPackageInfo(activity.PackageName, 0);
        }

        public void SetItems(IEnumerable<HomeItem> items)
        {
            _items = new List<HomeItem>(items);
            NotifyDataSetChanged();
        }

        #region IListAdapter implementation
        public override bool AreAllItemsEnabled ()
        {
            // False because the header row is disabled.
            return false;
        }

        public override bool IsEnabled (int position)
        {
            // Only the header is excluded; every item row is selectable.
            return position > 0;
        }
        #endregion
        #region IAdapter implementation
        public override Java.Lang.Object GetItem (int position)
        {
            // Items are not exposed as Java objects; callers map position p to item p-1
            // themselves.
            return null;
        }

        public override long GetItemId (int position)
        {
            return position;
        }

        public override int GetItemViewType (int position)
        {
            // Two types, header and item, matching ViewTypeCount, so the list never passes a
            // header view to an item row.
            return position == 0 ? 0 : 1;
        }

        public override View GetView (int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            if (position == 0) 
            {
                if (view == null) 
                    view = _inflater.Inflate (Resource.Layout.HomeListHeaderItem, null);

                TextView text = view.FindViewById<TextView> (Resource.Id.label);
                // Null checks let a layout without a label or image still bind.
                if (text != null)
                {
					text.Text = "iCircuit " + pinfo.VersionName;
                }
            }
            else
            {
                // Skips the header, e.g. position 3 shows _items[2].
                var item = _items[position-1];
                if (view == null) 
                    view = _inflater.Inflate (Resource.Layout.HomeListItem, null);

                TextView text = view.FindViewById<TextView> (Resource.Id.label);
                if (text != null)
                {
                    text.Text = item.Title;
                }
                ImageView image = view.FindViewById<ImageView>(Resource.Id.image);
                if (image != null)
                {
                    image.SetImageResource(item.ImageId);
                }
            }
            return view;
        }

        public override int Count {
            get {
                // Never below 1, since the header is counted even with no items.
                return _items.Count + 1;
            }
        }

        public override bool HasStableIds {
            get {
                return false;
            }
        }

        public override bool IsEmpty {
            get {
                // Always false because the header row is always present.
                return false;
            }
        }
        #endregion
        public override int ViewTypeCount {
            get {
                return 2;
            }
        }

    }
}
