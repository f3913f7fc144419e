/*
 * Shows the info rows of one CircuitElm as a grid of text cells and turns a tap on a cell into a
 * ToggleScopeValue event. Setting Element, or calling Update, copies the element's Infos into
 * _rows and recomputes DesiredHeight, which raises a property change only when the height actually
 * moves. Draw and RowAt both place cells through CellFrame, so the drawn cells and the tap targets
 * line up. Row 0 is never a cell; the title line is drawn from Title instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CrossGraphics;
using RectangleF = System.Drawing.RectangleF;

namespace Circuit
{
	/// <summary>
	/// Live readings of one element: its info rows, laid out in columns. Tapping a reading that
	/// can go on a scope raises ToggleScopeValue with the element and the row.
	/// </summary>
	public class Multimeter : CanvasContent
	{
		const float RowHeight = 24;
		const float Margin = 8;
		static readonly Font ValueFont = Font.SystemFontOfSize (16);
		static readonly Font TitleFont = Font.BoldSystemFontOfSize (16);

		readonly int _columns;
		CircuitElm _element;
		List<string> _rows = new List<string> ();
		float _desiredHeight;

		public Multimeter (int columns)
		{
			// At least one column, so the divisions in Update and CellFrame never divide by zero.
			_columns = Math.Max (1, columns);
			BackColor = Colors.Black;
			RoundedBackground = true;
			DrawElementTitle = true;
		}

		public event Action<CircuitElm, int> ToggleScopeValue;

		public Color BackColor { get; set; }
		public bool RoundedBackground { get; set; }
		public bool DrawElementTitle { get; set; }

		public CircuitElm Element {
			get { return _element; }
			set {
				_element = value;
				Update ();
			}
		}

		public float DesiredHeight {
			get { return _desiredHeight; }
			private set {
				if (_desiredHeight != value) {
					_desiredHeight = value;
					OnPropertyChanged ("DesiredHeight");
				}
			}
		}

		/// <summary>
		/// Reads the element's info rows again; the first row is its title.
		/// </summary>
		public void Update ()
		{
			var e = _element;
			_rows = e == null ? new List<string> () : e.Infos.ToList ();
			int values = Math.Max (0, _rows.Count - 1);
			// This is the ceiling of values over columns, plus a title line. For example, 5 values
			// in 2 columns give (5+1)/2 = 3 lines, plus 1 makes 4, for a height of 4*24 + 2*8 =
			// 112.
			int lines = (values + _columns - 1) / _columns + (DrawElementTitle ? 1 : 0);
			DesiredHeight = e == null ? 0 : lines * RowHeight + 2 * Margin;
			SetNeedsDisplay ();
		}

		RectangleF CellFrame (int row)
		{
			var f = Frame;
			int i = row - 1;
			// Value rows fill cells left to right, then top to bottom. With 2 columns, row 4 has i
			// = 3, so it lands in column 1 of the second value line under the title.
			float w = (f.Width - 2 * Margin) / _columns;
			float top = f.Y + Margin + (DrawElementTitle ? RowHeight : 0) + (i / _columns) * RowHeight;
			return new RectangleF (f.X + Margin + (i % _columns) * w, top, w, RowHeight);
		}

		public override void Draw (IGraphics g)
		{
			var f = Frame;
			g.SetColor (BackColor);
			if (RoundedBackground) {
				g.FillRoundedRect (f.X, f.Y, f.Width, f.Height, 6);
			} else {
				g.FillRect (f.X, f.Y, f.Width, f.Height);
			}
			// The fields are read once, so the rest of the method works on one element and one
			// list.
			var rows = _rows;
			var e = _element;
			if (e == null || rows.Count == 0) {
				return;
			}
			if (DrawElementTitle) {
				g.SetFont (TitleFont);
				g.SetColor (Colors.White);
				g.DrawString (e.Title, f.X + Margin, f.Y + Margin);
			}
			g.SetFont (ValueFont);
			for (int r = 1; r < rows.Count; r++) {
				var c = CellFrame (r);
				g.SetColor (e.CanScope (r) ? Colors.White : Colors.LightGray);
				g.DrawString (rows[r], c.X, c.Y, c.Width, c.Height, LineBreakMode.Clip);
			}
		}

		/// <summary>
		/// The row under a point, or -1.
		/// </summary>
		public int RowAt (System.Drawing.PointF p)
		{
			for (int r = 1; r < _rows.Count; r++) {
				if (CellFrame (r).Contains (p)) {
					return r;
				}
			}
			// Row 0 has no cell, so a tap on the title area or outside every cell gives -1.
			return -1;
		}

		public override void TouchesEnded (CanvasTouch[] touches)
		{
			var e = _element;
			if (e == null || touches == null || touches.Length == 0) {
				return;
			}
			int row = RowAt (touches[0].CanvasLocation);
			var h = ToggleScopeValue;
			// Only the first touch counts. It must hit a value row that the element can scope, and
			// the event must have a subscriber.
			if (row > 0 && e.CanScope (row) && h != null) {
				h (e, row);
			}
		}
	}
}
