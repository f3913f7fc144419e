/*
 * Draws and evaluates an AND gate: UpdatePoints builds its outline as a polygon, and calcFunction
 * combines the inputs.
 */
using System;

namespace Circuit.Elements
{
    public class AndGateElm : GateElm
    {
        public AndGateElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : base(sim, xa, ya, xb, yb, f, st)
        {
        }

        public override string DescriptionText => "Logic gate which implements logical conjunction.";
        public override string WikipediaUrl => "http://en.wikipedia.org/wiki/And_gate";

        public override void UpdatePoints()
        {
            base.UpdatePoints();
            // The outline has 23 points: the two back corners at 0 and 22, the tip at 11, and ten
            // mirrored pairs tracing a quarter circle from halfway along the body toward the tip.
            // For example, i = 0 gives x = 0 and y = 1, which is the full half-height at the
            // midpoint.
            CircuitPoint[] gatePoly = newPointArray(23);
            interpPoint2(lead1, lead2, gatePoly[0], gatePoly[22], 0, hs2);
            for (int i = 0; i != 10; i++)
            {
                double x = i * 0.1;
                double y = Math.Sqrt(1 - x * x);
                interpPoint2(lead1, lead2, gatePoly[i + 1], gatePoly[21 - i], .5 + x / 2, y * hs2);
            }
            gatePoly[11] = new CircuitPoint(lead2);

            if (isInverting())
            {
                pcircle = interpPoint(point1, point2, .5 + (ww + 6) / dn);
                lead2 = interpPoint(point1, point2, .5 + (ww + 12) / dn);
            }
            this.gatePoly = createPolygon(gatePoly);
        }

        protected override string getGateName()
        {
            return "AND Gate";
        }

        protected override bool calcFunction()
        {
            // Starts true, so with no inputs the result is true, and any single low input makes it
            // false.
            bool f = true;
            for (int i = 0; i != inputCount; i++)
                f &= getInput(i);
            return f;
        }

        public override int GetTypeId()
        {
            return 150;
        }
    }
}
