/*
 * Converts the In voltage, taken as a fraction of the V+ reference, into a binary code on its
 * output pins. The bit count sets both the pin layout and the code range, and editing it rebuilds
 * the pins.
 */
using System;

namespace Circuit.Elements
{
    /// <summary>
    /// Analog-to-digital converter: code = floor(In / V+ · 2^bits), clamped to 0..2^bits - 1, on
    /// the outputs with the most significant bit at the top.
    /// </summary>
    public class AdcElm : ChipElm
    {
        public AdcElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : base(sim, xa, ya, xb, yb, f, st)
        {
        }

        public override string DescriptionText => "Converts its input voltage, as a fraction of the reference V+, to a binary number.";
        public override string WikipediaUrl => "http://en.wikipedia.org/wiki/Analog-to-digital_converter";

        public override string getChipName()
        {
            return "ADC";
        }

        protected override bool needsBits()
        {
            return true;
        }

        /// <summary>
        /// Pins 0..bits-1 are the outputs, D(bits-1) first; then In and V+.
        /// </summary>
        protected override void CreatePins()
        {
            // A bit count below 1 falls back to 4 before any pin is made.
            if (bits < 1)
                bits = 4;
            sizeX = 2;
            // At least two rows, so In on row 0 and V+ on row sizeY - 1 never share a row. With 4
            // bits, pins 0 to 3 are D3 to D0, pin 4 is In and pin 5 is V+ on row 3.
            sizeY = bits > 2 ? bits : 2;
            pins = new Pin[bits + 2];
            for (int i = 0; i < bits; i++)
                pins[i] = new Pin(i, SIDE_E, "D" + (bits - 1 - i)) { output = true };
            pins[bits] = new Pin(0, SIDE_W, "In");
            pins[bits + 1] = new Pin(sizeY - 1, SIDE_W, "V+");
        }

        protected override void execute()
        {
            double vref = volts[bits + 1] - GroundVoltage;
            double vin = volts[bits] - GroundVoltage;
            int max = (1 << bits) - 1;
            // Example: 4 bits, vref 5 and vin 2.6 give 0.52 × 16 = 8.32, so code 8 (1000), and
            // only pin 0 (D3) is high. A vref of 0 or below always gives 0.
            int code = vref > 0 ? (int)Math.Floor(Math.Max(0, Math.Min(1, vin / vref)) * (max + 1)) : 0;
            // A full-scale input (vin ≥ vref) gives max + 1, so the code is clamped to the top
            // value.
            code = Math.Min(code, max);
            for (int i = 0; i < bits; i++)
                pins[i].value = ((code >> (bits - 1 - i)) & 1) != 0;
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
                // Values below 1 are ignored; others are truncated, so 3.7 gives 3 bits.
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
            return 167;
        }
    }
}
