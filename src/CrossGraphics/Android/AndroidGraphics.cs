/*
 * Implements the drawing interface on an Android Canvas. It keeps three reusable paints, for
 * fills, strokes and text, which SetColor recolours together and each draw call passes to the
 * canvas. A typeface and metrics are built once per distinct font, then cached in a shared table
 * and on the font's Tag, so SetFont is cheap after first use. Boxed text is split by
 * TextLines.Split and drawn one line at a time, clipped to its box between a canvas save and
 * restore.
 */
using System;
using System.Collections.Generic;
using Android.Graphics;
using CrossGraphics.Android;

namespace CrossGraphics
{
	/// <summary>
	/// Draws on an Android canvas in the canvas's current matrix. Fills and strokes use the colour
	/// of the last SetColor, alpha included.
	/// </summary>
	public class AndroidGraphics : IGraphics
	{
		readonly Canvas _c;
		readonly Paint _fill = new Paint { AntiAlias = true };
		readonly Paint _stroke = new Paint { AntiAlias = true };
		readonly Paint _text = new Paint { AntiAlias = true };
		Font _font = Font.SystemFontOfSize(16);
		/// <summary>
		/// Filled by the constructor's SetFont and only ever replaced by a non-null font's info, so
		/// GetFontMetrics and DrawString use it without a check.
		/// </summary>
		AndroidFontInfo _fontInfo;
		/// <summary>
		/// True between BeginLines(true) and EndLines; Stroke reads it on every stroked call.
		/// </summary>
		bool _roundedLines;

		public AndroidGraphics(Canvas canvas)
		{
			_c = canvas;
			_fill.SetStyle(Paint.Style.Fill);
			_stroke.SetStyle(Paint.Style.Stroke);
			SetFont(_font);
		}

		/// <summary>
		/// Shared by every instance; access goes through the lock below.
		/// </summary>
		static readonly Dictionary<string, AndroidFontInfo> _fonts = new Dictionary<string, AndroidFontInfo>();

		static AndroidFontInfo GetFontInfo(Font f)
		{
			// A font resolved once carries its info in Tag, which skips the lock and the table
			// lookup.
			var info = f.Tag as AndroidFontInfo;
			if (info != null) {
				return info;
			}
			lock (_fonts) {
				// Fonts equal by family, size and options share one entry, so their metrics are one object.
				var key = f.ToString();
				if (!_fonts.TryGetValue(key, out info)) {
					var family = f.IsFixedPitch ? Typeface.Monospace : Typeface.Default;
					info = new AndroidFontInfo { Typeface = Typeface.Create(family, f.IsBold ? TypefaceStyle.Bold : TypefaceStyle.Normal) };
					// A separate paint sized to the font measures the metrics, so the drawing
					// paints are left untouched.
					var paint = new Paint { TextSize = f.Size };
					paint.SetTypeface(info.Typeface);
					info.FontMetrics = new AndroidFontMetrics(paint);
					_fonts[key] = info;
				}
			}
			// Only an empty Tag is filled, leaving any other object stored there in place; such a
			// font goes through the table on every call.
			if (f.Tag == null) {
				f.Tag = info;
			}
			return info;
		}

		public static IFontMetrics GetFontMetrics(Font font)
		{
			return GetFontInfo(font).FontMetrics;
		}

		public void BeginEntity(object entity)
		{
		}

		public void BeginLines(bool rounded)
		{
			_roundedLines = rounded;
		}

		public void EndLines()
		{
			_roundedLines = false;
		}

		public void Clear(Color c)
		{
			_c.DrawColor(c.ToAndroidColor());
		}

		public void SetColor(Color c)
		{
			var a = c.ToAndroidColor();
			_fill.Color = a;
			_stroke.Color = a;
			_text.Color = a;
		}

		public void SetFont(Font f)
		{
			if (f == null) {
				return;
			}
			_font = f;
			_fontInfo = GetFontInfo(f);
			_text.TextSize = f.Size;
			_text.SetTypeface(_fontInfo.Typeface);
		}

		public IFontMetrics GetFontMetrics()
		{
			return _fontInfo.FontMetrics;
		}

		Paint Stroke(float lineWidth)
		{
			// The one shared stroke paint is reconfigured on each call, so its width and cap style
			// always match the current call and the last BeginLines.
			_stroke.StrokeWidth = lineWidth;
			_stroke.StrokeCap = _roundedLines ? Paint.Cap.Round : Paint.Cap.Butt;
			_stroke.StrokeJoin = _roundedLines ? Paint.Join.Round : Paint.Join.Miter;
			return _stroke;
		}

		public void DrawLine(float x1, float y1, float x2, float y2, float lineWidth)
		{
			_c.DrawLine(x1, y1, x2, y2, Stroke(lineWidth));
		}

		public void DrawOval(float x, float y, float width, float height, float lineWidth)
		{
			_c.DrawOval(new RectF(x, y, x + width, y + height), Stroke(lineWidth));
		}

		public void FillOval(float x, float y, float width, float height)
		{
			_c.DrawOval(new RectF(x, y, x + width, y + height), _fill);
		}

		public void FillArc(float cx, float cy, float radius, float startAngle, float endAngle)
		{
			// Android sweeps clockwise on screen (y down) from its start; the counter-clockwise wedge
			// from startAngle to endAngle is the clockwise one from -endAngle.
			const float deg = (float)(180 / Math.PI);
			// Example: startAngle 0 and endAngle π/2 give start -90° and sweep 90°. That runs
			// clockwise on screen from straight up to the right, the upper-right quarter. The true
			// argument closes it through the centre as a wedge.
			_c.DrawArc(new RectF(cx - radius, cy - radius, cx + radius, cy + radius), -endAngle * deg, (endAngle - startAngle) * deg, true, _fill);
		}

		static Path ToPath(Polygon poly)
		{
			var p = new Path();
			for (var i = 0; i < poly.Count; i++) {
				var pt = poly.Points[i];
				if (i == 0) {
					p.MoveTo(pt.X, pt.Y);
				} else {
					p.LineTo(pt.X, pt.Y);
				}
			}
			// The path is closed back to the first point, so an outline includes the last-to-first
			// edge.
			p.Close();
			return p;
		}

		public void DrawPolygon(Polygon poly, float lineWidth)
		{
			if (poly.Count > 0) {
				_c.DrawPath(ToPath(poly), Stroke(lineWidth));
			}
		}

		public void FillPolygon(Polygon poly)
		{
			if (poly.Count > 0) {
				_c.DrawPath(ToPath(poly), _fill);
			}
		}

		public void FillRect(float x, float y, float width, float height)
		{
			_c.DrawRect(x, y, x + width, y + height, _fill);
		}

		public void DrawRoundedRect(float x, float y, float width, float height, float radius, float lineWidth)
		{
			_c.DrawRoundRect(new RectF(x, y, x + width, y + height), radius, radius, Stroke(lineWidth));
		}

		public void FillRoundedRect(float x, float y, float width, float height, float radius)
		{
			_c.DrawRoundRect(new RectF(x, y, x + width, y + height), radius, radius, _fill);
		}

		public void DrawString(string s, float x, float y)
		{
			if (!string.IsNullOrEmpty(s)) {
				// Android draws from the baseline, one ascent below the top.
				_c.DrawText(s, x, y + _fontInfo.FontMetrics.Ascent, _text);
			}
		}

		public void DrawString(string s, float x, float y, float width, float height, LineBreakMode lineBreak, TextAlignment align = TextAlignment.Left)
		{
			if (string.IsNullOrEmpty(s)) {
				return;
			}
			var fm = _fontInfo.FontMetrics;
			// Any mode other than None clips the lines to the box, but only WordWrap also breaks
			// long lines.
			var clip = lineBreak != LineBreakMode.None;
			if (clip) {
				_c.Save();
				_c.ClipRect(x, y, x + width, y + height);
			}
			var ly = y;
			foreach (var line in TextLines.Split(s, fm, width, lineBreak == LineBreakMode.WordWrap)) {
				var w = fm.StringWidth(line);
				var lx = align == TextAlignment.Center ? x + (width - w) / 2 : align == TextAlignment.Right ? x + width - w : x;
				DrawString(line, lx, ly);
				// Lines stack down from the box top by the font's line height. Lines below the box
				// are still drawn and only hidden by the clip.
				ly += fm.Height;
			}
			if (clip) {
				_c.Restore();
			}
		}

		public void SaveState()
		{
			_c.Save();
		}

		public void RestoreState()
		{
			_c.Restore();
		}

		public void SetClippingRect(float x, float y, float width, float height)
		{
			_c.ClipRect(x, y, x + width, y + height);
		}
	}

	internal static class TextLines
	{
		/// <summary>
		/// The text's lines; with wrapping, words move to a new line where a line would pass the width.
		/// </summary>
		public static IEnumerable<string> Split(string s, IFontMetrics fm, float width, bool wrap)
		{
			// Newlines always break lines, with or without wrapping; an empty paragraph yields an
			// empty line.
			foreach (var para in s.Split('\n')) {
				if (!wrap) {
					yield return para;
					continue;
				}
				var line = "";
				foreach (var word in para.Split(' ')) {
					var next = line.Length == 0 ? word : line + " " + word;
					// The first word on a line is never measured, so a word wider than the box
					// stays whole on its own over-wide line. Example: if "ab cd" fits but "ab cd
					// ef" does not, the paragraph "ab cd ef" yields "ab cd" and then "ef".
					if (line.Length > 0 && fm.StringWidth(next) > width) {
						yield return line;
						next = word;
					}
					line = next;
				}
				yield return line;
			}
		}
	}
}
