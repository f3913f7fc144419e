/*
 * Models a potentiometer as two resistors meeting at the wiper node: R1 from post 0 and R2 to post
 * 1, splitting the total by the wiper position, each floored at MinResistance. UpdatePoints snaps
 * the wiper post to the grid beside the track, and LayoutWiper draws the arrow at the matching
 * place along the resistor body. A touch or drag is projected onto the body and passed to
 * SetPosition. SetPosition clamps the value, lays out again and asks the circuit to re-analyse,
 * since the resistances enter the matrix only through stamp.
 */
using System;
using CrossGraphics;

namespace Circuit.Elements
{
    /// <summary>
    /// A potentiometer: posts 0 and 1 are the ends of its track, post 2 the wiper beside it.
    /// Tokens: total resistance, then the wiper position from post 0 (0) to post 1 (1). The wiper
    /// follows a touch along the track.
    /// </summary>
    public class PotElm : CircuitElm
    {
        /// <summary>
        /// Keeps R1 and R2 non-zero at the track ends, so calculateCurrent never divides by zero.
        /// </summary>
        const double MinResistance = 1e-3;
        double _maxResistance, _position;
        /// <summary>
        /// Currents from post 0 and from post 1 into the wiper, each positive when that end is
        /// above the wiper voltage.
        /// </summary>
        double _current1, _current2;
        CircuitPoint _post3, _corner, _arrowTip;
        CircuitPoint[] _arrow;

        public PotElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st)
            : base(sim, xa, ya, xb, yb, f)
        {
            _maxResistance = st.NextDouble(1000);
            // A saved position outside 0..1 is clamped on load.
            _position = Math.Max(0, Math.Min(1, st.NextDouble(0.5)));
            allocNodes();
        }

        public override string DescriptionText { get { return "A resistor with a sliding contact: the wiper divides the voltage across its ends."; } }
        public override string WikipediaUrl { get { return "http://en.wikipedia.org/wiki/Potentiometer"; } }

        public override int GetTypeId()
        {
            return 174;
        }

        public override string dump()
        {
            return base.dump() + " " + DV(_maxResistance) + " " + DV(_position);
        }

        public override int getPostCount()
        {
            return 3;
        }

        public override CircuitPoint getPost(int n)
        {
            return n == 0 ? point1 : n == 1 ? point2 : _post3;
        }

        public override void UpdatePoints()
        {
            base.UpdatePoints();
            calcLeads(32);
            int gs = GridSize;
            // The wiper post sits a grid cell beside the middle of the track, on the grid.
            var p = interpPoint(point1, point2, 0.5, gs);
            // Snaps to the nearest grid point: with gs 16, (37, 70) becomes (32, 64).
            _post3 = new CircuitPoint((int)Math.Round((double)p.X / gs) * gs, (int)Math.Round((double)p.Y / gs) * gs);
            LayoutWiper();
        }

        void LayoutWiper()
        {
            // A zero-length element puts every wiper point at point1, which avoids the divisions
            // by dn below.
            if (dn == 0)
            {
                _corner = _arrowTip = point1;
                _arrow = MakeArrow(point1, point1, 0, 0);
                return;
            }
            // The fraction of the whole element where the wiper touches the track.
            double lf = Math.Sqrt((double)(lead1.X - point1.X) * (lead1.X - point1.X) + (double)(lead1.Y - point1.Y) * (lead1.Y - point1.Y)) / dn;
            double f = lf + _position * (1 - 2 * lf);
            // The wiper post's offset from point1 measured along (dpx1, dpy1), used as the side
            // offset so the corner lines up across from the post.
            double side = (_post3.X - point1.X) * dpx1 + (_post3.Y - point1.Y) * dpy1;
            _corner = interpPoint(point1, point2, f, side);
            // The arrow tip sits 8 px off the track, on the post's side.
            _arrowTip = interpPoint(point1, point2, f, Math.Sign(side) * 8);
            _arrow = MakeArrow(_corner, _arrowTip, 0.6, 5);
            setBbox(point1, point2, 8);
            adjustBbox(_post3, _corner);
        }

        protected override void draw(IGraphics g)
        {
            draw2Leads(g);
            // The body is coloured by the mean of its end voltages.
            setVoltageColor(g, (volts[0] + volts[1]) / 2);
            DrawRectangle(g);
            setVoltageColor(g, volts[2]);
            drawThickLine(g, _post3, _corner);
            DrawArrow(g, _arrow);
            if (Circuit.ShowValues)
            {
                drawValues(g, getShortUnitText(_maxResistance, "\u03a9"), 24);
            }
            doDots(g);
            drawPosts(g);
        }

        public override void stamp()
        {
            Circuit.stampResistor(nodes[0], nodes[2], R1);
            Circuit.stampResistor(nodes[2], nodes[1], R2);
        }

        /// <summary>
        /// 1000 Ω at position 0.25 gives R1 250 Ω and R2 750 Ω; at position 0, R1 is MinResistance.
        /// </summary>
        double R1 { get { return Math.Max(MinResistance, _maxResistance * _position); } }
        double R2 { get { return Math.Max(MinResistance, _maxResistance * (1 - _position)); } }

        public override void calculateCurrent()
        {
            _current1 = (volts[0] - volts[2]) / R1;
            _current2 = (volts[1] - volts[2]) / R2;
            // The inherited current, which drives the dots, is the post 0 branch only.
            current = _current1;
        }

        public override void reset()
        {
            base.reset();
            _current1 = _current2 = 0;
        }

        void SetPosition(double position)
        {
            _position = Math.Max(0, Math.Min(1, position));
            LayoutWiper();
            // Re-analysis is requested only when the element has a circuit.
            if (Circuit != null)
            {
                Circuit.SetNeedsAnalysis();
            }
        }

        public override bool UserInteractionEnabled { get { return true; } }

        /// <summary>
        /// The wiper moves to the point of the track nearest the touch.
        /// </summary>
        public override void TouchesBegan(CanvasTouch[] touches)
        {
            if (touches.Length == 0)
            {
                return;
            }
            var t = touches[0].CanvasLocation;
            // Projects the touch onto the body from lead1 to lead2. A touch at its middle gives
            // 0.5; one beyond lead2 gives more than 1, which SetPosition clamps to 1.
            double ax = lead2.X - lead1.X, ay = lead2.Y - lead1.Y;
            double len2 = ax * ax + ay * ay;
            if (len2 > 0)
            {
                SetPosition(((t.X - lead1.X) * ax + (t.Y - lead1.Y) * ay) / len2);
            }
        }

        public override void TouchesMoved(CanvasTouch[] touches)
        {
            TouchesBegan(touches);
        }

        public override void getInfo(string[] arr)
        {
            arr[0] = "Potentiometer";
            arr[1] = "Vd = " + getVoltageDText(getVoltageDiff());
            arr[2] = "R1 = " + getUnitText(R1, "\u03a9");
            arr[3] = "R2 = " + getUnitText(R2, "\u03a9");
            arr[4] = "I1 = " + getCurrentDText(_current1);
            arr[5] = "I2 = " + getCurrentDText(_current2);
            arr[6] = "Vw = " + getVoltageText(volts[2]);
        }

        public override bool CanScope(int x)
        {
            // Scope channels: 1 the voltage across the ends, 4 and 5 the two branch currents, 6
            // the wiper voltage.
            return x == 1 || x == 4 || x == 5 || x == 6;
        }

        public override double getScopeValue(int x)
        {
            return x == 1 ? getVoltageDiffD() : x == 4 ? _current1 : x == 5 ? _current2 : volts[2];
        }

        public override string getScopeUnits(int x)
        {
            return x == 4 || x == 5 ? "A" : "V";
        }

        public override EditInfo getEditInfo(int n)
        {
            if (n == 0)
            {
                return new EditInfo("Resistance (\u03a9)", _maxResistance) { IsPositive = true };
            }
            if (n == 1)
            {
                return new EditInfo("Position", _position, 0, 1, 0.01);
            }
            return null;
        }

        public override void setEditValue(int n, EditInfo ei)
        {
            // A non-positive resistance is ignored.
            if (n == 0 && ei.Value > 0)
            {
                _maxResistance = ei.Value;
            }
            if (n == 1)
            {
                SetPosition(ei.Value);
            }
        }

        protected override int GetDefaultEditInfoIndex()
        {
            // The wiper position is the value edited by default.
            return 1;
        }
    }
}
