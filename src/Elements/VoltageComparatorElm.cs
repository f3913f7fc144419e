/*
 * Reuses the op-amp element with different construction defaults and info label. The constructor
 * lets the base parse its fields, then forces the low output level to zero and sets the swap flag.
 */
using CrossGraphics;
namespace Circuit.Elements
{
    public class VoltageComparatorElm : OpAmpElm
    {
        public VoltageComparatorElm(CirSim sim, int xa, int ya, int xb, int yb, int f,
                                    StringTokenizer st)
            : base(sim, xa, ya, xb, yb, f, st)
        {
            // These are assigned after the base constructor, so any value the base read for these
            // settings is overridden for every comparator.
            minOut = 0;
            SetFlag(FlagSwap);
        }

        public override string DescriptionText { get { return "Compares two voltages and switches its output to indicate which is larger."; } }
        public override string WikipediaUrl { get { return "http://en.wikipedia.org/wiki/Comparator"; } }
        public override int GetTypeId() { return 228; }

        public override string dump()
        {
            return base.dump();
        }

        public override void getInfo(string[] arr)
        {
            base.getInfo(arr);
            // Only the title entry is replaced; the other entries stay as the base wrote them.
            arr[0] = "Voltage Comparator";
        }
    }
}
