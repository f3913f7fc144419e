/*
 * Shows a small live copy of a Scope inside a canvas. It listens to the scope's property and
 * redraw events, recomputes visibility from whether any track is shown, and asks for its own
 * redraw. Draw borrows the scope, moving its frame and turning off its background for one draw,
 * and restores both afterwards. A touch ending anywhere on it raises Tapped.
 */
using System;
using System.ComponentModel;
using System.Linq;
using CrossGraphics;

namespace Circuit
{
	/// <summary>
	/// A small preview of a scope over the circuit editor. It is visible while the scope has a
	/// shown track; a tap raises Tapped.
	/// </summary>
	public class MiniScope : CanvasContent
	{
		Scope _scope;
		bool _isVisible;

		public event EventHandler Tapped;

		public Theme Theme { get; set; }

		public Scope Scope {
			get { return _scope; }
			set {
				// Reassigning the same scope keeps the existing subscriptions rather than adding
				// duplicates.
				if (_scope == value) {
					return;
				}
				// Unsubscribing stops the previous scope from redrawing or hiding this view.
				if (_scope != null) {
					_scope.PropertyChanged -= HandleScopeChanged;
					_scope.NeedsDisplay -= HandleScopeNeedsDisplay;
				}
				_scope = value;
				if (_scope != null) {
					_scope.PropertyChanged += HandleScopeChanged;
					_scope.NeedsDisplay += HandleScopeNeedsDisplay;
				}
				UpdateVisibility ();
				SetNeedsDisplay ();
			}
		}

		public bool IsVisible {
			get { return _isVisible; }
			private set {
				if (_isVisible != value) {
					_isVisible = value;
					// Raised only on an actual change.
					OnPropertyChanged ("IsVisible");
				}
			}
		}

		void HandleScopeChanged (object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Frame") {
				// Draw moves the scope's frame itself.
				return;
			}
			UpdateVisibility ();
			SetNeedsDisplay ();
		}

		void HandleScopeNeedsDisplay (object sender, EventArgs e)
		{
			UpdateVisibility ();
			SetNeedsDisplay ();
		}

		void UpdateVisibility ()
		{
			IsVisible = _scope != null && _scope.Tracks.Any (t => !t.Hidden);
		}

		public override void Draw (IGraphics g)
		{
			var f = Frame;
			// Without a theme it draws on a black theme, and without a panel colour it uses the
			// background colour.
			var theme = Theme ?? new BlackTheme ();
			g.SetColor (theme.PanelBackgroundColor ?? theme.BackgroundColor);
			g.FillRect (f.X, f.Y, f.Width, f.Height);
			var s = _scope;
			if (s == null) {
				return;
			}
			var saved = s.Frame;
			var drawBackground = s.DrawBackground;
			try {
				s.DrawBackground = false;
				// Insets the scope 4 pixels on each side; for frames under 8 pixels the size
				// clamps to zero rather than going negative.
				s.Frame = new System.Drawing.RectangleF (f.X + 4, f.Y + 4, Math.Max (0, f.Width - 8), Math.Max (0, f.Height - 8));
				s.Draw (g);
			} finally {
				s.Frame = saved;
				s.DrawBackground = drawBackground;
			}
		}

		public override void TouchesEnded (CanvasTouch[] touches)
		{
			// Copying the handler to a local means a handler removed between the check and the
			// call is not invoked on null.
			var h = Tapped;
			if (h != null) {
				h (this, EventArgs.Empty);
			}
		}
	}
}
