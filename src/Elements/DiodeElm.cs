/*
 * Draws a diode symbol and hands all its electrical behaviour to a Diode model. setup passes the
 * forward drop and zener voltage into that model, stamp lays down its fixed matrix entries, and
 * doStep relinearises it each iteration from the voltage across. calculateCurrent reads the
 * current back from the same model. Edits to the forward drop rerun setup so the new value takes
 * effect.
 */
using CrossGraphics;

namespace Circuit.Elements
{
    /// <summary>
    /// A junction diode from post 0 (anode) to post 1 (cathode). Token: the forward voltage at
    /// Diode.ReferenceCurrent.
    /// </summary>
    public class DiodeElm : CircuitElm
    {
        /// <summary>
        /// Half-width in pixels of the triangle and the cathode bar.
        /// </summary>
        protected const int hs = 8;
        protected readonly Diode diode = new Diode();
        /// <summary>
        /// zvoltage is never assigned in this class, so a plain diode passes 0 and draws no zener
        /// bends. A derived class that sets it must call setup again, since the base constructor
        /// has already run it.
        /// </summary>
        protected double fwdrop, zvoltage;
        CircuitPoint[] poly, cathode;

        public DiodeElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st)
            : base(sim, xa, ya, xb, yb, f)
        {
            fwdrop = st.NextDouble(DefaultForwardDrop);
            setup();
        }

        public override string DescriptionText { get { return "Lets current flow from its anode to its cathode and blocks it the other way."; } }
        public override string WikipediaUrl { get { return "http://en.wikipedia.org/wiki/Diode"; } }

        /// <summary>
        /// Used by the constructor when no token is given; overridable so derived classes get their
        /// own default.
        /// </summary>
        protected virtual double DefaultForwardDrop { get { return 0.7; } }

        protected void setup()
        {
            diode.Setup(fwdrop, zvoltage);
        }

        public override int GetTypeId()
        {
            return 'd';
        }

        public override string dump()
        {
            return base.dump() + " " + DV(fwdrop);
        }

        public override void UpdatePoints()
        {
            base.UpdatePoints();
            calcLeads(16);
            poly = newPointArray(3);
            cathode = newPointArray(2);
            // The triangle's base spans ±hs across lead1 with its apex at lead2, and the bar spans
            // ±hs across lead2.
            interpPoint2(lead1, lead2, poly[0], poly[1], 0, hs);
            interpPoint(lead1, lead2, poly[2], 1);
            interpPoint2(lead1, lead2, cathode[0], cathode[1], 1, hs);
            setBbox(point1, point2, hs);
        }

        protected override void draw(IGraphics g)
        {
            drawDiode(g);
            doDots(g);
            drawPosts(g);
        }

        /// <summary>
        /// Leads, the triangle in the anode's colour and the bar in the cathode's.
        /// </summary>
        protected void drawDiode(IGraphics g)
        {
            draw2Leads(g);
            setVoltageColor(g, volts[0]);
            g.FillPolygon(createPolygon(poly));
            setVoltageColor(g, volts[1]);
            drawThickLine(g, cathode[0], cathode[1]);
            // Zener bends at the bar ends are drawn only when zvoltage is positive.
            if (zvoltage > 0)
            {
                drawThickLine(g, cathode[0], interpPoint(lead1, lead2, 0.75, hs + 3));
                drawThickLine(g, cathode[1], interpPoint(lead1, lead2, 1.25, -hs - 3));
            }
            if (Circuit.ShowValues)
            {
                drawValues(g, "", hs + 4);
            }
        }

        public override void reset()
        {
            base.reset();
            diode.Reset();
        }

        public override void stamp()
        {
            diode.Stamp(Circuit, nodes[0], nodes[1]);
        }

        public override void doStep()
        {
            // The anode-minus-cathode voltage from the last solve drives the model's linearisation
            // for this iteration.
            diode.DoStep(Circuit, nodes[0], nodes[1], volts[0] - volts[1]);
        }

        public override void calculateCurrent()
        {
            current = diode.CalculateCurrent(volts[0] - volts[1]);
        }

        public override void getInfo(string[] arr)
        {
            arr[0] = "Diode";
            arr[1] = "I = " + getCurrentDText(getCurrent());
            arr[2] = "Vd = " + getVoltageDText(getVoltageDiff());
            arr[3] = "P = " + getUnitText(getPower(), "W");
            arr[4] = "Vf = " + getVoltageText(fwdrop);
        }

        public override bool CanScope(int x)
        {
            return x == SCOPE_CURRENT || x == SCOPE_VOLTAGE_DIFF;
        }

        public override double getScopeValue(int x)
        {
            return x == SCOPE_CURRENT ? getCurrentD() : getVoltageDiffD();
        }

        public override EditInfo getEditInfo(int n)
        {
            if (n == 0)
            {
                var ei = new EditInfo("Forward Voltage @ 10 mA (V)", fwdrop);
                ei.IsPositive = true;
                return ei;
            }
            return null;
        }

        public override void setEditValue(int n, EditInfo ei)
        {
            // Non-positive entries are ignored, leaving the old drop and model untouched.
            if (n == 0 && ei.Value > 0)
            {
                fwdrop = ei.Value;
                setup();
            }
        }
    }
}
