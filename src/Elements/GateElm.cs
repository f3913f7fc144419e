/*
 * Models a logic gate with a chosen number of inputs. It reads each input as a boolean against a
 * fixed threshold and drives one output node through a voltage source to ground. The constructor
 * and dump store the input count as an extra token. UpdatePoints spaces the input posts on a grid
 * and sizes the body from that spacing, so subclasses must run it before building their outline.
 * Each simulation step calls calcFunction, inverts the result if the gate is inverting, and sets
 * the output source to 0 V or 5 V.
 */
using System;
using CrossGraphics;

namespace Circuit.Elements
{
    /// <summary>
    /// Base of the logic gates: inputs on the left, one output at point2 driven by a voltage
    /// source to ground at 0 V or 5 V. Subclasses build gatePoly in UpdatePoints after the base.
    /// </summary>
    public abstract class GateElm : CircuitElm
    {
        const double HighVoltage = 5;
        const double Threshold = 2.5;

        protected int inputCount;
        /// <summary>
        /// Half the body's height across the line and half its length along it.
        /// </summary>
        protected int hs2, ww;
        protected CircuitPoint pcircle;
        protected CircuitPoint[] linePoints;
        protected Polygon gatePoly;

        CircuitPoint[] _inPosts, _inGates;

        protected GateElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st)
            : base(sim, xa, ya, xb, yb, f)
        {
            // Whatever the token says, the gate has at least one input, so the offset arrays in
            // UpdatePoints are never empty.
            inputCount = Math.Max(1, st.NextInt(2));
        }

        protected abstract string getGateName();

        protected abstract bool calcFunction();

        protected virtual bool isInverting()
        {
            return false;
        }

        protected bool getInput(int i)
        {
            // Strictly above 2.5 V counts as true, so an input at exactly 2.5 V reads false.
            return volts[i] > Threshold;
        }

        public override string dump()
        {
            return base.dump() + " " + inputCount;
        }

        public override void UpdatePoints()
        {
            base.UpdatePoints();
            // Inputs sit a whole number of grid cells apart so wires meet them; an even count
            // leaves the middle free.
            int s = PinSpacing;
            var offsets = new int[inputCount];
            for (int i = 0; i < inputCount; i++)
            {
                int k = i - inputCount / 2;
                // With three inputs the offsets are -s, 0 and s. With two they are -s and s, so k
                // = 0 moves up one cell and skips the centre.
                offsets[i] = inputCount % 2 == 1 || k < 0 ? k * s : (k + 1) * s;
            }
            int maxOffset = Math.Max(Math.Abs(offsets[0]), Math.Abs(offsets[inputCount - 1]));
            // With an outermost offset of s, the half-height is s + s/4 + 4, which leaves a margin
            // beyond the outer input leads.
            hs2 = maxOffset + s / 4 + 4;
            // The half-length follows the half-height but shrinks on short elements so leads
            // remain. It never drops below 4.
            ww = Math.Max(4, Math.Min(hs2, (int)(dn / 2) - 16));
            calcLeads(2 * ww);
            _inPosts = new CircuitPoint[inputCount];
            _inGates = new CircuitPoint[inputCount];
            for (int i = 0; i < inputCount; i++)
            {
                // Positive offsets go to the side of (dy, -dx): up for a gate drawn left to right.
                _inPosts[i] = interpPoint(point1, point2, 0, -offsets[i]);
                _inGates[i] = interpPoint(lead1, lead2, 0, -offsets[i]);
            }
            // Both are cleared here, so a subclass that does not set them again after the base
            // draws no bubble or extra lines.
            pcircle = null;
            linePoints = null;
            setBbox(point1, point2, hs2);
        }

        public override int getPostCount()
        {
            return inputCount + 1;
        }

        public override CircuitPoint getPost(int n)
        {
            // Any index at or beyond inputCount is the output at point2. Before UpdatePoints has
            // run, every post is point2.
            return n < inputCount && _inPosts != null ? _inPosts[n] : point2;
        }

        public override int getVoltageSourceCount()
        {
            return 1;
        }

        public override bool getConnection(int n1, int n2)
        {
            // No two pins conduct to each other; the output connects only to ground through its
            // source.
            return false;
        }

        public override bool hasGroundConnection(int n)
        {
            // Only the output post reaches ground, through the voltage source stamped in stamp.
            return n == inputCount;
        }

        public override void stamp()
        {
            // The source runs from ground (node 0) to the output node; doStep sets its value on
            // every step.
            Circuit.stampVoltageSource(0, nodes[inputCount], voltSource);
        }

        public override void doStep()
        {
            bool f = calcFunction();
            if (isInverting())
            {
                f = !f;
            }
            Circuit.updateVoltageSource(0, nodes[inputCount], voltSource, f ? HighVoltage : 0);
        }

        public override double getVoltageDiff()
        {
            // The output source is referenced to ground, so the output node's voltage is the
            // element's voltage difference.
            return volts[inputCount];
        }

        protected override void draw(IGraphics g)
        {
            for (int i = 0; i < inputCount && _inPosts != null; i++)
            {
                setVoltageColor(g, volts[i]);
                drawThickLine(g, _inPosts[i], _inGates[i]);
            }
            setVoltageColor(g, volts[inputCount]);
            drawThickLine(g, lead2, point2);
            SetElementColor(g);
            if (gatePoly != null)
            {
                g.DrawPolygon(gatePoly, ThickLineWidth);
            }
            if (linePoints != null)
            {
                for (int i = 0; i + 1 < linePoints.Length; i++)
                {
                    drawThickLine(g, linePoints[i], linePoints[i + 1]);
                }
            }
            if (isInverting() && pcircle != null)
            {
                // The bubble fills the gap between the body's tip and the moved lead2.
                drawThickCircle(g, pcircle.X, pcircle.Y, (int)Math.Round(pcircle.DistanceTo(lead2)));
            }
            drawPosts(g);
        }

        public override void getInfo(string[] arr)
        {
            arr[0] = getGateName();
            arr[1] = "Vout = " + getVoltageText(volts[inputCount]);
            arr[2] = "Iout = " + getCurrentText(getCurrent());
        }

        public override EditInfo getEditInfo(int n)
        {
            if (n == 0)
            {
                var ei = new EditInfo("# of Inputs", inputCount);
                ei.IsPositive = true;
                ei.IsIntegral = true;
                return ei;
            }
            // Returning null after field 0 leaves the input count as the only editable field.
            return null;
        }

        public override void setEditValue(int n, EditInfo ei)
        {
            // Values below 1 are ignored. An accepted count reallocates the nodes to match
            // inputCount + 1 posts.
            if (n == 0 && ei.Value >= 1)
            {
                inputCount = (int)ei.Value;
                allocNodes();
            }
        }
    }
}
