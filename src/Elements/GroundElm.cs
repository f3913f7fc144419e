/*
 * Grounds its single post by stamping a zero-volt source between node 0 and the post, which gives
 * the solver an unknown for the current flowing into ground. When the analysis marks it redundant,
 * it claims no voltage source, stamps nothing and reports zero current.
 */
using System;
using CrossGraphics;

namespace Circuit.Elements
{
    /// <summary>
    /// Ties its post to ground (node 0) through a zero-volt source, so its current is known.
    /// </summary>
    public class GroundElm : CircuitElm
    {
        public GroundElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st)
            : base(sim, xa, ya, xb, yb, f)
        {
        }

        public override string DescriptionText { get { return "The reference point from which voltages are measured."; } }
        public override string WikipediaUrl { get { return "http://en.wikipedia.org/wiki/Ground_(electricity)"; } }

        public override int GetTypeId()
        {
            return 'g';
        }

        /// <summary>
        /// Set by the analysis for a ground whose post is already grounded.
        /// </summary>
        public bool IsRedundant { get; set; }

        public override int getPostCount()
        {
            return 1;
        }

        public override int getVoltageSourceCount()
        {
            // This count and stamp both read IsRedundant, so the flag must not change between
            // counting sources and stamping.
            return IsRedundant ? 0 : 1;
        }

        public override void stamp()
        {
            if (!IsRedundant)
            {
                Circuit.stampVoltageSource(0, nodes[0], voltSource, 0);
            }
            else
            {
                current = 0;
            }
        }

        public override bool hasGroundConnection(int n)
        {
            return true;
        }

        public override double getVoltageDiff()
        {
            return 0;
        }

        public override void UpdatePoints()
        {
            base.UpdatePoints();
            // The bars are drawn up to 10 past the post.
            setBbox(point1, interpPoint(point1, point2, 1 + 11 / dn), 11);
        }

        protected override void draw(IGraphics g)
        {
            setVoltageColor(g, 0);
            drawThickLine(g, point1, point2);
            for (int i = 0; i != 3; i++)
            {
                // Three bars 5 pixels apart beyond point2, with half-widths 10, 6 and 2: i = 2
                // gives a = 2 at b = 10.
                int a = 10 - i * 4;
                int b = i * 5;
                var p1 = new CircuitPoint();
                var p2 = new CircuitPoint();
                interpPoint2(point1, point2, p1, p2, 1 + b / dn, a);
                drawThickLine(g, p1, p2);
            }
            doDots(g);
            drawPosts(g);
        }

        public override void getInfo(string[] arr)
        {
            arr[0] = "Ground";
            arr[1] = "I = " + getCurrentText(getCurrent());
        }

        public override bool CanScope(int x)
        {
            // Only current can be scoped, so getScopeValue ignores its argument.
            return x == 1;
        }

        public override double getScopeValue(int x)
        {
            return getCurrent();
        }
    }
}
