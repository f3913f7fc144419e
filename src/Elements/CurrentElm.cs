/*
 * Models a current source whose value comes from the inherited waveform settings. The constructor
 * reads those settings from the token stream, and dump writes them back in the same order so a
 * saved circuit reloads unchanged. A DC source puts its fixed current into the matrix once in
 * stamp. Any other waveform only flags its two nodes' right-hand sides in stamp, and doStep
 * restamps the current from GetWaveformValue on every step.
 */
using System;
using CrossGraphics;

namespace Circuit.Elements
{
    /// <summary>
    /// A current source pushing its current from post 0 through itself out of post 1. Tokens:
    /// current (A), waveform, then as the voltage source: frequency, offset, phase, duty cycle
    /// and the expression. "0.5 6" is a dependent source whose i(t) starts as 0.5 A.
    /// </summary>
    public class CurrentElm : WaveformElm
    {
        /// <summary>
        /// Arrow outline built by UpdatePoints and drawn by both DrawDC and DrawDependentInterior,
        /// so it must be rebuilt whenever the leads move.
        /// </summary>
        CircuitPoint[] _arrow;

        public CurrentElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st)
            : base(sim, xa, ya, xb, yb, f, st)
        {
            maxValue = st.NextDouble(0.01);
            // Clamped to 0..WF_DEPENDENT, so an out-of-range token becomes the nearest valid
            // waveform instead of an unknown one.
            waveform = Math.Max(0, Math.Min(WF_DEPENDENT, st.NextInt(WF_DC)));
            frequency = st.NextDouble(40);
            bias = st.NextDouble(0);
            phaseShift = st.NextDouble(0);
            dutyCycle = st.NextDouble(0.5);
            // Unescaped because dump escapes the expression, which keeps spaces inside it from
            // splitting it into several tokens.
            _customExpressionText = Uri.UnescapeDataString(st.NextToken(""));
            if (waveform == WF_DEPENDENT && _customExpressionText.Length == 0)
            {
                // Fallback so a dependent source always has an expression to evaluate, formatted
                // by DV just as dump formats numbers.
                _customExpressionText = DV(maxValue);
            }
        }

        public override string DescriptionText { get { return "Active element whose current is independent of the voltage across it."; } }
        public override string WikipediaUrl { get { return "http://en.wikipedia.org/wiki/Current_source"; } }

        public override int GetTypeId()
        {
            return 'i';
        }

        public override string dump()
        {
            // The field order must match the reads in the constructor; the expression goes last.
            return base.dump() + " " + DV(maxValue) + " " + DV(waveform) + " " + DV(frequency) + " " + DV(bias) + " " +
                DV(phaseShift) + " " + DV(dutyCycle) + " " + Uri.EscapeDataString(_customExpressionText);
        }

        protected override int DCSize { get { return 32; } }

        public override void UpdatePoints()
        {
            base.UpdatePoints();
            _arrow = MakeArrow(interpPoint(lead1, lead2, 0.3), interpPoint(lead1, lead2, 0.7), 0.6, 5);
        }

        protected override void DrawDC(IGraphics g)
        {
            var c = interpPoint(lead1, lead2, 0.5);
            setVoltageColor(g, (volts[0] + volts[1]) / 2);
            drawThickCircle(g, c.X, c.Y, 16);
            DrawArrow(g, _arrow);
            if (Circuit.ShowValues)
            {
                // The label adds bias to maxValue, so a 1 A source with a 0.2 A offset shows 1.2
                // A.
                drawValues(g, getShortUnitText(maxValue + bias, "A"), 16);
            }
        }

        protected override void DrawDependentInterior(IGraphics g)
        {
            DrawArrow(g, _arrow);
        }

        /// <summary>
        /// A source has no resistance between its posts.
        /// </summary>
        public override bool getConnection(int n1, int n2)
        {
            return false;
        }

        public override void stamp()
        {
            // For DC the current is fixed here for the whole run, and doStep then does nothing.
            if (waveform == WF_DC)
            {
                current = GetWaveformValue();
                Circuit.stampCurrentSource(nodes[0], nodes[1], current);
            }
            else
            {
                // Non-DC currents change every step, so only the right-hand side entries are
                // flagged here and doStep supplies the value.
                Circuit.stampRightSide(nodes[0]);
                Circuit.stampRightSide(nodes[1]);
            }
        }

        public override void doStep()
        {
            if (waveform != WF_DC)
            {
                current = GetWaveformValue();
                Circuit.stampCurrentSource(nodes[0], nodes[1], current);
            }
        }

        public override double getVoltageDiff()
        {
            return volts[1] - volts[0];
        }

        public override void getInfo(string[] arr)
        {
            arr[0] = waveform == WF_DC ? "Current Source" : waveform == WF_DEPENDENT ? "Dependent Current Source" : "AC Current Source";
            arr[1] = "I = " + getCurrentText(getCurrent());
            arr[2] = "Vd = " + getVoltageText(getVoltageDiff());
            arr[3] = "P = " + getUnitText(getPower(), "W");
            // Only periodic waveforms fill arr[4]; DC and dependent sources leave it untouched.
            if (waveform != WF_DC && waveform != WF_DEPENDENT)
            {
                arr[4] = "f = " + getUnitText(frequency, "Hz");
            }
        }

        public override bool CanScope(int x)
        {
            return x == SCOPE_CURRENT || x == SCOPE_VOLTAGE_DIFF;
        }

        public override double getScopeValue(int x)
        {
            return x == SCOPE_CURRENT ? getCurrent() : getVoltageDiff();
        }

        public override EditInfo getEditInfo(int n)
        {
            if (n == 0)
            {
                if (waveform == WF_DEPENDENT)
                {
                    return new EditInfo("i(t)", _customExpressionText);
                }
                // Only field 0 is replaced here; every other index goes to WaveformElm.
                return new EditInfo(waveform == WF_DC ? "Current (A)" : "Amplitude (A)", maxValue);
            }
            return base.getEditInfo(n);
        }
    }
}
