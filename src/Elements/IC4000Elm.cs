/*
 * Offers a set of 4000-series CMOS chips as a circuit element. The static constructor uses
 * reflection over this assembly to find each type derived from the nested IC class. It keys each
 * type by its name without the first two characters, so IC4011 is listed as 4011, and that table
 * feeds the base element's chooser and name lookup. Each nested chip declares its pins in
 * SetupPins by array index and computes outputs in Execute after a SetOff supply check. IC4017 and
 * IC4051 also keep state between steps.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Circuit.Elements
{
    public class IC4000Elm : DigitalICElm
    {
        /// <summary>
        /// Shared by all instances and filled once by the static constructor.
        /// </summary>
        private static readonly Dictionary<string, Type> _icTypes;

        #region Static constructor.

        static IC4000Elm()
        {
            // Populate the IC Types.
            _icTypes = new Dictionary<string, Type>();
            Type icType = typeof(IC);
            Type[] types = icType.Assembly.GetTypes();
            foreach (Type type in types)
            {
                // Excludes the abstract IC itself, leaving the concrete chips. Add throws if two
                // types give the same key.
                if (icType.IsAssignableFrom(type) && type != icType)
                {
                    string k = type.Name.Substring(2); // 4000 (remove IC prefix)
                    _icTypes.Add(k, type);
                }
            }
        }

        #endregion

        public IC4000Elm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st)
            : base(sim, xa, ya, xb, yb, f, st)
        {
        }

        #region Overrides of CircuitElm to define the information held in help for 4000 Series.

        public override string DescriptionText
        {
            get { return "4000 Series CMOS ICs."; }
        }

        public override string WikipediaUrl
        {
            get { return "http://en.wikipedia.org/wiki/4000_series"; }
        }

        #endregion

        public override string getChipName()
        {
            return _ic == null ? "4000 Series IC" : _ic.Name + " " + _ic.Description;
        }

        public override int GetTypeId()
        {
            return 275;
        }

        #region Abstract class implementations.

        #region Abstract class implementation properties.

        protected override string DefaultIC
        {
            // The key used when the saved chip name is missing or unknown.
            get { return "4000"; }
        }

        protected override Dictionary<string, Type> ICTypes
        {
            get { return _icTypes; }
        }

        #endregion

        #region DigitalIC implementations.

        /// <summary>
        /// Marker base type, so the static constructor collects only the chips nested here.
        /// </summary>
        private abstract class IC : CmosIC
        {
        }

        private class IC4000 : IC
        {
            public override string Description
            {
                get { return "Dual 3-input NOR gate and inverter"; }
            }

            public override string DataSheet
            {
                get { return "http://www.nxp.com/documents/data_sheet/HEF4000B_CNV.pdf"; }
            }

            public override int NumPins
            {
                get { return 14; }
            }

            public override void SetupPins(ChipElm.Pin[] pins)
            {
                // These indexes are the ones Execute and SetOff use: VDD is 13 and VSS is 6.
                pins[0] = new ChipElm.Pin("nc");
                pins[1] = new ChipElm.Pin("nc");
                pins[2] = new ChipElm.Pin("I1");
                pins[3] = new ChipElm.Pin("I2");
                pins[4] = new ChipElm.Pin("I3");
                pins[5] = new ChipElm.Pin("O1") { output = true };
                pins[6] = new ChipElm.Pin("VSS");
                pins[7] = new ChipElm.Pin("I7");
                pins[8] = new ChipElm.Pin("O3") { output = true };
                pins[9] = new ChipElm.Pin("O2") { output = true };
                pins[10] = new ChipElm.Pin("I4");
                pins[11] = new ChipElm.Pin("I5");
                pins[12] = new ChipElm.Pin("I6");
                pins[13] = new ChipElm.Pin("VDD");
            }

            public override void Execute(ChipElm.Pin[] pins)
            {
                if (SetOff(13, 6, pins))
                    return;
                // Reduces to a NOR of I1, I2 and I3: !(!x || c) equals x && !c, where x is the NOR
                // of the first two. For example, inputs false, false, true give false.
                pins[5].value = !(!(!pins[2].value && !pins[3].value) || pins[4].value);
                pins[9].value = !(!(!pins[10].value && !pins[11].value) || pins[12].value);
                // Inverter from I7 to O3.
                pins[8].value = !pins[7].value;
            }
        }

        private class IC4001 : IC
        {
            public override string Description
            {
                get { return "Quad 2-input NOR gate"; }
            }

            public override string DataSheet
            {
                get { return "http://www.nxp.com/documents/data_sheet/HEF4001B.pdf"; }
            }

            public override int NumPins
            {
                get { return 14; }
            }

            public override void SetupPins(ChipElm.Pin[] pins)
            {
                pins[0] = new ChipElm.Pin("1A");
                pins[1] = new ChipElm.Pin("1B");
                pins[2] = new ChipElm.Pin("1Y") { output = true };
                pins[3] = new ChipElm.Pin("2Y") { output = true };
                pins[4] = new ChipElm.Pin("2A");
                pins[5] = new ChipElm.Pin("2B");
                pins[6] = new ChipElm.Pin("VSS");
                pins[7] = new ChipElm.Pin("3A");
                pins[8] = new ChipElm.Pin("3B");
                pins[9] = new ChipElm.Pin("3Y") { output = true };
                pins[10] = new ChipElm.Pin("4Y") { output = true };
                pins[11] = new ChipElm.Pin("4A");
                pins[12] = new ChipElm.Pin("4B");
                pins[13] = new ChipElm.Pin("VDD");
            }

            public override void Execute(ChipElm.Pin[] pins)
            {
                if (SetOff(13, 6, pins))
                    return;
                // Each output is the NOR of its pair. Only the Y pins are outputs, so only they
                // become voltage sources.
                pins[2].value = !(pins[0].value || pins[1].value);
                pins[3].value = !(pins[4].value || pins[5].value);
                pins[9].value = !(pins[7].value || pins[8].value);
                pins[10].value = !(pins[11].value || pins[12].value);
            }
        }

        private class IC4002 : IC
        {
            public override string Description
            {
                get { return "Dual 4-input NOR gate"; }
            }

            public override string DataSheet
            {
                get { return "http://www.nxp.com/documents/data_sheet/HEF4002B_CNV.pdf"; }
            }

            public override int NumPins
            {
                get { return 14; }
            }

            public override void SetupPins(ChipElm.Pin[] pins)
            {
                pins[0] = new ChipElm.Pin("O1") { output = true };
                pins[1] = new ChipElm.Pin("I1");
                pins[2] = new ChipElm.Pin("I2");
                pins[3] = new ChipElm.Pin("I3");
                pins[4] = new ChipElm.Pin("I4");
                pins[5] = new ChipElm.Pin("nc");
                pins[6] = new ChipElm.Pin("VSS");
                pins[7] = new ChipElm.Pin("nc");
                pins[8] = new ChipElm.Pin("I5");
                pins[9] = new ChipElm.Pin("I6");
                pins[10] = new ChipElm.Pin("I7");
                pins[11] = new ChipElm.Pin("I8");
                pins[12] = new ChipElm.Pin("O2") { output = true };
                pins[13] = new ChipElm.Pin("VDD");
            }

            public override void Execute(ChipElm.Pin[] pins)
            {
                if (SetOff(13, 6, pins))
                    return;
                // The same pattern as IC4000 widened to four inputs: true only when all four
                // inputs are false.
                pins[0].value = !(!(!pins[1].value && !pins[2].value && !pins[3].value) || pins[4].value);
                pins[12].value = !(!(!pins[8].value && !pins[9].value && !pins[10].value) || pins[11].value);
            }
        }

        private class IC4011 : IC
        {
            public override string Description
            {
                get { return "Quad 2-input NAND gate"; }
            }

            public override string DataSheet
            {
                get { return "http://www.nxp.com/documents/data_sheet/HEF4011B.pdf"; }
            }

            public override int NumPins
            {
                get { return 14; }
            }

            public override void SetupPins(ChipElm.Pin[] pins)
            {
                pins[0] = new ChipElm.Pin("1A");
                pins[1] = new ChipElm.Pin("1B");
                pins[2] = new ChipElm.Pin("1Y") { output = true };
                pins[3] = new ChipElm.Pin("2Y") { output = true };
                pins[4] = new ChipElm.Pin("2A");
                pins[5] = new ChipElm.Pin("2B");
                pins[6] = new ChipElm.Pin("VSS");
                pins[7] = new ChipElm.Pin("3A");
                pins[8] = new ChipElm.Pin("3B");
                pins[9] = new ChipElm.Pin("3Y") { output = true };
                pins[10] = new ChipElm.Pin("4Y") { output = true };
                pins[11] = new ChipElm.Pin("4A");
                pins[12] = new ChipElm.Pin("4B");
                pins[13] = new ChipElm.Pin("VDD");
            }

            public override void Execute(ChipElm.Pin[] pins)
            {
                if (SetOff(13, 6, pins))
                    return;
                // NAND, so an output is false only when both of its inputs are true.
                pins[2].value = !(pins[0].value && pins[1].value);
                pins[3].value = !(pins[4].value && pins[5].value);
                pins[9].value = !(pins[7].value && pins[8].value);
                pins[10].value = !(pins[11].value && pins[12].value);
            }
        }

        private class IC4017 : IC
        {
            /// <summary>
            /// Clock levels from the previous Execute, kept for edge detection.
            /// </summary>
            private bool lcp0 = false;
            private bool lcp1 = false;
            /// <summary>
            /// The decoded position, from 0 to 9.
            /// </summary>
            private int count = 0;

            public override string Description
            {
                get { return "5-stage Johnson decade counter"; }
            }

            public override string DataSheet
            {
                get { return "http://www.nxp.com/documents/data_sheet/HEF4017B.pdf"; }
            }

            public override int NumPins
            {
                get { return 16; }
            }

            public override void SetupPins(ChipElm.Pin[] pins)
            {
                pins[0] = new ChipElm.Pin("Q5") { output = true };
                pins[1] = new ChipElm.Pin("Q1") { output = true };
                pins[2] = new ChipElm.Pin("Q0") { output = true };
                pins[3] = new ChipElm.Pin("Q2") { output = true };
                pins[4] = new ChipElm.Pin("Q6") { output = true };
                pins[5] = new ChipElm.Pin("Q7") { output = true };
                pins[6] = new ChipElm.Pin("Q3") { output = true };
                pins[7] = new ChipElm.Pin("VSS");
                pins[8] = new ChipElm.Pin("Q8") { output = true };
                pins[9] = new ChipElm.Pin("Q4") { output = true };
                pins[10] = new ChipElm.Pin("Q9") { output = true };
                pins[11] = new ChipElm.Pin("Q5-9") { lineOver = true, output = true };
                pins[12] = new ChipElm.Pin("CP1") { lineOver = true };
                pins[13] = new ChipElm.Pin("CP0");
                pins[14] = new ChipElm.Pin("MR");
                pins[15] = new ChipElm.Pin("VDD");
            }

            /// <summary>
            /// Clears the edge memory and the count so the next step starts at Q0 and sees no stale
            /// edge.
            /// </summary>
            public override void Reset()
            {
                base.Reset();
                this.lcp0 = this.lcp1 = false;
                this.count = 0;
            }

            public override void Execute(ChipElm.Pin[] pins)
            {
                if (SetOff(15, 7, pins))
                    return;
                bool mr = pins[14].value;
                // MR forces count 0, and the !mr test below also blocks counting while it stays
                // high.
                if (mr) 
                {
                    count = 0;
                }
                bool cp0 = pins[13].value;
                bool cp1 = pins[12].value;
                // A rising edge of CP0: true only when it was low last step and is high now.
                bool cp0posedge = lcp0 ? false : cp0;
                // A falling edge of CP1: high last step and low now.
                bool cp1negedge = lcp1 && !cp1;
                lcp0 = cp0;
                lcp1 = cp1;
                // Counts on a CP0 rise while CP1 is low, or on a CP1 fall while CP0 is high. For
                // example, with CP1 held low, CP0 going from false to true moves count 3 to 4, and
                // count 9 wraps to 0.
                if (!mr && ((cp0 && cp1negedge) || ((cp0posedge) && !cp1)))
                {
                    count++;
                    if (count > 9)
                    {
                        count = 0;
                    }
                }
                // Exactly one decoded output is true. The pin indexes follow the layout in
                // SetupPins, not the count order.
                pins[2].value = count == 0;
                pins[1].value = count == 1;
                pins[3].value = count == 2;
                pins[6].value = count == 3;
                pins[9].value = count == 4;
                pins[0].value = count == 5;
                pins[4].value = count == 6;
                pins[5].value = count == 7;
                pins[8].value = count == 8;
                pins[10].value = count == 9;
                // True for counts 0 to 4 and false for 5 to 9.
                pins[11].value = count < 5;
            }
        }

        private class IC4051 : IC
        {
            /// <summary>
            /// The selected channel from 0 to 7, or -1 when disabled so that no channel index
            /// matches.
            /// </summary>
            private int state = 0;

            public override string Description
            {
                get { return "8-channel analog multiplexer/demultiplexer"; }
            }

            public override string DataSheet
            {
                get { return "http://www.nxp.com/documents/data_sheet/HEF4051B.pdf"; }
            }

            public override int NumPins
            {
                get { return 16; }
            }

            public override void SetupPins(ChipElm.Pin[] pins)
            {
                pins[0] = new ChipElm.Pin("Y4");
                pins[1] = new ChipElm.Pin("Y6");
                pins[2] = new ChipElm.Pin("Z");
                pins[3] = new ChipElm.Pin("Y7");
                pins[4] = new ChipElm.Pin("Y5");
                pins[5] = new ChipElm.Pin("E") { lineOver = true };
                pins[6] = new ChipElm.Pin("VEE");
                pins[7] = new ChipElm.Pin("VSS");
                pins[8] = new ChipElm.Pin("S3");
                pins[9] = new ChipElm.Pin("S2");
                pins[10] = new ChipElm.Pin("S1");
                pins[11] = new ChipElm.Pin("Y3");
                pins[12] = new ChipElm.Pin("Y0");
                pins[13] = new ChipElm.Pin("Y1");
                pins[14] = new ChipElm.Pin("Y2");
                pins[15] = new ChipElm.Pin("VDD");
            }

            public override void Execute(ChipElm.Pin[] pins)
            {
                if (SetOff(15, 7, pins))
                    return;
                // E is active low: a high level disables every channel.
                if (pins[5].value) 
                {
                    state = -1;
                }
                else
                {
                    int a = pins[8].value ? 1 : 0;
                    int b = pins[9].value ? 1 : 0;
                    int c = pins[10].value ? 1 : 0;
                    // S3 has weight 4 and S1 has weight 1. For example, S3 true, S2 false and S1
                    // true select channel 5, which is pin index 4, Y5.
                    state = a * 4 + b * 2 + c;
                }
                // Maps each channel to its Y pin, so channel 0 is pin index 12, Y0.
                SetConnected(12, 0, pins);
                SetConnected(13, 1, pins);
                SetConnected(14, 2, pins);
                SetConnected(11, 3, pins);
                SetConnected(0, 4, pins);
                SetConnected(4, 5, pins);
                SetConnected(1, 6, pins);
                SetConnected(3, 7, pins);
            }

            private void SetConnected(int pin, int index, ChipElm.Pin[] pins)
            {
                ChipElm.Pin p = pins[pin];
                int oldstate = p.ConnectedTo;
                // The selected Y pin links to index 2, Z; the others get -1, which the host does
                // not count as a source.
                p.ConnectedTo = state != index ? -1 : 2;
                // Raises the flag only when a link changed, so a steady selection causes no new
                // analysis. The OR keeps a change seen in any of the eight calls.
                NeedsAnalysis = NeedsAnalysis || oldstate != p.ConnectedTo;
            }
        }

        #endregion

        #endregion
    }
}
