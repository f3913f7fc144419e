// Stand-in for the Android host: the device's side, not an Android API. It keeps the back stack, the UI
// queue and host clock, the dialogs and menus on screen, the audio tracks open and the app's resources, and
// plays the user's part (taps, keys, touches, tilt, sound for the microphone, waiting) for the start program
// and the tests. Every command runs the UI queue and draws one frame of the top screen afterwards.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Android.Content;
using Android.Hardware;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;

namespace Android.App
{
	public static class Host
	{
		public const string PackageName = "com.lorradexsystems.circuitdroid";
		public const int ScreenWidth = 480, ScreenHeight = 800, Dpi = 160, LongPressMillis = 500;

		static string _storage;
		/// <summary>The folder that plays external storage.</summary>
		public static string StorageRoot {
			get { return _storage ?? (_storage = Path.Combine(Path.GetTempPath(), "android-host")); }
			set { _storage = Path.GetFullPath(value); Refractored.Xam.Settings.CrossSettings.Reset(); }
		}
		/// <summary>The app's Assets folder and its Resources folder (layout/, menu/, values/).</summary>
		public static string AssetsFolder = Path.Combine(AppContext.BaseDirectory, "Assets");
		public static string ResourceFolder = Path.Combine(AppContext.BaseDirectory, "Resources");

		static readonly List<Activity> stack = new List<Activity>();
		internal static readonly List<Dialog> dialogs = new List<Dialog>();
		internal static Menu contextMenu;
		/// <summary>Intents with no activity type (a URL to view, an e-mail to send), kept as sent.</summary>
		public static readonly List<Intent> Sent = new List<Intent>();
		public static readonly SensorManager Sensors = new SensorManager();
		internal static readonly List<Android.Media.AudioTrack> audioTracks = new List<Android.Media.AudioTrack>();
		/// <summary>Samples the microphone will hear, at the rate of the last AudioRecord made.</summary>
		internal static readonly System.Collections.Concurrent.ConcurrentQueue<short> microphone = new System.Collections.Concurrent.ConcurrentQueue<short>();
		internal static int microphoneRate;
		/// <summary>Host clock in milliseconds; only Wait moves it.</summary>
		public static long Time { get; private set; }

		public static Activity Current => stack.Count > 0 ? stack[stack.Count - 1] : null;
		public static IReadOnlyList<Activity> Activities => stack;
		public static Dialog Dialog => dialogs.Count > 0 ? dialogs[dialogs.Count - 1] : null;

		#region UI queue

		static readonly object gate = new object();
		static readonly List<(long due, long seq, Action act)> queue = new List<(long, long, Action)>();
		static long seq;
		static Thread ui;

		/// <summary>
		/// A delay counts in host time, which only Wait moves, so a delayed post never comes due
		/// during other commands; on Android a Handler's delayed post runs once the uptime clock,
		/// which moves on its own, passes it.
		/// </summary>
		internal static void Post(Action act, long delay = 0)
		{
			lock (gate) queue.Add((Time + Math.Max(0, delay), seq++, act));
		}

		internal static void Unpost(Action act)
		{
			lock (gate) queue.RemoveAll(q => q.act == act);
		}

		internal static void RunOnUi(Action act)
		{
			if (Thread.CurrentThread == ui) act(); else Post(act);
		}

		static void Pump()
		{
			while (true) {
				Action act;
				lock (gate) {
					var best = -1;
					for (var i = 0; i < queue.Count; i++)
						if (queue[i].due <= Time && (best < 0 || (queue[i].due, queue[i].seq).CompareTo((queue[best].due, queue[best].seq)) < 0))
							best = i;
					if (best < 0) return;
					act = queue[best].act;
					queue.RemoveAt(best);
				}
				act();
			}
		}

		static void Do(Action act)
		{
			ui = Thread.CurrentThread;
			Pump();
			act();
			Frame();
		}

		/// <summary>Lays out and draws the top screen and its dialogs once.</summary>
		static void Frame()
		{
			Pump();
			var views = Shown(Current?.Window.DecorView).Concat(dialogs.SelectMany(d => Shown(d.view))).ToList();
			foreach (var v in views) v.HostFrame();
			Pump();
		}

		#endregion

		#region Activities

		/// <summary>Closes whatever runs and starts the app at the given activity.</summary>
		public static Activity Launch(Type activity)
		{
			ui = Thread.CurrentThread;
			if (res == null) LoadResources(new[] { activity.Assembly });
			while (stack.Count > 0) {
				var a = stack[stack.Count - 1];
				stack.RemoveAt(stack.Count - 1);
				a.HostStop();
				a.HostDestroy();
			}
			dialogs.Clear();
			contextMenu = null;
			fingers.Clear();
			lock (gate) queue.Clear();
			Start(new Intent(null, activity), -1, null);
			Frame();
			return Current;
		}

		internal static void Start(Intent intent, int requestCode, Activity caller)
		{
			// An intent that names no activity type is only kept in Sent, with nothing started;
			// Android instead resolves such an intent to a matching activity of any installed app,
			// or throws ActivityNotFoundException when none matches.
			if (intent.Component == null) {
				Sent.Add(intent);
				return;
			}
			Post(() => {
				var a = (Activity)Activator.CreateInstance(intent.Component);
				a.Intent = intent;
				a.caller = caller;
				a.requestCode = requestCode;
				a.Title = intent.Component.GetCustomAttribute<ActivityAttribute>()?.Label;
				var below = Current;
				stack.Add(a);
				a.HostCreate();
				a.HostStart();
				if (below != null && below != Current) below.HostStop();
			});
		}

		internal static void Finish(Activity a)
		{
			Post(() => {
				var i = stack.IndexOf(a);
				if (i < 0) return;
				stack.RemoveAt(i);
				dialogs.RemoveAll(d => d.owner == a);
				if (contextMenu?.owner == a) contextMenu = null;
				var c = Current;
				if (i == stack.Count && c != null) {
					if (a.requestCode >= 0 && a.caller == c) c.HostResult(a.requestCode, a.resultCode, a.resultData);
					c.HostStart();
				}
				a.HostStop();
				a.HostDestroy();
			});
		}

		internal static Java.Lang.Object Service(string name)
		{
			if (name == Context.SensorService) return Sensors;
			if (name == Context.InputMethodService) return new Android.Views.InputMethods.InputMethodManager();
			// Only the sensor and input-method services are given. Any other name gives null here,
			// unlike Android, whose getSystemService returns a manager for each system service it
			// knows, such as the audio or clipboard service.
			return null;
		}

		#endregion

		#region Resources

		static Dictionary<string, Dictionary<string, int>> res;
		static Dictionary<int, string> names;
		static Dictionary<string, string> strings;

		static void LoadResources(IEnumerable<Assembly> assemblies)
		{
			res = new Dictionary<string, Dictionary<string, int>>();
			names = new Dictionary<int, string> { [Android.Resource.Id.Home] = "home" };
			var t = assemblies.SelectMany(a => a.GetTypes()).FirstOrDefault(x => x.Name == "Resource" && x.GetNestedType("Id") != null && x.Namespace != "Android");
			foreach (var k in t?.GetNestedTypes() ?? new Type[0]) {
				var m = res[k.Name] = new Dictionary<string, int>();
				foreach (var f in k.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.IsLiteral && f.FieldType == typeof(int)))
					names[m[f.Name] = (int)f.GetRawConstantValue()] = f.Name;
			}
		}

		static Dictionary<string, int> Res(string kind)
		{
			if (res == null) LoadResources(AppDomain.CurrentDomain.GetAssemblies());
			return res.TryGetValue(kind, out var m) ? m : new Dictionary<string, int>();
		}

		/// <summary>A view or menu item id from its name in the app's Resource.Id (or a number, or "home").</summary>
		public static int IdOf(string name)
		{
			if (int.TryParse(name, out var n)) return n;
			if (name == "home") return Android.Resource.Id.Home;
			return Res("Id").TryGetValue(name, out n) ? n : throw new ArgumentException("no id named " + name);
		}

		public static string NameOf(int id)
		{
			Res("Id");
			return names.TryGetValue(id, out var s) ? s : id.ToString();
		}

		internal static string ResourceFile(string kind, string folder, int id)
		{
			var name = Res(kind).FirstOrDefault(p => p.Value == id).Key ?? throw new InvalidOperationException($"no {kind} resource {id}");
			return Path.Combine(ResourceFolder, folder, name + ".xml");
		}

		internal static string GetString(int id)
		{
			var name = Res("String").FirstOrDefault(p => p.Value == id).Key ?? throw new InvalidOperationException("no string resource " + id);
			return Strings()[name];
		}

		/// <summary>An attribute value, with @string/name looked up.</summary>
		internal static string Text(string value)
		{
			return value != null && value.StartsWith("@string/") ? Strings()[value.Substring(8)] : value;
		}

		static Dictionary<string, string> Strings()
		{
			return strings ?? (strings = XElement.Load(Path.Combine(ResourceFolder, "values", "strings.xml"))
				.Elements("string").ToDictionary(e => (string)e.Attribute("name"), e => e.Value.Replace("\\'", "'")));
		}

		#endregion

		#region The user's part

		static View Root => Dialog != null ? Dialog.view : Current?.Window.DecorView;

		/// <summary>Views on screen (visible, not in a closed drawer), with list and grid rows.</summary>
		internal static IEnumerable<View> Shown(View v)
		{
			if (v == null || v.Visibility != ViewStates.Visible) yield break;
			yield return v;
			if (v is ViewGroup g)
				foreach (var c in Children(g).ToList())
					foreach (var x in Shown(c)) yield return x;
			if (v is AdapterView a)
				foreach (var r in a.Rows)
					foreach (var x in Shown(r)) yield return x;
		}

		/// <summary>A group's children but a closed drawer.</summary>
		static IEnumerable<View> Children(ViewGroup g) => g.children.Where(c => !(g is DrawerLayout d && c == d.Drawer && !d.IsOpen));

		static View Find(int id)
		{
			return Shown(Root).FirstOrDefault(v => v.Id == id) ?? throw new InvalidOperationException("no view " + NameOf(id) + " on screen");
		}

		static T Need<T>(T x, string what) where T : class
		{
			return x ?? throw new InvalidOperationException("no " + what);
		}

		public static void Click(int id) => Do(() => Find(id).PerformClick());

		public static void Item(int id, int position) => Do(() => Need(Find(id) as AdapterView, "list " + NameOf(id)).HostItemClick(position));

		/// <summary>Long press on a row (position >= 0) or a view. A view that takes its own touches gets them.</summary>
		public static void LongPress(int id, int position = -1)
		{
			var v = (View)null;
			Do(() => v = Find(id));
			if (position < 0 && v.GetType().GetMethod("OnTouchEvent").DeclaringType != typeof(View)) {
				Touch(id, MotionEventActions.Down, v.Width / 2f, v.Height / 2f);
				Wait(LongPressMillis + 100);
				Touch(id, MotionEventActions.Up, v.Width / 2f, v.Height / 2f);
				return;
			}
			Do(() => {
				var shown = position < 0 ? v.ShowContextMenu()
					: OpenContextMenu(v, Need(v as AdapterView, "list " + NameOf(id)).HostContextInfo(position));
				if (!shown) throw new InvalidOperationException("no context menu for " + NameOf(id));
			});
		}

		internal static bool OpenContextMenu(View v, IContextMenuContextMenuInfo info)
		{
			var a = v.Context as Activity;
			if (a == null || !a.registered.Contains(v)) return false;
			var m = new Menu(info) { owner = a };
			a.OnCreateContextMenu(m, v, info);
			if (m.items.Count == 0) return false;
			contextMenu = m;
			return true;
		}

		/// <summary>Selects an item of the open context menu, or else of the options menu.</summary>
		public static void Menu(int itemId) => Do(() => {
			var a = Need(Current, "activity");
			var m = contextMenu;
			if (m != null) {
				contextMenu = null;
				a.OnContextItemSelected(Need(m.Item(itemId), "menu item " + NameOf(itemId)));
				return;
			}
			var item = Need(a.HostOptions()?.Item(itemId), "menu item " + NameOf(itemId));
			if (!item.enabled) throw new InvalidOperationException(NameOf(itemId) + " is disabled");
			a.OnOptionsItemSelected(item);
		});

		/// <summary>Types the text key by key (replacing what was there), then Enter, into the view or (position >= 0) the first text field of a row.</summary>
		public static void Text(int id, string text, int position = -1) => Do(() => {
			var v = Find(id);
			if (position >= 0) v = Shown(Need(v as AdapterView, "list " + NameOf(id)).Row(position)).FirstOrDefault(x => x is EditText);
			var t = Need(v as TextView, "text field " + NameOf(id));
			for (var i = 0; i < text.Length; i++) t.HostKey(Keycode.Unknown, text[i], i == 0);
			t.HostKey(Keycode.Enter, null, false);
		});

		public static void Ok() => Do(() => Need(Dialog as AlertDialog, "dialog").Press(-1));

		public static void Cancel() => Do(() => Need(Dialog as AlertDialog, "dialog").Press(-2));

		public static void Choose(int n) => Do(() => Need(Dialog as AlertDialog, "dialog").Choose(n));

		public static void Back() => Do(() => {
			if (Dialog != null) {
				if (Dialog.cancelable) Dialog.Cancel();
				return;
			}
			if (contextMenu != null) {
				contextMenu = null;
				return;
			}
			var d = Shown(Root).OfType<DrawerLayout>().FirstOrDefault(x => x.IsOpen);
			if (d != null) d.CloseDrawer(d.Drawer);
			else Need(Current, "activity").OnBackPressed();
		});

		/// <summary>The toolbar's Up (navigation) button.</summary>
		public static void Up() => Do(() => {
			var a = Need(Current, "activity");
			var bar = (a as ActionBarActivity)?.toolbar;
			if (bar?.navListener != null) bar.navListener.OnClick(bar);
			else a.OnOptionsItemSelected(new Android.Views.MenuItem(Android.Resource.Id.Home, "Up", null));
		});

		static readonly List<(int id, float x, float y)> fingers = new List<(int, float, float)>();
		static View touched;

		/// <summary>A finger's move; once the view the fingers went down on has left the screen, its gesture is cancelled instead (as Android does).</summary>
		public static void Touch(int id, MotionEventActions action, float x, float y, int finger = 0) => Do(() => {
			MotionEvent Event(MotionEventActions masked, int index, View target) =>
				new MotionEvent(masked, index, fingers.Select(f => f.id).ToArray(), fingers.Select(f => f.x).ToArray(), fingers.Select(f => f.y).ToArray(), Time) { Target = target };
			if (fingers.Count > 0 && !Shown(Root).Contains(touched)) {
				touched.OnTouchEvent(Event(MotionEventActions.Cancel, 0, touched));
				fingers.Clear();
				if (action != MotionEventActions.Down) return;
			}
			var v = Find(id);
			if (fingers.Count == 0) touched = v;
			var i = fingers.FindIndex(f => f.id == finger);
			MotionEventActions masked;
			if (action == MotionEventActions.Down) {
				if (i >= 0) throw new InvalidOperationException("finger " + finger + " is already down");
				fingers.Add((finger, x, y));
				i = fingers.Count - 1;
				masked = fingers.Count == 1 ? MotionEventActions.Down : MotionEventActions.PointerDown;
			} else {
				if (i < 0) throw new InvalidOperationException("finger " + finger + " is not down");
				fingers[i] = (finger, x, y);
				masked = action == MotionEventActions.Move ? action : fingers.Count == 1 ? MotionEventActions.Up : MotionEventActions.PointerUp;
			}
			var e = Event(masked, i, v);
			if (action == MotionEventActions.Up) fingers.RemoveAt(i);
			Current.DispatchTouchEvent(e);
		});

		/// <summary>Accelerometer reading in m/s² (flat on a table: 0, 0, 9.80665).</summary>
		public static void Tilt(float x, float y, float z) => Do(() => Sensors.Set(x, y, z));

		/// <summary>Queues a sine for the microphone (amplitude 1 is full scale), at the rate the app's recorder asked for.</summary>
		public static void Sound(float hz, float amplitude, int ms) => Do(() => {
			if (microphoneRate == 0) throw new InvalidOperationException("no microphone opened yet");
			for (var i = 0; i < (long)microphoneRate * ms / 1000; i++)
				microphone.Enqueue((short)Math.Max(-short.MaxValue, Math.Min(short.MaxValue, amplitude * short.MaxValue * Math.Sin(2 * Math.PI * hz * i / microphoneRate))));
		});

		/// <summary>Lets the given time pass, in real time, running the UI queue as its posts come due.</summary>
		public static void Wait(int ms) => Do(() => {
			for (var end = Time + ms; Time < end;) {
				Pump();
				var step = Math.Min(10, end - Time);
				Thread.Sleep((int)step);
				Time += step;
			}
		});

		#endregion

		#region Screen

		static int sentShown;

		/// <summary>The screen as text: activity and title, views with ids and texts, rows, drawn strings, menus, dialog, audio tracks.</summary>
		public static string Screen()
		{
			var sb = new StringBuilder();
			var a = Current;
			if (a == null) sb.AppendLine("(no activity: the app has closed)");
			else {
				sb.AppendLine($"== {a.GetType().Name} \"{a.Title}\" ({stack.Count} on the back stack)");
				Dump(sb, a.Window.DecorView, "  ");
				var m = a.HostOptions();
				if (m != null && m.items.Count > 0) sb.AppendLine("  menu: " + Items(m));
			}
			foreach (var d in dialogs) {
				var ad = d as AlertDialog;
				sb.AppendLine("  dialog" + (ad?.title != null ? " " + Q(ad.title) : "") + (ad?.message != null ? " " + Q(ad.message) : ""));
				Dump(sb, d.view, "    ");
				if (ad?.items != null) sb.AppendLine("    choose: " + string.Join("  ", ad.items.Select((s, i) => (i == ad.checkedItem ? "*" : "") + i + " " + Q(s))));
				if (ad?.positive.text != null) sb.AppendLine("    ok " + Q(ad.positive.text));
				if (ad?.negative.text != null) sb.AppendLine("    cancel " + Q(ad.negative.text));
			}
			if (contextMenu != null) sb.AppendLine($"  context menu {Q(contextMenu.header)}: " + Items(contextMenu));
			for (; sentShown < Sent.Count; sentShown++) sb.AppendLine("  sent: " + Sent[sentShown]);
			lock (audioTracks)
				foreach (var t in audioTracks)
					lock (t) {
						sb.AppendLine($"  audio track {t.rate} Hz: {t.written} samples written, {t.written - t.shown} since the last screen, their peak {t.peak}");
						t.shown = t.written;
						t.peak = 0;
					}
			return sb.ToString();
		}

		static string Items(Menu m)
		{
			return string.Join("  ", m.items.Select(i => NameOf(i.ItemId) + " " + Q(i.title) + (i.enabled ? "" : " (disabled)")));
		}

		static string Q(string s) => "\"" + s + "\"";

		static void Dump(StringBuilder sb, View v, string indent)
		{
			if (v == null || v.Visibility != ViewStates.Visible) return;
			var plain = v.Id == -1 && v.drawn.Count == 0 && v.GetType().Namespace.StartsWith("Android") && v is ViewGroup && !(v is AdapterView);
			if (!plain) {
				sb.Append(indent).AppendLine(Describe(v));
				indent += "  ";
			}
			if (v is AdapterView a) {
				var rows = a.Rows;
				for (var i = 0; i < rows.Count; i++)
					sb.Append(indent).Append("[" + i + "]").Append(a.Adapter.IsEnabled(i) ? " " : " (disabled) ")
						.AppendLine(string.Join("  ", Shown(rows[i]).Where(x => !(x is ViewGroup) || x.drawn.Count > 0).Select(Describe)));
			}
			if (v is ViewGroup g)
				foreach (var c in Children(g))
					Dump(sb, c, indent);
		}

		static string Describe(View v)
		{
			var s = new List<string>();
			if (v.Id != -1) s.Add(NameOf(v.Id));
			s.Add(v.GetType().Name);
			if (v is TextView t) {
				s.Add(Q(t.Text));
				if (!string.IsNullOrEmpty(t.Hint)) s.Add("hint " + Q(t.Hint));
			}
			if (v is CompoundButton b) s.Add(b.Checked ? "on" : "off");
			if (v is ImageView iv && (iv.bitmap != null || iv.image != 0))
				s.Add(iv.bitmap != null ? $"bitmap {iv.bitmap.Width}x{iv.bitmap.Height}" : "image " + NameOf(iv.image));
			if (v is DrawerLayout dl && dl.IsOpen) s.Add("drawer open");
			if (v is OpenTK.Platform.Android.AndroidGameView gv) s.Add(gv.Frames + " frames");
			if (v.drawn.Count > 0) s.Add("draws " + string.Join(" ", v.drawn.Select(Q)));
			return string.Join(" ", s);
		}

		#endregion
	}
}
