/*
 * Emulates a BCD-to-seven-segment decoder chip with four inputs on the west side and seven segment
 * outputs, a to g, on the east. execute reads the inputs as a 4-bit number and clears a reused
 * segment buffer. It then sets the segments for that number from a fixed table and copies the
 * buffer to the output pins. The class declares seven voltage sources for those outputs.
 */
using System.Text;

namespace Circuit.Elements
{
    public class BcdToSevenSegElm : ChipElm
    {
        public BcdToSevenSegElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : base(sim, xa, ya, xb, yb, f, st)
        {
        }

        public override string DescriptionText => "7448 BCD to 7-segment decoder/driver with Internal Pullups.";
        public override string WikipediaUrl => "http://en.wikipedia.org/wiki/List_of_7400_series_integrated_circuits";

        public override string getChipName()
        {
            return "BCD to 7-Segment Decoder";
        }

        static string[] _inNames = new string[] { "D", "C", "B", "A" };
        static string[] _outNames = new string[] { "a", "b", "c", "d", "e", "f", "g" };

        protected override bool needsBits()
        {
            return false;
        }

        protected override void CreatePins()
        {
            sizeX = 2;
            sizeY = 7;
            // The array is sized by getPostCount (11). Indices 0 to 3 are inputs D, C, B, A, and 4
            // to 10 are outputs a to g, each placed at its index minus 4.
            pins = new Pin[getPostCount()];
            for (int i = 0; i < 4; i++)
            {
                pins[i] = new Pin(i, SIDE_W, _inNames[i]);
            }
            for (int j = 4; j < 11; j++)
            {
                pins[j] = new Pin(j - 4, SIDE_E, _outNames[j - 4]) { output = true };
            }
        }

        /// <summary>
        /// Segment indexes into _outs; _outs[i] goes to pin i + 4, so A is output a.
        /// </summary>
        const int A = 0;
        const int B = 1;
        const int C = 2;
        const int D = 3;
        const int E = 4;
        const int F = 5;
        const int G = 6;

        bool[] _outs = new bool[7];

        protected override void execute()
        {
            int num = 0;
            // Bits are shifted in starting from pin 0, so D is the most significant bit. Example:
            // D=0, C=1, B=0, A=1 gives 0101 = 5, which lights a, c, d, f and g.
            for (int i = 0; i < 4; ++i)
            {
                bool b = pins[i].value;
                num <<= 1;
                num |= b ? (1 << 0) : (0 << 0);
            }
            // Clearing first means each case lists only the segments that are on.
            for (int i = 0; i < 7; i++)
            {
                _outs[i] = false;
            }
            switch (num)
            {
                case 0:
                    _outs[A] = _outs[B] = _outs[C] = _outs[D] = _outs[E] = _outs[F] = true;
                    break;
                case 1:
                    _outs[B] = _outs[C] = true;
                    break;
                case 2:
                    _outs[A] = _outs[B] = _outs[D] = _outs[E] = _outs[G] = true;
                    break;
                case 3:
                    _outs[A] = _outs[B] = _outs[C] = _outs[D] = _outs[G] = true;
                    break;
                case 4:
                    _outs[B] = _outs[C] = _outs[F] = _outs[G] = true;
                    break;
                case 5:
                    _outs[A] = _outs[C] = _outs[D] = _outs[F] = _outs[G] = true;
                    break;
                case 6:
                    _outs[A] = _outs[C] = _outs[D] = _outs[E] = _outs[F] = _outs[G] = true;
                    break;
                case 7:
                    _outs[A] = _outs[B] = _outs[C] = true;
                    break;
                case 8:
                    _outs[A] = _outs[B] = _outs[C] = _outs[D] = _outs[E] = _outs[F] = _outs[G] = true;
                    break;
                case 9:
                    _outs[A] = _outs[B] = _outs[C] = _outs[F] = _outs[G] = true;
                    break;
                // Four bits can also reach 10 to 15, so those codes have their own patterns rather
                // than being blank.
                case 10:
                    _outs[A] = _outs[B] = _outs[C] = _outs[E] = _outs[F] = _outs[G] = true;
                    break;
                case 11:
                    _outs[C] = _outs[D] = _outs[E] = _outs[F] = _outs[G] = true;
                    break;
                case 12:
                    _outs[A] = _outs[D] = _outs[E] = _outs[F] = true;
                    break;
                case 13:
                    _outs[B] = _outs[C] = _outs[D] = _outs[E] = _outs[G] = true;
                    break;
                case 14:
                    _outs[A] = _outs[D] = _outs[E] = _outs[F] = _outs[G] = true;
                    break;
                case 15:
                    _outs[A] = _outs[E] = _outs[F] = _outs[G] = true;
                    break;
            }
            // Outputs are written only after the whole pattern is built.
            for (int i = 0; i < 7; ++i)
                pins[i + 4].value = _outs[i];
        }

        public override int getVoltageSourceCount()
        {
            // One source per segment output.
            return 7;
        }

        public override int getPostCount()
        {
            return 11;
        }

        public override int GetTypeId()
        {
            return 202;
        }
    }
}
