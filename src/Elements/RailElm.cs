/*
 * Drives one post with a VoltageElm waveform measured from ground. A DC rail is stamped once with
 * its fixed voltage; any other waveform is stamped without a value and given a new voltage in
 * every doStep. It draws as a lead ending in a bar, labelled with the voltage or frequency.
 */
using System;
using CrossGraphics;

namespace Circuit.Elements
{
    /// <summary>
    /// A one-post source: the waveform's voltage from ground to the post.
    /// </summary>
    public class RailElm : VoltageElm
    {
        protected CircuitPoint _cap0, _cap1;

        public RailElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st)
            : base(sim, xa, ya, xb, yb, f, st)
        {
        }

        public override string DescriptionText { get { return "A voltage source with one terminal, measured from ground."; } }

        public override int GetTypeId()
        {
            return 'R';
        }

        public override int getPostCount()
        {
            return 1;
        }

        public override bool hasGroundConnection(int n)
        {
            // The post is tied to ground through the source, which is stamped with node 0 as its
            // other end.
            return true;
        }

        public override double getVoltageDiff()
        {
            return volts[0];
        }

        public override void stamp()
        {
            if (waveform == WF_DC)
            {
                Circuit.stampVoltageSource(0, nodes[0], voltSource, getVoltage());
            }
            else
            {
                Circuit.stampVoltageSource(0, nodes[0], voltSource);
            }
        }

        public override void doStep()
        {
            if (waveform != WF_DC)
            {
                Circuit.updateVoltageSource(0, nodes[0], voltSource, getVoltage());
            }
        }

        public override void UpdatePoints()
        {
            base.UpdatePoints();
            lead1 = point1;
            // The lead stops 12 px short of point2; an element 12 px long or shorter has no lead.
            lead2 = dn > 12 ? interpPoint(point1, point2, 1 - 12 / dn) : point1;
            _cap0 = new CircuitPoint();
            _cap1 = new CircuitPoint();
            // The bar crosses the line at point2, 10 px to each side.
            interpPoint2(point1, point2, _cap0, _cap1, 1, 10);
            setBbox(point1, point2, 16);
        }

        /// <summary>
        /// The label drawn at the end of the rail.
        /// </summary>
        protected virtual string GetTitle()
        {
            if (waveform == WF_DC)
            {
                // A DC rail shows maxValue + bias; the periodic waveforms show their frequency.
                return getShortUnitText(maxValue + bias, "V");
            }
            if (waveform == WF_DEPENDENT)
            {
                return "v(t)";
            }
            return getShortUnitText(frequency, "Hz");
        }

        protected override void draw(IGraphics g)
        {
            setVoltageColor(g, volts[0]);
            drawThickLine(g, point1, lead2);
            // Only an exact RailElm draws the bar; derived types show just the label, 20 px above
            // point2.
            if (GetType() == typeof(RailElm))
            {
                drawThickLine(g, _cap0, _cap1);
                drawCenteredText(g, GetTitle(), point2.X, point2.Y - 10, true, true);
            }
            else
            {
                drawCenteredText(g, GetTitle(), point2.X, point2.Y - 20, true, false);
            }
            doDots(g);
            drawPosts(g);
        }

        public override void getInfo(string[] arr)
        {
            base.getInfo(arr);
            arr[0] = "Voltage Rail";
        }
    }
}
