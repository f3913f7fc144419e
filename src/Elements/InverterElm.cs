using System;
using CrossGraphics;

namespace Circuit.Elements
{
    /// <summary>
    /// Logic inverter: post 0 is the input, post 1 the output, driven by a voltage source to
    /// ground at 0 V or 5 V. The saved token is the output slew rate in volts per nanosecond.
    /// </summary>
    public class InverterElm : CircuitElm
    {
        const double HighVoltage = 5;
        const int HalfWidth = 16;
        const int HalfLength = 16;

        double _slewRate;
        CircuitPoint[] _triangle;
        CircuitPoint _bubble;

        public InverterElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : base(sim, xa, ya, xb, yb, f)
        {
            _slewRate = st.NextDouble(2);
        }

        public override string DescriptionText => "Logic gate whose output is the opposite of its input.";
        public override string WikipediaUrl => "http://en.wikipedia.org/wiki/Inverter_(logic_gate)";

        public override int GetTypeId()
        {
            return 'I';
        }

        public override string dump()
        {
            return base.dump() + " " + DV(_slewRate);
        }

        public override void UpdatePoints()
        {
            base.UpdatePoints();
            double len = Math.Max(dn, 1);
            lead1 = interpPoint(point1, point2, .5 - HalfLength / len);
            lead2 = interpPoint(point1, point2, .5 + HalfLength / len);
            // The triangle ends short of lead2 to leave room for the bubble.
            var tip = interpPoint(point1, point2, .5 + (HalfLength - 8) / len);
            _triangle = newPointArray(3);
            interpPoint2(lead1, tip, _triangle[0], _triangle[1], 0, HalfWidth);
            _triangle[2] = tip;
            _bubble = interpPoint(point1, point2, .5 + (HalfLength - 4) / len);
            setBbox(point1, point2, HalfWidth);
        }

        public override int getVoltageSourceCount()
        {
            return 1;
        }

        public override bool getConnection(int n1, int n2)
        {
            return false;
        }

        public override bool hasGroundConnection(int n)
        {
            return n == 1;
        }

        public override void stamp()
        {
            Circuit.stampVoltageSource(0, nodes[1], voltSource);
        }

        /// <summary>
        /// The output moves toward the inverted input level by at most the slew rate times the
        /// step; at 2 V/ns and a 1 µs step that is 2000 V, so it switches at once.
        /// </summary>
        public override void doStep()
        {
            double target = volts[0] > HighVoltage / 2 ? 0 : HighVoltage;
            double maxStep = _slewRate * 1e9 * Circuit.SimTimeStep;
            double v = Math.Max(volts[1] - maxStep, Math.Min(volts[1] + maxStep, target));
            Circuit.updateVoltageSource(0, nodes[1], voltSource, v);
        }

        public override double getVoltageDiff()
        {
            return volts[0];
        }

        protected override void draw(IGraphics g)
        {
            draw2Leads(g);
            SetElementColor(g);
            g.DrawPolygon(createPolygon(_triangle), ThickLineWidth);
            drawThickCircle(g, _bubble.X, _bubble.Y, 4);
            drawPosts(g);
        }

        public override void getInfo(string[] arr)
        {
            arr[0] = "inverter";
            arr[1] = "Vi = " + getVoltageText(volts[0]);
            arr[2] = "Vo = " + getVoltageText(volts[1]);
        }

        public override bool CanScope(int x)
        {
            return x == 1 || x == 2;
        }

        public override double getScopeValue(int x)
        {
            return x == 1 ? volts[0] : volts[1];
        }

        public override string getScopeUnits(int x)
        {
            return "V";
        }

        public override EditInfo getEditInfo(int n)
        {
            if (n == 0)
            {
                var ei = new EditInfo("Slew Rate (V/ns)", _slewRate);
                ei.IsPositive = true;
                return ei;
            }
            return null;
        }

        public override void setEditValue(int n, EditInfo ei)
        {
            if (n == 0 && ei.Value > 0)
                _slewRate = ei.Value;
        }
    }
}
