/*
 * Shapes and evaluates an OR gate on top of GateElm: UpdatePoints builds the curved outline
 * polygon, plus a second back curve for XorGateElm instances, and calcFunction gives the output
 * bit.
 */
namespace Circuit.Elements
{
    public class OrGateElm : GateElm
    {
        public OrGateElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st)
            : base(sim, xa, ya, xb, yb, f, st)
        {
        }

        public override string DescriptionText => "Logic gate which implements logical disjunction.";
        public override string WikipediaUrl => "http://en.wikipedia.org/wiki/Or_gate";
        protected override string getGateName() => "OR Gate";

        public override void UpdatePoints()
        {
            base.UpdatePoints();
            var pl = newPointArray(38);
            if (this is XorGateElm) linePoints = new CircuitPoint[5];
            // Points 0–15 and 32 down to 17 trace the two curved sides from the midpoint toward
            // the tip, with the offset shrinking as 1−q²; i=8 sits 0.75 of the way along the leads
            // with 0.75 of hs2.
            for (int i = 0; i != 16; i++)
            {
                var q = i/16.0;
                double k = 1 - q*q;
                interpPoint2(lead1, lead2, pl[i], pl[32 - i], .5 + q*.5, k*hs2);
            }
            double notSize = ww == 0 ? dn*2 : ww*2;
            for (int i = 0; i != 5; i++)
            {
                var a = (i - 2)/2.0;
                // For a = −1, −0.5, 0, 0.5, 1 this gives c = −2, 5.5, 8, 5.5, −2, a concave back
                // edge; the XOR curve lies 5 units behind it.
                var c = 10 - 10*a*a - 2;
                interpPoint(lead1, lead2, pl[33 + i], c/notSize, a*hs2);
                if (this is XorGateElm)
                    linePoints[i] = interpPoint(lead1, lead2, (c - 5)/notSize, a*hs2);
            }
            pl[16] = new CircuitPoint(lead2);
            if (isInverting())
            {
                pcircle = interpPoint(point1, point2, .5 + (ww + 8)/dn);
                lead2 = interpPoint(point1, point2, .5 + (ww + 16)/dn);
            }
            gatePoly = createPolygon(pl);
        }

        protected override bool calcFunction()
        {
            bool f = false;
            int i;
            for (i = 0; i != inputCount; i++)
            {
                // With inputCount 0 the result stays false.
                f |= getInput(i);
            }
            return f;
        }

        public override int GetTypeId() => (int) Constants.SerializationIdentifier.OrGateElm;
    }
}
