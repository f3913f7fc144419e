/*
 * A circuit element that shows a value inside a rounded box. The value is a voltage difference
 * across two posts, the current through two posts (the gauge then acts as a wire with a zero-volt
 * source), a single node voltage, or a user-typed expression evaluated at simulation time against
 * named elements. The constructor reads the measure, orientation, style and escaped expression
 * from tokens, and dump writes them back in the same order. UpdatePoints normalizes the dragged
 * rectangle and places the leads that draw, getPost and GetPostDirection read. Edit indices 0, 100
 * and 101 change the measure, orientation and expression.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;


using CrossGraphics;

namespace Circuit
{
	public class GaugeElm : CircuitElm
	{
		enum Measure
		{
			DiffVoltage, 
			Current, 
			Voltage,
			Expression
		}

		/// <summary>
		/// Bold system fonts keyed by point size, created lazily by GetBoldFont so that redraws
		/// reuse font objects.
		/// </summary>
		private Dictionary<int, CrossGraphics.Font> boldFonts;
		private Measure measure = Measure.DiffVoltage;
		private string _customExpressionText = "";
		/// <summary>
		/// _customExpression stays null until the first evaluation; _customExpressionParsed tells
		/// "not yet parsed" apart from a parse that produced null.
		/// </summary>
		private Expression _customExpression = null;
		private bool _customExpressionParsed = false;
		/// <summary>
		/// Inner lead endpoints. Each lead runs from lead1 or lead2 to these points, and
		/// GetPostDirection points from them toward the post.
		/// </summary>
		private CircuitPoint lead1o = new CircuitPoint(), lead2o = new CircuitPoint();
		private int style = 0;
		private bool horizontal = false;
		/// <summary>
		/// Rectangle normalized by UpdatePoints to non-negative width and height; LeadLen and draw
		/// size everything from it.
		/// </summary>
		Rectangle goodBox = new Rectangle ();

		/// <summary>
		/// Fields are read in the order dump writes them. Each NextInt(0) defaults to 0 and the
		/// expression defaults to empty, so missing tokens give a vertical DiffVoltage gauge.
		/// </summary>
		public GaugeElm(CirSim sim, int xa, int ya, int xb, int yb, int f,
			StringTokenizer st):base (sim, xa, ya, xb, yb, f) {
			measure = (Measure)st.NextInt (0);
			horizontal = st.NextInt (0) != 0;
			style = st.NextInt (0);
			_customExpressionText = Uri.UnescapeDataString (st.NextToken (""));
		}

		public override string DescriptionText{ get{ return "In-circuit gauge of voltage, current, or arbitrary expressions.";}}
		public override string WikipediaUrl{ get{ return "http://en.wikipedia.org/wiki/Gauge_(instrument)"; } }

		public override int GetTypeId() {
			return 299;
		}

		public override string dump() {
			// The expression is percent-escaped, so any spaces in it cannot split this
			// space-separated dump into extra tokens.
			return base.dump() + " " + DV((int)measure) + " " + DV (horizontal) + " " + DV (style) + " " + Uri.EscapeDataString (_customExpressionText);
		}
		public override bool IsPolarityReversible{ get{ return measure == Measure.Current || measure == Measure.DiffVoltage; } }

		public override CircuitPoint getPost (int n) {
			return ( n == 0) ? lead1 : lead2;
		}
		public override int GetPostDirection(int n) {
			return (n == 0) ? lead1o.DirectionTo(lead1) : lead2o.DirectionTo(lead2);
		}

		/// <summary>
		/// Expression gauges have no posts. A single-node voltage gauge has one post, and the other
		/// measures have two.
		/// </summary>
		public override int getPostCount () {
			switch(measure) {
			case Measure.Current:
				return 2;
			case Measure.DiffVoltage:
				return 2;
			case Measure.Voltage:
				return 1;
			default:
				return 0;
			}
		}

		/// <summary>
		/// Only current mode needs a voltage source. It is stamped at 0 V between the two nodes, so
		/// current flows through it and can be read.
		/// </summary>
		public override int getVoltageSourceCount () {
			switch(measure) {
			case Measure.Current:
				return 1;
			default:
				return 0;
			}
		}

		public override void stamp() {
			switch(measure) {
			case Measure.Current:
				Circuit.stampVoltageSource (nodes [0], nodes [1], voltSource, 0);
				break;
			}
		}

		/// <summary>
		/// In current mode the gauge is a wire and its posts connect; in every other mode they stay
		/// unconnected internally.
		/// </summary>
		public override bool isWire () {
			return measure == Measure.Current;
		}
	
	    public override bool getConnection (int n1, int n2) {
			return measure == Measure.Current;
		}

		/// <summary>
		/// Parses only on the first call. Parsing uses the named elements that share this element's
		/// DependentContext and the current culture. If the parse yields null, the gauge reads 0.
		/// </summary>
		double EvalCustomExpression()
		{
			if (!_customExpressionParsed) {
				_customExpression = Expression.Parse (_customExpressionText, Circuit.NamedElements.Where (e => e.DependentContext == DependentContext).ToList (), System.Globalization.CultureInfo.CurrentCulture);
				_customExpressionParsed = true;
			}
			return _customExpression != null ? _customExpression.Eval (Circuit.SimTime) : 0;
		}
		bool IsVertical { get { return !horizontal; } }
		bool IsHorizontal { get { return horizontal; } }

		/// <summary>
		/// Short boxes (height at most one grid size) get 4-unit leads; taller boxes get a third of
		/// the grid size, so a grid of 24 gives 8. Height decides this even when the gauge is
		/// horizontal.
		/// </summary>
		int LeadLen{get{return goodBox.Height <= Circuit.GridSize ? 4 : Circuit.GridSize/3;}}

		/// <summary>
		/// Normalizes the corners so the origin is the top-left. For example, dragging from x=100
		/// to x2=40 gives w=-60, so ox becomes 40 and w becomes 60.
		/// </summary>
		public override void UpdatePoints() {
			base.UpdatePoints ();
			int ox = x;
			int oy = y;
			int w = x2 - ox;
			int h = y2 - oy;
			if (w < 0) {
				ox += w;
				w = Math.Abs (w);
			}
			if (h < 0) {
				oy += h;
				h = Math.Abs (h);
			}
			goodBox = new Rectangle (ox, oy, w, h);
			int len = LeadLen;
			int gs = Circuit.GridSize;

			// Posts sit one grid size in from the left edge (vertical) or the top edge
			// (horizontal), at both ends of the box, with leads reaching LeadLen inward.
			if (IsVertical) {
				lead1 = new CircuitPoint (ox + gs, oy);
				lead1o = new CircuitPoint (ox + gs, oy + len);
				lead2 = new CircuitPoint (ox + gs, oy + h);
				lead2o = new CircuitPoint (ox + gs, oy + h - len);
			} else {
				lead1 = new CircuitPoint (ox, oy + gs);
				lead1o = new CircuitPoint (ox + len, oy + gs);
				lead2 = new CircuitPoint (ox + w, oy + gs);
				lead2o = new CircuitPoint (ox + w - len, oy + gs);
			}
			boundingBox = new Rectangle (ox, oy, w, h);
		}

		protected override void draw (IGraphics g)
		{
			// The second lead is drawn only when there is a second post, so volts[1] is never read
			// in Voltage mode.
			if (getPostCount () > 0) {
				setVoltageColor (g, volts [0]);

				drawThickLine (g, lead1, lead1o);
				if (measure != Measure.Voltage) {
					setVoltageColor (g, volts [1]);
					drawThickLine (g, lead2, lead2o);
				}
			}

			g.SetColor (Circuit.Theme.GaugeBackgroundColor);
			// The background is inset by LeadLen on every side, so the leads stay visible outside
			// it.
			Rectangle r = goodBox;
			r.Y += LeadLen;
			r.Height -= 2*LeadLen;
			r.X += LeadLen;
			r.Width -= 2*LeadLen;

			g.FillRoundedRect (r.X, r.Y, r.Width, r.Height, 5f);
			string text = GetMeasurementText ();

			int margin = 8;
			// The name and expression labels appear only when the box is taller than one grid
			// size.
			bool ShowLabel = goodBox.Height > Circuit.GridSize;

			// draw measurement
			int initialFontSize = r.Height / 2;
			// The value font starts at half the box height and shrinks in proportion if the text
			// overflows. With width 200 and margin 8, 184 is allowed, so a 230-wide string scales
			// the font by 0.8.
			g.SetFont (GetBoldFont(initialFontSize));
			CrossGraphics.IFontMetrics fm = g.GetFontMetrics ();
			int w = FontMetricsEx.StringWidth (fm, text);
			if (w > r.Width - 2 * margin) {
				var scale = (double)(r.Width - 2 * margin) / w;
				g.SetFont(GetBoldFont((int)(initialFontSize * scale)));
				fm = g.GetFontMetrics ();
			}
			g.SetColor (Circuit.Theme.GaugeValueColor);
			// The value text is centered vertically. The name goes above it and the expression
			// below it, each clamped 4 units inside the box.
			int valueFontDescender = r.Y + (r.Height - fm.Height) / 2;
			int valueFontBaseline = valueFontDescender + fm.Height;
			g.DrawString (text, r.X + margin, valueFontDescender, r.Width - margin * 2, fm.Height + 4, LineBreakMode.Clip);
				

			// Labels use 90% of the final value font height, so they shrink whenever the value
			// text had to shrink.
			int labelFontSize = (int)(fm.Height * 0.9);


			// draw name
			if (!String.IsNullOrEmpty (Name)) {
				if (ShowLabel) {
					g.SetFont (GetBoldFont (labelFontSize));
					fm = g.GetFontMetrics ();
					string nameText = Name;
					int nameWidth = FontMetricsEx.StringWidth (fm, nameText);
					if (nameWidth > r.Width - 2 * margin) {
						var scale = (double)(r.Width - 2 * margin) / nameWidth;
						g.SetFont (GetBoldFont ((int)(labelFontSize * scale)));
						fm = g.GetFontMetrics ();
					}
					g.SetColor (Circuit.Theme.GaugeLabelColor);
					float nameBase = valueFontDescender - (fm.Height * 1.8f);
					if (nameBase < r.Y + 4)
						nameBase = r.Y + 4;
					g.DrawString (nameText, r.X + margin, nameBase, r.Width - margin*2, fm.Height + 4, LineBreakMode.Clip);
				}
			}
			if (measure == Measure.Expression) {
				// draw custom expression
				if (ShowLabel) {
					g.SetFont (GetBoldFont(labelFontSize));
					fm = g.GetFontMetrics ();
					string exprText = _customExpressionText;
					int exprWidth = FontMetricsEx.StringWidth (fm, exprText);
					if (exprWidth > r.Width - 2 * margin) {
						var scale = (double)(r.Width - 2 * margin) / exprWidth;
						g.SetFont (GetBoldFont((int)(labelFontSize * scale)));
						fm = g.GetFontMetrics ();
					}
					g.SetColor (Circuit.Theme.GaugeLabelColor);
					float exprBase = valueFontBaseline + (fm.Height * 1.8f);
					if (exprBase > r.Bottom - 4)
						exprBase = r.Bottom - 4;
					g.DrawString (exprText, r.X + margin, exprBase - fm.Height, (r.Width - margin*2), fm.Height + 4, LineBreakMode.Clip);
				}
			}

			drawPosts (g);
		}

		/// <summary>
		/// Looks up the size in the cache first and creates and stores the font only on a miss.
		/// </summary>
		CrossGraphics.Font GetBoldFont(int size)
		{
			if (boldFonts == null)
				boldFonts = new Dictionary<int,CrossGraphics.Font> ();
			CrossGraphics.Font f;
			if (!boldFonts.TryGetValue (size, out f)) {
				f = CrossGraphics.Font.BoldSystemFontOfSize(size);
				boldFonts [size] = f;
			}
			return f;
		}

		/// <summary>
		/// Expression, and any measure value outside the named cases, falls to the default branch
		/// and is formatted with an empty unit.
		/// </summary>
		string GetMeasurementText()
		{
			switch (measure) {
				case Measure.Current:
					return getCurrentDText (getCurrent ());
				case Measure.DiffVoltage:
					return getVoltageDText (getVoltageDiff ());
				case Measure.Voltage:
					return getVoltageText (volts [0]);
				default:
					return getUnitText (EvalCustomExpression (), "");
				}
			}

			public override void getInfo (string[] arr)
			{
				arr [0] = "Gauge";
				arr [1] = "Value = " + GetMeasurementText ();
			}

			/// <summary>
			/// Only scope index 1 is offered; getScopeValue and getScopeUnits ignore x and follow
			/// the current measure.
			/// </summary>
			public override bool CanScope (int x)
			{
				return x == 1;
			}

			public override double getScopeValue (int x)
			{
			switch (measure) {
			case Measure.Current:
				return getCurrentD ();
			case Measure.DiffVoltage:
				return getVoltageDiffD ();
			case Measure.Voltage:
				return volts[0];
			default:
				return EvalCustomExpression ();
			}
			}

			public override string getScopeUnits (int x)
			{
			switch (measure) {
			case Measure.Current:
				return "A";
			case Measure.DiffVoltage:
			case Measure.Voltage:
				return "V";
			default:
				return "";
			}
		 	}
			
			/// <summary>
			/// Item 0 lists the measures in enum order, so the selected index casts straight to
			/// Measure. Item 1 is either the expression text or the orientation, tagged with
			/// ValueIndex 101 or 100 so that setEditValue can tell them apart.
			/// </summary>
			public override EditInfo getEditInfo(int n) {
				if (n == 0) {
					EditInfo ei = new EditInfo("Measure");
				ei.Choice = new Choice ();
				ei.Choice.Add ("Differential Voltage");
				ei.Choice.Add("Current");
				ei.Choice.Add("Voltage");
				ei.Choice.Add("Expression");
				ei.Choice.SelectedIndex = (int)measure;
				return ei;
			}
				if (n == 1) {
					if (measure == Measure.Expression) {
						var ei = new EditInfo ("Expression", _customExpressionText);
						ei.ValueIndex = 101;
				    return ei;
					}
					else {
						EditInfo ei = new EditInfo("Orientation");
						ei.Choice = new Choice ();
						ei.Choice.Add("Vertical");
						ei.Choice.Add("Horizontal");
						ei.Choice.SelectedIndex = IsVertical ? 0:1;
						ei.ValueIndex = 100;
				    return ei;
					}
				}
			return null;
			}
			/// <summary>
			/// A measure change requests a new dialog, because item 1 depends on the measure, and
			/// then reruns UpdatePoints.
			/// </summary>
			public override void setEditValue(int n, EditInfo ei) {
			if (n == 0) {
				measure = (Measure)ei.Choice.SelectedIndex;
				ei.NeedsNewDialog = true;
				UpdatePoints ();
			} else if (n == 100) {
					switch (ei.Choice.SelectedIndex) {
					case 0:
						horizontal = false;
						break;
					case 1:
						horizontal = true;
						break;
					}
				UpdatePoints ();
			} else if (n == 101) {
				// Clearing the parsed flag makes the next EvalCustomExpression parse the new text.
				_customExpression = null;
				_customExpressionText = ei.ValueText;
				_customExpressionParsed = false;
			}
		}
	}
}
