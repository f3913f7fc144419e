// Stand-in for the Android host (Mono.Android's Android.Graphics, and Android.Opengl's GLUtils): no rendering.
// A bitmap keeps its size and writes and reads a real PNG of blank (transparent) pixels; a canvas keeps the
// strings drawn on it, which the Host prints with the screen, and takes shapes, paths and clips without
// drawing them; paints give fixed text metrics from their text size.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Android.Graphics.Drawables
{
	public class Drawable { }
}

namespace Android.Graphics
{
	public class Bitmap : Java.Lang.Object
	{
		Bitmap(int width, int height) { Width = width; Height = height; }

		public int Width { get; }
		public int Height { get; }

		public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(width, height);

		public bool Compress(CompressFormat format, int quality, Stream stream)
		{
			Png.Write(stream, Width, Height);
			return true;
		}

		internal static Bitmap Read(Stream stream)
		{
			var (w, h) = Png.Read(stream);
			return new Bitmap(w, h);
		}

		public sealed class Config
		{
			public static readonly Config Argb8888 = new Config();
		}

		public sealed class CompressFormat
		{
			public static readonly CompressFormat Png = new CompressFormat();
		}
	}

	public static class BitmapFactory
	{
		/// <summary>Null when the file is missing or not a PNG this host writes (8-bit RGBA).</summary>
		public static Bitmap DecodeFile(string pathName)
		{
			try {
				using (var s = File.OpenRead(pathName)) return Bitmap.Read(s);
			} catch (Exception e) when (e is IOException || e is InvalidDataException || e is UnauthorizedAccessException) {
				return null;
			}
		}
	}

	/// <summary>PNG, 8-bit RGBA, all pixels zero; read back as written here.</summary>
	static class Png
	{
		static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
		static readonly uint[] crcTable = new uint[256];

		static Png()
		{
			for (uint n = 0; n < 256; n++) {
				var c = n;
				for (var k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
				crcTable[n] = c;
			}
		}

		static uint Crc(byte[] type, byte[] data)
		{
			var c = 0xFFFFFFFF;
			foreach (var b in type) c = crcTable[(c ^ b) & 0xFF] ^ (c >> 8);
			foreach (var b in data) c = crcTable[(c ^ b) & 0xFF] ^ (c >> 8);
			return c ^ 0xFFFFFFFF;
		}

		static void Int(Stream s, uint v) => s.Write(new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }, 0, 4);

		static uint Int(byte[] b, int at) => (uint)(b[at] << 24 | b[at + 1] << 16 | b[at + 2] << 8 | b[at + 3]);

		static void Chunk(Stream s, string type, byte[] data)
		{
			var t = Encoding.ASCII.GetBytes(type);
			Int(s, (uint)data.Length);
			s.Write(t, 0, 4);
			s.Write(data, 0, data.Length);
			Int(s, Crc(t, data));
		}

		public static void Write(Stream s, int width, int height)
		{
			s.Write(Signature, 0, 8);
			var header = new MemoryStream();
			Int(header, (uint)width);
			Int(header, (uint)height);
			header.Write(new byte[] { 8, 6, 0, 0, 0 }, 0, 5);
			Chunk(s, "IHDR", header.ToArray());
			var data = new MemoryStream();
			using (var z = new ZLibStream(data, CompressionLevel.Optimal, true)) {
				var line = new byte[1 + width * 4];
				for (var y = 0; y < height; y++) z.Write(line, 0, line.Length);
			}
			Chunk(s, "IDAT", data.ToArray());
			Chunk(s, "IEND", new byte[0]);
		}

		public static (int width, int height) Read(Stream s)
		{
			var all = new MemoryStream();
			s.CopyTo(all);
			var b = all.ToArray();
			for (var i = 0; i < 8; i++)
				if (b.Length < 8 || b[i] != Signature[i]) throw new InvalidDataException("not a PNG");
			int width = 0, height = 0, at = 8;
			var data = new MemoryStream();
			while (true) {
				if (at + 12 > b.Length) throw new InvalidDataException("PNG cut short");
				var len = (int)Int(b, at);
				var type = Encoding.ASCII.GetString(b, at + 4, 4);
				if (len < 0 || at + 12 + len > b.Length) throw new InvalidDataException("PNG cut short");
				var body = new byte[len];
				Array.Copy(b, at + 8, body, 0, len);
				at += 12 + len;
				if (type == "IHDR") {
					width = (int)Int(body, 0);
					height = (int)Int(body, 4);
				} else if (type == "IDAT") data.Write(body, 0, len);
				else if (type == "IEND") break;
			}
			data.Position = 0;
			var pixels = new MemoryStream();
			using (var z = new ZLibStream(data, CompressionMode.Decompress)) z.CopyTo(pixels);
			if (width <= 0 || height <= 0 || pixels.Length != (long)height * (1 + width * 4)) throw new InvalidDataException("PNG pixel data");
			return (width, height);
		}
	}

	public class Canvas : IDisposable
	{
		internal readonly List<string> Strings = new List<string>();

		public Canvas() { }
		/// <summary>
		/// The bitmap is ignored, so nothing drawn on this canvas reaches it; on Android a canvas
		/// draws into the bitmap it was made with.
		/// </summary>
		public Canvas(Bitmap bitmap) { }

		public void Translate(float dx, float dy) { }
		public void Scale(float sx, float sy) { }
		public int Save() => ++saves;
		public void Restore() { if (saves == 0) throw new InvalidOperationException("Restore without Save"); saves--; }
		/// <summary>
		/// Only reports whether the given rectangle is non-empty. It ignores earlier clips and the
		/// translation, and it stores no clip; Android intersects with the current clip and keeps
		/// the result.
		/// </summary>
		public bool ClipRect(float left, float top, float right, float bottom) => right > left && bottom > top;
		public void DrawText(string text, float x, float y, Paint paint) => Strings.Add(text);
		public void DrawColor(Color color) { }
		public void DrawRect(float left, float top, float right, float bottom, Paint paint) { }
		public void DrawRoundRect(RectF rect, float rx, float ry, Paint paint) { }
		public void DrawOval(RectF oval, Paint paint) { }
		public void DrawArc(RectF oval, float startAngle, float sweepAngle, bool useCenter, Paint paint) { }
		public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint) { }
		public void DrawPath(Path path, Paint paint) { }
		int saves;
		public void Dispose() { }
	}

	public struct Color
	{
		/// <summary>
		/// The components are dropped, so every Color in this stub is the same value; Android keeps
		/// the ARGB components.
		/// </summary>
		public Color(int r, int g, int b, int a) { }
		public static Color LightGray => new Color(0xCC, 0xCC, 0xCC, 0xFF);
		public static Color White => new Color(0xFF, 0xFF, 0xFF, 0xFF);
	}

	public enum TypefaceStyle { Normal = 0, Bold = 1 }

	public class Typeface
	{
		public static readonly Typeface Default = new Typeface(), Monospace = new Typeface();
		public static Typeface Create(Typeface family, TypefaceStyle style) => new Typeface();
	}

	/// <summary>Text metrics from the text size alone: every character 0.55 em wide.</summary>
	public class Paint
	{
		public float TextSize { get; set; } = 12;
		public Color Color { get; set; }
		public bool AntiAlias { get; set; }
		public float StrokeWidth { get; set; }
		public Cap StrokeCap { get; set; } = Cap.Butt;
		public Join StrokeJoin { get; set; } = Join.Miter;
		public void SetStyle(Style style) { }
		public Typeface SetTypeface(Typeface typeface) => typeface;

		public int GetTextWidths(char[] text, int index, int count, float[] widths)
		{
			for (var i = 0; i < count; i++) widths[i] = TextSize * 0.55f;
			return count;
		}

		public float Ascent() => -0.93f * TextSize;
		public float Descent() => 0.24f * TextSize;

		public sealed class Style
		{
			public static readonly Style Fill = new Style(), Stroke = new Style();
		}

		public sealed class Cap
		{
			public static readonly Cap Butt = new Cap(), Round = new Cap();
		}

		public sealed class Join
		{
			public static readonly Join Miter = new Join(), Round = new Join();
		}
	}

	public class RectF
	{
		/// <summary>
		/// The coordinates are dropped in this stub; Android's RectF keeps them as Left, Top, Right
		/// and Bottom.
		/// </summary>
		public RectF(float left, float top, float right, float bottom) { }
	}

	public class Path
	{
		public void MoveTo(float x, float y) { }
		public void LineTo(float x, float y) { }
		public void Close() { }
	}

	public class Rect
	{
		public int Left, Top, Right, Bottom;

		internal void Set(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
		public bool Contains(int x, int y) => Left < Right && Top < Bottom && x >= Left && x < Right && y >= Top && y < Bottom;
	}
}

namespace Android.Opengl
{
	public static class GLUtils
	{
		/// <summary>
		/// Uploads nothing in this stub; Android loads the bitmap into the bound GL texture.
		/// </summary>
		public static void TexImage2D(int target, int level, Android.Graphics.Bitmap bitmap, int border) { }
	}
}
