// Stand-in for the Android host (Mono.Android's Android.Content, .OS, .Util, .Net, .Provider, .Text):
// contexts, intents with extras, assets over the Host's Assets folder, package and display facts, external
// storage under the Host's storage folder, and Handler posts on the Host's UI queue.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;

namespace Android
{
	public static class Resource
	{
		public static class Id
		{
			public const int Home = 16908332;
		}
	}
}

namespace Android.Content
{
	public class Context
	{
		public const string SensorService = "sensor", InputMethodService = "input_method";
		static readonly Res.AssetManager assets = new Res.AssetManager();
		static readonly Res.Resources resources = new Res.Resources();

		public virtual Java.Lang.Object GetSystemService(string name) => Host.Service(name);
		public virtual void StartActivity(Intent intent) => Host.Start(intent, -1, null);
		public string GetString(int resId) => Host.GetString(resId);
		public string PackageName => Host.PackageName;
		public PM.PackageManager PackageManager { get; } = new PM.PackageManager();
		public Res.AssetManager Assets => assets;
		public Res.Resources Resources => resources;
	}

	public class Intent : Java.Lang.Object
	{
		public const string ActionView = "android.intent.action.VIEW", ActionSend = "android.intent.action.SEND",
			ActionChooser = "android.intent.action.CHOOSER", ExtraEmail = "android.intent.extra.EMAIL",
			ExtraSubject = "android.intent.extra.SUBJECT", ExtraText = "android.intent.extra.TEXT",
			ExtraIntent = "android.intent.extra.INTENT", ExtraTitle = "android.intent.extra.TITLE";

		public readonly Dictionary<string, object> Extras = new Dictionary<string, object>();
		public System.Type Component { get; }
		public string Action { get; }
		public Android.Net.Uri Data { get; }
		public string Type { get; private set; }

		public Intent() { }
		public Intent(Context packageContext, System.Type type) { Component = type; }
		public Intent(string action) { Action = action; }
		public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }

		public string GetStringExtra(string name) => Extras.TryGetValue(name, out var v) ? v as string : null;
		public Intent PutExtra(string name, string value) { Extras[name] = value; return this; }
		public Intent PutExtra(string name, string[] value) { Extras[name] = value; return this; }
		public Intent SetType(string type) { Type = type; return this; }

		public static Intent CreateChooser(Intent target, string title)
		{
			var i = new Intent(ActionChooser);
			i.Extras[ExtraIntent] = target;
			i.Extras[ExtraTitle] = title;
			return i;
		}

		public override string ToString()
		{
			return string.Join(" ", new[] { Action ?? Component?.Name, Data?.ToString(), Type }.Where(s => s != null)
				.Concat(Extras.Select(e => e.Key + "=" + (e.Value is string[] a ? string.Join(",", a) : e.Value is Intent i ? "(" + i + ")" : e.Value))));
		}
	}

	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(int which) { Which = which; }
		public int Which { get; }
	}
}

namespace Android.Content.Res
{
	public enum Access { Streaming = 2 }

	/// <summary>The app's assets, read from the Host's Assets folder.</summary>
	public class AssetManager
	{
		public Stream Open(string fileName) => File.OpenRead(Path.Combine(Host.AssetsFolder, fileName));
		public Stream Open(string fileName, Access accessMode) => Open(fileName);

		public string[] List(string path)
		{
			var dir = Path.Combine(Host.AssetsFolder, path);
			return Directory.Exists(dir) ? Directory.GetFileSystemEntries(dir).Select(Path.GetFileName).OrderBy(s => s, StringComparer.Ordinal).ToArray() : new string[0];
		}
	}

	public class Configuration { }

	public class Resources
	{
		public Android.Util.DisplayMetrics DisplayMetrics { get; } = Android.Util.DisplayMetrics.Device();
	}
}

namespace Android.Content.PM
{
	public class PackageInfo
	{
		public string VersionName;
		public int VersionCode;
	}

	public class PackageManager
	{
		/// <summary>
		/// This stub gives version 1.0 and code 1 for any package name and flags; Android throws
		/// NameNotFoundException for a package that is not installed.
		/// </summary>
		public PackageInfo GetPackageInfo(string packageName, int flags) => new PackageInfo { VersionName = "1.0", VersionCode = 1 };
	}

	public enum LaunchMode { SingleTop = 1 }

	[Flags]
	public enum ConfigChanges { Orientation = 128, ScreenSize = 1024 }
}

namespace Android.OS
{
	public class Bundle { }
	public interface IBinder { }
	public class Message { }

	/// <summary>Posts to the Host's UI queue, due after the delay in host time.</summary>
	public class Handler
	{
		public bool PostDelayed(Action action, long delayMillis)
		{
			Host.Post(action, delayMillis);
			return true;
		}

		public void RemoveCallbacks(Action action)
		{
			Host.Unpost(action);
		}
	}

	public static class Build
	{
		public static string Manufacturer = "Stand-in", Model = "Host";

		public static class VERSION
		{
			public static string Release = "5.0", Sdk = "21";
		}
	}

	public static class Environment
	{
		public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(Host.StorageRoot);
		/// <summary>
		/// Always "mounted" in this stub; Android reports the storage's actual state.
		/// </summary>
		public static string ExternalStorageState => "mounted";
	}
}

namespace Android.Net
{
	public class Uri
	{
		readonly string s;
		Uri(string s) { this.s = s; }
		public static Uri Parse(string uriString) => new Uri(uriString);
		public override string ToString() => s;
	}
}

namespace Android.Provider
{
	public class MediaStore
	{
		public class MediaColumns { }
	}
}

namespace Android.Text
{
	[Flags]
	public enum InputTypes { TextVariationFilter = 176 }
}

namespace Android.Util
{
	public interface IAttributeSet { }

	public enum ComplexUnitType { Dip = 1 }

	public enum DisplayMetricsDensity { }

	public class DisplayMetrics
	{
		public DisplayMetricsDensity DensityDpi;
		public float Density;

		internal static DisplayMetrics Device()
		{
			var m = new DisplayMetrics();
			m.Fill();
			return m;
		}

		internal void Fill()
		{
			DensityDpi = (DisplayMetricsDensity)Host.Dpi;
			Density = Host.Dpi / 160f;
		}
	}

	public static class TypedValue
	{
		/// <summary>
		/// In this stub only Dip is converted and every other unit comes back unchanged; Android
		/// also converts sp, pt, in and mm.
		/// </summary>
		public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics) => unit == ComplexUnitType.Dip ? value * metrics.Density : value;
	}
}
