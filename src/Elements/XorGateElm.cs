namespace Circuit.Elements
{
    /// <summary>
    /// XOR gate: an OR gate whose output is true when an odd number of inputs are true. OrGateElm
    /// builds the extra back curve (linePoints) for this class, and GateElm draws it.
    /// </summary>
    public class XorGateElm : OrGateElm
    {
        public XorGateElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st)
            : base(sim, xa, ya, xb, yb, f, st)
        {
        }

        public override string DescriptionText => "Logic gate which implements exclusive disjunction.";
        public override string WikipediaUrl => "http://en.wikipedia.org/wiki/Xor_gate";
        protected override string getGateName() => "XOR Gate";

        protected override bool calcFunction()
        {
            bool f = false;
            for (int i = 0; i != inputCount; i++)
                f ^= getInput(i);
            return f;
        }

        public override int GetTypeId() => 154;
    }
}
