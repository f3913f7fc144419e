/*
 * Models a two-terminal voltage source whose value comes from the waveform base class. The
 * constructor parses it from a tokenizer, and dump writes the same fields back. A DC source stamps
 * its fixed voltage once in stamp. Every other waveform stamps the source without a value, and
 * doStep pushes the current waveform value at each step, so both methods must branch on the same
 * WF_DC test. The info, scope and edit hooks report current, voltage difference and power from the
 * node voltages and the source current.
 */
using System;
using CrossGraphics;

namespace Circuit.Elements
{
    public class VoltageElm : WaveformElm
    {
        /// <summary>
        /// When this flag is set at load, it is cleared and turned into a phaseShift of PI/2, so
        /// the flag itself is never kept on the element.
        /// </summary>
        const int FLAG_COS = 2;
        CircuitPoint _dependentPlusPoint;
        CircuitPoint _dependentMinusPoint;

        public VoltageElm(CirSim sim, int xa, int ya, int xb, int yb, int f,
                          StringTokenizer st)
            : base(sim, xa, ya, xb, yb, f, st)
        {
            DrawsSquarePost0 = false;
            // Tokens are read in the same order dump writes them, so reordering either side breaks
            // loading of saved circuits.
            waveform = st.NextInt(WF_DC);
            frequency = st.NextDouble(1);
            maxValue = st.NextDouble(5);
            bias = st.NextDouble(0);
            phaseShift = st.NextDouble(0);
            dutyCycle = st.NextDouble(0.5);
            if (IsFlagSet(FLAG_COS))
            {
                ClearFlag(FLAG_COS);
                phaseShift = Math.PI/2;
            }

            if (waveform == WF_DEPENDENT)
            {
                // Only dependent sources read the expression token. It is unescaped here because
                // dump escapes it, which keeps spaces out of the space-separated line.
                _customExpressionText = Uri.UnescapeDataString (st.NextToken(""));
            }

            // Runs after every field is parsed, so reset sees the loaded waveform settings.
            reset();
        }

        public override string DescriptionText { get { return "Active element whose voltage is independent of the current."; } }
        public override string WikipediaUrl { get { return "http://en.wikipedia.org/wiki/Voltage_source"; } }
        public override int GetTypeId() { return TYPE_VOLTAGE_ELM; }
        public override string dump()
        {
            // The escaped expression is written for every waveform, but the constructor reads it
            // back only when the waveform is WF_DEPENDENT.
            return base.dump() + " " + DV (waveform) + " " + DV(frequency) + " " + DV(maxValue) + " " +
                   DV(bias) + " " + DV(phaseShift) + " " + DV(dutyCycle) + " " + Uri.EscapeDataString (_customExpressionText);
        }

        public override void reset()
        {
            base.reset();
            wf = 0;
        }

        public override void stamp()
        {
            // Base stamping runs first. A DC source then fixes its value here, and other waveforms
            // leave the value to doStep.
            base.stamp();
            // DC voltage source
            if (waveform == WF_DC)
                Circuit.stampVoltageSource(nodes[0], nodes[1], voltSource, (getVoltage()));
            else
                Circuit.stampVoltageSource(nodes[0], nodes[1], voltSource);
        }

        public override void doStep()
        {
            // DC is skipped because its value was already stamped once.
            if (waveform != WF_DC)
                Circuit.updateVoltageSource(nodes[0], nodes[1], voltSource, getVoltage());
        }

        protected virtual double getVoltage()
        {
            return GetWaveformValue();
        }

        public override int getVoltageSourceCount()
        {
            return 1;
        }

        public override double getPower()
        {
            // With volts[1] = 5, volts[0] = 0 and voltSourceCurrent = 0.2, getVoltageDiff gives 5,
            // so the power is -5 * 0.2 = -1 W.
            return -getVoltageDiff()*voltSourceCurrent;
        }

        public override double getVoltageDiff()
        {
            return volts[1] - volts[0];
        }

        protected override int DCSize { get { return 8; } }

        public override void UpdatePoints()
        {
            base.UpdatePoints();
            // New points are built on each layout, so the + and - labels follow the current lead
            // positions at fractions 0.7 and 0.3 between lead1 and lead2.
            _dependentPlusPoint = new CircuitPoint();
            _dependentMinusPoint = new CircuitPoint();

            interpPoint(lead1, lead2, _dependentPlusPoint, 0.7);
            interpPoint(lead1, lead2, _dependentMinusPoint, 0.3);
        }

        protected override void DrawDependentInterior(IGraphics g)
        {
            drawCenteredText(g, "+", _dependentPlusPoint.X,
                             _dependentPlusPoint.Y, true,false);
            drawCenteredText(g, "-", _dependentMinusPoint.X,
                             _dependentMinusPoint.Y, true, false);
        }

        protected override void DrawDC(IGraphics g)
        {
            CircuitPointD cr2 = new CircuitPointD(lead1);
            CircuitPointD cl2 = new CircuitPointD(lead2);
            CircuitPointD cr = cr2;
            CircuitPointD cl = cl2;
            setPowerColor(g, false);
            // One line is drawn at lead1 coloured by volts[0], then one at lead2 coloured by
            // volts[1] using the larger spread FLIPHEIGHT.
            setVoltageColor(g, volts[0]);
            CircuitPointD.InterpPoint2(ref cr2, ref cl2, out cr, out cl, 0.0D, 10.0D);
            drawThickLine(g, ref cr, ref cl);
            setVoltageColor(g, volts[1]);
            int FLIPHEIGHT = 16;
            CircuitPointD.InterpPoint2(ref cr2, ref cl2, out cr, out cl, 1.0D, FLIPHEIGHT);
            drawThickLine(g, ref cr, ref cl);
            if (Circuit.ShowValues)
            {
                // The label shows the waveform value, not the measured node difference.
                double v = GetWaveformValue();
                String s = getShortUnitText(v, "V");
                drawValues(g, s, FLIPHEIGHT);
            }
        }

        public override void getInfo(String[] arr)
        {
            switch (waveform)
            {
                case WF_DC:
                    arr[0] = "DC Source";
                    break;
                case WF_AC:
                    arr[0] = "AC Source";
                    break;
                case WF_SQUARE:
                    arr[0] = "Square Wave Source";
                    break;
                case WF_PULSE:
                    arr[0] = "Pulse Source";
                    break;
                case WF_SAWTOOTH:
                    arr[0] = "Sawtooth Source";
                    break;
                case WF_TRIANGLE:
                    arr[0] = "Triangle Source";
                    break;
                case WF_DEPENDENT:
                    arr[0] = "Dependent Source";
                    break;
            }
            arr[1] = "I = " + getCurrentText(getCurrent());
            arr[2] = "Vd = " + getVoltageText(getVoltageDiff());
            // Periodic waveforms list frequency, amplitude and either the offset or the
            // wavelength. DC and dependent sources list only power, in arr[3].
            if (waveform != WF_DC && waveform != WF_DEPENDENT)
            {
                arr[3] = "f = " + getUnitText(frequency, "Hz");
                arr[4] = "A = " + getVoltageText(maxValue);
                int i = 5;
                if (bias != 0) { arr[i++] = "Voff = " + getVoltageText(bias); }
                else
                {
                    // Wavelength is shown only when bias is zero and the frequency is above 500
                    // Hz. 2.9979e8 is the speed of light in m/s, so 1 MHz gives about 299.8 m.
                    if (frequency > 500) { arr[i++] = "wavelength = " + getUnitText(2.9979e8 / frequency, "m"); }
                }
                // i is 6 after the increment, so power lands in arr[5].
                arr[i++] = "P = " + getUnitText(getPower(), "W");
            }
            else
            {
                arr[3] = "P = " + getUnitText(getPower(), "W");
            }
        }

        public override bool CanScope(int x)
        {
            // This accepts the whole closed range of ids, but getScopeValue returns 0 for any id
            // other than these two.
            return x >= SCOPE_CURRENT && x <= SCOPE_VOLTAGE_DIFF;
        }

        public override double getScopeValue(int x)
        {
            switch (x)
            {
                case SCOPE_CURRENT:
                    return getCurrent();
                case SCOPE_VOLTAGE_DIFF:
                    return getVoltageDiff();
            }
            return 0;
        }

        public override EditInfo getEditInfo(int n)
        {
            // Field 0 edits the expression text for dependent sources and maxValue for all other
            // waveforms. The label reads Voltage only for DC, and other indexes go to the base.
            if (n == 0)
            {
                if (waveform == WF_DEPENDENT)
                {
                    return new EditInfo("v(t)", _customExpressionText);
                }
                else
                {
                    return new EditInfo(waveform != WF_DC ? "Amplitude (V)" : "Voltage", maxValue);
                }
            }
            return base.getEditInfo(n);
        }
    }
}
