/*
 * Draws a single-post port marker showing a pin number and an optional label, and exposes the post
 * voltage for readouts and scopes. UpdatePoints has to run before draw, because it builds the
 * outline and the anchor points for the pin number and label. The pin number is saved by dump
 * after the base fields. MakeLabel turns it into the text drawn inside the shape.
 */
using System.Linq;
using CrossGraphics;
using Math = System.Math;

namespace Circuit.Elements
{
    public class PortElm : CircuitElm
    {
        private CrossGraphics.Polygon _shape;
        private CircuitPoint _pinPoint, _labelPoint;

        private int _pin = 1;
        /// <summary>
        /// Flag bits sit in the element flags. FLAG_VALUE swaps the name label for the post
        /// voltage, and FLAG_LINE_OVER draws a bar over that label.
        /// </summary>
        private const int FLAG_VALUE = 1;
        private string _pinLabel = "";

        private const int FLAG_LINE_OVER = 2;
        private const int FLAG_BUBBLE = 4;

        public PortElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st)
            : base(sim, xa, ya, xb, yb, f)
        {
            _pin = st.NextInt(1);
            MakeLabel();
        }

        public override string DescriptionText => "Connection point between circuits.";
        public override string WikipediaUrl => "http://en.wikipedia.org/wiki/Black_box";

        public int PinNumber
        {
            get { return _pin; }
            set
            {
                // Clamps to 1–32, so setting 40 stores 32, and rebuilds the label only when the
                // stored pin actually changes.
                int newPin = Math.Max(1, Math.Min(value, 32));
                if (_pin != newPin)
                {
                    _pin = newPin;
                    MakeLabel();
                }
            }
        }

        public bool HasLineOver => IsFlagSet(FLAG_LINE_OVER);
        public bool HasBubble => IsFlagSet(FLAG_BUBBLE);

        private Font _font = null;

        public override string dump()
        {
            return base.dump() + " " + DV(_pin);
        }

        public override int GetTypeId() => (int) Constants.SerializationIdentifier.PortElm;

        public override int getPostCount() => 1;

        public override void UpdatePoints()
        {
            base.UpdatePoints();
            
            var evenerEnd = new CircuitPoint();
            var evenerEnd2 = new CircuitPoint();

            var inputEnd1 = new CircuitPoint();
            var inputEnd2 = new CircuitPoint();

            // evenerEnd and evenerEnd2 sit 8 pixels from point1 (8/dn of the way) at ±10 across
            // the lead. inputEnd1 and inputEnd2 sit at point2 at the same offsets, so together
            // with point1 they make a five-sided outline pointed at point1.
            interpPoint2(point1, point2, evenerEnd, evenerEnd2, 8 / dn, 10);
            interpPoint2(point1, point2, inputEnd1, inputEnd2, 1, 10);
            
            var shapePoints = new[] { point1, evenerEnd, inputEnd1, inputEnd2, evenerEnd2 };
            _shape = createPolygon(shapePoints);
            _pinPoint = CircuitElm.interpPoint(point1, point2, 0.5);
            _labelPoint = CircuitElm.interpPoint(point1, point2, 1);

            // The box covers the outline and point2 and is inflated by 8 on each side.
            var rect = RectangleEx.GetBoundingBox(shapePoints.Concat(new[] { point2 }));
            rect.Inflate(8, 8);
            boundingBox = rect;
        }

        private void MakeLabel()
        {
            _pinLabel = _pin.ToString();
        }

        protected override void draw(IGraphics g)
        {
            if (_shape != null)
            {
                SetElementFillColor(g);
                g.FillPolygon(_shape);
                SetElementColor(g);
                g.DrawPolygon(_shape, 1);    
            }

            // The font is created on the first draw and reused after that.
            if (_font == null)
            {
                _font = Font.SystemFontOfSize(14);
            }
            g.SetFont(_font);

            var fm = g.GetFontMetrics();

            int fw = FontMetricsEx.StringWidth(fm, _pinLabel);
            int fh = fm.Height;

            SetElementColor(g);
            // Centers the pin number on the midpoint of the lead.
            g.DrawString(_pinLabel, _pinPoint.X - fw / 2, _pinPoint.Y - fh / 2);

            string stext = IsFlagSet(FLAG_VALUE) ? getVoltageText(volts[0]) : Name;
            if (!string.IsNullOrEmpty(stext))
            {
                g.SetColor(Circuit.Theme.ElementColor);
                fw = FontMetricsEx.StringWidth(fm, stext);
                int x = _labelPoint.X;
                int y = _labelPoint.Y;
                float x1, y1;
                // The label goes past point2 along the lead's dominant direction. On a mostly
                // horizontal lead it is vertically centered and starts 8 px right of point2, or
                // ends 8 px left of it when dx is negative; for example, dx=40 and dy=10 place it
                // at x+8. Vertical leads center it horizontally and put it 8 px below or above
                // point2.
                if (Math.Abs(dx) >= Math.Abs(dy))
                {
                    y1 = y - fh / 2;
                    if (dx > 0)
                    {
                        x1 = x + 8;
                    } else
                    {
                        x1 = x - fw - 8;
                    }
                } else
                {
                    x1 = x - fw / 2;
                    if (dy > 0)
                    {
                        y1 = y + 8;
                    } else
                    {
                        y1 = y - fh - 8;
                    }
                }
                g.DrawString(stext, x1, y1);

                if (IsFlagSet(FLAG_LINE_OVER))
                {
                    // The overline is drawn 4 px above the y used for the text and spans its
                    // measured width.
                    float yl = y1 - 4;
                    g.DrawLine(x1, yl, (x1 + fw), yl, 1);
                }
            }

            drawPosts(g);
        }

        public double Voltage => volts[0];

        public override double getVoltageDiff()
        {
            return volts[0];
        }

        public override void getInfo(string[] arr)
        {
            arr[0] = "Port";
            arr[1] = "V = " + getVoltageText(volts[0]);
        }

        public override bool CanScope(int x)
        {
            // Scope value 0 is refused; every other value reads the same post voltage.
            return x > 0;
        }

        public override double getScopeValue(int x)
        {
            return volts[0];
        }

        public override string getScopeUnits(int x)
        {
            return "V";
        }

        public override EditInfo getEditInfo(int n)
        {
            if (n == 0)
            {
                // Index 0 edits the pin as an integer within 1–32, and indices 1 and 2 are
                // checkboxes for the line-over and bubble flags. Any other index returns null.
                var ei = new EditInfo("Pin Number", _pin, 1, 32, 1)
                {
                    IsIntegral = true
                };
                return ei;
            }
            if (n == 1)
            {
                var ei = new EditInfo("Line Over", IsFlagSet(FLAG_LINE_OVER)) { IsPhysical = false };
                return ei;
            }
            if (n == 2)
            {
                var ei = new EditInfo("Bubble", IsFlagSet(FLAG_BUBBLE)) { IsPhysical = false };
                return ei;
            }
            return null;
        }

        /// <summary>
        /// The pin-number label does not depend on the name, so this regenerates the same text; the
        /// name itself is read at draw time.
        /// </summary>
        protected override void OnNameChanged()
        {
            MakeLabel();
        }

        public override void setEditValue(int n, EditInfo ei)
        {
            if (n == 0)
            {
                // Clamps like PinNumber, but relabels even when the pin is unchanged.
                _pin = Math.Min(32, Math.Max(1, ei.IntegralValue));
                MakeLabel();
            }
            if (n == 1)
            {
                SetFlag(FLAG_LINE_OVER, ei.checkbox.Checked);
            }
            if (n == 2)
            {
                SetFlag(FLAG_BUBBLE, ei.checkbox.Checked);
            }
        }
    }
}
