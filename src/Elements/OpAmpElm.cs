using CrossGraphics;

namespace Circuit.Elements
{
    /// <summary>
    /// Operational amplifier. Posts: inverting input, non-inverting input, output. The output is a
    /// voltage source from ground at gain (V+ - V-), held at minOut or maxOut once it would pass
    /// them; the inputs draw no current. Flag 1 draws the + input on top. Tokens: maxOut, minOut,
    /// gain.
    /// </summary>
    public class OpAmpElm : CircuitElm
    {
        public const int FlagSwap = 1;

        protected double minOut, maxOut;
        double gain;
        // -1 held at minOut, 0 linear, 1 held at maxOut; leftRail is the rail just left for the
        // linear region.
        int mode = 1, leftRail;
        bool started;
        CircuitPoint in1, in2, in1Lead, in2Lead, outLead;
        CircuitPoint[] triangle;

        public OpAmpElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st)
            : base(sim, xa, ya, xb, yb, f)
        {
            maxOut = st.NextDouble(15);
            minOut = st.NextDouble(-15);
            gain = st.NextDouble(1e5);
        }

        public override string DescriptionText { get { return "Amplifies the difference between its two inputs by a very large gain, within its output range."; } }
        public override string WikipediaUrl { get { return "http://en.wikipedia.org/wiki/Operational_amplifier"; } }

        public override int GetTypeId()
        {
            return 'a';
        }

        public override string dump()
        {
            return base.dump() + " " + DV(maxOut) + " " + DV(minOut) + " " + DV(gain);
        }

        public override int getPostCount()
        {
            return 3;
        }

        public override CircuitPoint getPost(int n)
        {
            return n == 0 ? in1 : n == 1 ? in2 : point2;
        }

        public override int GetPostDirection(int n)
        {
            return n == 0 ? in1Lead.DirectionTo(in1) : n == 1 ? in2Lead.DirectionTo(in2) : outLead.DirectionTo(point2);
        }

        public override int getVoltageSourceCount()
        {
            return 1;
        }

        /// <summary>
        /// Only the output is joined, to ground through its source.
        /// </summary>
        public override bool getConnection(int n1, int n2)
        {
            return false;
        }

        public override bool hasGroundConnection(int n)
        {
            return n == 2;
        }

        public override void UpdatePoints()
        {
            base.UpdatePoints();
            double ps = dn / 4;
            double side = IsFlagSet(FlagSwap) ? -ps : ps;
            in1 = interpPoint(point1, point2, 0, side);
            in2 = interpPoint(point1, point2, 0, -side);
            in1Lead = interpPoint(point1, point2, 0.25, side);
            in2Lead = interpPoint(point1, point2, 0.25, -side);
            outLead = interpPoint(point1, point2, 0.75);
            triangle = new[] { interpPoint(point1, point2, 0.25, -ps * 1.5), interpPoint(point1, point2, 0.25, ps * 1.5), outLead };
            setBbox(point1, point2, ps * 1.5);
        }

        protected override void draw(IGraphics g)
        {
            setVoltageColor(g, volts[0]);
            drawThickLine(g, in1, in1Lead);
            setVoltageColor(g, volts[1]);
            drawThickLine(g, in2, in2Lead);
            setVoltageColor(g, volts[2]);
            drawThickLine(g, outLead, point2);
            SetElementColor(g);
            g.DrawPolygon(createPolygon(triangle), ThickLineWidth);
            var m = interpPoint(in1Lead, outLead, 0.15);
            var p = interpPoint(in2Lead, outLead, 0.15);
            drawCenteredText(g, "-", m.X, m.Y, true, false);
            drawCenteredText(g, "+", p.X, p.Y, true, false);
            drawPosts(g);
        }

        public override void reset()
        {
            base.reset();
            mode = 1;
            leftRail = 0;
            started = false;
        }

        public override void stamp()
        {
            Circuit.stampNonLinear(nodes[2]);
            Circuit.stampVoltageSource(0, nodes[2], voltSource);
        }

        /// <summary>
        /// Linear while gain (V+ - V-) lies within the rails, else held at the rail it passed; a
        /// change of region needs another iteration. Held at a rail, the output goes linear once
        /// the rail is no longer passed; if the linear solution then lies past that same rail, the
        /// feedback is positive and the output runs to the other rail. After a reset the output
        /// starts at maxOut, so a circuit balanced at zero still starts.
        /// </summary>
        public override void doStep()
        {
            double x = gain * (volts[1] - volts[0]);
            int m = mode;
            if (started && mode == 0)
            {
                m = x > maxOut ? 1 : x < minOut ? -1 : 0;
                if (m != 0 && m == leftRail)
                {
                    m = -m;
                }
                leftRail = 0;
            }
            else if (started && (mode == 1 ? x < maxOut : x > minOut))
            {
                m = 0;
                leftRail = mode;
            }
            started = true;
            if (m != mode)
            {
                Circuit.Converged = false;
                mode = m;
            }
            if (mode == 0)
            {
                Circuit.stampVCVS(nodes[1], nodes[0], gain, voltSource);
                Circuit.updateVoltageSource(0, nodes[2], voltSource, 0);
            }
            else
            {
                Circuit.updateVoltageSource(0, nodes[2], voltSource, mode == 1 ? maxOut : minOut);
            }
        }

        public override void getInfo(string[] arr)
        {
            arr[0] = "Op-Amp";
            arr[1] = "V+ = " + getVoltageText(volts[1]);
            arr[2] = "V- = " + getVoltageText(volts[0]);
            arr[3] = "Vout = " + getVoltageText(volts[2]);
            arr[4] = "Iout = " + getCurrentText(getCurrent());
            arr[5] = "Range = " + getVoltageText(minOut) + " to " + getVoltageText(maxOut);
            arr[6] = "Gain = " + DV(gain);
        }

        public override bool CanScope(int x)
        {
            return x >= 1 && x <= 4;
        }

        public override double getScopeValue(int x)
        {
            return x == 1 ? volts[1] : x == 2 ? volts[0] : x == 3 ? volts[2] : getCurrent();
        }

        public override string getScopeUnits(int x)
        {
            return x == 4 ? "A" : "V";
        }

        protected override int GetDefaultEditInfoIndex()
        {
            return 2;
        }

        public override EditInfo getEditInfo(int n)
        {
            switch (n)
            {
                case 0:
                    return new EditInfo("Max Output (V)", maxOut);
                case 1:
                    return new EditInfo("Min Output (V)", minOut);
                case 2:
                    var ei = new EditInfo("Gain", gain);
                    ei.IsPositive = true;
                    return ei;
                case 3:
                    return new EditInfo("Swap Inputs", IsFlagSet(FlagSwap));
            }
            return null;
        }

        public override void setEditValue(int n, EditInfo ei)
        {
            switch (n)
            {
                case 0:
                    maxOut = ei.Value;
                    break;
                case 1:
                    minOut = ei.Value;
                    break;
                case 2:
                    if (ei.Value > 0)
                    {
                        gain = ei.Value;
                    }
                    break;
                case 3:
                    SetFlag(FlagSwap, ei.checkbox.Checked);
                    break;
            }
        }
    }
}
