/*
 * An OpenGL view that draws a circuit through a CircuitEditor and pans and zooms by moving a
 * rectangle, _viewableArea, in circuit coordinates. Each frame sets an orthographic projection to
 * that rectangle so that it fills the view, and touches are mapped back through the same rectangle
 * before they reach the editor. Scroll, SetZoom, OnResize and InitViewableArea change the
 * rectangle and then call KeepCircuitVisible to hold it near the canvas. Initialize must supply
 * the shape store before OnLoad uses it, and SetCircuit empties the rectangle so the next frame
 * fits it to the circuit.
 */
using System;
using Android.Util;
using OpenTK.Platform.Android;
using OpenTK.Graphics.ES11;
using Android.Media;
using System.Linq;
using System.Drawing;
using System.Diagnostics;
using Android.Views;
using OpenTK;
using CrossGraphics.OpenGL;
using CrossGraphics;
using Android.Runtime;
using CrossGraphics.Android;

namespace Circuit.Droid
{
	public class CircuitOpenGLView : AndroidGameView, IZoomableCircuitView, IOpenGLRenderProvider, IScrollableCircuitView, ICircuitView
	{
		private CirSim _circuit;

		/// <summary>
		/// OnResize sets this flag, and the next OnRenderFrame clears it after MakeCurrent, so
		/// texture memory is released while the GL context is current.
		/// </summary>
		bool _releaseTextures = false;

		private OpenGLGraphics _gl;
		private OpenGLShapeStore _store;
		RectangleF _viewableArea;

		Theme defaultTheme = new WhiteTheme();

		const float MaxZoom = 8;

		AndroidCanvasTouchManager _touchMan;

		public CircuitOpenGLView (Android.Content.Context context, IAttributeSet attrs)
			: base (context, attrs)
		{
			// The move threshold is 0.04 × dpi pixels; for example, 150 dpi gives 6 pixels.
			_touchMan = new AndroidCanvasTouchManager(GetInitialMoveResolution());
			_touchMan.LocationFromViewLocationFunc = CircuitLocationFromView;
			_touchMan.LongClick += HandleLongClick;

			var ce = new CircuitEditor(this);
			ce.FillBackground = false;
			Editor = ce;
			Editor.SetMoveMode();
			Editor.WiringModeEnded += HandleWiringModeEnded;
			Editor.SelectionChanged += HandleSelectionChanged;
		}

		public CircuitEditor Editor { get; private set; }

		private float GetInitialMoveResolution()
		{
			// 150 dpi is used when the context is not an Activity.
			float dpi = 150;
			var activity = Context as Android.App.Activity;
			if (activity != null)
			{
				dpi = activity.GetDpi();
			}

			float moveResolution = 0.04f;
			return moveResolution * dpi;
		}

		public void Initialize(OpenGLShapeStore store)
		{
			_circuit = null;
			_store = store;
			_gl = new OpenGLGraphics(store, this);
		}

		public void SetCircuit(CirSim circuit)
		{
			_circuit = circuit;
			_viewableArea = RectangleF.Empty;
		}

		protected override void OnLoad (EventArgs e)
		{
			base.OnLoad (e);
			MakeCurrent();
			_store.ReleaseTextureMemory();
			Run();
		}

		void HandleWiringModeEnded (object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Gives circuit units per view pixel; for example, a 2000-unit-wide area on a 1000-pixel
		/// view gives 2. It returns 1 until both the view and the area have a width.
		/// </summary>
		private float ViewToCircuitScale
		{
			get
			{
				var size = this.Size;
				if (size.Width > 0 && _viewableArea.Width > 0)
				{
					return _viewableArea.Width / size.Width;
				}
				return 1;
			}
		}

		/// <summary>
		/// Maps a view point by its fraction of the view size; for example, x = 250 on a 1000-wide
		/// view is 0.25, so with area X = 100 and Width = 800 it becomes 300. The point passes
		/// through unchanged while the area is empty.
		/// </summary>
		private PointF CircuitLocationFromView(PointF viewLoc)
		{
			var p = viewLoc;
			var size = this.Size;
			if (_viewableArea.Width > 0 && _viewableArea.Height > 0)
			{
				// Use the point with regard to the view
				var percentX = viewLoc.X / size.Width;
				var percentY = viewLoc.Y / size.Height;
				// now take the percent and offset it on the viewablearea
				p = new PointF(_viewableArea.X + (percentX * _viewableArea.Width), _viewableArea.Y + (percentY * _viewableArea.Height));
			}
			return p;
		}

		/// <summary>
		/// Lets the area extend past each canvas edge by a third of the shorter view side,
		/// converted to circuit units. For example, a 900×1200 view at scale 2 gives a 600-unit
		/// margin, so X stays between -600 and canvasWidth + 600 − Width. The far-edge checks run
		/// first, so the near-edge limit wins when the area is wider than the canvas plus both
		/// margins.
		/// </summary>
		private void KeepCircuitVisible()
		{
			var circuit = _circuit;
			if (circuit == null)
				return;

			var circuitSize = circuit.CanvasSizeInPixels;
			var viewableSize = this.Size;
			var scale = ViewToCircuitScale;
			var extraClip = Math.Min(viewableSize.Width, viewableSize.Height) / 3 * scale;
			if (_viewableArea.Right > (circuitSize.Width + extraClip))
			{
				_viewableArea.X = circuitSize.Width + extraClip - _viewableArea.Width;
			}
			if (_viewableArea.X < -extraClip)
			{
				_viewableArea.X = -extraClip;
			}
			if (_viewableArea.Bottom > (circuitSize.Height + extraClip))
			{
				_viewableArea.Y = circuitSize.Height + extraClip - _viewableArea.Height;
			}
			if (_viewableArea.Y < -extraClip)
			{
				_viewableArea.Y = -extraClip;
			}
		}

		#region IScrollableCircuitView implementation

		public void Scroll(PointF superViewDelta)
		{
			var scale = ViewToCircuitScale;
			// The delta is converted from pixels to circuit units and negated, so the content
			// follows the finger.
			_viewableArea.Offset(-superViewDelta.X * scale, -superViewDelta.Y * scale);
			KeepCircuitVisible();
		}

		#endregion

		#region IZoomableCircuitView implementation

		public double CurrentZoom
		{
			get
			{
				// Zoom is the canvas width divided by the area width, and it is 1 when there is no
				// circuit.
				return _circuit != null ? (_circuit.CanvasSizeInPixels.Width / _viewableArea.Width) : 1;
			}
		}

		public void SetZoom(float zoom, PointF superViewLocation)
		{
			// Before the first frame sizes the area it is empty, and its ratio would be NaN.
			if (_circuit == null || _viewableArea.IsEmpty)
				return;

			// Keeps the centre and the aspect ratio; for example, zoom 2 on a 4000-wide canvas
			// gives a 2000-wide area.
			var center = _viewableArea.GetCenter();
			var oldViewRatio = _viewableArea.Width / _viewableArea.Height;
			var w = _circuit.CanvasSizeInPixels.Width / zoom;
			var h = w / oldViewRatio;
			_viewableArea = new RectangleF(center.X - w / 2, center.Y - h / 2, w, h);
			KeepCircuitVisible();
		}

		#endregion

		public override bool OnTouchEvent (MotionEvent e)
		{
			_touchMan.OnTouchEvent(e, Editor);
			// Every touch is reported as handled.
			return true;
		}

		void HandleLongClick (object sender, EventArgs e)
		{
			PerformHapticFeedback(FeedbackConstants.LongPress);
			ShowContextMenu();
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);

			_releaseTextures = true;

			var size = this.Size;
			// Make sure the new size keeps the viewableArea the same ratio
			if (_viewableArea.Height > 0 && size.Height > 0)
			{
				var rat = _viewableArea.Width / _viewableArea.Height;
				var ratView = (float) size.Width / (float) size.Height;
				// Only the height changes, so the width, and with it the zoom, stays the same; the
				// 0.01 tolerance skips changes that come from float rounding.
				if (Math.Abs(rat - ratView) > 0.01)
				{
					_viewableArea.Height = _viewableArea.Width / ratView;
				}
				KeepCircuitVisible();
			}
		}

		protected override void OnRenderFrame(FrameEventArgs e)
		{
			base.OnRenderFrame(e);
			MakeCurrent();

			if (_releaseTextures)
			{
				_store.ReleaseTextureMemory();
				_releaseTextures = false;
			}

			var theme = _circuit != null ? _circuit.Theme : defaultTheme;

			// Colour channels of 0–255 are scaled to GL's 0–1 range; the clear runs even without a
			// circuit.
			GL.ClearColor(theme.BackgroundColor.Red / 255.0f, theme.BackgroundColor.Green / 255.0f, theme.BackgroundColor.Blue / 255.0f, 1.0f);
			GL.Clear((int)ClearBufferMask.ColorBufferBit);

			if (_circuit == null)
				return;
			
			var sz = this.Size;

			// An area smaller than one unit, such as the empty one left by SetCircuit, is fitted
			// to the circuit.
			if (_viewableArea.Width < 1 || _viewableArea.Height < 1)
			{
				InitViewableArea(sz);
			}

			GL.MatrixMode(All.Projection);
			GL.LoadIdentity();
			// Bottom and top are passed in this order so y grows downward, as it does in view
			// coordinates.
			GL.Ortho(_viewableArea.X, _viewableArea.Right, _viewableArea.Bottom, _viewableArea.Y, -1.0f, 1.0f);

			// Switch to the model view matrix and reset
			GL.MatrixMode(All.Modelview);
			GL.LoadIdentity();

			// Passes pixels per circuit unit to the graphics layer.
			_gl.BeginDrawing((float)sz.Width / _viewableArea.Width);
			try
			{
				// Drawing errors are logged so that EndDrawing and SwapBuffers still run.
				Editor.Draw(_gl);
			}
			catch (Exception ex)
			{
				Log.Error(ex);
			}

			_gl.EndDrawing();

			SwapBuffers();
		}

		private void InitViewableArea(System.Drawing.Size sz)
		{
			// For example, bounds of 400×200 in an 800×800 view give sx 0.5 and sy 0.25, so scale
			// is 0.5; the area is 400×400, with y moved up by 100 to centre the bounds. Without
			// bounds, a view-sized area at scale 1 is centred on the canvas.
			var curBounds = _circuit.CircuitBoundingBox;
			if (curBounds.Width > 0 && curBounds.Height > 0)
			{
				// We use the larger axis of scaling and then center the bounds
				// in the enlarged area to preserve aspect ratio
				var sx = (float)curBounds.Width / (float)sz.Width;
				var sy = (float)curBounds.Height / (float)sz.Height;
				var scale = Math.Max(sx, sy);
				var newWidth = sz.Width * scale;
				var newHeight = sz.Height * scale;
				var x = curBounds.X - (newWidth - curBounds.Width) / 2;
				var y = curBounds.Y - (newHeight - curBounds.Height) / 2;
				_viewableArea = new RectangleF(x, y, newWidth, newHeight);
			}
			else
			{
				var canvasSize = _circuit.CanvasSizeInPixels;
				_viewableArea = new RectangleF((canvasSize.Width - sz.Width) / 2, (canvasSize.Height - sz.Height) / 2, sz.Width, sz.Height);
			}
			KeepCircuitVisible();
		}
	
		public IFontMetrics GetFontMetrics(Font font)
		{
			return AndroidGraphics.GetFontMetrics(font);
		}
	
		public IImage ImageFromFile(string path)
		{
			return null;
		}
		
		public CirSim Circuit{
			get
			{
				return _circuit;
			}
		}
		
		public void RedrawCircuit()
		{
		}
		
		public void RedrawInter()
		{
		}
		
		public bool OpenSubcircuit(string path)
		{
			return false;
		}

		public event EventHandler SelectionChanged;

		public void HandleSelectionChanged (object sender, EventArgs e)
		{
			// The handler is copied to a local first, so an unsubscribe between the null check and
			// the call cannot leave it null.
			var cb = SelectionChanged;
			if (cb != null)
				cb(this, EventArgs.Empty);
		}

		public event EventHandler NeedsToShowElementEditor;

		/// <summary>
		/// The element the last ShowElementEditor asked to edit.
		/// </summary>
		public CircuitElm ElementToEdit { get; private set; }

		public void ShowElementEditor(CircuitElm circuitElm)
		{
			// The element is stored before the event is raised, so handlers can read it from
			// ElementToEdit.
			ElementToEdit = circuitElm;
			var cb = NeedsToShowElementEditor;
			if (cb != null)
				cb(this, EventArgs.Empty);
		}

		public void ShowSelectionEditMenu(CanvasTouch selAreaTouch, bool touchingElement)
		{
		}

		public void HideSelectionEditMenu()
		{
		}

	}
}
