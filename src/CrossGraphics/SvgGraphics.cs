/*
 * Turns drawing calls into SVG elements written straight to a text writer, between BeginDrawing
 * and EndDrawing. Lines drawn between BeginLines and EndLines are held in a run and merged into
 * one line or polyline when they join end to start. Every other call flushes that run first, so
 * elements appear in call order with the colour current at the time. A stack of entity groups,
 * clip groups and save markers tracks the open <g> elements. RestoreState, BeginEntity and
 * EndDrawing close them from the innermost out.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;

namespace CrossGraphics
{
	/// <summary>
	/// Writes what is drawn as an SVG 1.1 document. The writer is flushed by EndDrawing but never
	/// closed, so the caller can go on writing after the picture.
	/// </summary>
	public class SvgGraphics : IGraphics
	{
		readonly TextWriter _w;
		readonly RectangleF _bounds;

		Color _color = Colors.Black;
		Font _font = Font.SystemFontOfSize(16);
		/// <summary>
		/// Clip ids keep counting for the object's whole life because BeginDrawing does not reset
		/// them, so ids stay distinct when several drawings share one writer.
		/// </summary>
		int _nextClipId = 1;

		// Open groups, innermost last: 'e' entity group, 'c' clip group; 's' marks a SaveState
		// and writes nothing.
		readonly List<char> _groups = new List<char>();

		bool _inLines;
		bool _roundedLines;
		/// <summary>
		/// Points of the current joined run, written by FlushRun. It is either empty or holds at
		/// least two points, since a run starts with both ends of its first line.
		/// </summary>
		readonly List<PointF> _run = new List<PointF>();
		/// <summary>
		/// The stroke width shared by every segment of the run; a line of another width starts a
		/// new run.
		/// </summary>
		float _runWidth;

		public SvgGraphics(TextWriter writer, RectangleF bounds)
		{
			_w = writer;
			_bounds = bounds;
		}

		/// <summary>
		/// Writes the XML declaration and the SVG DOCTYPE first. False when the picture is
		/// embedded in another document.
		/// </summary>
		public bool IncludeXmlAndDoctype { get; set; }

		public void BeginDrawing()
		{
			// Reset so that an object reused for another drawing starts with no open groups or
			// pending lines.
			_groups.Clear();
			_run.Clear();
			_inLines = false;
			if (IncludeXmlAndDoctype) {
				_w.WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
				_w.WriteLine("<!DOCTYPE svg PUBLIC \"-//W3C//DTD SVG 1.1//EN\" \"http://www.w3.org/Graphics/SVG/1.1/DTD/svg11.dtd\">");
			}
			// An empty circuit has empty bounds; a viewBox needs a positive size.
			var w = Math.Max(1f, Finite(_bounds.Width));
			var h = Math.Max(1f, Finite(_bounds.Height));
			// Example: bounds at (10, 20) with zero size give width and height 1 and the viewBox
			// "10 20 1 1".
			_w.WriteLine("<svg xmlns=\"http://www.w3.org/2000/svg\" version=\"1.1\" width=\"{0}\" height=\"{1}\" viewBox=\"{2} {3} {0} {1}\">",
				N(w), N(h), N(_bounds.X), N(_bounds.Y));
		}

		public void EndDrawing()
		{
			FlushRun();
			// Groups close innermost first so the nested </g> tags balance; save markers write
			// nothing.
			for (var i = _groups.Count - 1; i >= 0; i--) {
				CloseGroup(i);
			}
			_w.WriteLine("</svg>");
			_w.Flush();
		}

		public void BeginEntity(object entity)
		{
			FlushRun();
			// The previous entity's group ends where the next entity begins, within the same state.
			for (var i = _groups.Count - 1; i >= 0 && _groups[i] != 's'; i--) {
				if (_groups[i] == 'e') {
					while (_groups.Count > i) {
						CloseGroup(_groups.Count - 1);
					}
					break;
				}
			}
			_groups.Add('e');
			_w.WriteLine("<g>");
		}

		public void BeginLines(bool rounded)
		{
			FlushRun();
			_inLines = true;
			_roundedLines = rounded;
		}

		public void EndLines()
		{
			FlushRun();
			_inLines = false;
		}

		public void Clear(Color c)
		{
			FlushRun();
			// A null colour still flushes pending lines but draws nothing. Otherwise the "clear"
			// is a filled rectangle over the whole bounds, painted on top of earlier content.
			if (c == null) {
				return;
			}
			var w = Math.Max(1f, Finite(_bounds.Width));
			var h = Math.Max(1f, Finite(_bounds.Height));
			_w.WriteLine("<rect x=\"{0}\" y=\"{1}\" width=\"{2}\" height=\"{3}\"{4}/>",
				N(_bounds.X), N(_bounds.Y), N(w), N(h), Paint("fill", c));
		}

		public void SetColor(Color c)
		{
			// A run is written with the colour current at flush time, so it must be flushed before
			// the colour changes. Setting the same colour again lets the run keep growing.
			if (c != null && !c.Equals(_color)) {
				FlushRun();
				_color = c;
			}
		}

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

		public void DrawLine(float x1, float y1, float x2, float y2, float lineWidth)
		{
			if (_inLines) {
				// Lines that join end to start become one polyline.
				var last = _run.Count > 0 ? _run[_run.Count - 1] : PointF.Empty;
				// Example: (0,0)-(10,0) and then (10,0)-(10,5) at the same width leave the run
				// [(0,0), (10,0), (10,5)]. A line that starts elsewhere or has another width
				// flushes the run and begins a new one.
				if (_run.Count == 0 || last.X != x1 || last.Y != y1 || _runWidth != lineWidth) {
					FlushRun();
					_run.Add(new PointF(x1, y1));
					_runWidth = lineWidth;
				}
				_run.Add(new PointF(x2, y2));
				return;
			}
			FlushRun();
			// Lines outside BeginLines/EndLines always get round caps; a run's caps follow the
			// rounded flag instead.
			_w.WriteLine("<line x1=\"{0}\" y1=\"{1}\" x2=\"{2}\" y2=\"{3}\"{4} stroke-linecap=\"round\"/>",
				N(x1), N(y1), N(x2), N(y2), Stroke(lineWidth));
		}

		public void DrawOval(float x, float y, float width, float height, float lineWidth)
		{
			Ellipse(x, y, width, height, " fill=\"none\"" + Stroke(lineWidth));
		}

		public void FillOval(float x, float y, float width, float height)
		{
			Ellipse(x, y, width, height, Paint("fill", _color));
		}

		void Ellipse(float x, float y, float width, float height, string paint)
		{
			FlushRun();
			// Absolute radii accept negative widths or heights, and the centre x + width / 2 is
			// right for either sign.
			_w.WriteLine("<ellipse cx=\"{0}\" cy=\"{1}\" rx=\"{2}\" ry=\"{3}\"{4}/>",
				N(x + width / 2), N(y + height / 2), N(Math.Abs(width / 2)), N(Math.Abs(height / 2)), paint);
		}

		public void FillArc(float cx, float cy, float radius, float startAngle, float endAngle)
		{
			FlushRun();
			// Counter-clockwise with y up, which on screen is sweep-flag 0.
			double span = endAngle - startAngle;
			// A span that is not finite, or covers a full turn or more, draws the whole disc.
			if (!IsFinite(span) || Math.Abs(span) >= 2 * Math.PI) {
				FillOval(cx - radius, cy - radius, radius * 2, radius * 2);
				return;
			}
			// A negative span is taken the long way round; for example, 0 to -π/2 becomes 3π/2.
			if (span < 0) {
				span += 2 * Math.PI;
			}
			var x0 = cx + radius * Math.Cos(startAngle);
			// Sines are subtracted because the angles run counter-clockwise with y up, while the
			// page's y grows downward.
			var y0 = cy - radius * Math.Sin(startAngle);
			var x1 = cx + radius * Math.Cos(startAngle + span);
			var y1 = cy - radius * Math.Sin(startAngle + span);
			// Example: start 0 and end π/2 run from (cx + r, cy) to (cx, cy - r) with large-arc 0.
			// A span above π sets large-arc 1 so that the longer arc is drawn.
			_w.WriteLine("<path d=\"M {0},{1} L {2},{3} A {4},{4} 0 {5},0 {6},{7} Z\"{8}/>",
				N(cx), N(cy), N(x0), N(y0), N(radius), span > Math.PI ? 1 : 0, N(x1), N(y1), Paint("fill", _color));
		}

		public void DrawPolygon(Polygon poly, float lineWidth)
		{
			PolygonElement(poly, " fill=\"none\"" + Stroke(lineWidth) + " stroke-linejoin=\"round\"");
		}

		public void FillPolygon(Polygon poly)
		{
			PolygonElement(poly, Paint("fill", _color));
		}

		void PolygonElement(Polygon poly, string paint)
		{
			FlushRun();
			if (poly == null || poly.Count == 0) {
				return;
			}
			_w.WriteLine("<polygon points=\"{0}\"{1}/>", Points(poly.Points), paint);
		}

		public void FillRect(float x, float y, float width, float height)
		{
			Rect(x, y, width, height, 0, Paint("fill", _color));
		}

		public void DrawRoundedRect(float x, float y, float width, float height, float radius, float lineWidth)
		{
			Rect(x, y, width, height, radius, " fill=\"none\"" + Stroke(lineWidth));
		}

		public void FillRoundedRect(float x, float y, float width, float height, float radius)
		{
			Rect(x, y, width, height, radius, Paint("fill", _color));
		}

		void Rect(float x, float y, float width, float height, float radius, string paint)
		{
			FlushRun();
			// SVG takes no negative sizes.
			if (width < 0) {
				// SVG rectangles take no negative size. Example: x 10 with width -4 becomes x 6
				// with width 4.
				x += width;
				width = -width;
			}
			if (height < 0) {
				y += height;
				height = -height;
			}
			// A radius of 0 or less writes no rx/ry, which gives square corners.
			var r = radius > 0 ? string.Format(" rx=\"{0}\" ry=\"{0}\"", N(radius)) : "";
			_w.WriteLine("<rect x=\"{0}\" y=\"{1}\" width=\"{2}\" height=\"{3}\"{4}{5}/>",
				N(x), N(y), N(width), N(height), r, paint);
		}

		public void DrawString(string s, float x, float y)
		{
			Text(s, x, y, "", "");
		}

		public void DrawString(string s, float x, float y, float width, float height, LineBreakMode lineBreak, TextAlignment align = TextAlignment.Left)
		{
			var clip = "";
			if (lineBreak != LineBreakMode.None) {
				FlushRun();
				// The clipPath element is written out right away, ahead of the text element that
				// refers to it.
				clip = string.Format(" clip-path=\"url(#{0})\"", ClipPath(x, y, width, height));
			}
			var anchor = "";
			if (align == TextAlignment.Center) {
				// With a middle or end anchor, the viewer aligns the text around the shifted x, so
				// no width is measured. Example: x 10 with width 100 centres on 60.
				x += width / 2;
				anchor = " text-anchor=\"middle\"";
			}
			else if (align == TextAlignment.Right) {
				x += width;
				anchor = " text-anchor=\"end\"";
			}
			Text(s, x, y, anchor, clip);
		}

		void Text(string s, float x, float y, string anchor, string clip)
		{
			// Pending lines are flushed even for empty text, which keeps the drawing order.
			FlushRun();
			if (string.IsNullOrEmpty(s)) {
				return;
			}
			// y is the top of the text; SVG places the baseline.
			var baseline = y + GetFontMetrics().Ascent;
			_w.WriteLine("<text x=\"{0}\" y=\"{1}\" font-family=\"{2}\" font-size=\"{3}\"{4}{5}{6}{7}>{8}</text>",
				N(x), N(baseline), _font.IsFixedPitch ? "monospace" : "sans-serif", N(_font.Size),
				_font.IsBold ? " font-weight=\"bold\"" : "", anchor, Paint("fill", _color), clip, Escape(s));
		}

		public void SaveState()
		{
			FlushRun();
			// Only a marker is pushed; the groups opened after it are what RestoreState will
			// close.
			_groups.Add('s');
		}

		public void RestoreState()
		{
			FlushRun();
			// Everything above the last marker is closed, and the marker itself is removed. A
			// RestoreState without a matching SaveState is ignored.
			var save = _groups.LastIndexOf('s');
			if (save < 0) {
				return;
			}
			while (_groups.Count > save) {
				CloseGroup(_groups.Count - 1);
			}
		}

		public void SetClippingRect(float x, float y, float width, float height)
		{
			FlushRun();
			// A new clip replaces one set since the last SaveState; clips of outer states still apply.
			if (_groups.Count > 0 && _groups[_groups.Count - 1] == 'c') {
				CloseGroup(_groups.Count - 1);
			}
			var id = ClipPath(x, y, width, height);
			_groups.Add('c');
			_w.WriteLine("<g clip-path=\"url(#{0})\">", id);
		}

		string ClipPath(float x, float y, float width, float height)
		{
			var id = "clip" + _nextClipId++;
			_w.WriteLine("<clipPath id=\"{0}\"><rect x=\"{1}\" y=\"{2}\" width=\"{3}\" height=\"{4}\"/></clipPath>",
				id, N(x), N(y), N(Math.Max(0, width)), N(Math.Max(0, height)));
			return id;
		}

		void CloseGroup(int index)
		{
			if (_groups[index] != 's') {
				_w.WriteLine("</g>");
			}
			_groups.RemoveAt(index);
		}

		void FlushRun()
		{
			// A two-point run is a single segment and becomes a line; longer runs become one
			// polyline.
			if (_run.Count == 2) {
				_w.WriteLine("<line x1=\"{0}\" y1=\"{1}\" x2=\"{2}\" y2=\"{3}\"{4}{5}/>",
					N(_run[0].X), N(_run[0].Y), N(_run[1].X), N(_run[1].Y), Stroke(_runWidth), RunCaps());
			}
			else if (_run.Count > 2) {
				_w.WriteLine("<polyline points=\"{0}\" fill=\"none\"{1}{2}/>", Points(_run), Stroke(_runWidth), RunCaps());
			}
			_run.Clear();
		}

		string RunCaps()
		{
			// Non-rounded runs keep the default butt caps and get bevel joins.
			return _roundedLines ? " stroke-linecap=\"round\" stroke-linejoin=\"round\"" : " stroke-linejoin=\"bevel\"";
		}

		string Stroke(float lineWidth)
		{
			return Paint("stroke", _color) + " stroke-width=\"" + N(lineWidth) + "\"";
		}

		static string Paint(string attr, Color c)
		{
			var s = string.Format(" {0}=\"rgb({1},{2},{3})\"", attr, c.Red, c.Green, c.Blue);
			if (c.Alpha < 255) {
				// Example: alpha 128 writes an opacity of 0.502; full alpha writes no opacity
				// attribute at all.
				s += string.Format(" {0}-opacity=\"{1}\"", attr, N(c.Alpha / 255f));
			}
			return s;
		}

		static string Points(List<PointF> points)
		{
			var sb = new StringBuilder();
			foreach (var p in points) {
				if (sb.Length > 0) {
					sb.Append(' ');
				}
				sb.Append(N(p.X)).Append(',').Append(N(p.Y));
			}
			return sb.ToString();
		}

		static bool IsFinite(double v)
		{
			return !double.IsNaN(v) && !double.IsInfinity(v);
		}

		static float Finite(float v)
		{
			return IsFinite(v) ? v : 0;
		}

		/// <summary>
		/// A number in invariant culture; NaN and infinities become 0 so the document stays valid.
		/// </summary>
		static string N(double v)
		{
			if (!IsFinite(v)) {
				v = 0;
			}
			// Uses at most three decimals, so 1.23456 is written as 1.235 and 2.0 as 2.
			return v.ToString("0.###", CultureInfo.InvariantCulture);
		}

		static string Escape(string s)
		{
			var sb = new StringBuilder(s.Length);
			foreach (var ch in s) {
				switch (ch) {
				case '&': sb.Append("&amp;"); break;
				case '<': sb.Append("&lt;"); break;
				case '>': sb.Append("&gt;"); break;
				case '"': sb.Append("&quot;"); break;
				case '\'': sb.Append("&apos;"); break;
				default:
					// Other control characters are not allowed in XML.
					if (ch >= ' ' || ch == '\t' || ch == '\n' || ch == '\r') {
						sb.Append(ch);
					}
					break;
				}
			}
			return sb.ToString();
		}
	}
}
