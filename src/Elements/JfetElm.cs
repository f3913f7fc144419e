using CrossGraphics;

namespace Circuit.Elements
{
    /// <summary>
    /// Junction field-effect transistor: the square-law channel of MosfetElm with its threshold
    /// at the (negative) pinch-off voltage, and a gate-source junction that conducts when forward
    /// biased. Same posts, flag and tokens as MosfetElm.
    /// </summary>
    public class JfetElm : MosfetElm
    {
        readonly Diode gateJunction = new Diode();

        public JfetElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st)
            : base(sim, xa, ya, xb, yb, f, st)
        {
            gateJunction.Setup(0.7, 0);
        }

        public override string DescriptionText { get { return "A transistor that conducts until a reverse gate voltage pinches its channel off."; } }
        public override string WikipediaUrl { get { return "http://en.wikipedia.org/wiki/JFET"; } }

        protected override double DefaultThreshold { get { return -4; } }
        protected override double DefaultBeta { get { return 0.00125; } }
        protected override string TypeName { get { return "JFET"; } }
        protected override string ThresholdName { get { return "Pinch-off Voltage"; } }

        public override int GetTypeId()
        {
            return 'j';
        }

        public override bool getConnection(int n1, int n2)
        {
            return true;
        }

        /// <summary>
        /// The gate runs into the channel, its arrow pointing in for N-channel and out for P.
        /// </summary>
        protected override void drawGate(IGraphics g)
        {
            var a = At(12, 0);
            var b = At(32, 0);
            drawThickLine(g, point1, a);
            DrawArrow(g, pnp == 1 ? MakeArrow(b, a, 0.5, 4) : MakeArrow(a, b, 0.5, 4));
        }

        int Anode { get { return pnp == 1 ? nodes[0] : nodes[2]; } }
        int Cathode { get { return pnp == 1 ? nodes[2] : nodes[0]; } }

        public override void reset()
        {
            base.reset();
            gateJunction.Reset();
        }

        public override void stamp()
        {
            base.stamp();
            gateJunction.Stamp(Circuit, Anode, Cathode);
        }

        public override void doStep()
        {
            base.doStep();
            gateJunction.DoStep(Circuit, Anode, Cathode, pnp * (volts[0] - volts[2]));
        }
    }
}
