namespace Circuit.Elements
{
    /// <summary>
    /// Digital-to-analog converter: O = code / 2^bits · V+, where code is read from the inputs
    /// with the most significant bit at the top.
    /// </summary>
    public class DacElm : ChipElm
    {
        public DacElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : base(sim, xa, ya, xb, yb, f, st)
        {
        }

        public override string DescriptionText => "Converts a binary number to a voltage, as a fraction of the reference V+.";
        public override string WikipediaUrl => "http://en.wikipedia.org/wiki/Digital-to-analog_converter";

        public override string getChipName()
        {
            return "DAC";
        }

        protected override bool needsBits()
        {
            return true;
        }

        /// <summary>
        /// Pins 0..bits-1 are the inputs, D(bits-1) first; then the output O and V+.
        /// </summary>
        protected override void CreatePins()
        {
            if (bits < 1)
                bits = 4;
            sizeX = 2;
            sizeY = bits > 2 ? bits : 2;
            pins = new Pin[bits + 2];
            for (int i = 0; i < bits; i++)
                pins[i] = new Pin(i, SIDE_W, "D" + (bits - 1 - i));
            pins[bits] = new Pin(0, SIDE_E, "O") { output = true };
            pins[bits + 1] = new Pin(sizeY - 1, SIDE_E, "V+");
        }

        /// <summary>
        /// The output is analog, so this replaces the logic-level drive of the base.
        /// </summary>
        public override void doStep()
        {
            int code = 0;
            for (int i = 0; i < bits; i++)
                code = code * 2 + (VoltageIsTrue(volts[i]) ? 1 : 0);
            double vref = volts[bits + 1] - GroundVoltage;
            double v = GroundVoltage + code * vref / (1 << bits);
            Circuit.updateVoltageSource(0, nodes[bits], pins[bits].voltSource, v);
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
            return 166;
        }
    }
}
