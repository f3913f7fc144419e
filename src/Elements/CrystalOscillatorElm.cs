/*
 * Simulates a quartz crystal with two internal nodes: an inductor from post 0 to node 2, the
 * series capacitance from node 2 to node 3, and a resistor from node 3 to post 1. The parallel
 * capacitance runs straight across the two posts. The inductor and both capacitors are companion
 * models whose stamp, startIteration and doStep calls are forwarded together, always on the same
 * node pairs. calculateCurrent reads the branch current from the inductor and adds the parallel
 * capacitor's current to give the terminal current.
 */
using System;
using CrossGraphics;

namespace Circuit.Elements
{
    /// <summary>
    /// A quartz crystal: the motional branch, a series inductance, capacitance and resistance,
    /// in parallel with the holder's capacitance. It resonates in series at 1/(2 pi sqrt(L Cs)).
    /// Tokens: series capacitance, parallel capacitance, inductance, resistance.
    /// </summary>
    public class CrystalOscillatorElm : CircuitElm
    {
        readonly Inductor _ind = new Inductor();
        readonly Capacitor _seriesCap = new Capacitor();
        readonly Capacitor _parallelCap = new Capacitor();
        double _seriesC, _parallelC, _inductance, _resistance;
        /// <summary>
        /// The inductor current from the last calculateCurrent; it is handed to Setup when the
        /// element is stamped, and reset clears it.
        /// </summary>
        double _seriesCurrent;
        CircuitPoint[] _plate1, _plate2, _body;

        public CrystalOscillatorElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st)
            : base(sim, xa, ya, xb, yb, f)
        {
            // A 32.768 kHz watch crystal.
            _seriesC = st.NextDouble(3e-15);
            _parallelC = st.NextDouble(1.5e-12);
            _inductance = st.NextDouble(7863);
            _resistance = st.NextDouble(30e3);
        }

        public override string DescriptionText { get { return "A piezoelectric resonator with a very sharp series resonance, used to set the frequency of oscillators."; } }
        public override string WikipediaUrl { get { return "http://en.wikipedia.org/wiki/Crystal_oscillator"; } }

        /// <summary>
        /// Runs after every edit and replaces any non-positive value with its default, so the
        /// values under the square root in SeriesResonance stay positive.
        /// </summary>
        void Fix()
        {
            if (_seriesC <= 0)
            {
                _seriesC = 3e-15;
            }
            if (_parallelC <= 0)
            {
                _parallelC = 1.5e-12;
            }
            if (_inductance <= 0)
            {
                _inductance = 7863;
            }
            if (_resistance <= 0)
            {
                _resistance = 30e3;
            }
        }

        /// <summary>
        /// With the defaults, L·Cs = 7863 × 3e-15 ≈ 2.36e-11, its square root is about 4.86e-6, and
        /// 1 / (2π × 4.86e-6) ≈ 32.77 kHz; the parallel capacitance does not enter.
        /// </summary>
        double SeriesResonance { get { return 1 / (2 * Math.PI * Math.Sqrt(_inductance * _seriesC)); } }

        public override int GetTypeId()
        {
            return 283;
        }

        public override string dump()
        {
            return base.dump() + " " + DV(_seriesC) + " " + DV(_parallelC) + " " + DV(_inductance) + " " + DV(_resistance);
        }

        /// <summary>
        /// Node 2 is between the inductance and the series capacitance, node 3 between that and
        /// the resistance.
        /// </summary>
        public override int getInternalNodeCount()
        {
            return 2;
        }

        public override void UpdatePoints()
        {
            base.UpdatePoints();
            calcLeads(24);
            _plate1 = newPointArray(2);
            _plate2 = newPointArray(2);
            _body = newPointArray(4);
            // The plates sit at the two lead ends, 14 pixels to each side of the axis, which is
            // wider than the body between them.
            interpPoint2(lead1, lead2, _plate1[0], _plate1[1], 0, 14);
            interpPoint2(lead1, lead2, _plate2[0], _plate2[1], 1, 14);
            interpPoint2(lead1, lead2, _body[0], _body[1], 0.25, 9);
            // The second pair is given in reverse so that the four points go round the rectangle,
            // which runs from a quarter to three quarters along the leads and 9 pixels to each
            // side.
            interpPoint2(lead1, lead2, _body[3], _body[2], 0.75, 9);
            setBbox(point1, point2, 14);
        }

        protected override void draw(IGraphics g)
        {
            draw2Leads(g);
            setVoltageColor(g, volts[0]);
            drawThickLine(g, _plate1[0], _plate1[1]);
            setVoltageColor(g, volts[1]);
            drawThickLine(g, _plate2[0], _plate2[1]);
            SetElementColor(g);
            g.DrawPolygon(createPolygon(_body), ThickLineWidth);
            if (Circuit.ShowValues)
            {
                drawValues(g, getShortUnitText(SeriesResonance, "Hz"), 14);
            }
            doDots(g);
            drawPosts(g);
        }

        public override void reset()
        {
            base.reset();
            _ind.Reset();
            _seriesCap.Reset();
            _parallelCap.Reset();
            _seriesCurrent = 0;
        }

        public override void stamp()
        {
            // The inductor is set up with _seriesCurrent, the last computed branch current, which
            // reset returns to zero.
            _ind.Setup(_inductance, _seriesCurrent, false);
            _ind.Stamp(Circuit, nodes[0], nodes[2]);
            // Passing false gives the method that CapacitorElm uses when its backward Euler flag
            // is clear, the trapezoidal one.
            _seriesCap.Setup(_seriesC, false);
            _seriesCap.Stamp(Circuit, nodes[2], nodes[3]);
            // The resistor is linear and keeps no per-step state, so it is stamped only here.
            Circuit.stampResistor(nodes[3], nodes[1], _resistance);
            _parallelCap.Setup(_parallelC, false);
            _parallelCap.Stamp(Circuit, nodes[0], nodes[1]);
        }

        public override void startIteration()
        {
            _ind.StartIteration();
            _seriesCap.StartIteration();
            _parallelCap.StartIteration();
        }

        public override void doStep()
        {
            // Each model is stepped on the same node pair it was stamped on, and these pairs must
            // match the ones in stamp and calculateCurrent.
            _ind.DoStep(Circuit, nodes[0], nodes[2]);
            _seriesCap.DoStep(Circuit, nodes[2], nodes[3]);
            _parallelCap.DoStep(Circuit, nodes[0], nodes[1]);
        }

        public override void calculateCurrent()
        {
            // The inductor carries the whole branch current, since the series capacitance and the
            // resistor are in series with it.
            _seriesCurrent = _ind.CalculateCurrent(volts[0], volts[2]);
            _seriesCap.SetNodeVoltages(volts[2], volts[3]);
            _seriesCap.CalculateCurrent(volts[2], volts[3]);
            _parallelCap.SetNodeVoltages(volts[0], volts[1]);
            // The terminal current is the branch current plus the holder capacitance's current,
            // both taken from post 0 toward post 1.
            current = _seriesCurrent + _parallelCap.CalculateCurrent(volts[0], volts[1]);
        }

        public override void getInfo(string[] arr)
        {
            arr[0] = "Crystal";
            arr[1] = "I = " + getCurrentDText(getCurrent());
            arr[2] = "Vd = " + getVoltageDText(getVoltageDiff());
            arr[3] = "f = " + getUnitText(SeriesResonance, "Hz");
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
            switch (n)
            {
                case 0:
                    return new EditInfo("Series Capacitance (F)", _seriesC) { IsPositive = true };
                case 1:
                    return new EditInfo("Parallel Capacitance (F)", _parallelC) { IsPositive = true };
                case 2:
                    return new EditInfo("Inductance (H)", _inductance) { IsPositive = true };
                case 3:
                    return new EditInfo("Resistance (\u03a9)", _resistance) { IsPositive = true };
            }
            return null;
        }

        public override void setEditValue(int n, EditInfo ei)
        {
            switch (n)
            {
                case 0:
                    _seriesC = ei.Value;
                    break;
                case 1:
                    _parallelC = ei.Value;
                    break;
                case 2:
                    _inductance = ei.Value;
                    break;
                case 3:
                    _resistance = ei.Value;
                    break;
            }
            Fix();
        }
    }
}
