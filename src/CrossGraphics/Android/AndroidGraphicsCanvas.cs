using System;
using System.Drawing;
using AActivity = Android.App.Activity;
using ACanvas = Android.Graphics.Canvas;
using AColor = Android.Graphics.Color;
using AContext = Android.Content.Context;
using IAttributeSet = Android.Util.IAttributeSet;
using MotionEvent = Android.Views.MotionEvent;
using View = Android.Views.View;

namespace CrossGraphics.Android
{
	/// <summary>
	/// A view showing a CanvasContent in content units, Zoom pixels each. It draws whenever Android
	/// asks; the content's own redraw requests (SetNeedsDisplay, raised from any thread) are honoured
	/// only between Start and Stop. Touches go to the content.
	/// </summary>
	public class AndroidGraphicsCanvas : View, ICanvas
	{
		CanvasContent _content;
		readonly AndroidCanvasTouchManager _touches;
		float _zoom;
		bool _running;

		public AndroidGraphicsCanvas(AContext context, IAttributeSet attrs)
			: base(context, attrs)
		{
			var metrics = Resources.DisplayMetrics;
			// Content units are density-independent pixels.
			_zoom = metrics.Density > 0 ? metrics.Density : 1;
			_touches = new AndroidCanvasTouchManager(0.04f * (float)metrics.DensityDpi);
			_touches.LocationFromViewLocationFunc = p => new PointF(p.X / _zoom, p.Y / _zoom);
			SetWillNotDraw(false);
		}

		public CanvasContent Content {
			get { return _content; }
			set {
				if (_content == value) {
					return;
				}
				if (_content != null) {
					_content.NeedsDisplay -= HandleNeedsDisplay;
				}
				_content = value;
				if (_content != null) {
					_content.NeedsDisplay += HandleNeedsDisplay;
				}
				UpdateFrame();
				Invalidate();
			}
		}

		/// <summary>
		/// View pixels per content unit.
		/// </summary>
		public float Zoom {
			get { return _zoom; }
			set {
				if (value > 0 && value != _zoom) {
					_zoom = value;
					UpdateFrame();
					Invalidate();
				}
			}
		}

		public void Start()
		{
			_running = true;
			Invalidate();
		}

		public void Stop()
		{
			_running = false;
		}

		void UpdateFrame()
		{
			if (_content != null && Width > 0 && Height > 0) {
				_content.Frame = new RectangleF(0, 0, Width / _zoom, Height / _zoom);
			}
		}

		void HandleNeedsDisplay(object sender, EventArgs e)
		{
			if (!_running) {
				return;
			}
			var activity = Context as AActivity;
			if (activity != null) {
				activity.RunOnUiThread(Invalidate);
			} else {
				Invalidate();
			}
		}

		protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
		{
			base.OnSizeChanged(w, h, oldw, oldh);
			UpdateFrame();
		}

		protected override void OnDraw(ACanvas canvas)
		{
			base.OnDraw(canvas);
			var content = _content;
			if (content == null) {
				return;
			}
			canvas.Save();
			canvas.Scale(_zoom, _zoom);
			try {
				content.Draw(new AndroidGraphics(canvas));
			} finally {
				canvas.Restore();
			}
		}

		public override bool OnTouchEvent(MotionEvent e)
		{
			var content = _content;
			if (content == null) {
				return base.OnTouchEvent(e);
			}
			_touches.OnTouchEvent(e, content);
			// A touch redraws at once, started or not, so a dial follows the finger.
			Invalidate();
			return true;
		}
	}

	public static class AndroidEx
	{
		public static AColor ToAndroidColor(this Color c)
		{
			return new AColor(c.Red, c.Green, c.Blue, c.Alpha);
		}

		public static float GetDpi(this AActivity activity)
		{
			return (float)activity.Resources.DisplayMetrics.DensityDpi;
		}
	}
}
