/*
 * Wraps the shared Inductor companion model. stamp configures it from the inductance, the present
 * current and the integration flag, then lays down its conductance. startIteration updates its
 * history once per timestep, doStep restamps the history source each iteration, and
 * calculateCurrent reads the solved current back. The current is saved by dump and read by the
 * constructor, so a reloaded circuit resumes with it.
 */
using System;
using CrossGraphics;

namespace Circuit.Elements
{
    /// <summary>
    /// An inductor on the Inductor companion model. Tokens: inductance, then its current, which
    /// the next run starts from.
    /// </summary>
    public class InductorElm : CircuitElm
    {
        /// <summary>
        /// Flag bit selecting backward Euler; when clear, the edit dialog shows the trapezoidal box
        /// as ticked.
        /// </summary>
        const int FLAG_BACK_EULER = 2;
        readonly Inductor _ind = new Inductor();
        double _inductance;

        public InductorElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st)
            : base(sim, xa, ya, xb, yb, f)
        {
            _inductance = st.NextDouble(1);
            // Seeds current, which stamp hands to Setup as the starting current.
            current = st.NextDouble(0);
        }

        public override string DescriptionText { get { return "Stores energy in a magnetic field; its voltage is proportional to the rate of change of its current."; } }
        public override string WikipediaUrl { get { return "http://en.wikipedia.org/wiki/Inductor"; } }

        public override int GetTypeId()
        {
            return 'l';
        }

        public override string dump()
        {
            return base.dump() + " " + DV(_inductance) + " " + DV(current);
        }

        public override void UpdatePoints()
        {
            base.UpdatePoints();
            calcLeads(32);
            setBbox(point1, point2, 8);
        }

        /// <summary>
        /// Loops of a coil from a to b, bulging hs to one side.
        /// </summary>
        internal static void DrawCoil(IGraphics g, CircuitPoint a, CircuitPoint b, double hs, int loops)
        {
            const int segments = 24;
            var prev = a;
            // Draws 24 straight segments whose offset |sin(π f loops)| rises and falls loops
            // times. With 4 loops, each hump covers 6 segments and returns to the line at f =
            // 0.25, 0.5, 0.75 and 1.
            for (int i = 1; i <= segments; i++)
            {
                double f = (double)i / segments;
                var p = interpPoint(a, b, f, hs * Math.Abs(Math.Sin(Math.PI * f * loops)));
                drawThickLine(g, prev, p);
                prev = p;
            }
        }

        protected override void draw(IGraphics g)
        {
            draw2Leads(g);
            setVoltageColor(g, (volts[0] + volts[1]) / 2);
            DrawCoil(g, lead1, lead2, 8, 4);
            if (Circuit.ShowValues)
            {
                drawValues(g, getShortUnitText(_inductance, "H"), 8);
            }
            doDots(g);
            drawPosts(g);
        }

        public override void reset()
        {
            base.reset();
            _ind.Reset();
        }

        public override void stamp()
        {
            // Setup runs on every stamp, so an edited inductance or flag takes effect at the next
            // stamp.
            _ind.Setup(_inductance, current, IsFlagSet(FLAG_BACK_EULER));
            _ind.Stamp(Circuit, nodes[0], nodes[1]);
        }

        public override void startIteration()
        {
            _ind.StartIteration();
        }

        public override void doStep()
        {
            _ind.DoStep(Circuit, nodes[0], nodes[1]);
        }

        public override void calculateCurrent()
        {
            current = _ind.CalculateCurrent(volts[0], volts[1]);
        }

        public override void getInfo(string[] arr)
        {
            arr[0] = "Inductor";
            arr[1] = "I = " + getCurrentDText(getCurrent());
            arr[2] = "Vd = " + getVoltageDText(getVoltageDiff());
            arr[3] = "L = " + getUnitText(_inductance, "H");
            arr[4] = "P = " + getUnitText(getPower(), "W");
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
                var ei = new EditInfo("Inductance (H)", _inductance);
                ei.IsPositive = true;
                return ei;
            }
            if (n == 1)
            {
                return new EditInfo("Trapezoidal Approximation", !IsFlagSet(FLAG_BACK_EULER));
            }
            return null;
        }

        public override void setEditValue(int n, EditInfo ei)
        {
            // Non-positive inductances are ignored.
            if (n == 0 && ei.Value > 0)
            {
                _inductance = ei.Value;
            }
            if (n == 1)
            {
                // The box is labelled trapezoidal, so ticking it clears the back-Euler flag and
                // unticking it sets the flag.
                SetFlag(FLAG_BACK_EULER, !ei.checkbox.Checked);
            }
        }
    }
}
