/*
 * Represents an Arduino board as a 28-pin chip that keeps sketch source text for editing and
 * saving. The text round-trips through the tokenizer URL-escaped. The one voltage source declared
 * by getVoltageSourceCount holds the 3V3 pin at its set voltage.
 */
using CrossGraphics;
using System;

namespace Circuit.Elements
{
    public class ArduinoElm : ChipElm
    {
        const string DefaultCode = "void setup()\n{\n}\n\nvoid loop()\n{\n}";
        string code;
        bool needsCompile;

        public ArduinoElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st)
            : base(sim, xa, ya, xb, yb, f, st)
        {
            // The sketch is stored as a single token. A missing or blank token gives the empty
            // setup/loop sketch.
            var c = st.NextToken("");
            if (string.IsNullOrWhiteSpace(c)) code = DefaultCode;
            else code = Uri.UnescapeDataString(c);

            needsCompile = true;

            SetupPins();
        }

        public override string DescriptionText => "Arduino open-source electronics prototyping platform.";
        public override string WikipediaUrl => "http://en.wikipedia.org/wiki/Arduino";

        public override int GetTypeId()
        {
            return 242;
        }

        public override string dump()
        {
            // Escaping keeps the whole sketch, including its spaces and newlines, in one token
            // that the constructor can read back.
            return base.dump() + " " + Uri.EscapeDataString(code);
        }

        public override string getChipName()
        {
            return "Arduino";
        }

        protected override bool needsBits()
        {
            return false;
        }

        protected override void CreatePins()
        {
            // The chip is five wide by sixteen tall. West-side pins are reset, power and analog
            // inputs. On the east side the position runs from 15 for RX 0 down to 0 for AREF.
            sizeX = 5;
            sizeY = 16;
            pins = new Pin[28];
            pins[0] = new Pin(3, SIDE_W, "RESET");
            // This is the only output pin, and its Voltage is the value doStep applies.
            pins[1] = new Pin(4, SIDE_W, "3V3") { output = true, Voltage = 3.3 };
            pins[2] = new Pin(5, SIDE_W, "5V");
            pins[3] = new Pin(6, SIDE_W, "GND");
            pins[4] = new Pin(7, SIDE_W, "GND");
            pins[5] = new Pin(8, SIDE_W, "VIN");
            pins[6] = new Pin(10, SIDE_W, "A0");
            pins[7] = new Pin(11, SIDE_W, "A1");
            pins[8] = new Pin(12, SIDE_W, "A2");
            pins[9] = new Pin(13, SIDE_W, "A3");
            pins[10] = new Pin(14, SIDE_W, "A4");
            pins[11] = new Pin(15, SIDE_W, "A5");
            pins[12] = new Pin(15, SIDE_E, "RX 0");
            pins[13] = new Pin(14, SIDE_E, "TX 1");
            pins[14] = new Pin(13, SIDE_E, "2");
            pins[15] = new Pin(12, SIDE_E, "PWM 3");
            pins[16] = new Pin(11, SIDE_E, "4");
            pins[17] = new Pin(10, SIDE_E, "PWM 5");
            pins[18] = new Pin(9, SIDE_E, "PWM 6");
            pins[19] = new Pin(8, SIDE_E, "7");
            pins[20] = new Pin(7, SIDE_E, "8");
            pins[21] = new Pin(6, SIDE_E, "PWM 9");
            pins[22] = new Pin(5, SIDE_E, "PWM 10");
            pins[23] = new Pin(4, SIDE_E, "PWM 11");
            pins[24] = new Pin(3, SIDE_E, "12");
            pins[25] = new Pin(2, SIDE_E, "13");
            pins[26] = new Pin(1, SIDE_E, "GND");
            pins[27] = new Pin(0, SIDE_E, "AREF");
        }


        public override void startIteration()
        {
        }

        /// <summary>
        /// Nothing runs the sketch in this version: only the 3V3 pin is driven, at its voltage.
        /// </summary>
        public override void doStep()
        {
            // Index 0 matches the single source declared by getVoltageSourceCount.
            Circuit.updateVoltageSource(0, nodes[1], pins[1].voltSource, pins[1].Voltage);
        }

        public override int getVoltageSourceCount()
        {
            return 1;
        }

        public override int getPostCount()
        {
            // Must equal the 28 pins created in CreatePins.
            return 28;
        }

        public override void getInfo(string[] arr)
        {
            arr[0] = "Arduino";
        }

        public override EditInfo getEditInfo(int n)
        {
            if (n == 0)
            {
                // Field 0 is the multiline sketch editor; all later indices are passed to the chip
                // base class.
                EditInfo ei = new EditInfo("Code");
                ei.textf = new TextField(code);
                ei.textf.IsMultiline = true;
                return ei;
            }
            else
            {
                return base.getEditInfo(n);
            }
        }

        public override void setEditValue(int n, EditInfo ei)
        {
            if (n == 0)
            {
                // The edited text replaces the sketch and is what dump saves next.
                code = ei.textf.Text;
                needsCompile = true;
            }
            else
            {
                base.setEditValue(n, ei);
            }
        }
    }
}
