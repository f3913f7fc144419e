/*
 * Simulates an edge-triggered JK flip-flop with inputs J, clock and K on the west side and outputs
 * Q and inverted Q on the east. execute latches new outputs only when the clock moves from high to
 * low, comparing against lastClock, which it updates on every call.
 */
namespace Circuit.Elements
{
    /// <summary>
    ///     JK flip-flop
    /// </summary>
    public class JKFlipFlopElm : ChipElm
    {
        public JKFlipFlopElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : base(sim, xa, ya, xb, yb, f, st)
        {
            // Runs after the base constructor has loaded the pins and keeps inverted Q consistent
            // with the loaded Q.
            pins[4].value = !pins[3].value;
        }


        public override string DescriptionText => "Used to store state information.";
        public override string WikipediaUrl => "http://en.wikipedia.org/wiki/Flip-flop_(electronics)#JK_flip-flop";

        public override string getChipName()
        {
            return "JK Flip-flop";
        }

        #region CreatePins

        protected override void CreatePins()
        {
            sizeX = 2;
            sizeY = 3;
            pins = new Pin[5];
            pins[0] = new Pin(0, SIDE_W, "J");
            // The bubble marks the clock input as active on the falling edge, matching the edge
            // test in execute.
            pins[1] = new Pin(1, SIDE_W, "") { clock = true, bubble = true };
            pins[2] = new Pin(2, SIDE_W, "K");
            pins[3] = new Pin(0, SIDE_E, "Q") { output = true };
            pins[4] = new Pin(2, SIDE_E, "Q") { output = true, lineOver = true };
        }

        #endregion CreatePins

        public override int getPostCount()
        {
            return 5;
        }

        public override int getVoltageSourceCount()
        {
            // Two sources, one each for Q and inverted Q.
            return 2;
        }

        protected override void execute()
        {
            // This is a falling edge: the clock is low now but was high on the previous call.
            if (!pins[1].value && lastClock)
            {
                // With J and K both high, Q toggles. J alone sets Q, K alone clears it, and with
                // neither high Q holds.
                var q = pins[3].value;
                if (pins[0].value)
                {
                    if (pins[2].value) q = !q;
                    else
                        q = true;
                }
                else if (pins[2].value)
                {
                    q = false;
                }
                pins[3].value = q;
                pins[4].value = !q;
            }
            // Recorded on every call so that the next call can detect the edge.
            lastClock = pins[1].value;
        }

        public override int GetTypeId()
        {
            return 156;
        }
    }
}
