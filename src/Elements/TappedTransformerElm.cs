namespace Circuit.Elements
{
    /// <summary>
    /// A transformer whose secondary has a centre tap: posts 2 (top), 3 (tap) and 4 (bottom),
    /// two coupled half windings of half the turns each. Tokens: those of the transformer.
    /// </summary>
    public class TappedTransformerElm : TransformerElm
    {
        public TappedTransformerElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st)
            : base(sim, xa, ya, xb, yb, f, st)
        {
        }

        public override string DescriptionText { get { return "A transformer whose secondary is split by a centre tap into two equal halves."; } }
        public override string WikipediaUrl { get { return "http://en.wikipedia.org/wiki/Center_tap"; } }

        public override int GetTypeId()
        {
            return 169;
        }

        protected override int[,] Windings { get { return TappedWindings; } }

        static readonly int[,] TappedWindings = { { 0, 1 }, { 2, 3 }, { 3, 4 } };

        protected override double[] Turns { get { return new[] { 1, ratio / 2, ratio / 2 }; } }

        public override int getPostCount()
        {
            return 5;
        }

        protected override CircuitPoint[] MakePosts()
        {
            return new[] { point1, new CircuitPoint(x, y2), new CircuitPoint(x2, y), new CircuitPoint(x2, (y + y2) / 2), point2 };
        }

        public override void getInfo(string[] arr)
        {
            base.getInfo(arr);
            arr[0] = "Tapped Transformer";
        }
    }
}
