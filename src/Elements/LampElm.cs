/*
 * Models an incandescent lamp as a nonlinear resistor with one thermal state. The filament's
 * resistance is linear in its temperature, and the temperature follows a first-order heat balance
 * stepped by backward Euler. startIteration turns the last kept resistance back into a temperature
 * and precomputes _a and _b. Each doStep then solves for the end-of-step resistance at the present
 * voltage and stamps a linearisation of i = v / R. calculateCurrent keeps that resistance for the
 * next step.
 */
using System;
using CrossGraphics;
using Color = CrossGraphics.Color;

namespace Circuit.Elements
{
    /// <summary>
    /// An incandescent lamp: a tungsten filament whose resistance rises linearly with its
    /// temperature, heated by the power it draws and cooled towards room temperature. Tokens:
    /// nominal power (W), nominal voltage (V), warm-up time constant (s).
    /// </summary>
    public class LampElm : CircuitElm
    {
        const double RoomTemp = 300;
        const double HotTemp = 2850;
        /// <summary>
        /// Tungsten's temperature coefficient of resistance, per kelvin.
        /// </summary>
        const double Alpha = 0.0045;
        double _nomPower, _nomVolts, _warmTime;
        /// <summary>
        /// Starts cold; reset restores this together with the cold resistance.
        /// </summary>
        double _temp = RoomTemp;
        double _resistance;
        // Within a step the temperature at its end is a + b * power (backward Euler).
        double _a, _b, _lastV;

        public LampElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st)
            : base(sim, xa, ya, xb, yb, f)
        {
            _nomPower = st.NextDouble(100);
            _nomVolts = st.NextDouble(120);
            _warmTime = st.NextDouble(0.4);
            _resistance = ColdResistance;
        }

        public override string DescriptionText { get { return "A light bulb whose filament resistance rises as it heats up."; } }
        public override string WikipediaUrl { get { return "http://en.wikipedia.org/wiki/Incandescent_light_bulb"; } }

        void Fix()
        {
            if (_nomPower <= 0)
            {
                _nomPower = 100;
            }
            if (_nomVolts <= 0)
            {
                _nomVolts = 120;
            }
            if (_warmTime <= 0)
            {
                _warmTime = 0.4;
            }
        }

        /// <summary>
        /// Resistance at full brightness: 120 V at 100 W gives 144 Ω.
        /// </summary>
        double HotResistance { get { return _nomVolts * _nomVolts / _nomPower; } }
        /// <summary>
        /// The same filament 2550 K cooler: 144 / (1 + 0.0045 × 2550) is about 11.5 Ω.
        /// </summary>
        double ColdResistance { get { return HotResistance / (1 + Alpha * (HotTemp - RoomTemp)); } }
        /// <summary>
        /// Watts lost per kelvin above room temperature: the nominal power holds it at HotTemp.
        /// </summary>
        double HeatLoss { get { return _nomPower / (HotTemp - RoomTemp); } }
        /// <summary>
        /// Chosen so that HeatCapacity / HeatLoss equals the warm-up time, which makes it the
        /// thermal time constant.
        /// </summary>
        double HeatCapacity { get { return HeatLoss * _warmTime; } }

        public override int GetTypeId()
        {
            return 181;
        }

        public override string dump()
        {
            return base.dump() + " " + DV(_nomPower) + " " + DV(_nomVolts) + " " + DV(_warmTime);
        }

        public override void UpdatePoints()
        {
            base.UpdatePoints();
            calcLeads(32);
            setBbox(point1, point2, 16);
        }

        protected override void draw(IGraphics g)
        {
            draw2Leads(g);
            var c = interpPoint(lead1, lead2, 0.5);
            // Glow starts 500 K above room temperature and is full at HotTemp: 1825 K gives 0.5,
            // drawn as pale yellow with blue at 127.
            double glow = Math.Max(0, Math.Min(1, (_temp - RoomTemp - 500) / (HotTemp - RoomTemp - 500)));
            if (glow > 0)
            {
                g.SetColor(new Color(255, 255, (int)(255 * (1 - glow))));
                g.FillOval(c.X - 16, c.Y - 16, 32, 32);
            }
            SetElementColor(g);
            drawThickCircle(g, c.X, c.Y, 16);
            // The filament: a loop from one lead to the other.
            var p1 = interpPoint(lead1, lead2, 0.3, 6);
            var p2 = interpPoint(lead1, lead2, 0.7, 6);
            setVoltageColor(g, volts[0]);
            drawThickLine(g, lead1, p1);
            setVoltageColor(g, (volts[0] + volts[1]) / 2);
            drawThickLine(g, p1, p2);
            setVoltageColor(g, volts[1]);
            drawThickLine(g, p2, lead2);
            if (Circuit.ShowValues)
            {
                drawValues(g, getShortUnitText(_nomPower, "W"), 16);
            }
            doDots(g);
            drawPosts(g);
        }

        public override void reset()
        {
            base.reset();
            _temp = RoomTemp;
            _resistance = ColdResistance;
            _lastV = 0;
        }

        public override void stamp()
        {
            // Both nodes are marked nonlinear because doStep restamps a conductance on every
            // iteration.
            Circuit.stampNonLinear(nodes[0]);
            Circuit.stampNonLinear(nodes[1]);
        }

        public override void startIteration()
        {
            // Inverts R = R0 (1 + Alpha (T - RoomTemp)) to recover the temperature from the
            // resistance calculateCurrent last kept.
            _temp = RoomTemp + (_resistance / ColdResistance - 1) / Alpha;
            double dt = Circuit.SimTimeStep;
            // From C (T' - T) / dt = P - H (T' - RoomTemp), solved for T' with P = v^2 / R.
            // HeatLoss / HeatCapacity is 1 / warm-up time, so with 0.4 s and dt 1e-5 s, d is
            // 1.000025.
            double d = 1 + dt * HeatLoss / HeatCapacity;
            _a = (_temp + dt * HeatLoss * RoomTemp / HeatCapacity) / d;
            _b = dt / HeatCapacity / d;
        }

        /// <summary>
        /// The resistance at the end of the step with v across the lamp, and its slope dR/dv:
        /// with T = a + b v^2 / R and R linear in T, R solves R^2 + B R - C v^2 = 0.
        /// </summary>
        double ResistanceAt(double v, out double slope)
        {
            double r0 = ColdResistance;
            double bb = r0 * (Alpha * (RoomTemp - _a) - 1);
            double cc = Alpha * r0 * _b;
            // The positive root. At v = 0 it equals -bb, the resistance at temperature _a, since
            // bb = -R0 (1 + Alpha (_a - RoomTemp)).
            double r = (-bb + Math.Sqrt(bb * bb + 4 * cc * v * v)) / 2;
            // Found by differentiating R^2 + bb R - cc v^2 = 0 with respect to v.
            slope = 2 * cc * v / (2 * r + bb);
            return r;
        }

        /// <summary>
        /// Newton step on i(v) = v / R(v).
        /// </summary>
        public override void doStep()
        {
            double v = volts[0] - volts[1];
            // Any change of more than 1e-6 V plus 1e-6 of |v| since the last iteration keeps the
            // solver iterating; at 120 V the tolerance is about 1.2e-4 V.
            if (Math.Abs(v - _lastV) > 1e-6 + 1e-6 * Math.Abs(v))
            {
                Circuit.Converged = false;
            }
            _lastV = v;
            double slope;
            double r = ResistanceAt(v, out slope);
            // di/dv of v / R(v), floored at 1e-9 so the stamped conductance stays positive even
            // where the computed slope is zero or negative.
            double gd = Math.Max(1e-9, 1 / r - v * slope / (r * r));
            Circuit.stampConductance(nodes[0], nodes[1], gd);
            // With gd this stamps the tangent of i(v) at v: the current v / R minus the part gd *
            // v that the conductance already carries.
            Circuit.stampCurrentSource(nodes[0], nodes[1], v / r - gd * v);
        }

        public override void calculateCurrent()
        {
            double slope;
            // Kept as the state that startIteration turns back into a temperature on the next
            // step.
            _resistance = ResistanceAt(volts[0] - volts[1], out slope);
            current = (volts[0] - volts[1]) / _resistance;
        }

        public override void getInfo(string[] arr)
        {
            arr[0] = "Lamp";
            arr[1] = "I = " + getCurrentDText(getCurrent());
            arr[2] = "Vd = " + getVoltageDText(getVoltageDiff());
            arr[3] = "R = " + getUnitText(_resistance, "\u03a9");
            arr[4] = "P = " + getUnitText(getPower(), "W");
            arr[5] = "T = " + ((int)_temp) + " K";
        }

        public override bool CanScope(int x)
        {
            // Indices 3, 4 and 5 add resistance, power and temperature.
            return x >= SCOPE_CURRENT && x <= 5;
        }

        public override double getScopeValue(int x)
        {
            switch (x)
            {
                case SCOPE_CURRENT:
                    return getCurrentD();
                case SCOPE_VOLTAGE_DIFF:
                    return getVoltageDiffD();
                case 3:
                    return _resistance;
                case 4:
                    return getPower();
            }
            return _temp;
        }

        public override string getScopeUnits(int x)
        {
            return x == SCOPE_CURRENT ? "A" : x == SCOPE_VOLTAGE_DIFF ? "V" : x == 3 ? "\u03a9" : x == 4 ? "W" : "K";
        }

        public override EditInfo getEditInfo(int n)
        {
            switch (n)
            {
                case 0:
                    return new EditInfo("Nominal Power (W)", _nomPower) { IsPositive = true };
                case 1:
                    return new EditInfo("Nominal Voltage (V)", _nomVolts) { IsPositive = true };
                case 2:
                    return new EditInfo("Warmup Time (s)", _warmTime) { IsPositive = true };
            }
            return null;
        }

        public override void setEditValue(int n, EditInfo ei)
        {
            switch (n)
            {
                case 0:
                    _nomPower = ei.Value;
                    break;
                case 1:
                    _nomVolts = ei.Value;
                    break;
                case 2:
                    _warmTime = ei.Value;
                    break;
            }
            // After any edit, a non-positive power, voltage or warm-up time falls back to its
            // default.
            Fix();
        }
    }
}
