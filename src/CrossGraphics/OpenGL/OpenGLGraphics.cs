using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using OpenTK.Graphics.ES11;

namespace CrossGraphics.OpenGL
{
	/// <summary>
	/// Draws with OpenGL ES 1.1 in content units (the caller sets the projection). Every shape becomes
	/// coloured triangles, queued into vertex buffers and draw calls and issued at EndDrawing; text
	/// is a textured quad from the shape store. Clipping drops shapes wholly outside the clip.
	/// </summary>
	public class OpenGLGraphics : IGraphics
	{
		const int MaxBufferVertices = 65535;
		const int MaxCallVertices = 255;

		class VertexBuffer
		{
			public float[] Positions = new float[2 * 1024];
			public float[] TexCoords = new float[2 * 1024];
			public OpenGLColor[] Colors = new OpenGLColor[1024];
			public int Count;
		}

		class State
		{
			public RectangleF? Clip;
			public OpenGLColor Color;
			public Font Font;
		}

		readonly OpenGLShapeStore _store;
		readonly IOpenGLRenderProvider _provider;
		readonly List<VertexBuffer> _buffers = new List<VertexBuffer>();
		readonly List<OpenGLDrawArrayCall> _calls = new List<OpenGLDrawArrayCall>();
		readonly Stack<State> _saved = new Stack<State>();
		State _state = new State();
		Color _clearColor;
		float _pixelsPerUnit = 1;
		bool _roundedLines;

		public OpenGLGraphics(OpenGLShapeStore store, IOpenGLRenderProvider provider)
		{
			_store = store;
			_provider = provider;
			_state.Color = ToGL(Colors.Black);
			_state.Font = Font.SystemFontOfSize(16);
		}

		public void BeginDrawing(float pixelsPerUnit)
		{
			_pixelsPerUnit = pixelsPerUnit > 0 ? pixelsPerUnit : 1;
			_calls.Clear();
			foreach (var b in _buffers) {
				b.Count = 0;
			}
			_saved.Clear();
			_state = new State { Color = ToGL(Colors.Black), Font = _state.Font };
			_clearColor = null;
			_roundedLines = false;
		}

		public void EndDrawing()
		{
			if (_clearColor != null) {
				GL.ClearColor(_clearColor.Red / 255f, _clearColor.Green / 255f, _clearColor.Blue / 255f, _clearColor.Alpha / 255f);
				GL.Clear((int)ClearBufferMask.ColorBufferBit);
			}
			GL.Enable(All.Blend);
			GL.BlendFunc(All.SrcAlpha, All.OneMinusSrcAlpha);
			GL.EnableClientState(All.VertexArray);
			GL.EnableClientState(All.ColorArray);
			var bound = -1;
			var texturing = false;
			foreach (var call in _calls) {
				if (call.BufferIndex != bound) {
					bound = call.BufferIndex;
					var b = _buffers[bound];
					GL.VertexPointer(2, All.Float, 0, b.Positions);
					GL.ColorPointer(4, All.UnsignedByte, 0, b.Colors);
					GL.TexCoordPointer(2, All.Float, 0, b.TexCoords);
				}
				var textured = call.Texture != null && _store.Bind(call.Texture);
				if (textured != texturing) {
					texturing = textured;
					if (texturing) {
						GL.Enable(All.Texture2D);
						GL.EnableClientState(All.TextureCoordArray);
					} else {
						GL.Disable(All.Texture2D);
						GL.DisableClientState(All.TextureCoordArray);
					}
				}
				if (call.Texture != null && !textured) {
					continue;
				}
				GL.DrawArrays(call.Operation, call.Offset, call.NumVertices);
			}
			if (texturing) {
				GL.Disable(All.Texture2D);
				GL.DisableClientState(All.TextureCoordArray);
			}
			GL.DisableClientState(All.ColorArray);
			GL.DisableClientState(All.VertexArray);
			GL.Disable(All.Blend);
			_store.EndFrame();
		}

		static OpenGLColor ToGL(Color c)
		{
			return new OpenGLColor { R = (byte)c.Red, G = (byte)c.Green, B = (byte)c.Blue, A = (byte)c.Alpha };
		}

		#region Vertices and calls

		/// <summary>
		/// Makes room for n more vertices (a whole number of triangles) in the last call, or starts
		/// a new call, in a new buffer when the last one is full.
		/// </summary>
		VertexBuffer Reserve(int n, OpenGLTexture texture)
		{
			var last = _calls.Count - 1;
			if (last >= 0) {
				var c = _calls[last];
				var b = _buffers[c.BufferIndex];
				if (c.Texture == texture && c.NumVertices + n <= MaxCallVertices && c.Offset + c.NumVertices == b.Count && b.Count + n <= MaxBufferVertices) {
					c.NumVertices = (byte)(c.NumVertices + n);
					_calls[last] = c;
					return Grow(b, n);
				}
			}
			var index = _buffers.FindIndex(x => x.Count + n <= MaxBufferVertices);
			if (index < 0) {
				if (_buffers.Count == 255) {
					throw new InvalidOperationException("Too many vertices in one frame");
				}
				_buffers.Add(new VertexBuffer());
				index = _buffers.Count - 1;
			}
			var buf = _buffers[index];
			_calls.Add(new OpenGLDrawArrayCall { Operation = All.Triangles, BufferIndex = (byte)index, Offset = (ushort)buf.Count, NumVertices = (byte)n, Texture = texture });
			return Grow(buf, n);
		}

		static VertexBuffer Grow(VertexBuffer b, int n)
		{
			if (b.Count + n > b.Colors.Length) {
				var size = Math.Min(MaxBufferVertices, Math.Max(b.Colors.Length * 2, b.Count + n));
				Array.Resize(ref b.Positions, 2 * size);
				Array.Resize(ref b.TexCoords, 2 * size);
				Array.Resize(ref b.Colors, size);
			}
			return b;
		}

		static void Vertex(VertexBuffer b, float x, float y, float u, float v, OpenGLColor c)
		{
			var i = b.Count++;
			b.Positions[2 * i] = x;
			b.Positions[2 * i + 1] = y;
			b.TexCoords[2 * i] = u;
			b.TexCoords[2 * i + 1] = v;
			b.Colors[i] = c;
		}

		bool Visible(float minX, float minY, float maxX, float maxY)
		{
			var clip = _state.Clip;
			return clip == null || (maxX >= clip.Value.Left && minX <= clip.Value.Right && maxY >= clip.Value.Top && minY <= clip.Value.Bottom);
		}

		void Triangle(PointF a, PointF b, PointF c)
		{
			if (!Visible(Math.Min(a.X, Math.Min(b.X, c.X)), Math.Min(a.Y, Math.Min(b.Y, c.Y)), Math.Max(a.X, Math.Max(b.X, c.X)), Math.Max(a.Y, Math.Max(b.Y, c.Y)))) {
				return;
			}
			var buf = Reserve(3, null);
			var col = _state.Color;
			Vertex(buf, a.X, a.Y, 0, 0, col);
			Vertex(buf, b.X, b.Y, 0, 0, col);
			Vertex(buf, c.X, c.Y, 0, 0, col);
		}

		void Quad(PointF a, PointF b, PointF c, PointF d)
		{
			Triangle(a, b, c);
			Triangle(a, c, d);
		}

		/// <summary>
		/// Segments for a curve of the given radius: about one per two pixels, 6 to 64 per turn.
		/// </summary>
		int Segments(float radius, float sweep)
		{
			var perTurn = Math.Max(6, Math.Min(64, (int)(radius * _pixelsPerUnit / 2)));
			return Math.Max(1, (int)Math.Ceiling(perTurn * Math.Abs(sweep) / (2 * Math.PI)));
		}

		/// <summary>
		/// Points on an ellipse from angle a0 to a1, counter-clockwise with y up.
		/// </summary>
		List<PointF> Arc(float cx, float cy, float rx, float ry, double a0, double a1)
		{
			var n = Segments(Math.Max(rx, ry), (float)(a1 - a0));
			var pts = new List<PointF>(n + 1);
			for (var i = 0; i <= n; i++) {
				var a = a0 + (a1 - a0) * i / n;
				pts.Add(new PointF(cx + rx * (float)Math.Cos(a), cy - ry * (float)Math.Sin(a)));
			}
			return pts;
		}

		void Fan(PointF center, List<PointF> rim)
		{
			for (var i = 0; i + 1 < rim.Count; i++) {
				Triangle(center, rim[i], rim[i + 1]);
			}
		}

		float Width(float lineWidth)
		{
			// Never thinner than one pixel.
			return Math.Max(lineWidth, 1 / _pixelsPerUnit);
		}

		void Segment(PointF a, PointF b, float w)
		{
			var dx = b.X - a.X;
			var dy = b.Y - a.Y;
			var len = (float)Math.Sqrt(dx * dx + dy * dy);
			if (len > 0) {
				var nx = -dy / len * w / 2;
				var ny = dx / len * w / 2;
				Quad(new PointF(a.X + nx, a.Y + ny), new PointF(b.X + nx, b.Y + ny), new PointF(b.X - nx, b.Y - ny), new PointF(a.X - nx, a.Y - ny));
			}
		}

		void Dot(PointF p, float r)
		{
			Fan(p, Arc(p.X, p.Y, r, r, 0, 2 * Math.PI));
		}

		/// <summary>
		/// A stroked path; joints are rounded once they are wider than two pixels.
		/// </summary>
		void Stroke(List<PointF> pts, bool closed, float lineWidth)
		{
			var w = Width(lineWidth);
			var n = pts.Count;
			for (var i = 0; i + 1 < n; i++) {
				Segment(pts[i], pts[i + 1], w);
			}
			if (closed && n > 2) {
				Segment(pts[n - 1], pts[0], w);
			}
			if (w * _pixelsPerUnit > 2) {
				for (var i = closed ? 0 : 1; i < (closed ? n : n - 1); i++) {
					Dot(pts[i], w / 2);
				}
			}
		}

		#endregion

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
			// Clearing erases what came before.
			_calls.Clear();
			foreach (var b in _buffers) {
				b.Count = 0;
			}
			_clearColor = c;
		}

		public void SetColor(Color c)
		{
			_state.Color = ToGL(c);
		}

		public void SetFont(Font f)
		{
			if (f != null) {
				_state.Font = f;
			}
		}

		public IFontMetrics GetFontMetrics()
		{
			return _provider.GetFontMetrics(_state.Font);
		}

		public void DrawLine(float x1, float y1, float x2, float y2, float lineWidth)
		{
			var w = Width(lineWidth);
			var a = new PointF(x1, y1);
			var b = new PointF(x2, y2);
			Segment(a, b, w);
			if (_roundedLines && w * _pixelsPerUnit > 2) {
				Dot(a, w / 2);
				Dot(b, w / 2);
			}
		}

		public void DrawOval(float x, float y, float width, float height, float lineWidth)
		{
			var pts = Arc(x + width / 2, y + height / 2, width / 2, height / 2, 0, 2 * Math.PI);
			pts.RemoveAt(pts.Count - 1);
			Stroke(pts, true, lineWidth);
		}

		public void FillOval(float x, float y, float width, float height)
		{
			Fan(new PointF(x + width / 2, y + height / 2), Arc(x + width / 2, y + height / 2, width / 2, height / 2, 0, 2 * Math.PI));
		}

		public void FillArc(float cx, float cy, float radius, float startAngle, float endAngle)
		{
			Fan(new PointF(cx, cy), Arc(cx, cy, radius, radius, startAngle, endAngle));
		}

		public void DrawPolygon(Polygon poly, float lineWidth)
		{
			Stroke(poly.Points, true, lineWidth);
		}

		public void FillPolygon(Polygon poly)
		{
			// Ear clipping, so concave outlines (a gate's curved back) fill correctly.
			var pts = poly.Points.ToList();
			if (pts.Count < 3) {
				return;
			}
			double area = 0;
			for (var i = 0; i < pts.Count; i++) {
				var p = pts[i];
				var q = pts[(i + 1) % pts.Count];
				area += p.X * q.Y - q.X * p.Y;
			}
			if (area < 0) {
				pts.Reverse();
			}
			var guard = pts.Count * pts.Count;
			for (var i = 0; pts.Count > 3 && guard-- > 0; i++) {
				var n = pts.Count;
				PointF a = pts[(i + n - 1) % n], b = pts[i % n], c = pts[(i + 1) % n];
				if (Cross(a, b, c) > 0 && !pts.Any(p => p != a && p != b && p != c && Inside(p, a, b, c))) {
					Triangle(a, b, c);
					pts.RemoveAt(i % n);
					i = -1;
				}
			}
			if (pts.Count > 3) {
				// Self-crossing leftovers are filled as a fan.
				Fan(pts[0], pts.Skip(1).ToList());
			} else {
				Triangle(pts[0], pts[1], pts[2]);
			}
		}

		static float Cross(PointF a, PointF b, PointF c)
		{
			return (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);
		}

		static bool Inside(PointF p, PointF a, PointF b, PointF c)
		{
			return Cross(a, b, p) >= 0 && Cross(b, c, p) >= 0 && Cross(c, a, p) >= 0;
		}

		public void FillRect(float x, float y, float width, float height)
		{
			Quad(new PointF(x, y), new PointF(x + width, y), new PointF(x + width, y + height), new PointF(x, y + height));
		}

		List<PointF> RoundedRect(float x, float y, float width, float height, float radius)
		{
			var r = Math.Max(0, Math.Min(radius, Math.Min(width, height) / 2));
			var pts = new List<PointF>();
			const double q = Math.PI / 2;
			pts.AddRange(Arc(x + width - r, y + r, r, r, 0, q));
			pts.AddRange(Arc(x + r, y + r, r, r, q, 2 * q));
			pts.AddRange(Arc(x + r, y + height - r, r, r, 2 * q, 3 * q));
			pts.AddRange(Arc(x + width - r, y + height - r, r, r, 3 * q, 4 * q));
			return pts;
		}

		public void DrawRoundedRect(float x, float y, float width, float height, float radius, float lineWidth)
		{
			Stroke(RoundedRect(x, y, width, height, radius), true, lineWidth);
		}

		public void FillRoundedRect(float x, float y, float width, float height, float radius)
		{
			var pts = RoundedRect(x, y, width, height, radius);
			pts.Add(pts[0]);
			Fan(new PointF(x + width / 2, y + height / 2), pts);
		}

		public void DrawString(string s, float x, float y)
		{
			if (string.IsNullOrEmpty(s)) {
				return;
			}
			var t = _store.GetText(_state.Font, s, GetFontMetrics(), _pixelsPerUnit);
			float w = t.ContentWidth, h = t.ContentHeight;
			if (!Visible(x, y, x + w, y + h)) {
				return;
			}
			// The texture's used part: its pixel size over its power-of-two size.
			float u = t.PixelWidth / (float)t.Width, v = t.PixelHeight / (float)t.Height;
			var buf = Reserve(6, t);
			var col = _state.Color;
			Vertex(buf, x, y, 0, 0, col);
			Vertex(buf, x + w, y, u, 0, col);
			Vertex(buf, x + w, y + h, u, v, col);
			Vertex(buf, x, y, 0, 0, col);
			Vertex(buf, x + w, y + h, u, v, col);
			Vertex(buf, x, y + h, 0, v, col);
		}

		public void DrawString(string s, float x, float y, float width, float height, LineBreakMode lineBreak, TextAlignment align = TextAlignment.Left)
		{
			if (string.IsNullOrEmpty(s)) {
				return;
			}
			var fm = GetFontMetrics();
			SaveState();
			if (lineBreak != LineBreakMode.None) {
				SetClippingRect(x, y, width, height);
			}
			var ly = y;
			foreach (var line in TextLines.Split(s, fm, width, lineBreak == LineBreakMode.WordWrap)) {
				var w = fm.StringWidth(line);
				DrawString(line, align == TextAlignment.Center ? x + (width - w) / 2 : align == TextAlignment.Right ? x + width - w : x, ly);
				ly += fm.Height;
			}
			RestoreState();
		}

		public void SaveState()
		{
			_saved.Push(new State { Clip = _state.Clip, Color = _state.Color, Font = _state.Font });
		}

		public void RestoreState()
		{
			if (_saved.Count > 0) {
				_state = _saved.Pop();
			}
		}

		public void SetClippingRect(float x, float y, float width, float height)
		{
			var r = new RectangleF(x, y, width, height);
			_state.Clip = _state.Clip.HasValue ? RectangleF.Intersect(_state.Clip.Value, r) : r;
		}
	}

	/// <summary>
	/// A piece of text rendered into a GL texture: the texture is made when first drawn in the
	/// current GL context.
	/// </summary>
	public class OpenGLTexture
	{
		public Font Font;
		public string Text;
		/// <summary>
		/// Texture pixels per content unit.
		/// </summary>
		public float Scale;
		public float ContentWidth, ContentHeight;
		/// <summary>
		/// The pixels the text covers, and the texture's power-of-two size.
		/// </summary>
		public int PixelWidth, PixelHeight, Width, Height;
		public int Id;
		public bool Uploaded;
		public int LastUsedFrame;
	}

	/// <summary>
	/// The text textures of one GL view, kept from frame to frame while used. Save writes the list of
	/// texts (fonts and scales too) to the store's file and Open reads it back, so a reopened view
	/// has them ready; ReleaseTextureMemory drops the GL textures (on a new or resized context)
	/// and they are made again when next drawn. A platform store renders the text (Upload).
	/// </summary>
	public class OpenGLShapeStore
	{
		/// <summary>
		/// Frames a text may go undrawn before its texture is freed.
		/// </summary>
		const int KeepFrames = 120;

		readonly string _path;
		readonly Dictionary<string, OpenGLTexture> _texts = new Dictionary<string, OpenGLTexture>();
		readonly List<int> _freed = new List<int>();
		int _frame;

		public OpenGLShapeStore()
		{
		}

		protected OpenGLShapeStore(string path)
		{
			_path = path;
		}

		static string Key(Font font, string text, float scale)
		{
			return font.FontFamily + "\t" + (int)font.Options + "\t" + font.Size + "\t" + scale + "\t" + Uri.EscapeDataString(text);
		}

		/// <summary>
		/// The texture for the text, rendered at a power of two of the pixels per unit (1 to 8).
		/// </summary>
		public OpenGLTexture GetText(Font font, string text, IFontMetrics metrics, float pixelsPerUnit)
		{
			var scale = 1f;
			while (scale < pixelsPerUnit && scale < 8) {
				scale *= 2;
			}
			var key = Key(font, text, scale);
			OpenGLTexture t;
			lock (_texts) {
				if (!_texts.TryGetValue(key, out t)) {
					t = New(font, text, metrics, scale);
					_texts[key] = t;
				}
			}
			t.LastUsedFrame = _frame;
			return t;
		}

		static OpenGLTexture New(Font font, string text, IFontMetrics metrics, float scale)
		{
			var t = new OpenGLTexture { Font = font, Text = text, Scale = scale };
			t.ContentWidth = Math.Max(1, metrics.StringWidth(text, 0, text.Length));
			// The descent is added twice: text metrics may report half of it.
			t.ContentHeight = metrics.Ascent + 2 * Math.Max(1, metrics.Descent);
			t.PixelWidth = (int)Math.Ceiling(t.ContentWidth * scale);
			t.PixelHeight = (int)Math.Ceiling(t.ContentHeight * scale);
			t.Width = PowerOfTwo(t.PixelWidth);
			t.Height = PowerOfTwo(t.PixelHeight);
			return t;
		}

		static int PowerOfTwo(int n)
		{
			var p = 1;
			while (p < n) {
				p *= 2;
			}
			return p;
		}

		/// <summary>
		/// Binds the text's texture, making it first if needed; false when it cannot be made.
		/// </summary>
		internal bool Bind(OpenGLTexture t)
		{
			if (!t.Uploaded) {
				var ids = new int[1];
				GL.GenTextures(1, ids);
				t.Id = ids[0];
				GL.BindTexture(All.Texture2D, t.Id);
				GL.TexParameter(All.Texture2D, All.TextureMinFilter, (int)All.Linear);
				GL.TexParameter(All.Texture2D, All.TextureMagFilter, (int)All.Linear);
				t.Uploaded = Upload(t);
				if (!t.Uploaded) {
					GL.DeleteTextures(1, ids);
					return false;
				}
				return true;
			}
			GL.BindTexture(All.Texture2D, t.Id);
			return true;
		}

		/// <summary>
		/// Fills the bound texture (t.Width x t.Height) with the text in white on transparent, its
		/// top-left at the origin, t.Scale pixels per unit. The base store has no text renderer.
		/// </summary>
		protected virtual bool Upload(OpenGLTexture t)
		{
			return false;
		}

		/// <summary>
		/// After a frame: frees the textures of texts not drawn for a while.
		/// </summary>
		internal void EndFrame()
		{
			lock (_texts) {
				foreach (var p in _texts.Where(p => _frame - p.Value.LastUsedFrame > KeepFrames).ToList()) {
					Free(p.Value);
					_texts.Remove(p.Key);
				}
				if (_freed.Count > 0) {
					GL.DeleteTextures(_freed.Count, _freed.ToArray());
					_freed.Clear();
				}
			}
			_frame++;
		}

		void Free(OpenGLTexture t)
		{
			if (t.Uploaded) {
				_freed.Add(t.Id);
				t.Uploaded = false;
			}
		}

		public void ReleaseTextureMemory()
		{
			lock (_texts) {
				foreach (var t in _texts.Values) {
					Free(t);
				}
				if (_freed.Count > 0) {
					GL.DeleteTextures(_freed.Count, _freed.ToArray());
					_freed.Clear();
				}
			}
		}

		public void Open()
		{
			if (_path == null || !File.Exists(_path)) {
				return;
			}
			try {
				foreach (var line in File.ReadAllLines(_path)) {
					var f = line.Split('\t');
					if (f.Length != 5) {
						continue;
					}
					var font = new Font(f[0], (FontOptions)int.Parse(f[1]), int.Parse(f[2]));
					var scale = float.Parse(f[3], System.Globalization.CultureInfo.InvariantCulture);
					var text = Uri.UnescapeDataString(f[4]);
					lock (_texts) {
						_texts[Key(font, text, scale)] = New(font, text, MetricsFor(font), scale);
					}
				}
			} catch (Exception e) {
				global::Circuit.Log.Error(e);
			}
		}

		/// <summary>
		/// Metrics for texts read back by Open; estimated unless the platform measures.
		/// </summary>
		protected virtual IFontMetrics MetricsFor(Font font)
		{
			return EstimatedFontMetrics.For(font);
		}

		public void Save()
		{
			if (_path == null) {
				return;
			}
			try {
				List<string> lines;
				lock (_texts) {
					lines = _texts.Values.Select(t => Key(t.Font, t.Text, t.Scale)).ToList();
				}
				Directory.CreateDirectory(Path.GetDirectoryName(_path));
				File.WriteAllLines(_path, lines);
			} catch (Exception e) {
				global::Circuit.Log.Error(e);
			}
		}
	}
}
