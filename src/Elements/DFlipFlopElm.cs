/*
 * Implements a clocked D flip-flop on ChipElm's pin machinery. CreatePins lays out a 2 by 2 chip
 * with D and clock on the west and Q and its complement on the east. execute copies D to the
 * outputs only on a rising clock edge.
 */
namespace Circuit.Elements
{
    /// <summary>
    /// D flip-flop: on each rising clock edge Q takes the value of D, and Q̄ its complement.
    /// </summary>
    public class DFlipFlopElm : ChipElm
    {
        public DFlipFlopElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : base(sim, xa, ya, xb, yb, f, st)
        {
            // Q̄ starts high so the outputs are complementary before any edge.
            pins[3].value = true;
        }

        public override string DescriptionText => "Stores the value of its D input at each rising edge of the clock.";
        public override string WikipediaUrl => "http://en.wikipedia.org/wiki/Flip-flop_(electronics)#D_flip-flop";

        public override string getChipName()
        {
            return "D Flip-flop";
        }

        protected override void CreatePins()
        {
            sizeX = 2;
            sizeY = 2;
            pins = new Pin[4];
            pins[0] = new Pin(0, SIDE_W, "D");
            pins[1] = new Pin(1, SIDE_W, "") { clock = true };
            pins[2] = new Pin(0, SIDE_E, "Q") { output = true };
            pins[3] = new Pin(1, SIDE_E, "Q") { output = true, lineOver = true };
        }

        protected override void execute()
        {
            // lastClock holds the previous clock value, so a clock held high triggers only once.
            if (pins[1].value && !lastClock)
            {
                pins[2].value = pins[0].value;
                pins[3].value = !pins[0].value;
            }
            lastClock = pins[1].value;
        }

        public override void reset()
        {
            base.reset();
            pins[2].value = false;
            pins[3].value = true;
        }

        public override int GetTypeId()
        {
            return 155;
        }
    }
}
