// Stand-in for the Android host (Mono.Android's Android.Widget and the Android support libraries
// Android.Support.V7.App/.Widget and .V4.Widget): widgets with text, hint, checked state and images; list
// and grid rows made through the adapter's GetView with IsEnabled honoured; the toolbar, action bar and
// navigation drawer.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public enum Orientation { Horizontal = 0, Vertical = 1 }

	public interface IListAdapter
	{
		int Count { get; }
		View GetView(int position, View convertView, ViewGroup parent);
		bool IsEnabled(int position);
		int GetItemViewType(int position);
	}

	public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
	{
		internal readonly List<AdapterView> views = new List<AdapterView>();

		public abstract int Count { get; }
		public abstract Java.Lang.Object GetItem(int position);
		public abstract long GetItemId(int position);
		public abstract View GetView(int position, View convertView, ViewGroup parent);
		public virtual bool AreAllItemsEnabled() => true;
		public virtual bool IsEnabled(int position) => true;
		public virtual int GetItemViewType(int position) => 0;
		public virtual bool HasStableIds => false;
		public virtual bool IsEmpty => Count == 0;
		public virtual int ViewTypeCount => 1;

		public void NotifyDataSetChanged()
		{
			foreach (var v in views) v.rowsStale = true;
		}
	}

	public class AdapterView : ViewGroup
	{
		IListAdapter adapter;
		List<View> rows = new List<View>();
		List<int> rowTypes = new List<int>();
		internal bool rowsStale;

		public AdapterView(Context c) : base(c) { }

		public IListAdapter Adapter {
			get { return adapter; }
			set {
				(adapter as BaseAdapter)?.views.Remove(this);
				adapter = value;
				(adapter as BaseAdapter)?.views.Add(this);
				rows = new List<View>();
				rowsStale = true;
			}
		}

		public event EventHandler<ItemClickEventArgs> ItemClick;

		/// <summary>The rows, bound again after a data change; a row of the same view type is handed back for reuse.</summary>
		internal IReadOnlyList<View> Rows {
			get {
				if (rowsStale) {
					rowsStale = false;
					var n = adapter?.Count ?? 0;
					var made = new List<View>();
					var types = new List<int>();
					for (var i = 0; i < n; i++) {
						types.Add(adapter.GetItemViewType(i));
						made.Add(adapter.GetView(i, i < rows.Count && rowTypes[i] == types[i] ? rows[i] : null, this));
					}
					rows = made;
					rowTypes = types;
				}
				return rows;
			}
		}

		internal View Row(int position)
		{
			if (position < 0 || position >= Rows.Count) throw new InvalidOperationException("no row " + position);
			if (!adapter.IsEnabled(position)) throw new InvalidOperationException("row " + position + " is disabled");
			return rows[position];
		}

		internal void HostItemClick(int position)
		{
			var row = Row(position);
			ItemClick?.Invoke(this, new ItemClickEventArgs(row, position));
		}

		internal AdapterContextMenuInfo HostContextInfo(int position)
		{
			Row(position);
			return new AdapterContextMenuInfo(position);
		}

		public class ItemClickEventArgs : EventArgs
		{
			public ItemClickEventArgs(View view, int position) { View = view; Position = position; }
			public View View { get; }
			public int Position { get; }
		}

		public class AdapterContextMenuInfo : Java.Lang.Object, IContextMenuContextMenuInfo
		{
			public AdapterContextMenuInfo(int position) { Position = position; }
			public int Position { get; }
		}
	}

	public class ListView : AdapterView
	{
		public ListView(Context c) : base(c) { }
		public Android.Graphics.Drawables.Drawable Divider { get; set; }
	}

	public class GridView : AdapterView
	{
		public GridView(Context c) : base(c) { }
		public bool TextFilterEnabled { get; set; }
	}

	public class FrameLayout : ViewGroup
	{
		public FrameLayout(Context c) : base(c) { }
	}

	public class LinearLayout : ViewGroup
	{
		public LinearLayout(Context c) : base(c) { }
		public Orientation Orientation { get; set; }

		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
			public LayoutParams(int width, int height, float weight) : base(width, height) { }
			public GravityFlags Gravity { get; set; }
		}
	}

	public class TextView : View
	{
		public TextView(Context c) : base(c) { }

		public string Text { get; set; } = "";
		public string Hint { get; set; }
		public Typeface Typeface { get; set; }
		public GravityFlags Gravity { get; set; }
		public Android.Text.InputTypes InputType { get; set; }

		public void SetText(int resid) => Text = Context.GetString(resid);
		/// <summary>
		/// These calls for text colour, size, line count and minimum width do nothing in this stub;
		/// on Android they change how the text is laid out and drawn.
		/// </summary>
		public void SetTextColor(Color color) { }
		public void SetTextSize(ComplexUnitType unit, float size) { }
		public void SetMaxLines(int maxlines) { }
		public void SetMinEms(int minems) { }

		/// <summary>A typed key: the text takes the character (replacing all, as after select-all) unless a KeyPress handler took the key.</summary>
		internal void HostKey(Keycode code, char? ch, bool replace)
		{
			if (!HostKey(code) && ch != null) Text = (replace ? "" : Text) + ch;
		}
	}

	public class Button : TextView
	{
		public Button(Context c) : base(c) { }
	}

	public class EditText : TextView
	{
		public EditText(Context c) : base(c) { }
	}

	public class CompoundButton : Button
	{
		bool isChecked;

		public CompoundButton(Context c) : base(c) { }

		public bool Checked {
			get { return isChecked; }
			set {
				if (isChecked == value) return;
				isChecked = value;
				CheckedChange?.Invoke(this, new CheckedChangeEventArgs());
			}
		}

		public event EventHandler<CheckedChangeEventArgs> CheckedChange;

		public override bool PerformClick()
		{
			Checked = !Checked;
			base.PerformClick();
			return true;
		}

		public class CheckedChangeEventArgs : EventArgs
		{
		}
	}

	public class Switch : CompoundButton
	{
		public Switch(Context c) : base(c) { }
	}

	public class ImageView : View
	{
		internal int image;
		internal Bitmap bitmap;

		public ImageView(Context c) : base(c) { }

		public void SetImageResource(int resId) { image = resId; bitmap = null; }
		public void SetImageBitmap(Bitmap bm) { bitmap = bm; image = 0; }
		/// <summary>
		/// The scale type is ignored here, whereas Android's ImageView uses it to fit the image
		/// into its bounds.
		/// </summary>
		public void SetScaleType(ScaleType scaleType) { }

		public enum ScaleType { CenterInside }
	}
}

namespace Android.Support.V7.App
{
	using Android.Support.V4.Widget;
	using Toolbar = Android.Support.V7.Widget.Toolbar;

	public class ActionBarActivity : Android.App.Activity
	{
		internal Toolbar toolbar;

		public ActionBar SupportActionBar { get; private set; }

		public void SetSupportActionBar(Toolbar toolbar)
		{
			this.toolbar = toolbar;
			SupportActionBar = new ActionBar();
		}
	}

	public class ActionBar
	{
		/// <summary>
		/// Both calls do nothing in this stub; on Android they show and enable the action bar's
		/// home button.
		/// </summary>
		public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) { }
		public void SetHomeButtonEnabled(bool enabled) { }
	}

	/// <summary>Up/Home opens or closes the drawer (unless it is locked closed).</summary>
	public class ActionBarDrawerToggle : Java.Lang.Object, DrawerLayout.IDrawerListener
	{
		readonly DrawerLayout drawer;

		/// <summary>
		/// Only the drawer is kept: the activity, toolbar and content-description resources are
		/// ignored, and SyncState and OnConfigurationChanged do nothing, while the support
		/// library's toggle draws and updates a drawer indicator on the toolbar and uses those
		/// descriptions for accessibility.
		/// </summary>
		public ActionBarDrawerToggle(Android.App.Activity activity, DrawerLayout drawerLayout, Toolbar toolbar, int openDrawerContentDescRes, int closeDrawerContentDescRes)
		{
			drawer = drawerLayout;
		}

		public void SyncState() { }
		public void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) { }

		public bool OnOptionsItemSelected(IMenuItem item)
		{
			if (item == null || item.ItemId != Android.Resource.Id.Home || drawer.lockMode == DrawerLayout.LockModeLockedClosed) return false;
			if (drawer.IsOpen) drawer.CloseDrawer(drawer.Drawer);
			else drawer.OpenDrawer(drawer.Drawer);
			return true;
		}

		public virtual void OnDrawerOpened(View drawerView) { }
		public virtual void OnDrawerClosed(View drawerView) { }
		public virtual void OnDrawerSlide(View drawerView, float slideOffset) { }
		public virtual void OnDrawerStateChanged(int newState) { }
	}
}

namespace Android.Support.V7.Widget
{
	public class Toolbar : Android.Views.ViewGroup
	{
		internal Android.Views.View.IOnClickListener navListener;

		public Toolbar(Android.Content.Context c) : base(c) { }
		/// <summary>
		/// The icon is not kept in this stub; the support Toolbar shows it as its navigation
		/// button.
		/// </summary>
		public void SetNavigationIcon(int resId) { }
		public void SetNavigationOnClickListener(Android.Views.View.IOnClickListener listener) => navListener = listener;
	}
}

namespace Android.Support.V4.Widget
{
	using Android.Views;

	/// <summary>The first child is the content, the second the drawer.</summary>
	public class DrawerLayout : ViewGroup
	{
		public const int LockModeLockedClosed = 1;
		internal int lockMode;
		IDrawerListener listener;

		public DrawerLayout(Android.Content.Context c) : base(c) { }

		internal bool IsOpen { get; private set; }
		internal View Drawer => children.Count > 1 ? children[1] : null;

		public void SetDrawerListener(IDrawerListener listener) => this.listener = listener;

		public void SetDrawerLockMode(int lockMode)
		{
			this.lockMode = lockMode;
			if (lockMode == LockModeLockedClosed) CloseDrawer(Drawer);
		}

		public void OpenDrawer(View drawerView)
		{
			if (IsOpen || drawerView == null) return;
			IsOpen = true;
			listener?.OnDrawerOpened(drawerView);
		}

		public void CloseDrawer(View drawerView)
		{
			if (!IsOpen) return;
			IsOpen = false;
			listener?.OnDrawerClosed(drawerView);
		}

		public interface IDrawerListener
		{
			void OnDrawerOpened(View drawerView);
			void OnDrawerClosed(View drawerView);
		}
	}
}
