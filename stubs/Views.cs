// Stand-in for the Android host (Mono.Android's Android.Views): views with ids, visibility, sizes, tags,
// Click and KeyPress events, touch events, menus, and the inflaters that build views and menus from the
// app's layout and menu XML files (app view classes through their (Context, IAttributeSet) constructor).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Widget;
using Color = Android.Graphics.Color;
using Rect = Android.Graphics.Rect;

namespace Android.Views
{
	public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

	[Flags]
	public enum GravityFlags { Left = 3, Right = 5, CenterVertical = 16 }

	public enum Keycode { Unknown = 0, Enter = 66 }

	public enum FeedbackConstants { LongPress = 0 }

	public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3, PointerDown = 5, PointerUp = 6 }

	public class View : Java.Lang.Object
	{
		static readonly IBinder token = new Token();
		readonly Dictionary<int, Java.Lang.Object> tags = new Dictionary<int, Java.Lang.Object>();
		internal List<string> drawn = new List<string>();

		public View(Context context) { Context = context; }
		public View(Context context, IAttributeSet attrs) : this(context) { }

		public Context Context { get; }
		public Android.Content.Res.Resources Resources => Context.Resources;
		public int Id { get; set; } = -1;
		public ViewStates Visibility { get; set; }
		public ViewGroup.LayoutParams LayoutParameters { get; set; }
		public bool Focusable { get; set; } = true;
		public int Width { get; internal set; }
		public int Height { get; internal set; }
		/// <summary>
		/// The same token is returned for every view, even one never added to a window; Android
		/// gives null for a view that is not attached.
		/// </summary>
		public IBinder WindowToken => token;

		public event EventHandler Click;
		public event EventHandler<KeyEventArgs> KeyPress;

		public void SetTag(int key, Java.Lang.Object tag) => tags[key] = tag;
		public Java.Lang.Object GetTag(int key) => tags.TryGetValue(key, out var t) ? t : null;
		public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
		public View FindViewById(int id) => Find(id);
		internal virtual View Find(int id) => Id == id ? this : null;

		/// <summary>
		/// Schedules nothing in this stub; the view draws again only when HostFrame runs.
		/// </summary>
		public virtual void Invalidate() { }
		public void SetWillNotDraw(bool willNotDraw) { }
		public void ClearFocus() { }
		public bool PerformHapticFeedback(FeedbackConstants feedbackConstant) => true;
		public bool ShowContextMenu() => Host.OpenContextMenu(this, null);
		public virtual bool OnTouchEvent(MotionEvent e) => false;
		public virtual void SetBackgroundColor(Color color) { }
		/// <summary>
		/// Always gives (0, 0, Width, Height) in this stub; Android gives the view's rectangle in
		/// its parent's coordinates.
		/// </summary>
		public void GetHitRect(Rect outRect) => outRect.Set(0, 0, Width, Height);

		public virtual bool PerformClick()
		{
			Click?.Invoke(this, EventArgs.Empty);
			return Click != null;
		}

		protected virtual void OnDraw(Canvas canvas) { }
		protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh) { }

		/// <summary>A key press: KeyPress comes before the text changes; true when a handler took it.</summary>
		internal bool HostKey(Keycode code)
		{
			if (KeyPress == null) return false;
			var e = new KeyEventArgs(true, code);
			KeyPress(this, e);
			return e.Handled;
		}

		/// <summary>Size from the layout parameters where they give pixels, else the whole screen.</summary>
		internal Size LaidOut()
		{
			var p = LayoutParameters;
			// MatchParent and WrapContent are both negative, so either one takes the whole screen.
			// Android instead sizes wrap_content to the content and match_parent to the parent.
			return new Size(p != null && p.Width > 0 ? p.Width : Host.ScreenWidth, p != null && p.Height > 0 ? p.Height : Host.ScreenHeight);
		}

		/// <summary>One frame: lay out, then draw, keeping the strings drawn.</summary>
		internal virtual void HostFrame()
		{
			var s = LaidOut();
			if (s.Width != Width || s.Height != Height) {
				int w = Width, h = Height;
				Width = s.Width;
				Height = s.Height;
				OnSizeChanged(Width, Height, w, h);
			}
			var c = new Canvas();
			OnDraw(c);
			drawn = c.Strings;
		}

		public interface IOnClickListener
		{
			void OnClick(View v);
		}

		public class KeyEventArgs : EventArgs
		{
			public KeyEventArgs(bool handled, Keycode keyCode) { Handled = handled; KeyCode = keyCode; }
			public Keycode KeyCode { get; }
			public bool Handled { get; set; }
		}

		class Token : IBinder { }
	}

	public class ViewGroup : View
	{
		internal readonly List<View> children = new List<View>();

		public ViewGroup(Context c) : base(c) { }
		public ViewGroup(Context c, IAttributeSet a) : base(c, a) { }

		public void AddView(View child, LayoutParams @params)
		{
			if (@params != null) child.LayoutParameters = @params;
			// In this stub the child's existing parent is not checked; Android throws when the
			// child already has one.
			children.Add(child);
		}

		public void RemoveAllViews() => children.Clear();

		internal override View Find(int id) => base.Find(id) ?? children.Select(c => c.Find(id)).FirstOrDefault(v => v != null);

		public class LayoutParams
		{
			public const int MatchParent = -1, WrapContent = -2;
			public LayoutParams(int width, int height) { Width = width; Height = height; }
			public int Width { get; set; }
			public int Height { get; set; }
		}

		public class MarginLayoutParams : LayoutParams
		{
			public MarginLayoutParams(int width, int height) : base(width, height) { }
			public int LeftMargin { get; set; }
			public int RightMargin { get; set; }
		}
	}

	public class MotionEvent
	{
		readonly int[] ids;
		readonly float[] xs, ys;
		internal View Target;

		internal MotionEvent(MotionEventActions masked, int index, int[] ids, float[] xs, float[] ys, long time)
		{
			ActionMasked = masked;
			ActionIndex = index;
			this.ids = ids;
			this.xs = xs;
			this.ys = ys;
			EventTime = time;
		}

		public MotionEventActions ActionMasked { get; }
		public int ActionIndex { get; }
		public int PointerCount => ids.Length;
		public long EventTime { get; }
		public int GetPointerId(int pointerIndex) => ids[pointerIndex];
		public float GetX() => xs[0];
		public float GetY() => ys[0];
		public float GetX(int pointerIndex) => xs[pointerIndex];
		public float GetY(int pointerIndex) => ys[pointerIndex];
	}

	public interface IMenu
	{
		IMenuItem FindItem(int id);
		void RemoveItem(int id);
	}

	public interface IMenuItem
	{
		int ItemId { get; }
		IContextMenuContextMenuInfo MenuInfo { get; }
		IMenuItem SetEnabled(bool enabled);
	}

	public interface IContextMenu : IMenu
	{
		IContextMenu SetHeaderTitle(string title);
	}

	public interface IContextMenuContextMenuInfo { }

	/// <summary>An options or context menu as the host shows it.</summary>
	internal class Menu : IContextMenu
	{
		internal readonly List<MenuItem> items = new List<MenuItem>();
		readonly IContextMenuContextMenuInfo info;
		internal string header;
		internal Activity owner;

		internal Menu(IContextMenuContextMenuInfo info) { this.info = info; }
		internal void Add(int id, string title) => items.Add(new MenuItem(id, title, info));
		internal MenuItem Item(int id) => items.FirstOrDefault(i => i.ItemId == id);
		public IMenuItem FindItem(int id) => Item(id);
		public void RemoveItem(int id) => items.RemoveAll(i => i.ItemId == id);
		public IContextMenu SetHeaderTitle(string title) { header = title; return this; }
	}

	internal class MenuItem : IMenuItem
	{
		internal readonly string title;
		internal bool enabled = true;

		internal MenuItem(int id, string title, IContextMenuContextMenuInfo info) { ItemId = id; this.title = title; MenuInfo = info; }
		public int ItemId { get; }
		public IContextMenuContextMenuInfo MenuInfo { get; }
		public IMenuItem SetEnabled(bool enabled) { this.enabled = enabled; return this; }
	}

	public class LayoutInflater
	{
		static readonly XNamespace A = "http://schemas.android.com/apk/res/android";
		static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
		readonly Context context;

		internal LayoutInflater(Context context) { this.context = context; }

		/// <summary>Builds the views of res/layout/&lt;name&gt;.xml; with a root, adds them to it and returns the root.</summary>
		public View Inflate(int resource, ViewGroup root)
		{
			var v = Build(XElement.Load(Host.ResourceFile("Layout", "layout", resource)), null);
			if (root == null) return v;
			root.AddView(v, v.LayoutParameters);
			return root;
		}

		View Build(XElement x, ViewGroup parent)
		{
			string Attr(string name) => (string)x.Attribute(A + name);
			var t = ViewType(x.Name.LocalName);
			var ctor = t.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) });
			var v = (View)(ctor != null ? ctor.Invoke(new object[] { context, new AttributeSet() }) : Activator.CreateInstance(t, context));
			var id = Attr("id");
			if (id != null) v.Id = Host.IdOf(id.Substring(id.IndexOf('/') + 1));
			v.Visibility = Attr("visibility") == "gone" ? ViewStates.Gone : Attr("visibility") == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
			if (v is TextView tv) {
				tv.Text = Host.Text(Attr("text")) ?? "";
				tv.Hint = Host.Text(Attr("hint"));
			}
			if (v is LinearLayout ll) ll.Orientation = Attr("orientation") == "vertical" ? Orientation.Vertical : Orientation.Horizontal;
			// Only id, visibility, text, hint, orientation, layout_width and layout_height are
			// read. Other attributes, such as margins, gravity or weight, are ignored, unlike with
			// Android's inflater.
			int w = Dimension(Attr("layout_width")), h = Dimension(Attr("layout_height"));
			v.LayoutParameters = parent is LinearLayout ? new LinearLayout.LayoutParams(w, h) : new ViewGroup.LayoutParams(w, h);
			if (v is ViewGroup g)
				foreach (var c in x.Elements()) {
					var cv = Build(c, g);
					g.AddView(cv, cv.LayoutParameters);
				}
			return v;
		}

		static int Dimension(string s)
		{
			if (s == "match_parent" || s == "fill_parent") return ViewGroup.LayoutParams.MatchParent;
			if (s == null || !char.IsDigit(s[0])) return ViewGroup.LayoutParams.WrapContent;
			var n = float.Parse(s.TrimEnd('d', 'i', 'p', 'x', 's'), System.Globalization.CultureInfo.InvariantCulture);
			// Any suffix other than px is scaled as dp, so sp ignores Android's font scale.
			// Suffixes such as pt, in or mm are not trimmed, so float.Parse throws, where Android
			// converts them.
			return (int)(s.EndsWith("px") ? n : n * Host.Dpi / 160f);
		}

		/// <summary>A short name is an Android widget; a dotted name is any loaded view class (case aside).</summary>
		static Type ViewType(string name)
		{
			lock (types) {
				if (!types.TryGetValue(name, out var t)) {
					t = name.Contains('.')
						? AppDomain.CurrentDomain.GetAssemblies().SelectMany(Types).FirstOrDefault(x => string.Equals(x.FullName, name, StringComparison.OrdinalIgnoreCase))
						: typeof(View).Assembly.GetType("Android.Widget." + name) ?? typeof(View).Assembly.GetType("Android.Views." + name);
					if (t == null || !typeof(View).IsAssignableFrom(t)) throw new InvalidOperationException("no view class " + name);
					types[name] = t;
				}
				return t;
			}
		}

		static IEnumerable<Type> Types(Assembly a)
		{
			try {
				return a.GetTypes();
			} catch (ReflectionTypeLoadException e) {
				return e.Types.Where(t => t != null);
			}
		}

		class AttributeSet : IAttributeSet { }
	}

	public class MenuInflater
	{
		static readonly XNamespace A = "http://schemas.android.com/apk/res/android";

		internal MenuInflater(Context context) { }

		/// <summary>Adds the items of res/menu/&lt;name&gt;.xml to the menu.</summary>
		public void Inflate(int menuRes, IMenu menu)
		{
			// Only id and title are read, and items inside submenus are added flat to this menu;
			// Android also reads attributes such as icon and showAsAction, and builds submenus.
			foreach (var x in XElement.Load(Host.ResourceFile("Menu", "menu", menuRes)).Descendants("item")) {
				var id = (string)x.Attribute(A + "id");
				((Menu)menu).Add(Host.IdOf(id.Substring(id.IndexOf('/') + 1)), Host.Text((string)x.Attribute(A + "title")));
			}
		}
	}

	public class Window
	{
		internal Window(Context context)
		{
			DecorView = new FrameLayout(context) { Width = Host.ScreenWidth, Height = Host.ScreenHeight };
		}

		public View DecorView { get; }
	}

	public interface IWindowManager
	{
		Display DefaultDisplay { get; }
	}

	internal class DeviceWindowManager : IWindowManager
	{
		public Display DefaultDisplay => new Display();
	}

	public class Display
	{
		public void GetMetrics(DisplayMetrics outMetrics) => outMetrics.Fill();
	}
}

namespace Android.Views.InputMethods
{
	[Flags]
	public enum HideSoftInputFlags { NotAlways = 2 }

	public class InputMethodManager : Java.Lang.Object
	{
		public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) => true;
	}
}
