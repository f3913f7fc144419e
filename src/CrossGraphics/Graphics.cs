using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

namespace CrossGraphics
{
	/// <summary>
	/// Everything that draws goes through this interface. Coordinates are in the content's own
	/// units; angles are in radians.
	/// </summary>
	public interface IGraphics
	{
		void BeginEntity(object entity);
		void BeginLines(bool rounded);
		void EndLines();
		void Clear(Color c);
		void SetColor(Color c);
		void SetFont(Font f);
		/// <summary>
		/// Metrics of the current font: never null, and the same object for the same font.
		/// </summary>
		IFontMetrics GetFontMetrics();
		void DrawLine(float x1, float y1, float x2, float y2, float lineWidth);
		void DrawOval(float x, float y, float width, float height, float lineWidth);
		void FillOval(float x, float y, float width, float height);
		/// <summary>
		/// A filled wedge, counter-clockwise with y up: a point at angle a is
		/// (cx + r cos a, cy - r sin a).
		/// </summary>
		void FillArc(float cx, float cy, float radius, float startAngle, float endAngle);
		void DrawPolygon(Polygon poly, float lineWidth);
		void FillPolygon(Polygon poly);
		void FillRect(float x, float y, float width, float height);
		void DrawRoundedRect(float x, float y, float width, float height, float radius, float lineWidth);
		void FillRoundedRect(float x, float y, float width, float height, float radius);
		/// <summary>
		/// (x, y) is the top-left of the text.
		/// </summary>
		void DrawString(string s, float x, float y);
		void DrawString(string s, float x, float y, float width, float height, LineBreakMode lineBreak, TextAlignment align = TextAlignment.Left);
		void SaveState();
		void RestoreState();
		void SetClippingRect(float x, float y, float width, float height);
	}

	/// <summary>
	/// An RGBA colour with components from 0 to 255. Colours are compared by value.
	/// </summary>
	public class Color
	{
		public int Red { get; private set; }
		public int Green { get; private set; }
		public int Blue { get; private set; }
		public int Alpha { get; private set; }

		public Color(int red, int green, int blue)
			: this(red, green, blue, 255)
		{
		}

		public Color(int red, int green, int blue, int alpha)
		{
			Red = Clamp(red);
			Green = Clamp(green);
			Blue = Clamp(blue);
			Alpha = Clamp(alpha);
		}

		static int Clamp(int v)
		{
			return v < 0 ? 0 : (v > 255 ? 255 : v);
		}

		public Color WithAlpha(int alpha)
		{
			return new Color(Red, Green, Blue, alpha);
		}

		public override bool Equals(object obj)
		{
			var o = obj as Color;
			return o != null && o.Red == Red && o.Green == Green && o.Blue == Blue && o.Alpha == Alpha;
		}

		public override int GetHashCode()
		{
			return (Red << 24) ^ (Green << 16) ^ (Blue << 8) ^ Alpha;
		}

		public override string ToString()
		{
			return string.Format("Color({0}, {1}, {2}, {3})", Red, Green, Blue, Alpha);
		}
	}

	public static class Colors
	{
		public static readonly Color Black = new Color(0, 0, 0);
		public static readonly Color White = new Color(255, 255, 255);
		public static readonly Color Red = new Color(255, 0, 0);
		public static readonly Color DarkGray = new Color(64, 64, 64);
		public static readonly Color LightGray = new Color(192, 192, 192);
	}

	/// <summary>
	/// A font by family, size and options. The back ends keep their own data for it in Tag.
	/// </summary>
	public class Font
	{
		public string FontFamily { get; private set; }
		public int Size { get; private set; }
		public FontOptions Options { get; private set; }
		public object Tag { get; set; }

		public Font(string fontFamily, FontOptions options, int size)
		{
			FontFamily = fontFamily;
			Options = options;
			Size = size;
		}

		public bool IsBold { get { return (Options & FontOptions.Bold) != 0; } }
		public bool IsFixedPitch { get { return FontFamily == "Monospace"; } }

		public static Font SystemFontOfSize(float size)
		{
			return new Font("SystemFont", FontOptions.None, (int)size);
		}

		public static Font BoldSystemFontOfSize(float size)
		{
			return new Font("SystemFont", FontOptions.Bold, (int)size);
		}

		public static Font UserFixedPitchFontOfSize(float size)
		{
			return new Font("Monospace", FontOptions.None, (int)size);
		}

		public static Font BoldUserFixedPitchFontOfSize(float size)
		{
			return new Font("Monospace", FontOptions.Bold, (int)size);
		}

		public override string ToString()
		{
			return string.Format("{0} {1} {2}", FontFamily, Size, Options);
		}
	}

	public interface IFontMetrics
	{
		int StringWidth(string s, int startIndex, int length);
		/// <summary>
		/// The line height.
		/// </summary>
		int Height { get; }
		int Ascent { get; }
		int Descent { get; }
	}

	public static class FontMetricsEx
	{
		public static int StringWidth(this IFontMetrics fm, string s)
		{
			if (fm == null || string.IsNullOrEmpty(s)) {
				return 0;
			}
			return fm.StringWidth(s, 0, s.Length);
		}
	}

	/// <summary>
	/// Metrics estimated from the font size alone, for back ends with no text engine.
	/// </summary>
	public class EstimatedFontMetrics : IFontMetrics
	{
		readonly float _charWidth;

		public EstimatedFontMetrics(Font font)
		{
			var size = Math.Max(1, font.Size);
			_charWidth = size * (font.IsFixedPitch ? 0.6f : 0.55f) * (font.IsBold ? 1.05f : 1f);
			Height = size;
			Ascent = (int)(size * 0.8f + 0.5f);
			Descent = size - Ascent;
		}

		public int StringWidth(string s, int startIndex, int length)
		{
			if (string.IsNullOrEmpty(s) || length <= 0) {
				return 0;
			}
			return (int)(_charWidth * length + 0.5f);
		}

		public int Height { get; private set; }
		public int Ascent { get; private set; }
		public int Descent { get; private set; }

		static readonly Dictionary<string, IFontMetrics> _cache = new Dictionary<string, IFontMetrics>();

		/// <summary>
		/// One metrics object per distinct font, shared by every caller.
		/// </summary>
		public static IFontMetrics For(Font font)
		{
			var key = font.ToString();
			lock (_cache) {
				IFontMetrics fm;
				if (!_cache.TryGetValue(key, out fm)) {
					fm = new EstimatedFontMetrics(font);
					_cache[key] = fm;
				}
				return fm;
			}
		}
	}

	public interface IImage
	{
	}

	public class Polygon
	{
		public List<PointF> Points { get; private set; }

		public Polygon()
		{
			Points = new List<PointF>();
		}

		public int Count { get { return Points.Count; } }

		public void AddPoint(PointF p)
		{
			Points.Add(p);
		}

		public void Clear()
		{
			Points.Clear();
		}
	}

	/// <summary>
	/// One object per finger, updated in place while the finger moves.
	/// </summary>
	public class CanvasTouch
	{
		/// <summary>
		/// Unique per finger and never IntPtr.Zero, which means no touch.
		/// </summary>
		public IntPtr Handle;
		/// <summary>
		/// Where the finger is in content coordinates.
		/// </summary>
		public PointF CanvasLocation;
		public PointF CanvasPreviousLocation;
		/// <summary>
		/// Where the finger is in view pixels.
		/// </summary>
		public PointF SuperCanvasLocation;
		public PointF SuperCanvasPreviousLocation;
		public int TapCount;
	}

	/// <summary>
	/// Something a canvas shows: it draws itself and takes the canvas's touches.
	/// </summary>
	public class CanvasContent : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raised by SetNeedsDisplay; the canvas showing this content redraws.
		/// </summary>
		public event EventHandler NeedsDisplay;

		RectangleF _frame;

		public RectangleF Frame {
			get { return _frame; }
			set {
				if (_frame != value) {
					_frame = value;
					OnPropertyChanged("Frame");
				}
			}
		}

		public void SetNeedsDisplay()
		{
			var h = NeedsDisplay;
			if (h != null) {
				h(this, EventArgs.Empty);
			}
		}

		protected void OnPropertyChanged(string name)
		{
			var h = PropertyChanged;
			if (h != null) {
				h(this, new PropertyChangedEventArgs(name));
			}
		}

		public virtual void Draw(IGraphics g)
		{
		}

		public virtual void TouchesBegan(CanvasTouch[] touches, CanvasKeys keys)
		{
		}

		public virtual bool TouchesMoved(CanvasTouch[] touches)
		{
			return false;
		}

		public virtual void TouchesEnded(CanvasTouch[] touches)
		{
		}

		public virtual void TouchesCancelled(CanvasTouch[] touches)
		{
		}
	}

	/// <summary>
	/// Draws nothing, but measures text as the other managed back ends do.
	/// </summary>
	public class NullGraphics : IGraphics
	{
		Font _font = Font.SystemFontOfSize(16);

		public void BeginEntity(object entity) { }
		public void BeginLines(bool rounded) { }
		public void EndLines() { }
		public void Clear(Color c) { }
		public void SetColor(Color c) { }

		public void SetFont(Font f)
		{
			if (f != null) {
				_font = f;
			}
		}

		public IFontMetrics GetFontMetrics()
		{
			return EstimatedFontMetrics.For(_font);
		}

		public void DrawLine(float x1, float y1, float x2, float y2, float lineWidth) { }
		public void DrawOval(float x, float y, float width, float height, float lineWidth) { }
		public void FillOval(float x, float y, float width, float height) { }
		public void FillArc(float cx, float cy, float radius, float startAngle, float endAngle) { }
		public void DrawPolygon(Polygon poly, float lineWidth) { }
		public void FillPolygon(Polygon poly) { }
		public void FillRect(float x, float y, float width, float height) { }
		public void DrawRoundedRect(float x, float y, float width, float height, float radius, float lineWidth) { }
		public void FillRoundedRect(float x, float y, float width, float height, float radius) { }
		public void DrawString(string s, float x, float y) { }
		public void DrawString(string s, float x, float y, float width, float height, LineBreakMode lineBreak, TextAlignment align = TextAlignment.Left) { }
		public void SaveState() { }
		public void RestoreState() { }
		public void SetClippingRect(float x, float y, float width, float height) { }
	}

	public static class PointEx
	{
		public static float DistanceTo(PointF a, PointF b)
		{
			var dx = a.X - b.X;
			var dy = a.Y - b.Y;
			return (float)Math.Sqrt(dx * dx + dy * dy);
		}
	}

	public static class RectangleFEx
	{
		public static RectangleF ToRectangleF(this Rectangle r)
		{
			return new RectangleF(r.X, r.Y, r.Width, r.Height);
		}

		public static PointF GetCenter(this RectangleF r)
		{
			return new PointF(r.X + r.Width / 2, r.Y + r.Height / 2);
		}
	}
}
