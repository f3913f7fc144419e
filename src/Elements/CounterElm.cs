/*
 * A binary counter built on ChipElm whose only state is the values of its output pins, read and
 * written as one number through Count. execute is called by ChipElm.doStep after the inputs are
 * sampled. It clears the count while R is true and otherwise adds one on a rising clock. The bit
 * count comes from the dump and can be edited, which rebuilds the pins.
 */
namespace Circuit.Elements
{
    /// <summary>
    /// Binary counter: counts rising clock edges on its outputs (the most significant at the
    /// top), wrapping after 2^bits - 1; R high holds it at zero.
    /// </summary>
    public class CounterElm : ChipElm
    {
        public CounterElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : base(sim, xa, ya, xb, yb, f, st)
        {
        }

        public override string DescriptionText => "Counts the rising edges of its clock input in binary.";
        public override string WikipediaUrl => "http://en.wikipedia.org/wiki/Counter_(digital)";

        public override string getChipName()
        {
            return "Counter";
        }

        protected override bool needsBits()
        {
            return true;
        }

        /// <summary>
        /// Pins 0..bits-1 are the outputs, Q(bits-1) first; then the clock and R.
        /// </summary>
        protected override void CreatePins()
        {
            if (bits < 1)
                bits = 4;
            sizeX = 2;
            // The side needs at least two positions so that the clock at 0 and R at sizeY - 1
            // never share one.
            sizeY = bits > 2 ? bits : 2;
            pins = new Pin[bits + 2];
            for (int i = 0; i < bits; i++)
                pins[i] = new Pin(i, SIDE_E, "Q" + (bits - 1 - i)) { output = true };
            pins[bits] = new Pin(0, SIDE_W, "") { clock = true };
            pins[bits + 1] = new Pin(sizeY - 1, SIDE_W, "R");
        }

        int Count
        {
            get
            {
                int n = 0;
                for (int i = 0; i < bits; i++)
                    n = n * 2 + (pins[i].value ? 1 : 0);
                return n;
            }
            set
            {
                for (int i = 0; i < bits; i++)
                    pins[i].value = ((value >> (bits - 1 - i)) & 1) != 0;
            }
        }

        protected override void execute()
        {
            bool clk = pins[bits].value;
            // Reset takes priority over the clock, and lastClock is still updated, so a clock that
            // rose while R was high does not count when R falls.
            if (pins[bits + 1].value)
                Count = 0;
            else if (clk && !lastClock)
                Count = Count + 1;
            lastClock = clk;
        }

        public override void reset()
        {
            base.reset();
            Count = 0;
        }

        public override void getInfo(string[] arr)
        {
            base.getInfo(arr);
            int i = 1;
            // This finds the first empty slot after the pin lines; if every slot is full, the last
            // one is overwritten.
            while (i < arr.Length - 1 && !string.IsNullOrEmpty(arr[i]))
                i++;
            arr[i] = "Count = " + Count;
        }

        public override EditInfo getEditInfo(int n)
        {
            if (n == 2)
            {
                var ei = new EditInfo("# of Bits", bits);
                ei.IsPositive = true;
                ei.IsIntegral = true;
                return ei;
            }
            return base.getEditInfo(n);
        }

        public override void setEditValue(int n, EditInfo ei)
        {
            if (n == 2)
            {
                // Values below 1 are ignored and fractions are truncated, so 5.7 gives five bits.
                if (ei.Value >= 1)
                {
                    bits = (int)ei.Value;
                    SetupPins();
                }
                return;
            }
            base.setEditValue(n, ei);
        }

        public override int GetTypeId()
        {
            return 164;
        }
    }
}
