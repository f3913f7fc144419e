/*
 * Produces a sine voltage on one post against ground whose frequency ramps from _minF to _maxF
 * over each sweep period and then restarts. startIteration computes the frequency from the
 * simulation time, takes the output from the accumulated phase and advances the phase. doStep
 * writes that output into the voltage source stamped in stamp. reset returns the phase, output and
 * frequency to the start of a sweep.
 */
using System;
using CrossGraphics;

namespace Circuit.Elements
{
    /// <summary>
    /// A one-post sine source whose frequency sweeps from the minimum to the maximum over the
    /// sweep time, then starts again. Tokens: min and max frequency (Hz), amplitude (V), sweep
    /// time (s). Flag 1 sweeps logarithmically.
    /// </summary>
    public class SweepElm : CircuitElm
    {
        const int FLAG_LOG = 1;
        const int CircleSize = 16;
        double _minF, _maxF, _maxV, _sweepTime;
        /// <summary>
        /// _phase accumulates 2π f dt in radians, kept between 0 and 2π; _v is the output taken
        /// from it.
        /// </summary>
        double _frequency, _phase, _v;
        CircuitPoint _center;

        public SweepElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st)
            : base(sim, xa, ya, xb, yb, f)
        {
            _minF = st.NextDouble(20);
            _maxF = st.NextDouble(4000);
            _maxV = st.NextDouble(5);
            _sweepTime = st.NextDouble(0.1);
            _frequency = _minF;
        }

        public override string DescriptionText { get { return "A sine wave source whose frequency rises steadily, for finding a circuit's frequency response."; } }
        public override string WikipediaUrl { get { return "http://en.wikipedia.org/wiki/Chirp"; } }

        /// <summary>
        /// A non-positive minimum returns to 20 Hz, and a maximum below the minimum is raised to
        /// it, giving a constant frequency. A non-positive sweep time returns to 0.1 s, which keeps
        /// the division and modulo in startIteration away from zero.
        /// </summary>
        void Fix()
        {
            if (_minF <= 0)
            {
                _minF = 20;
            }
            if (_maxF < _minF)
            {
                _maxF = _minF;
            }
            if (_sweepTime <= 0)
            {
                _sweepTime = 0.1;
            }
        }

        public override int GetTypeId()
        {
            return 170;
        }

        public override string dump()
        {
            return base.dump() + " " + DV(_minF) + " " + DV(_maxF) + " " + DV(_maxV) + " " + DV(_sweepTime);
        }

        public override int getPostCount()
        {
            return 1;
        }

        public override bool hasGroundConnection(int n)
        {
            // The single post is driven against ground, so it counts as connected to ground.
            return true;
        }

        public override int getVoltageSourceCount()
        {
            return 1;
        }

        public override double getVoltageDiff()
        {
            return volts[0];
        }

        public override void UpdatePoints()
        {
            base.UpdatePoints();
            // Guards the divisions below when both end points coincide.
            double d = dn > 0 ? dn : 1;
            // The circle's centre sits CircleSize pixels before point2, and its lead ends a
            // further CircleSize back at the circle's edge. Both fractions are clamped to 0 when
            // the element is shorter than that.
            _center = interpPoint(point1, point2, Math.Max(0, 1 - CircleSize / d));
            lead2 = interpPoint(point1, point2, Math.Max(0, 1 - 2 * CircleSize / d));
            setBbox(point1, point2, CircleSize);
        }

        protected override void draw(IGraphics g)
        {
            setVoltageColor(g, volts[0]);
            drawThickLine(g, point1, lead2);
            SetElementColor(g);
            drawThickCircle(g, _center.X, _center.Y, CircleSize);
            // A chirp: a sine whose period shrinks from left to right.
            const int w = 12;
            float px = _center.X - w, py = _center.Y;
            for (int i = 1; i <= 24; i++)
            {
                double u = i / 24.0;
                float xx = (float)(_center.X - w + 2 * w * u);
                // The phase 2π(u + 2u²) has a rate that grows from 1 to 5 cycles per unit width,
                // giving 3 cycles in all.
                float yy = (float)(_center.Y - 6 * Math.Sin(2 * Math.PI * (u + 2 * u * u)));
                g.DrawLine(px, py, xx, yy, 2);
                px = xx;
                py = yy;
            }
            if (Circuit.ShowValues)
            {
                drawValues(g, getShortUnitText(_frequency, "Hz"), CircleSize);
            }
            doDots(g);
            drawPosts(g);
        }

        public override void reset()
        {
            base.reset();
            _phase = 0;
            _v = 0;
            _frequency = _minF;
        }

        public override void stamp()
        {
            // The source runs from ground (node 0) to the post; doStep updates its value each
            // step.
            Circuit.stampVoltageSource(0, nodes[0], voltSource);
        }

        /// <summary>
        /// The frequency follows the time within the sweep; the phase integrates it, so the sine
        /// stays continuous as the frequency changes.
        /// </summary>
        public override void startIteration()
        {
            // u is the fraction of the current sweep elapsed, from 0 towards 1. With 20 Hz and
            // 4000 Hz at u = 0.5, the linear law gives 2010 Hz and the logarithmic one 20 · √200 ≈
            // 283 Hz, the geometric midpoint.
            double u = (Circuit.SimTime % _sweepTime) / _sweepTime;
            _frequency = IsFlagSet(FLAG_LOG) ? _minF * Math.Pow(_maxF / _minF, u) : _minF + (_maxF - _minF) * u;
            // The output uses the phase before this call's advance, so the first value after reset
            // is 0.
            _v = _maxV * Math.Sin(_phase);
            // Integrating the frequency, rather than computing sin(2π f t), avoids a jump in the
            // waveform when f changes or the sweep restarts; the modulo keeps the phase small.
            _phase = (_phase + 2 * Math.PI * _frequency * Circuit.SimTimeStep) % (2 * Math.PI);
        }

        public override void doStep()
        {
            Circuit.updateVoltageSource(0, nodes[0], voltSource, _v);
        }

        public override void getInfo(string[] arr)
        {
            arr[0] = "Sweep";
            arr[1] = "I = " + getCurrentDText(getCurrent());
            arr[2] = "V = " + getVoltageText(volts[0]);
            arr[3] = "f = " + getUnitText(_frequency, "Hz");
            arr[4] = "range = " + getUnitText(_minF, "Hz") + " .. " + getUnitText(_maxF, "Hz");
            arr[5] = "time = " + getUnitText(_sweepTime, "s");
        }

        public override bool CanScope(int x)
        {
            return x >= SCOPE_CURRENT && x <= 3;
        }

        public override double getScopeValue(int x)
        {
            return x == SCOPE_CURRENT ? getCurrentD() : x == SCOPE_VOLTAGE_DIFF ? volts[0] : _frequency;
        }

        public override string getScopeUnits(int x)
        {
            return x == SCOPE_CURRENT ? "A" : x == SCOPE_VOLTAGE_DIFF ? "V" : "Hz";
        }

        public override EditInfo getEditInfo(int n)
        {
            switch (n)
            {
                case 0:
                    // Index 0 is the maximum frequency and 1 the minimum, the same order
                    // setEditValue uses; the amplitude at index 4 has no positive constraint.
                    return new EditInfo("Max Frequency (Hz)", _maxF) { IsPositive = true };
                case 1:
                    return new EditInfo("Min Frequency (Hz)", _minF) { IsPositive = true };
                case 2:
                    return new EditInfo("Sweep Time (s)", _sweepTime) { IsPositive = true };
                case 3:
                    return new EditInfo("Logarithmic", IsFlagSet(FLAG_LOG));
                case 4:
                    return new EditInfo("Max Voltage", _maxV);
            }
            return null;
        }

        public override void setEditValue(int n, EditInfo ei)
        {
            switch (n)
            {
                case 0:
                    _maxF = ei.Value;
                    break;
                case 1:
                    _minF = ei.Value;
                    break;
                case 2:
                    _sweepTime = ei.Value;
                    break;
                case 3:
                    SetFlag(FLAG_LOG, ei.checkbox.Checked);
                    break;
                case 4:
                    _maxV = ei.Value;
                    break;
            }
            Fix();
        }
    }
}
