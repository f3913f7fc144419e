/*
 * Shared base for sources whose value follows a waveform of simulated time. GetWaveformValue
 * combines the circuit's time with frequency, amplitude, bias, phase and duty cycle, and stores
 * the result in wf. For the dependent waveform it evaluates an expression instead, parsed lazily
 * and parsed again after each edit or reset. Drawing uses a circle with a small waveform icon, or
 * a diamond for the dependent case, and leaves the DC symbol and the diamond's interior to
 * subclasses. The edit methods set fields 0 to 5, and a change of waveform also changes which
 * fields exist.
 */
using System;
using System.Globalization;
using System.Linq;
using CrossGraphics;

namespace Circuit.Elements
{
    /// <summary>
    /// Base of the sources that follow a waveform: DC, AC, square, triangle, sawtooth, pulse, or
    /// a dependent source following an expression. It reads no tokens itself.
    /// </summary>
    public abstract class WaveformElm : CircuitElm
    {
        protected const int WF_DC = 0;
        protected const int WF_AC = 1;
        protected const int WF_SQUARE = 2;
        protected const int WF_TRIANGLE = 3;
        protected const int WF_SAWTOOTH = 4;
        protected const int WF_PULSE = 5;
        protected const int WF_DEPENDENT = 6;
        protected const int TYPE_VOLTAGE_ELM = 'v';

        /// <summary>
        /// Indexes match the WF_ constants, so the selected index in the dialog becomes the
        /// waveform directly.
        /// </summary>
        static readonly string[] WaveformNames = { "DC", "AC", "Square Wave", "Triangle", "Sawtooth", "Pulse", "Dependent" };

        protected int waveform;
        protected double frequency, maxValue, bias, phaseShift, dutyCycle;
        /// <summary>
        /// The waveform's last value.
        /// </summary>
        protected double wf;
        protected string _customExpressionText = "";
        Expression _customExpression;
        bool _customExpressionParsed;
        const int CircleSize = 16;

        protected WaveformElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st)
            : base(sim, xa, ya, xb, yb, f)
        {
        }

        /// <summary>
        /// The value at the circuit's time: bias plus the waveform at amplitude maxValue.
        /// </summary>
        protected double GetWaveformValue()
        {
            // Without a circuit the value is taken at time zero.
            double t = Circuit != null ? Circuit.SimTime : 0;
            double w = 2 * Math.PI * frequency * t + phaseShift;
            // ph is the phase reduced to one period. C# % keeps the sign of the dividend, so a
            // negative phase shift can give a negative remainder; for w = -π/2, ph becomes 3π/2.
            double ph = w % (2 * Math.PI);
            if (ph < 0)
            {
                ph += 2 * Math.PI;
            }
            switch (waveform)
            {
                case WF_DC:
                    wf = maxValue + bias;
                    break;
                case WF_AC:
                    // The sine takes the unreduced w, since it is periodic already.
                    wf = Math.Sin(w) * maxValue + bias;
                    break;
                case WF_SQUARE:
                    // The output is at bias + maxValue until ph passes 2π·dutyCycle, then at bias
                    // - maxValue. With a duty cycle of 0.25, it is high for the first quarter of
                    // each period.
                    wf = bias + (ph > 2 * Math.PI * dutyCycle ? -maxValue : maxValue);
                    break;
                case WF_TRIANGLE:
                    // Rises from -maxValue at ph = 0 to +maxValue at ph = π, then falls back; at
                    // ph = π/2 the output equals bias.
                    wf = bias + (ph < Math.PI ? ph * (2 / Math.PI) - 1 : 3 - ph * (2 / Math.PI)) * maxValue;
                    break;
                case WF_SAWTOOTH:
                    // Climbs linearly from bias - maxValue at ph = 0 toward bias + maxValue as ph
                    // nears 2π.
                    wf = bias + ph * (maxValue / Math.PI) - maxValue;
                    break;
                case WF_PULSE:
                    // Unlike the square wave, a pulse only swings between bias and bias +
                    // maxValue.
                    wf = ph < 2 * Math.PI * dutyCycle ? maxValue + bias : bias;
                    break;
                case WF_DEPENDENT:
                    wf = EvalCustomExpression(t);
                    break;
                default:
                    wf = 0;
                    break;
            }
            return wf;
        }

        /// <summary>
        /// The expression is parsed once per edit; text that does not parse gives 0.
        /// </summary>
        double EvalCustomExpression(double t)
        {
            // Parsing waits for the first evaluation so that the named elements can be collected
            // from the circuit at that point.
            if (!_customExpressionParsed)
            {
                // Only named elements with the same DependentContext can be referred to by the
                // expression.
                var elms = Circuit.NamedElements.Where(e => e.DependentContext == DependentContext).ToList();
                // Parsed with the current culture, so numbers in the text use the user's decimal
                // separator.
                _customExpression = Expression.Parse(_customExpressionText, elms, CultureInfo.CurrentCulture);
                _customExpressionParsed = true;
            }
            return _customExpression != null ? _customExpression.Eval(t) : 0;
        }

        /// <summary>
        /// The gap between the leads for the DC symbol; subclasses can widen it.
        /// </summary>
        protected virtual int DCSize { get { return 8; } }

        public override void UpdatePoints()
        {
            base.UpdatePoints();
            // Non-DC waveforms leave a gap of twice CircleSize, 32 pixels, for the circle.
            calcLeads(waveform == WF_DC ? DCSize : 2 * CircleSize);
            setBbox(point1, point2, CircleSize);
        }

        public override void reset()
        {
            base.reset();
            _customExpressionParsed = false;
        }

        protected override void draw(IGraphics g)
        {
            draw2Leads(g);
            if (waveform == WF_DC)
            {
                DrawDC(g);
            }
            else
            {
                var c = interpPoint(lead1, lead2, 0.5);
                // The symbol takes the colour of the average of the two end voltages.
                setVoltageColor(g, (volts[0] + volts[1]) / 2);
                if (waveform == WF_DEPENDENT)
                {
                    var p = newPointArray(4);
                    // p[0] and p[2] lie CircleSize to either side of the midpoint, and the leads
                    // form the other two corners, giving a diamond.
                    interpPoint2(lead1, lead2, p[0], p[2], 0.5, CircleSize);
                    p[1] = lead1;
                    p[3] = lead2;
                    g.DrawPolygon(createPolygon(new[] { p[1], p[0], p[3], p[2] }), ThickLineWidth);
                    DrawDependentInterior(g);
                }
                else
                {
                    drawThickCircle(g, c.X, c.Y, CircleSize);
                    DrawWaveform(g, c);
                    if (Circuit.ShowValues)
                    {
                        drawValues(g, getShortUnitText(frequency, "Hz"), CircleSize);
                    }
                }
            }
            doDots(g);
            drawPosts(g);
        }

        void DrawWaveform(IGraphics g, CircuitPoint c)
        {
            const int w = 10, h = 6;
            g.BeginLines(true);
            float px = 0, py = 0;
            // Draws 21 samples over one period, one pixel apart from c.X - 10 to c.X + 10. Unit
            // values are scaled by 6 pixels, and subtracting from c.Y makes positive values point
            // up.
            for (int i = 0; i <= 20; i++)
            {
                double ph = 2 * Math.PI * i / 20;
                double v;
                switch (waveform)
                {
                    case WF_SQUARE:
                    case WF_PULSE:
                        // The square icon always uses a half duty cycle; the pulse icon uses the
                        // element's own duty cycle.
                        v = ph < 2 * Math.PI * (waveform == WF_PULSE ? dutyCycle : 0.5) ? 1 : -1;
                        break;
                    case WF_TRIANGLE:
                        v = ph < Math.PI ? ph * (2 / Math.PI) - 1 : 3 - ph * (2 / Math.PI);
                        break;
                    case WF_SAWTOOTH:
                        v = ph / Math.PI - 1;
                        break;
                    default:
                        v = Math.Sin(ph);
                        break;
                }
                float xx = c.X - w + i;
                float yy = (float)(c.Y - v * h);
                if (i > 0)
                {
                    g.DrawLine(px, py, xx, yy, 2);
                }
                px = xx;
                py = yy;
            }
            g.EndLines();
        }

        protected virtual void DrawDC(IGraphics g)
        {
        }

        protected virtual void DrawDependentInterior(IGraphics g)
        {
        }

        public override EditInfo getEditInfo(int n)
        {
            if (n == 1)
            {
                var ei = new EditInfo("Waveform");
                ei.Choice = new Choice(WaveformNames);
                ei.Choice.SelectedIndex = waveform;
                return ei;
            }
            // DC and dependent sources have no frequency, offset, phase or duty fields, so every
            // index other than 1 gives null for them.
            if (waveform == WF_DC || waveform == WF_DEPENDENT)
            {
                return null;
            }
            if (n == 2)
            {
                var ei = new EditInfo("Frequency (Hz)", frequency);
                ei.IsPositive = true;
                return ei;
            }
            if (n == 3)
            {
                return new EditInfo("DC Offset (V)", bias);
            }
            if (n == 4)
            {
                // Phase is stored in radians but edited in degrees between -180 and 180.
                return new EditInfo("Phase Offset (degrees)", phaseShift * 180 / Math.PI, -180, 180, 1);
            }
            if (n == 5 && (waveform == WF_SQUARE || waveform == WF_PULSE))
            {
                var ei = new EditInfo("Duty Cycle", dutyCycle);
                ei.IsPercentage = true;
                return ei;
            }
            return null;
        }

        public override void setEditValue(int n, EditInfo ei)
        {
            switch (n)
            {
                case 0:
                    if (waveform == WF_DEPENDENT)
                    {
                        // Clearing the parsed flag makes the next evaluation parse the new text.
                        _customExpressionText = ei.ValueText ?? "";
                        _customExpressionParsed = false;
                    }
                    else
                    {
                        maxValue = ei.Value;
                    }
                    break;
                case 1:
                    int old = waveform;
                    // A negative index, meaning nothing is selected, falls back to DC.
                    waveform = Math.Max(0, ei.Choice.SelectedIndex);
                    if (old != waveform)
                    {
                        // DC stamps a fixed source, the others one that changes each step.
                        ei.NeedsNewDialog = true;
                        if (Circuit != null)
                        {
                            Circuit.SetNeedsAnalysis();
                        }
                        // The lead gap depends on whether the waveform is DC.
                        UpdatePoints();
                    }
                    break;
                case 2:
                    if (ei.Value > 0)
                    {
                        // Keeps the waveform continuous at the current time.
                        double t = Circuit != null ? Circuit.SimTime : 0;
                        // With w = 2π·f·t + phase, this adjusts phase so that w at the current
                        // time is unchanged. Raising f from 100 to 200 Hz at t = 0.01 adds
                        // 2π·(-100)·0.01 = -2π.
                        phaseShift += 2 * Math.PI * (frequency - ei.Value) * t;
                        frequency = ei.Value;
                    }
                    break;
                case 3:
                    bias = ei.Value;
                    break;
                case 4:
                    // Setting the phase directly replaces any adjustments made by frequency
                    // changes.
                    phaseShift = ei.Value * Math.PI / 180;
                    break;
                case 5:
                    // A duty cycle is clamped to [0, 1]; 1.5 becomes 1.
                    dutyCycle = Math.Max(0, Math.Min(1, ei.Value));
                    break;
            }
        }
    }
}
