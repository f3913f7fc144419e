/*
 * Simulates a photovoltaic cell as a fixed current source in parallel with an exponential diode,
 * solved by Newton iteration. stamp places the constant photocurrent and marks both nodes
 * nonlinear. doStep limits the diode voltage against the last iterate, flags non-convergence when
 * it moves, and stamps the diode's linearised conductance and current. calculateCurrent then gives
 * the terminal current from the solved voltage. _lastVd carries the iterate between calls and is
 * zeroed by reset.
 */
using System;
using CrossGraphics;

namespace Circuit.Elements
{
    /// <summary>
    /// A solar cell: the light's photocurrent flowing out of post 1 (+), in parallel with a
    /// diode from post 1 to post 0. Open, it settles at n Vt ln(Isc / Is + 1). Tokens:
    /// short-circuit current (A), diode saturation current (A), ideality factor.
    /// </summary>
    public class SolarCellElm : CircuitElm
    {
        /// <summary>
        /// Shunt conductance added to the diode, so the stamped conductance stays at least 1e-12 S
        /// even under deep reverse bias where the exponential vanishes.
        /// </summary>
        const double Gmin = 1e-12;
        double _isc, _is, _n;
        double _lastVd;
        CircuitPoint[] _cell1, _cell2, _arrow1, _arrow2;

        public SolarCellElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st)
            : base(sim, xa, ya, xb, yb, f)
        {
            _isc = st.NextDouble(0.5);
            _is = st.NextDouble(1e-10);
            _n = st.NextDouble(1);
        }

        public override string DescriptionText { get { return "Turns light into electricity: a photocurrent source in parallel with a diode."; } }
        public override string WikipediaUrl { get { return "http://en.wikipedia.org/wiki/Solar_cell"; } }

        /// <summary>
        /// A negative photocurrent becomes 0, and a non-positive saturation current or ideality
        /// factor returns to its default, since NVt divides the diode voltage and Is scales the
        /// exponential.
        /// </summary>
        void Fix()
        {
            _isc = Math.Max(0, _isc);
            if (_is <= 0)
            {
                _is = 1e-10;
            }
            if (_n <= 0)
            {
                _n = 1;
            }
        }

        /// <summary>
        /// Slope of the diode exponential; with the defaults the open-circuit voltage is about
        /// ln(0.5 / 1e-10 + 1) ≈ 22.3 times this value.
        /// </summary>
        double NVt { get { return _n * Diode.ThermalVoltage; } }

        public override int GetTypeId()
        {
            return 284;
        }

        public override string dump()
        {
            return base.dump() + " " + DV(_isc) + " " + DV(_is) + " " + DV(_n);
        }

        public override double getVoltageDiff()
        {
            // Measured from post 0 to post 1, so it is positive when the cell drives post 1 above
            // post 0.
            return volts[1] - volts[0];
        }

        public override void UpdatePoints()
        {
            base.UpdatePoints();
            calcLeads(8);
            _cell1 = newPointArray(2);
            _cell2 = newPointArray(2);
            interpPoint2(lead1, lead2, _cell1[0], _cell1[1], 0, 8);
            interpPoint2(lead1, lead2, _cell2[0], _cell2[1], 1, 16);
            _arrow1 = MakeArrow(interpPoint(lead1, lead2, -1, 34), interpPoint(lead1, lead2, 0, 22), 0.8, 3);
            _arrow2 = MakeArrow(interpPoint(lead1, lead2, 0, 34), interpPoint(lead1, lead2, 1, 22), 0.8, 3);
            setBbox(point1, point2, 34);
        }

        protected override void draw(IGraphics g)
        {
            draw2Leads(g);
            setVoltageColor(g, volts[0]);
            drawThickLine(g, _cell1[0], _cell1[1]);
            setVoltageColor(g, volts[1]);
            drawThickLine(g, _cell2[0], _cell2[1]);
            SetElementColor(g);
            DrawArrow(g, _arrow1);
            DrawArrow(g, _arrow2);
            if (Circuit.ShowValues)
            {
                drawValues(g, getShortUnitText(_isc, "A"), 16);
            }
            doDots(g);
            drawPosts(g);
        }

        public override void reset()
        {
            base.reset();
            _lastVd = 0;
        }

        public override void stamp()
        {
            Circuit.stampCurrentSource(nodes[0], nodes[1], _isc);
            Circuit.stampNonLinear(nodes[0]);
            Circuit.stampNonLinear(nodes[1]);
        }

        public override void doStep()
        {
            // A Newton step is kept from jumping far up the diode's exponential.
            double vd = Diode.Limit(volts[1] - volts[0], _lastVd, Diode.CriticalVoltage(_is, NVt), NVt);
            // Any change above 1 µV marks the solution as not converged.
            if (Math.Abs(vd - _lastVd) > 1e-6)
            {
                Circuit.Converged = false;
            }
            _lastVd = vd;
            double e = Math.Exp(vd / NVt);
            // Linearisation: the diode current near vd is id + gd (v - vd), so gd is stamped as a
            // conductance and id - gd vd as a constant current.
            double gd = _is * e / NVt + Gmin;
            double id = _is * (e - 1) + Gmin * vd;
            // The diode's current flows from post 1 through the cell to post 0.
            Circuit.stampConductance(nodes[1], nodes[0], gd);
            Circuit.stampCurrentSource(nodes[1], nodes[0], id - gd * vd);
        }

        public override void calculateCurrent()
        {
            double vd = volts[1] - volts[0];
            // Terminal current leaving post 1: photocurrent minus the diode and shunt currents. At
            // vd = 0 it equals _isc, and it falls to zero at the open-circuit voltage.
            current = _isc - _is * (Math.Exp(vd / NVt) - 1) - Gmin * vd;
        }

        public override double getPower()
        {
            // Positive when the cell delivers power, that is when current leaves post 1 while post
            // 1 is above post 0.
            return getVoltageDiff() * current;
        }

        public override void getInfo(string[] arr)
        {
            arr[0] = "Solar Cell";
            arr[1] = "I = " + getCurrentDText(getCurrent());
            arr[2] = "Vd = " + getVoltageDText(getVoltageDiff());
            arr[3] = "P = " + getUnitText(getPower(), "W");
            arr[4] = "Isc = " + getCurrentText(_isc);
        }

        public override bool CanScope(int x)
        {
            // Any accepted index that is neither current nor voltage difference shows power, in
            // watts.
            return x >= SCOPE_CURRENT && x <= 3;
        }

        public override double getScopeValue(int x)
        {
            return x == SCOPE_CURRENT ? getCurrentD() : x == SCOPE_VOLTAGE_DIFF ? getVoltageDiffD() : getPower();
        }

        public override string getScopeUnits(int x)
        {
            return x == SCOPE_CURRENT ? "A" : x == SCOPE_VOLTAGE_DIFF ? "V" : "W";
        }

        public override EditInfo getEditInfo(int n)
        {
            switch (n)
            {
                case 0:
                    return new EditInfo("Short-Circuit Current (A)", _isc) { IsPositive = true };
                case 1:
                    return new EditInfo("Saturation Current (A)", _is) { IsPositive = true };
                case 2:
                    return new EditInfo("Ideality Factor", _n) { IsPositive = true };
            }
            return null;
        }

        public override void setEditValue(int n, EditInfo ei)
        {
            switch (n)
            {
                case 0:
                    _isc = ei.Value;
                    break;
                case 1:
                    _is = ei.Value;
                    break;
                case 2:
                    _n = ei.Value;
                    break;
            }
            // Fix runs after every edit, so a zero or negative entry is replaced before it reaches
            // the solver.
            Fix();
        }
    }
}
