// Stand-in for the Android host's remaining parts: sensors with settable accelerometer values
// (Android.Hardware), an audio track that counts its samples and a recorder that hears the Host's queued sound
// (Android.Media), Java.Lang.Object and Java.IO.File over System.IO, OpenTK's ES11 GL (calls do nothing) and
// AndroidGameView (a frame per Host frame while running), the settings plug-in replaced by a file of values,
// and one placeholder type for each namespace the app only names in `using` lines.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using Android.App;

namespace Android.Hardware
{
	public enum SensorType { Accelerometer = 1 }
	public enum SensorDelay { Normal = 3 }
	public enum SensorStatus { }

	public class Sensor { }

	public interface ISensorEventListener
	{
		void OnAccuracyChanged(Sensor sensor, SensorStatus accuracy);
		void OnSensorChanged(SensorEvent e);
	}

	public class SensorEvent
	{
		internal SensorEvent(float[] values) { Values = values; }
		public IList<float> Values { get; }
	}

	/// <summary>One accelerometer; a new listener gets the current reading on the UI queue.</summary>
	public class SensorManager : Java.Lang.Object
	{
		static readonly Sensor accelerometer = new Sensor();
		readonly List<ISensorEventListener> listeners = new List<ISensorEventListener>();
		float[] values = { 0, 0, 9.80665f };

		public Sensor GetDefaultSensor(SensorType type) => type == SensorType.Accelerometer ? accelerometer : null;

		public bool RegisterListener(ISensorEventListener listener, Sensor sensor, SensorDelay rate)
		{
			if (sensor == null) return false;
			lock (listeners) listeners.Add(listener);
			var v = values;
			Host.Post(() => listener.OnSensorChanged(new SensorEvent(v)));
			return true;
		}

		public void UnregisterListener(ISensorEventListener listener)
		{
			lock (listeners) listeners.RemoveAll(l => l == listener);
		}

		internal void Set(float x, float y, float z)
		{
			values = new[] { x, y, z };
			List<ISensorEventListener> ls;
			lock (listeners) ls = listeners.ToList();
			foreach (var l in ls) l.OnSensorChanged(new SensorEvent(values));
		}
	}
}

namespace Android.Media
{
	public enum Stream { Music = 3 }
	public enum ChannelOut { Mono = 4 }
	public enum ChannelIn { Mono = 16 }
	public enum Encoding { Pcm16bit = 2 }
	public enum AudioTrackMode { Stream = 1 }
	public enum AudioSource { Mic = 1 }

	/// <summary>Counts the samples written and their peak; listed in the Host while open (till Release).</summary>
	public class AudioTrack
	{
		internal readonly int rate;
		internal int written, peak, shown;

		public AudioTrack(Stream streamType, int sampleRateInHz, ChannelOut channelConfig, Encoding audioFormat, int bufferSizeInBytes, AudioTrackMode mode)
		{
			rate = sampleRateInHz;
			lock (Host.audioTracks) Host.audioTracks.Add(this);
		}

		public static int GetMinBufferSize(int sampleRateInHz, ChannelOut channelConfig, Encoding audioFormat) => sampleRateInHz / 10 * 2;
		public void Play() { }
		public void Stop() { }
		public void Release() { lock (Host.audioTracks) Host.audioTracks.Remove(this); }

		public int Write(short[] audioData, int offsetInShorts, int sizeInShorts)
		{
			lock (this) {
				written += sizeInShorts;
				for (var i = offsetInShorts; i < offsetInShorts + sizeInShorts; i++) peak = Math.Max(peak, Math.Abs((int)audioData[i]));
			}
			return sizeInShorts;
		}
	}

	/// <summary>Reads the samples Host.Sound queued, silence when they run out; Host.Sound makes them at this recorder's rate.</summary>
	public class AudioRecord
	{
		public AudioRecord(AudioSource audioSource, int sampleRateInHz, ChannelIn channelConfig, Encoding audioFormat, int bufferSizeInBytes)
		{
			Host.microphoneRate = sampleRateInHz;
		}

		public static int GetMinBufferSize(int sampleRateInHz, ChannelIn channelConfig, Encoding audioFormat) => sampleRateInHz / 10 * 2;
		public void StartRecording() { }
		public void Stop() { }
		public void Release() { }

		public int Read(short[] audioData, int offsetInShorts, int sizeInShorts)
		{
			for (var i = 0; i < sizeInShorts; i++) audioData[offsetInShorts + i] = Host.microphone.TryDequeue(out var s) ? s : (short)0;
			return sizeInShorts;
		}
	}
}

namespace Java.Lang
{
	// The only type in Java.Lang: more would make System names ambiguous in the app's files.
	public class Object : IDisposable
	{
		public void Dispose() { }
	}
}

namespace Java.IO
{
	public class File : Java.Lang.Object
	{
		readonly string path;

		public File(string path) { this.path = path; }

		public string AbsolutePath => Path.GetFullPath(path);
		public bool IsDirectory => Directory.Exists(path);
		public bool Exists() => System.IO.File.Exists(path) || Directory.Exists(path);

		/// <summary>False when the folder already exists or cannot be made.</summary>
		public bool Mkdirs()
		{
			if (Exists()) return false;
			try {
				Directory.CreateDirectory(path);
				return true;
			} catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) {
				return false;
			}
		}

		/// <summary>The entries' names; null when this is not a readable folder.</summary>
		public string[] List()
		{
			try {
				return Directory.Exists(path) ? Directory.GetFileSystemEntries(path).Select(System.IO.Path.GetFileName).ToArray() : null;
			} catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) {
				return null;
			}
		}
	}
}

namespace OpenTK
{
	public class FrameEventArgs : EventArgs { }
}

namespace OpenTK.Graphics.ES11
{
	public enum All
	{
		Triangles = 4, SrcAlpha = 770, OneMinusSrcAlpha = 771, Blend = 3042, Texture2D = 3553, UnsignedByte = 5121, Float = 5126,
		Modelview = 5888, Projection = 5889, Linear = 9729, TextureMagFilter = 10240, TextureMinFilter = 10241,
		VertexArray = 32884, ColorArray = 32886, TextureCoordArray = 32888
	}
	public enum ClearBufferMask { ColorBufferBit = 16384 }

	public static class GL
	{
		public static void ClearColor(float red, float green, float blue, float alpha) { }
		public static void Clear(int mask) { }
		public static void MatrixMode(All mode) { }
		public static void LoadIdentity() { }
		public static void Ortho(float left, float right, float bottom, float top, float zNear, float zFar) { }
		public static void Enable(All cap) { }
		public static void Disable(All cap) { }
		public static void BlendFunc(All sfactor, All dfactor) { }
		public static void EnableClientState(All array) { }
		public static void DisableClientState(All array) { }
		public static void VertexPointer<T>(int size, All type, int stride, T[] pointer) where T : struct { }
		public static void ColorPointer<T>(int size, All type, int stride, T[] pointer) where T : struct { }
		public static void TexCoordPointer<T>(int size, All type, int stride, T[] pointer) where T : struct { }
		public static void DrawArrays(All mode, int first, int count) { }
		public static void GenTextures(int n, int[] textures) { }
		public static void DeleteTextures(int n, int[] textures) { }
		public static void BindTexture(All target, int texture) { }
		public static void TexParameter(All target, All pname, int param) { }
	}
}

namespace OpenTK.Platform.Android
{
	/// <summary>Loaded and sized at its first Host frame; renders one frame per Host frame between Run and Stop.</summary>
	public class AndroidGameView : global::Android.Views.View
	{
		bool loaded, running;

		public AndroidGameView(global::Android.Content.Context context, global::Android.Util.IAttributeSet attrs) : base(context, attrs) { }

		public System.Drawing.Size Size { get; private set; }
		public int Frames { get; private set; }

		protected virtual void OnLoad(EventArgs e) { }
		protected virtual void OnResize(EventArgs e) { }
		protected virtual void OnRenderFrame(FrameEventArgs e) { }
		public void MakeCurrent() { }
		public void SwapBuffers() { }
		public void Run() => running = true;
		public void Stop() => running = false;

		internal override void HostFrame()
		{
			var s = LaidOut();
			if (!loaded || s != Size) {
				Size = s;
				Width = s.Width;
				Height = s.Height;
				if (!loaded) OnLoad(EventArgs.Empty);
				loaded = true;
				OnResize(EventArgs.Empty);
			}
			if (!running) return;
			OnRenderFrame(new FrameEventArgs());
			Frames++;
		}
	}
}

namespace Refractored.Xam.Settings.Abstractions
{
	public interface ISettings
	{
		T GetValueOrDefault<T>(string key, T defaultValue = default);
		bool AddOrUpdateValue<T>(string key, T value);
	}
}

namespace Refractored.Xam.Settings
{
	using Refractored.Xam.Settings.Abstractions;

	/// <summary>Replaces the settings plug-in: values kept as text in a JSON file in the app's data folder.</summary>
	public static class CrossSettings
	{
		static FileSettings current;

		public static ISettings Current => current ?? (current = new FileSettings(Path.Combine(Host.StorageRoot, "Android", "data", Host.PackageName, "shared_prefs", "settings.json")));

		internal static void Reset() => current = null;

		class FileSettings : ISettings
		{
			readonly string file;
			readonly Dictionary<string, string> values;

			public FileSettings(string file)
			{
				this.file = file;
				values = System.IO.File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(System.IO.File.ReadAllText(file)) : new Dictionary<string, string>();
			}

			public T GetValueOrDefault<T>(string key, T defaultValue = default)
			{
				lock (values) return values.TryGetValue(key, out var s) ? (T)Convert.ChangeType(s, typeof(T), CultureInfo.InvariantCulture) : defaultValue;
			}

			public bool AddOrUpdateValue<T>(string key, T value)
			{
				lock (values) {
					values[key] = Convert.ToString(value, CultureInfo.InvariantCulture);
					Directory.CreateDirectory(Path.GetDirectoryName(file));
					System.IO.File.WriteAllText(file, JsonSerializer.Serialize(values));
				}
				return true;
			}
		}
	}
}

// Namespaces the app only names in `using` lines.
namespace Android.Runtime { internal class Placeholder { } }
namespace Android.Preferences { internal class Placeholder { } }
namespace Android.Webkit { internal class Placeholder { } }
namespace Android.Hardware.Display { internal class Placeholder { } }
namespace Java.Util { internal class Placeholder { } }
namespace Java.Interop { internal class Placeholder { } }
