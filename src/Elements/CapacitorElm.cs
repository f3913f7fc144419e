/*
 * Wraps the shared Capacitor companion model in a two-post element. stamp configures the model
 * with the capacitance and the integration method, startIteration and doStep feed it each step,
 * and calculateCurrent hands it the solved node voltages and reads back the current. The voltage
 * across the plates is kept in _voltdiff, so dump can save it and the constructor can seed the
 * model with it. That lets a loaded circuit resume from its saved charge.
 */
using System;
using CrossGraphics;

namespace Circuit.Elements
{
    /// <summary>
    /// A capacitor on the Capacitor companion model. Tokens: capacitance, then the voltage across
    /// it, which the next run starts from.
    /// </summary>
    public class CapacitorElm : CircuitElm
    {
        /// <summary>
        /// This flag bit selects backward Euler, and a clear bit means trapezoidal, which is why
        /// the edit checkbox shows its inverse.
        /// </summary>
        const int FLAG_BACK_EULER = 2;
        readonly Capacitor _cap = new Capacitor();
        double _capacitance;
        double _voltdiff;
        CircuitPoint[] _plate1, _plate2;

        public CapacitorElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st)
            : base(sim, xa, ya, xb, yb, f)
        {
            _capacitance = st.NextDouble(1e-5);
            _voltdiff = st.NextDouble(0);
            // The saved difference is passed as node 0 at that voltage and node 1 at zero, which
            // gives the model the same difference.
            _cap.SetNodeVoltages(_voltdiff, 0);
        }

        public override string DescriptionText { get { return "Stores energy in an electric field; its current is proportional to the rate of change of its voltage."; } }
        public override string WikipediaUrl { get { return "http://en.wikipedia.org/wiki/Capacitor"; } }

        public override int GetTypeId()
        {
            return 'c';
        }

        public override string dump()
        {
            return base.dump() + " " + DV(_capacitance) + " " + DV(_voltdiff);
        }

        public override void UpdatePoints()
        {
            base.UpdatePoints();
            calcLeads(12);
            _plate1 = newPointArray(2);
            _plate2 = newPointArray(2);
            // Each plate is a line through one lead end, reaching 12 pixels to both sides of the
            // axis.
            interpPoint2(lead1, lead2, _plate1[0], _plate1[1], 0, 12);
            interpPoint2(lead1, lead2, _plate2[0], _plate2[1], 1, 12);
            setBbox(point1, point2, 12);
        }

        protected override void draw(IGraphics g)
        {
            draw2Leads(g);
            setVoltageColor(g, volts[0]);
            drawThickLine(g, _plate1[0], _plate1[1]);
            setVoltageColor(g, volts[1]);
            drawThickLine(g, _plate2[0], _plate2[1]);
            if (Circuit.ShowValues)
            {
                drawValues(g, getShortUnitText(_capacitance, "F"), 12);
            }
            doDots(g);
            drawPosts(g);
        }

        public override void reset()
        {
            base.reset();
            _cap.Reset();
            // This is cleared along with the model, so a dump after reset saves an uncharged
            // capacitor.
            _voltdiff = 0;
        }

        public override void stamp()
        {
            _cap.Setup(_capacitance, IsFlagSet(FLAG_BACK_EULER));
            _cap.Stamp(Circuit, nodes[0], nodes[1]);
        }

        public override void startIteration()
        {
            _cap.StartIteration();
        }

        public override void doStep()
        {
            _cap.DoStep(Circuit, nodes[0], nodes[1]);
        }

        public override void calculateCurrent()
        {
            _voltdiff = volts[0] - volts[1];
            // The model receives the new voltages before the current is computed from them.
            _cap.SetNodeVoltages(volts[0], volts[1]);
            current = _cap.CalculateCurrent(volts[0], volts[1]);
        }

        public override void getInfo(string[] arr)
        {
            arr[0] = "Capacitor";
            arr[1] = "I = " + getCurrentDText(getCurrent());
            arr[2] = "Vd = " + getVoltageDText(getVoltageDiff());
            arr[3] = "C = " + getUnitText(_capacitance, "F");
            arr[4] = "P = " + getUnitText(getPower(), "W");
        }

        public override bool CanScope(int x)
        {
            return x == SCOPE_CURRENT || x == SCOPE_VOLTAGE_DIFF;
        }

        public override double getScopeValue(int x)
        {
            // Any index other than SCOPE_CURRENT yields the voltage difference, since CanScope
            // admits only these two.
            return x == SCOPE_CURRENT ? getCurrentD() : getVoltageDiffD();
        }

        public override EditInfo getEditInfo(int n)
        {
            if (n == 0)
            {
                var ei = new EditInfo("Capacitance (F)", _capacitance);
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
            // A capacitance of zero or less is ignored and the old value stays.
            if (n == 0 && ei.Value > 0)
            {
                _capacitance = ei.Value;
            }
            if (n == 1)
            {
                // Checking trapezoidal clears the backward Euler flag, and the change takes effect
                // when stamp next calls Setup.
                SetFlag(FLAG_BACK_EULER, !ei.checkbox.Checked);
            }
        }
    }
}
