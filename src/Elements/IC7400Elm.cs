/*
 * Simulates a family of 7400-series logic chips inside one circuit element, with each nested class
 * modelling one chip by pin layout and behaviour. SetupPins fills the pin array with names and
 * marks which pins are outputs, and Execute reads input pin values and writes output pin values on
 * each call. Every Execute first calls SetOff with that chip's VCC and GND pin indices and returns
 * at once when it reports true. Sequential chips keep the clock level from the previous call in
 * fields so they can detect edges, plus any internal register contents. A static constructor
 * collects every chip class by reflection into a name-to-type table that the base element reads
 * through ICTypes.
 */
using System;
using System.Collections.Generic;

namespace Circuit.Elements
{
    /// <summary>
    /// Circuit element for the 7400-series chips; the chip model itself is held by the base class
    /// in _ic, and this class supplies the catalogue of available models and the default choice.
    /// </summary>
    public class IC7400Elm : DigitalICElm
    {
        /// <summary>
        /// Catalogue of chip models keyed by part number; built once and shared by every instance
        /// of this element.
        /// </summary>
        static readonly Dictionary<string, System.Type> _icTypes;

        /// <summary>
        /// Runs once, before the first use of the class, so the table is complete before any
        /// element is built.
        /// </summary>
        static IC7400Elm()
        {
            _icTypes = new Dictionary<string, System.Type>();

            // Scans the assembly that defines the nested IC base, which is where all the chip
            // classes below live.
            Type icType = typeof(IC);
            Type[] types = icType.Assembly.GetTypes();

            foreach (var type in types)
            {
                // Any class deriving from IC counts, including indirect ones such as IC7406 (via
                // IC7404) or IC7468 (via IC74393); the abstract base itself is skipped.
                if (icType.IsAssignableFrom(type) && type != icType)
                {
                    // Drops the first two characters of the class name, so "IC7400" becomes key
                    // "7400" and "IC741G32" becomes "741G32". Dictionary.Add throws on a duplicate
                    // key, so two classes with the same name after the prefix would make the type
                    // initializer fail.
                    string icName = type.Name.Substring(2);
                    _icTypes.Add(icName, type);
                }
            }
        }

        public IC7400Elm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : base(sim, xa, ya, xb, yb, f, st)
        {
        }

        public override string DescriptionText => "7400 Series TTL ICs.";

        public override string WikipediaUrl => "http://en.wikipedia.org/wiki/7400_series";

        /// <summary>
        /// Uses the selected model's part number and description, for example "7400 Quadruple
        /// 2-input NAND Gate"; when no model is set yet it falls back to a generic label.
        /// </summary>
        public override string getChipName()
        {
            return _ic != null ? _ic.Name + " " + _ic.Description : "7400 Series IC";
        }

        public override int GetTypeId()
        {
            return 274;
        }

        /// <summary>
        /// Key into _icTypes; it must match a class name minus its two-letter prefix, here IC7400.
        /// </summary>
        protected override string DefaultIC => "7400";

        /// <summary>
        /// Gives the base class the reflection-built table so it can create a model from a part
        /// number.
        /// </summary>
        protected override Dictionary<string, System.Type> ICTypes => _icTypes;

        /// <summary>
        /// Common base for the chip models; being abstract and nested, it marks which types the
        /// static constructor registers.
        /// </summary>
        abstract class IC : TtlIC
        {
        }

        class IC7432 : IC
        {
            public override string Description => "Quadruple 2-input OR Gate";
            public override string DataSheet => "http://www.nxp.com/documents/data_sheet/74HC_HCT32.pdf";
            public override int NumPins => 14;

            public override void SetupPins(Pin[] pins)
            {
                pins[0] = new Pin("1A");
                pins[1] = new Pin("1B");
                pins[2] = new Pin("1Y") { output = true };

                pins[3] = new Pin("2A");
                pins[4] = new Pin("2B");
                pins[5] = new Pin("2Y") { output = true };

                pins[6] = new Pin("GND");
                pins[7] = new Pin("3Y") {output = true};
                pins[8] = new Pin("3A");
                pins[9] = new Pin("3B");
                pins[10] = new Pin("4Y") { output = true };

                pins[11] = new Pin("4A");
                pins[12] = new Pin("4B");
                pins[13] = new Pin("VCC");
            }

            /// <summary>
            /// Four independent 2-input OR gates; the third gate's output sits at index 7, before
            /// its inputs at 8 and 9, following the pin order set up above.
            /// </summary>
            public override void Execute(Pin[] pins)
            {
                // Arguments are the indices SetupPins names VCC (13) and GND (6); when SetOff
                // returns true the logic below is skipped for this call.
                if (SetOff(13, 6, pins))
                    return;

                pins[2].value = pins[0].value || pins[1].value;
                pins[5].value = pins[3].value || pins[4].value;
                pins[7].value = pins[8].value || pins[9].value;
                pins[10].value = pins[11].value || pins[12].value;
            }
        }

        class IC7400 : IC
        {
            public override string Description => "Quadruple 2-input NAND Gate";
            public override string DataSheet => "http://www.nxp.com/documents/data_sheet/74HC_HCT00.pdf";
            public override int NumPins => 14;

            public override void SetupPins(Pin[] pins)
            {
                pins[0] = new Pin("1A");
                pins[1] = new Pin("1B");
                pins[2] = new Pin("1Y") { output = true };

                pins[3] = new Pin("2A");
                pins[4] = new Pin("2B");
                pins[5] = new Pin("2Y") { output = true };

                pins[6] = new Pin("GND");
                pins[7] = new Pin("3Y") { output = true };
                pins[8] = new Pin("3A");
                pins[9] = new Pin("3B");
                pins[10] = new Pin("4Y") { output = true };

                pins[11] = new Pin("4A");
                pins[12] = new Pin("4B");
                pins[13] = new Pin("VCC");
            }

            public override void Execute(Pin[] pins)
            {
                if (SetOff(13, 6, pins))
                    return;

                // Each output is low only when both of its inputs are high; for example 1A=1, 1B=1
                // gives 1Y=0, and any other pair gives 1.
                pins[2].value = !(pins[0].value && pins[1].value);
                pins[5].value = !(pins[3].value && pins[4].value);
                pins[7].value = !(pins[8].value && pins[9].value);
                pins[10].value = !(pins[11].value && pins[12].value);
            }
        }

        class IC7410 : IC
        {
            public override string Description => "Triple 3-input NAND Gate";
            public override string DataSheet => "http://www.nxp.com/documents/data_sheet/74HC_HCT10_CNV.pdf";
            public override int NumPins => 14;

            public override void SetupPins(Pin[] pins)
            {
                pins[0] = new Pin("1A");
                pins[1] = new Pin("1B");
                pins[2] = new Pin("2A");
                pins[3] = new Pin("2B");
                pins[4] = new Pin("2C");
                pins[5] = new Pin("2Y") { output = true };
                pins[6] = new Pin("GND");
                pins[7] = new Pin("3Y") { output = true };
                pins[8] = new Pin("3A");
                pins[9] = new Pin("3B");
                pins[10] = new Pin("3C");
                pins[11] = new Pin("1Y") { output = true };
                pins[12] = new Pin("1C");
                pins[13] = new Pin("VCC");
            }

            public override void Execute(Pin[] pins)
            {
                if (SetOff(13, 6, pins))
                    return;

                // Gate 1 is split across the package: inputs 1A and 1B at indices 0 and 1, 1C at
                // 12, and output 1Y at 11.
                pins[11].value = !(pins[0].value && pins[1].value && pins[12].value);
                pins[5].value = !(pins[2].value && pins[3].value && pins[4].value);
                pins[7].value = !(pins[8].value && pins[9].value && pins[10].value);
            }
        }

        class IC744075 : IC
        {
            public override string Description => "Triple 3-input OR Gate";
            public override string DataSheet => "http://www.nxp.com/documents/data_sheet/74HC_HCT4075_CNV.pdf";
            public override int NumPins => 14;

            public override void SetupPins(Pin[] pins)
            {
                pins[0] = new Pin("2A");
                pins[1] = new Pin("2B");
                pins[2] = new Pin("1A");
                pins[3] = new Pin("1B");
                pins[4] = new Pin("1C");
                pins[5] = new Pin("1Y") { output = true };
                pins[6] = new Pin("GND");
                pins[7] = new Pin("2C");
                pins[8] = new Pin("2Y") { output = true };
                pins[9] = new Pin("3Y") { output = true };
                pins[10] = new Pin("3A");
                pins[11] = new Pin("3B");
                pins[12] = new Pin("3C");
                pins[13] = new Pin("VCC");
            }

            public override void Execute(Pin[] pins)
            {
                if (SetOff(13, 6, pins))
                    return;

                // By De Morgan, !(!A && !B) equals A || B, so each output is the OR of all three
                // inputs.
                pins[5].value = !(!pins[2].value && !pins[3].value) || pins[4].value;
                // Gate 2 also spans both sides of the package: 2A and 2B at indices 0 and 1, 2C at
                // 7.
                pins[8].value = !(!pins[0].value && !pins[1].value) || pins[7].value;
                pins[9].value = !(!pins[10].value && !pins[11].value) || pins[12].value;
            }
        }

        class IC741G32 : IC
        {
            public override string Description => "Single 2-input OR Gate";
            public override string DataSheet => "http://www.nxp.com/documents/data_sheet/74HC_HCT1G32.pdf";
            public override int NumPins => 5;

            public override void SetupPins(Pin[] pins)
            {
                pins[0] = new Pin("A");
                pins[1] = new Pin("B");
                pins[2] = new Pin("GND");
                pins[3] = new Pin("Y") { output = true };
                pins[4] = new Pin("VCC");
            }

            public override void Execute(Pin[] pins)
            {
                // This 5-pin package has VCC at index 4 and GND at index 2, so the SetOff
                // arguments differ from the 14-pin chips.
                if (SetOff(4, 2, pins))
                    return;

                pins[3].value = pins[0].value || pins[1].value;
            }
        }

        class IC74832 : IC
        {
            public override string Description => "Hex 2-input OR Gate";
            public override int NumPins => 20;

            public override void SetupPins(Pin[] pins)
            {
                pins[0] = new Pin("1A");
                pins[1] = new Pin("1B");
                pins[2] = new Pin("1Y") { output = true };
                pins[3] = new Pin("2A");
                pins[4] = new Pin("2B");
                pins[5] = new Pin("2Y") { output = true };
                pins[6] = new Pin("3A");
                pins[7] = new Pin("3B");
                pins[8] = new Pin("3Y") { output = true };
                pins[9] = new Pin("GND");
                pins[10] = new Pin("4Y") { output = true };
                pins[11] = new Pin("4A");
                pins[12] = new Pin("4B");
                pins[13] = new Pin("5Y") { output = true };
                pins[14] = new Pin("5A");
                pins[15] = new Pin("5B");
                pins[16] = new Pin("6Y") { output = true };
                pins[17] = new Pin("6A");
                pins[18] = new Pin("6B");
                pins[19] = new Pin("VCC");
            }

            public override void Execute(Pin[] pins)
            {
                // The 20-pin layout puts VCC at 19 and GND at 9; gates 4 to 6 list their output
                // before their two inputs.
                if (SetOff(19, 9, pins))
                    return;

                pins[2].value = pins[0].value || pins[1].value;
                pins[5].value = pins[3].value || pins[4].value;
                pins[8].value = pins[6].value || pins[7].value;
                pins[10].value = pins[11].value || pins[12].value;
                pins[13].value = pins[14].value || pins[15].value;
                pins[16].value = pins[17].value || pins[18].value;
            }
        }

        class IC7450 : IC
        {
            public override string Description => "Dual 2-wide 2-input AND-OR Inverter Gate";
            public override string DataSheet => "http://www.ti.com/lit/ds/symlink/sn7450.pdf";
            public override int NumPins => 14;

            public override void SetupPins(Pin[] pins)
            {
                pins[0] = new Pin("1A");
                pins[1] = new Pin("2A");
                pins[2] = new Pin("2B");
                pins[3] = new Pin("2C");
                pins[4] = new Pin("2D");
                pins[5] = new Pin("2Y") { output = true };
                pins[6] = new Pin("GND");
                pins[7] = new Pin("1Y") { output = true };
                pins[8] = new Pin("1C");
                pins[9] = new Pin("1D");
                // Indices 10 and 11 both carry the name 1X, and the second is drawn with a bar;
                // Execute treats them as a pair of expander inputs.
                pins[10] = new Pin("1X"); //External Input - Normally when Open and GND
                pins[11] = new Pin("1X") { lineOver = true}; //External Input - Normally when High and VCC
                pins[12] = new Pin("1B");
                pins[13] = new Pin("VCC");
            }

            public override void Execute(Pin[] pins)
            {
                if (SetOff(13, 6, pins))
                    return;

                // Gate 1's two AND terms are 1A·1B (indices 0 and 12) and 1C·1D (indices 8 and 9).
                var a_b = pins[0].value && pins[12].value;
                var c_d = pins[8].value && pins[9].value;

                var x = pins[10].value;
                var xn = pins[11].value;

                // Both expander inputs high forces 1Y high whatever the AND terms are.
                if (x && xn)
                {
                    pins[7].value = true;
                }
                else if (!x && !xn)
                {
                    // Both expander inputs low leaves a plain AND-OR-invert: 1Y is low when either
                    // AND term is true.
                    pins[7].value = !(a_b || c_d);
                }
                else
                {
                    // Mixed expander levels: this reduces to (a_b || c_d) && !x. With x=0 and
                    // xn=1, 1Y follows the OR of the AND terms (high when either is true); with
                    // x=1 and xn=0, 1Y is always low.
                    pins[7].value = !((!a_b && !c_d) || x);
                }

                // Gate 2 has no expander inputs, so it is a fixed AND-OR-invert of 2A·2B and
                // 2C·2D.
                var ab = pins[1].value && pins[2].value;
                var cd = pins[3].value && pins[4].value;

                pins[5].value = !(ab || cd);
            }
        }

        class IC7474 : IC
        {
            //Clock State..
            bool _lastClk1 = false;
            /// <summary>
            /// Clock levels seen at the end of the previous Execute, one per flip-flop; the
            /// rising-edge test in ExecuteDFlipFlop compares against them.
            /// </summary>
            bool _lastClk2 = false;

            public override string Description => "Dual D Flip-flops w/Preset";
            public override string DataSheet => "http://www.nxp.com/documents/data_sheet/74HC_HCT74.pdf";
            public override int NumPins => 14;

            public override void SetupPins(Pin[] pins)
            {
                pins[0] = new Pin("CLR1") { bubble = true};
                pins[1] = new Pin("D1");
                pins[2] = new Pin("CLK1");
                pins[3] = new Pin("PR1") { bubble = true};
                pins[4] = new Pin("Q1") { output = true };
                pins[5] = new Pin("Q1") { output = true, lineOver = true };
                pins[6] = new Pin("GND");

                pins[7] = new Pin("Q2") { output = true, lineOver = true };
                pins[8] = new Pin("Q2") { output = true };
                pins[9] = new Pin("PR2") { bubble = true};
                pins[10] = new Pin("CLK2");
                pins[11] = new Pin("D2");
                pins[12] = new Pin("CLR2") { bubble = true};
                pins[13] = new Pin("VCC");
            }

            /// <summary>
            /// pr and clr are the preset and clear pin indices, both active low: preset sets Q,
            /// clear resets it, and both low drive Q and Q-bar high. lclk is the clock level from
            /// the previous step and clk the current one. Q only follows D when neither preset nor
            /// clear is low and the clock went from low to high.
            /// </summary>
            static void ExecuteDFlipFlop(int pr, int clr, int d, int q, int qn, bool lclk, bool clk, Pin[] pins)
            {
                var sPr = pins[pr].value;
                var sClr = pins[clr].value;

                if (!sPr && sClr)
                {
                    pins[q].value = true;
                    pins[qn].value = false;
                }
                else if (sPr && !sClr)
                {
                    pins[q].value = false;
                    pins[qn].value = true;
                }
                else if (!sPr && !sClr)
                {
                    pins[q].value = true;
                    pins[qn].value = true;
                }
                else if (!lclk && clk) //Raising Edge.
                {
                    pins[q].value = pins[d].value;
                    pins[qn].value = !pins[q].value;
                }
            }

            public override void Execute(Pin[] pins)
            {
                if (SetOff(13, 6, pins))
                    return;

                // Flip-flop 1 uses PR1=3, CLR1=0, D1=1, Q1=4 and the barred Q1 at 5; flip-flop 2
                // uses indices 9, 12, 11, 8 and 7 in the same roles.
                ExecuteDFlipFlop(3, 0, 1, 4, 5, _lastClk1, pins[2].value, pins);
                ExecuteDFlipFlop(9, 12, 11, 8, 7, _lastClk2, pins[10].value, pins);

                // Recorded after both flip-flops run and even while preset or clear is active, so
                // releasing preset or clear with the clock already high does not count as an edge.
                _lastClk1 = pins[2].value;
                _lastClk2 = pins[10].value;
            }
        }

        class IC7404 : IC
        {
            public override string Description => "Hex Inverter";
            public override string DataSheet => "http://www.nxp.com/documents/data_sheet/74HC_HCT04.pdf";
            public override int NumPins => 14;

            public override void SetupPins(Pin[] pins)
            {
                pins[0] = new Pin("1A");
                pins[1] = new Pin("1Y") {output = true};
                pins[2] = new Pin("2A");
                pins[3] = new Pin("2Y") {output = true};
                pins[4] = new Pin("3A");
                pins[5] = new Pin("3Y") {output = true};
                pins[6] = new Pin("GND");
                pins[7] = new Pin("4Y") {output = true};
                pins[8] = new Pin("4A");
                pins[9] = new Pin("5Y") {output = true};
                pins[10] = new Pin("5A");
                pins[11] = new Pin("6Y") {output = true};
                pins[12] = new Pin("6A");
                pins[13] = new Pin("VCC");
            }

            public override void Execute(Pin[] pins)
            {
                if (SetOff(13, 6, pins))
                    return;

                pins[1].value = !pins[0].value;
                pins[3].value = !pins[2].value;
                pins[5].value = !pins[4].value;

                // Inverters 4 to 6 have their output at the lower index (7, 9, 11) and input at
                // the next index up, mirroring the other side of the package.
                pins[7].value = !pins[8].value;
                pins[9].value = !pins[10].value;
                pins[11].value = !pins[12].value;
            }
        }

        class IC7414 : IC
        {
            public override string Description => "Hex Schmitt-trigger Inverter";
            public override string DataSheet => "http://www.nxp.com/documents/data_sheet/74HC_HCT14.pdf";
            public override int NumPins => 14;

            public override void SetupPins(Pin[] pins)
            {
                pins[0] = new Pin("1A");
                pins[1] = new Pin("1Y") { output = true };
                pins[2] = new Pin("2A");
                pins[3] = new Pin("2Y") { output = true };
                pins[4] = new Pin("3A");
                pins[5] = new Pin("3Y") { output = true };
                pins[6] = new Pin("GND");
                pins[7] = new Pin("4Y") { output = true };
                pins[8] = new Pin("4A");
                pins[9] = new Pin("5Y") { output = true };
                pins[10] = new Pin("5A");
                pins[11] = new Pin("6Y") { output = true };
                pins[12] = new Pin("6A");
                pins[13] = new Pin("VCC");
            }

            /// <summary>
            /// Switching thresholds in volts read from the input pin's Voltage: a high output goes
            /// low above VTP, and a low output goes high below VTM.
            /// </summary>
            const double VTP = 1.7;
            const double VTM = 0.9;

            /// <summary>
            /// Keeps the previous output unless a threshold is crossed, which gives hysteresis.
            /// Example: with 1Y high, inputs 0.5, 1.2 and 1.8 V leave it high, high, then low;
            /// falling back through 1.2 V keeps it low until the input drops below 0.9 V.
            /// </summary>
            static void ExecuteSchmittInverter(int a, int y, Pin[] pins)
            {
                var v = pins[a].Voltage;
                var y0 = pins[y].value;

                if (y0 && v > VTP)
                {
                    pins[y].value = false;
                }
                else if (!y0 && v < VTM)
                {
                    pins[y].value = true;
                }
            }

            public override void Execute(Pin[] pins)
            {
                if (SetOff(13, 6, pins))
                    return;

                ExecuteSchmittInverter(0, 1, pins); //1
                ExecuteSchmittInverter(2, 3, pins); //2
                ExecuteSchmittInverter(4, 5, pins); //3

                // For inverters 4 to 6 the input index is above the output index, so the argument
                // order is reversed relative to the first three calls.
                ExecuteSchmittInverter(8, 7, pins); //4
                ExecuteSchmittInverter(10, 9, pins); //5
                ExecuteSchmittInverter(12, 11, pins); //6
            }
        }

        /// <summary>
        /// Same pins and inverter logic as IC7404; only the description, datasheet and
        /// HighOutputDifferentialVoltage differ.
        /// </summary>
        class IC7406 : IC7404
        {
            public override string Description => "Hex Inverter with High Voltage Output";
            public override string DataSheet => "http://www.ti.com/lit/ds/symlink/sn74ls06.pdf";
            public override double HighOutputDifferentialVoltage => 30;
        }

        class IC7416 : IC7404
        {
            public override string Description => "Hex Inverter with High Voltage Output";
            public override string DataSheet => "http://www.ti.com/lit/ds/symlink/sn74ls16.pdf";
            public override double HighOutputDifferentialVoltage => 15;
        }

        /// <summary>
        /// Keeps the IC7404 pin layout but overrides Execute so each output copies its input
        /// instead of inverting it.
        /// </summary>
        class IC7407 : IC7404
        {
            public override string Description => "Hex Buffer with High Voltage Output";
            public override string DataSheet => "http://www.ti.com/lit/ds/symlink/sn74ls07.pdf";
            public override double HighOutputDifferentialVoltage => 30;

            public override void Execute(Pin[] pins)
            {
                if (SetOff(13, 6, pins))
                    return;

                pins[1].value = pins[0].value;
                pins[3].value = pins[2].value;
                pins[5].value = pins[4].value;

                pins[7].value = pins[8].value;
                pins[9].value = pins[10].value;
                pins[11].value = pins[12].value;
            }
        }

        /// <summary>
        /// Inherits IC7407's non-inverting Execute and pins; only the description, datasheet and
        /// HighOutputDifferentialVoltage value change.
        /// </summary>
        class IC7417 : IC7407
        {
            public override string Description => "Hex Buffer with High Voltage Output";
            public override string DataSheet => "http://www.ti.com/lit/ds/symlink/sn74ls17.pdf";
            public override double HighOutputDifferentialVoltage => 15;
        }

        class IC741G86 : IC
        {
            public override string Description => "Single 2-input XOR Gate";
            public override string DataSheet => "http://www.nxp.com/documents/data_sheet/74HC_HCT1G86.pdf";
            public override int NumPins => 5;

            public override void SetupPins(Pin[] pins)
            {
                pins[0] = new Pin("B");
                pins[1] = new Pin("A");
                pins[2] = new Pin("GND");
                pins[3] = new Pin("Y") { output = true };
                pins[4] = new Pin("VCC");
            }

            public override void Execute(Pin[] pins)
            {
                if (SetOff(4, 2, pins))
                    return;

                // Y is high when exactly one of A (index 1) and B (index 0) is high.
                pins[3].value = pins[1].value ^ pins[0].value;
            }
        }

        class IC7440 : IC
        {
            public override string Description => "Dual 4-input NAND Buffer";
            public override string DataSheet => "http://www.ti.com/lit/ds/symlink/sn74ls40.pdf";
            public override int NumPins => 14;

            public override void SetupPins(Pin[] pins)
            {
                pins[0] = new Pin("1A");
                pins[1] = new Pin("1B");
                // The NC pins at 2 and 10 are declared but never read or written by Execute.
                pins[2] = new Pin("NC"); //Unconnected
                pins[3] = new Pin("1C");
                pins[4] = new Pin("1D");
                pins[5] = new Pin("1Y") { output = true };
                pins[6] = new Pin("GND");

                pins[7] = new Pin("2Y") { output = true };
                pins[8] = new Pin("2A");
                pins[9] = new Pin("2B");
                pins[10] = new Pin("NC"); //Unconnected
                pins[11] = new Pin("2C");
                pins[12] = new Pin("2D");
                pins[13] = new Pin("VCC");
            }

            public override void Execute(Pin[] pins)
            {
                if (SetOff(13, 6, pins))
                    return;

                // Each gate needs all four inputs high for a low output; the NC pins 2 and 10 are
                // skipped in the index lists.
                pins[5].value = !(pins[0].value && pins[1].value && pins[3].value && pins[4].value);
                pins[7].value = !(pins[8].value && pins[9].value && pins[11].value && pins[12].value);
            }
        }

        class IC7485 : IC
        {
            public override string Description => "4-bit Magnitude Comparator";
            public override string DataSheet => "http://www.nxp.com/documents/data_sheet/74HC_HCT85_CNV.pdf";
            public override int NumPins => 16;

            public override void SetupPins(Pin[] pins)
            {
                pins[0] = new Pin("B3");
                pins[1] = new Pin("I A<B");
                pins[2] = new Pin("I A=B");
                pins[3] = new Pin("I A>B");
                pins[4] = new Pin("A>B") { output = true };
                pins[5] = new Pin("A=B") { output = true };
                pins[6] = new Pin("A<B") { output = true };
                pins[7] = new Pin("GND");
                pins[8] = new Pin("B0");
                pins[9] = new Pin("A0");
                pins[10] = new Pin("B1");
                pins[11] = new Pin("A1");
                pins[12] = new Pin("A2");
                pins[13] = new Pin("B2");
                pins[14] = new Pin("A3");
                pins[15] = new Pin("VCC");
            }

            public override void Execute(Pin[] pins)
            {
                if (SetOff(15, 7, pins))
                    return;

                // Builds A from A3 (index 14, weight 8), A2 (12, 4), A1 (11, 2) and A0 (9, 1); for
                // example A3=1, A2=0, A1=1, A0=0 gives 10.
                var a = ((!pins[14].value ? 0 : 8) + (!pins[12].value ? 0 : 4) + (!pins[11].value ? 0 : 2) +
                         (!pins[9].value ? 0 : 1));
                // B uses B3 (0), B2 (13), B1 (10) and B0 (8) with the same weights, so values
                // range from 0 to 15.
                var b = ((!pins[0].value ? 0 : 8) + (!pins[13].value ? 0 : 4) + (!pins[10].value ? 0 : 2) +
                         (!pins[8].value ? 0 : 1));

                if (a > b)
                {
                    pins[4].value = true;
                    pins[5].value = false;
                    pins[6].value = false;
                }
                else if (a < b)
                {
                    pins[4].value = false;
                    pins[5].value = false;
                    pins[6].value = true;
                }
                else
                {
                    // When the 4-bit words are equal, the cascade inputs from a lower-order
                    // comparator decide the result.
                    var iAGreaterB = pins[3].value;
                    var iAEqualB = pins[2].value;
                    var iALessB = pins[1].value;

                    // An asserted I A=B input wins over the other two cascade inputs and yields
                    // only the A=B output.
                    if (iAEqualB)
                    {
                        pins[4].value = false;
                        pins[5].value = true;
                        pins[6].value = false;
                    }
                    else if (iAGreaterB && !iALessB)
                    {
                        pins[4].value = true;
                        pins[5].value = false;
                        pins[6].value = false;
                    }
                    else if (!iAGreaterB && iALessB)
                    {
                        pins[4].value = false;
                        pins[5].value = false;
                        pins[6].value = true;
                    }
                    else if (iAGreaterB && iALessB)
                    {
                        pins[4].value = false;
                        pins[5].value = false;
                        pins[6].value = false;
                    }
                    else if (!iAGreaterB && !iALessB)
                    {
                        pins[4].value = true;
                        pins[5].value = false;
                        pins[6].value = true;
                    }
                }
            }
        }

        /// <summary>
        /// Edge-triggered JK flip-flop holding its own state. It acts on high-to-low clock
        /// transitions.
        /// </summary>
        class JK //Used for IC7493 (Counter)
        {
            /// <summary>
            /// Current output; IC7493 reads it directly after each Execute rather than using the
            /// return value.
            /// </summary>
            public bool Q = false;
            bool _lastClock = false;

            /// <summary>
            /// Reset acts at once, regardless of the clock. Otherwise, on a falling edge, J=0 K=0
            /// holds, J=0 K=1 clears, J=1 K=0 sets and J=1 K=1 toggles.
            /// </summary>
            public bool Execute(bool j, bool k, bool clock, bool reset)
            {
                if (reset)
                {
                    Q = false;
                }
                else
                {
                    if (!clock && _lastClock) //Falling Edge.
                    {
                        if (!j && !k)
                        {
                            //Do Nothing
                        }
                        else if (!j && k)
                        {
                            Q = false;
                        }
                        else if (j && !k)
                        {
                            Q = true;
                        }
                        else
                        {
                            Q = !Q;
                        }
                    }
                }

                // Stored even during reset, so a clock that fell while reset was held does not
                // toggle Q once reset is released.
                _lastClock = clock;
                return Q;
            }
        }

        /// <summary>
        /// Four JK stages with J = K = true, so every stage toggles on each falling edge of its
        /// clock.
        /// </summary>
        class IC7493 : IC
        {
            /// <summary>
            /// One stage per output bit: _a drives QA, _b QB, _c QC, _d QD.
            /// </summary>
            JK _a;
            JK _b;
            JK _c;
            JK _d;

            public IC7493()
            {
                _a = new JK();
                _b = new JK();
                _c = new JK();
                _d = new JK();
            }

            public override string Description => "Binary Counter";
            public override string DataSheet => "http://www.nxp.com/documents/data_sheet/74HC_HCT93_CNV.pdf";
            public override int NumPins => 14;

            public override void SetupPins(Pin[] pins)
            {
                pins[0] = new Pin("INB");
                pins[1] = new Pin("R01");
                pins[2] = new Pin("R02");
                pins[3] = new Pin("NC"); //Unconnected
                pins[4] = new Pin("VCC");
                pins[5] = new Pin("NC"); //Unconnected
                pins[6] = new Pin("NC"); //Unconnected
                pins[7] = new Pin("QC") { output = true };
                pins[8] = new Pin("QB") { output = true };
                pins[9] = new Pin("GND");
                pins[10] = new Pin("QD") { output = true };
                pins[11] = new Pin("QA") { output = true };
                pins[12] = new Pin("NC"); //Unconnected
                pins[13] = new Pin("INA");
            }

            public override void Execute(Pin[] pins)
            {
                // This package has VCC at index 4 and GND at index 9, unlike most 14-pin chips
                // here.
                if (SetOff(4, 9, pins))
                    return;

                // Both reset inputs R01 and R02 must be high to clear all four stages.
                bool reset = pins[1].value && pins[2].value;

                // Stage A is clocked from INA and stage B from INB, so the first stage is separate
                // from the other three and chaining QA into INB is left to external wiring.
                _a.Execute(true, true, pins[13].value, reset);
                _b.Execute(true, true, pins[0].value, reset);
                // Stages C and D are clocked from the QB and QC pin values before this call
                // overwrites them, so each falling edge ripples into the next stage one Execute
                // call later.
                _c.Execute(true, true, pins[8].value, reset);
                _d.Execute(true, true, pins[7].value, reset);

                pins[11].value = _a.Q;
                pins[8].value = _b.Q;
                pins[7].value = _c.Q;
                pins[10].value = _d.Q;
            }
        }

        class IC744002 : IC
        {
            public override string Description => "Dual 4-input NOR Gate";
            public override string DataSheet => "http://www.nxp.com/documents/data_sheet/74HC_HCT02.pdf";
            public override int NumPins => 14;

            public override void SetupPins(Pin[] pins)
            {
                pins[0] = new Pin("1Y") { output = true };
                pins[1] = new Pin("1A");
                pins[2] = new Pin("1B");
                pins[3] = new Pin("1C");
                pins[4] = new Pin("1D");
                pins[5] = new Pin("NC"); //Unconnected
                pins[6] = new Pin("GND");
                pins[7] = new Pin("NC"); //Unconnected
                pins[8] = new Pin("2A");
                pins[9] = new Pin("2B");
                pins[10] = new Pin("2C");
                pins[11] = new Pin("2D");
                pins[12] = new Pin("2Y") { output = true };
                pins[13] = new Pin("VCC");
            }

            public override void Execute(Pin[] pins)
            {
                if (SetOff(13, 6, pins))
                    return;

                // Reduces to !1A && !1B && !1C && !1D, so 1Y is high only when all four inputs are
                // low; NC pins 5 and 7 are ignored.
                pins[0].value = !(!(!pins[1].value && !pins[2].value && !pins[3].value) || pins[4].value);
                pins[12].value = !(!(!pins[8].value && !pins[9].value && !pins[10].value) || pins[11].value);
            }
        }

        class IC74393 : IC
        {
            /// <summary>
            /// Counter values, kept in 0 to 15 by the mask in Execute.
            /// </summary>
            int _count1 = 0;
            int _count2 = 0;

            /// <summary>
            /// CP levels from the previous call, used to detect high-to-low transitions.
            /// </summary>
            bool _lastCp1 = false;
            bool _lastCp2 = false;

            public override string Description => "Dual 4-bit Binary Counter";
            public override string DataSheet => "http://www.nxp.com/documents/data_sheet/74HC_HCT393.pdf";
            public override int NumPins => 14;

            public override void SetupPins(Pin[] pins)
            {
                pins[0] = new Pin("CP1") { lineOver = true};
                pins[1] = new Pin("CLR1");
                pins[2] = new Pin("1QA") { output = true };
                pins[3] = new Pin("1QB") { output = true };
                pins[4] = new Pin("1QC") { output = true };
                pins[5] = new Pin("1QD") { output = true };
                pins[6] = new Pin("GND");
                pins[7] = new Pin("2QD") { output = true };
                pins[8] = new Pin("2QC") { output = true };
                pins[9] = new Pin("2QB") { output = true };
                pins[10] = new Pin("2QA") { output = true };
                pins[11] = new Pin("CLR2");
                pins[12] = new Pin("CP2") {lineOver = true};
                pins[13] = new Pin("VCC");
            }

            public override void Execute(Pin[] pins)
            {
                if (SetOff(13, 6, pins))
                    return;

                var cp1 = _lastCp1 && !pins[0].value; //High to Low..
                var clr1 = pins[1].value;

                // Clear takes precedence over counting and acts without a clock edge; the output
                // pins are rewritten only when the count was not already zero.
                if (clr1)
                {
                    if (_count1 != 0)
                    {
                        _count1 = 0;
                        DigitalIC.Write4BitBinary(_count1, 2, 3, 4, 5, pins);
                    }
                }
                else if (cp1)
                {
                    // Masking with 0xF wraps the count: 15 + 1 = 16, and 16 & 0xF = 0.
                    _count1 = (_count1 + 1)&0xF; //Max 4-Bits
                    // Writes bits to 1QA (index 2) through 1QD (index 5), so a count of 6 sets 1QB
                    // and 1QC.
                    DigitalIC.Write4BitBinary(_count1, 2, 3, 4, 5, pins);
                }

                //Counter #2..
                var cp2 = _lastCp2 && !pins[12].value; //High to Low..
                var clr2 = pins[11].value;

                if (clr2)
                {
                    if (_count2 != 0)
                    {
                        _count2 = 0;
                        // Counter 2's bits go to 2QA at index 10 down to 2QD at index 7, the
                        // reverse of counter 1's physical order.
                        DigitalIC.Write4BitBinary(_count2, 10, 9, 8, 7, pins);
                    }
                }
                else if (cp2)
                {
                    _count2 = (_count2 + 1) & 0xF; //Max 4-Bits
                    DigitalIC.Write4BitBinary(_count2, 10, 9, 8, 7, pins);
                }

                // Saved after both counters run, so each falling edge is counted in exactly one
                // Execute call.
                _lastCp1 = pins[0].value;
                _lastCp2 = pins[12].value;
            }
        }
        /// <summary>
        /// Uses IC74393's pins, counting and description unchanged; only the datasheet differs.
        /// </summary>
        class IC7468 : IC74393
        {
            public override string DataSheet => "http://www.ti.com/lit/ds/symlink/sn74ls68.pdf";
        }
        /// <summary>
        /// Likewise reuses IC74393 entirely except for the datasheet.
        /// </summary>
        class IC7469 : IC74393
        {
            public override string DataSheet => "http://www.ti.com/lit/ds/symlink/sn74ls69.pdf";
        }

        class IC74595 : IC
        {
            //Clock State..
            bool _lastShcp = false;
            bool _lastStcp = false;

            /// <summary>
            /// Storage register; _q[0] drives Q0 at index 14 and _q[1] to _q[7] drive Q1 to Q7 at
            /// indices 0 to 6.
            /// </summary>
            bool[] _q = new bool[8];
            /// <summary>
            /// Shift register; new data enters at _qs[0] and _qs[7] drives Q7S at index 8.
            /// </summary>
            bool[] _qs = new bool[8];

            public override string Description => "Serial-in Shift Register with Output Latches";
            public override string DataSheet => "http://www.nxp.com/documents/data_sheet/74HC_HCT595.pdf";
            public override int NumPins => 16;

            public override void SetupPins(Pin[] pins)
            {
                //Refer to: http://www.nxp.com/documents/data_sheet/74HC_HCT595.pdf
                pins[0] = new Pin("Q1") { output = true };
                pins[1] = new Pin("Q2") { output = true };
                pins[2] = new Pin("Q3") { output = true };
                pins[3] = new Pin("Q4") { output = true };
                pins[4] = new Pin("Q5") { output = true };
                pins[5] = new Pin("Q6") { output = true };
                pins[6] = new Pin("Q7") { output = true };
                pins[7] = new Pin("GND");
                pins[8] = new Pin("Q7S") { output = true };
                pins[9] = new Pin("MR") { lineOver = true };
                pins[10] = new Pin("SHCP");
                pins[11] = new Pin("STCP");
                pins[12] = new Pin("OE") { lineOver = true };
                pins[13] = new Pin("DS");
                pins[14] = new Pin("Q0") { output = true };
                pins[15] = new Pin("VCC");
            }

            /// <summary>
            /// Clears both registers and the stored clock levels; after this a clock that is
            /// already high on the first Execute counts as a rising edge.
            /// </summary>
            public override void Reset()
            {
                base.Reset();

                for (int i = 0; i < 8; i++)
                {
                    _q[i] = false;
                    _qs[i] = false;
                }

                _lastShcp = false;
                _lastStcp = false;
            }

            public override void Execute(Pin[] pins)
            {
                if (SetOff(15, 7, pins))
                    return;

                //This Logic uses 2 internal registers.. Read through the datasheet for details
                var shcp = pins[10].value;

                // True only when SHCP was low on the previous call and is high now.
                var sh_cp = _lastShcp ? false : shcp; //Low to High

                var stcp = pins[11].value;

                var st_cp = _lastStcp ? false : stcp; //Low to High

                // OE and MR are active low, so oeL high means outputs disabled and mrL low means
                // reset asserted.
                var oeL = pins[12].value;
                var mrL = pins[9].value;
                var ds = pins[13].value;

                // Master reset asserted clears the shift stage and Q7S.
                if (!mrL) //Q7S = 0..
                {
                    // Cleared every call while MR is low, without waiting for a clock edge.
                    pins[8].value = false; //Q7S is separate from SR2..

                    for (int i = 0; i < 8; i++)
                    {
                        _qs[i] = false;
                    }
                }

                // With MR asserted, a storage-clock edge also empties the storage register and
                // drives Q0 to Q7 low.
                if (st_cp && !mrL) //Latch the SR1 Output.. - Q7S is low if all _qs[i]=0..
                {
                    pins[8].value = false; //Q7S is separate from SR2..

                    for (int i = 0; i < 8; i++)
                    {
                        _qs[i] = _q[i] = false;
                    }

                    for (int i = 0; i <= 6; i++)
                        pins[i].value = false;

                    pins[14].value = false;
                }

                // OE high takes the parallel outputs out of the output role (3-state) and OE low
                // gives them back with the latched values. NeedsAnalysis is raised only when the
                // role changes, so the circuit is re-analysed once per change.
                if (pins[14].output == oeL)
                {
                    NeedsAnalysis = true;

                    for (int i = 0; i <= 6; i++)
                    {
                        pins[i].output = !oeL; //3-State..
                        pins[i].value = _q[i + 1];
                    }

                    pins[14].output = !oeL;
                    pins[14].value = _q[0];
                }

                // Shifting happens only on an SHCP rising edge with MR released.
                if (sh_cp) //Normal Condition..
                {
                    if (mrL) //_qs[i]=0, No Shifting..
                    {
                        // When both clocks rise in the same call, the storage register is loaded
                        // before the shift, so it receives the pre-shift contents. Example:
                        // _qs[0]=1 and DS=0 with both edges gives _q[0]=1, then _qs[0] becomes 0.
                        if (st_cp)
                        {
                            for (int i = 0; i < 8; i++)
                            {
                                _q[i] = _qs[i];
                            }

                            for (int i = 0; i <= 6; i++)
                                pins[i].value = _q[i + 1];

                            pins[14].value = _q[0];
                        }

                        // Walks from the top down so each bit moves up one place before its source
                        // is overwritten; _qs[7]'s old value is discarded.
                        for (int i = 7; i >= 1; i--)
                        {
                            _qs[i] = _qs[i - 1];
                        }

                        _qs[0] = ds;

                        // Q7S shows the top bit after the shift; a following cascaded register
                        // shifts it in on the next clock edge.
                        pins[8].value = _qs[7];
                    }
                }

                // A storage-clock edge without a shift edge copies the shift register as it
                // stands; the MR check keeps the reset state from being latched.
                if (!sh_cp) //Shifted..
                {
                    if (st_cp)
                    {
                        if (mrL) //_qs[i]=0, No Shifting..
                        {
                            for (int i = 0; i < 8; i++)
                            {
                                _q[i] = _qs[i];
                            }

                            for (int i = 0; i <= 6; i++)
                                pins[i].value = _q[i + 1];

                            pins[14].value = _q[0];
                        }
                    }
                }

                // Stored at the end, including during reset, so the next call compares against
                // this call's levels.
                _lastShcp = shcp;
                _lastStcp = stcp;
            }
        }

        class IC741G02 : IC
        {
            //Single NOR Gate..
            public override string Description => "Single 2-input NOR Gate";
            public override string DataSheet => "http://www.nxp.com/documents/data_sheet/74HC_HCT1G02.pdf";
            public override int NumPins => 5;

            public override void SetupPins(Pin[] pins)
            {
                pins[0] = new Pin("B");
                pins[1] = new Pin("A");
                pins[2] = new Pin("GND");
                pins[3] = new Pin("Y") { output = true };
                pins[4] = new Pin("VCC");
            }

            public override void Execute(Pin[] pins)
            {
                if (SetOff(4, 2, pins))
                    return;

                // Y is high only when both A (index 1) and B (index 0) are low.
                pins[3].value = !(pins[1].value || pins[0].value);
            }
        }

        class IC7430 : IC
        {
            //Same as IC7400 but 8-inputs..
            public override string Description => "8-input NAND Gate";
            public override string DataSheet => "http://www.nxp.com/documents/data_sheet/74HC_HCT30.pdf";
            public override int NumPins => 14;

            public override void SetupPins(Pin[] pins)
            {
                pins[0] = new Pin("A");
                pins[1] = new Pin("B");
                pins[2] = new Pin("C");
                pins[3] = new Pin("D");
                pins[4] = new Pin("E");
                pins[5] = new Pin("F");
                pins[6] = new Pin("GND");
                pins[7] = new Pin("Y") { output = true };
                pins[8] = new Pin("NC"); //Not Connected
                pins[9] = new Pin("NC"); //Not Connected
                pins[10] = new Pin("G");
                pins[11] = new Pin("H");
                pins[12] = new Pin("NC"); //Not Connected
                pins[13] = new Pin("VCC");
            }

            public override void Execute(Pin[] pins)
            {
                if (SetOff(13, 6, pins))
                    return;

                // All eight inputs (indices 0 to 5, 10 and 11) must be high for Y to go low; the
                // NC pins 8, 9 and 12 are not read.
                pins[7].value = !(pins[0].value && pins[1].value && pins[2].value &&
                                  pins[3].value && pins[4].value && pins[5].value && pins[10].value && pins[11].value);
            }
        }

        class IC7408 : IC
        {
            public override string Description => "Quad 2-input AND Gate";
            public override string DataSheet => "http://www.nxp.com/documents/data_sheet/74HC_HCT08.pdf";
            public override int NumPins => 14;

            public override void SetupPins(Pin[] pins)
            {
                //Same as a NAND Gate but with Inverted Output..
                pins[0] = new Pin("1A");
                pins[1] = new Pin("1B");
                pins[2] = new Pin("1Y") { output = true };

                pins[3] = new Pin("2A");
                pins[4] = new Pin("2B");
                pins[5] = new Pin("2Y") { output = true };

                pins[6] = new Pin("GND");
                pins[7] = new Pin("3Y") { output = true };
                pins[8] = new Pin("3A");
                pins[9] = new Pin("3B");
                pins[10] = new Pin("4Y") { output = true };

                pins[11] = new Pin("4A");
                pins[12] = new Pin("4B");
                pins[13] = new Pin("VCC");
            }

            public override void Execute(Pin[] pins)
            {
                if (SetOff(13, 6, pins))
                    return;

                // Each output is high only when both of its inputs are high; pin positions match
                // IC7400.
                pins[2].value = pins[0].value && pins[1].value;
                pins[5].value = pins[3].value && pins[4].value;
                pins[7].value = pins[8].value && pins[9].value;
                pins[10].value = pins[11].value && pins[12].value;
            }
        }

        /// <summary>
        /// Takes IC7408's pin layout and overrides only the logic, inverting each AND to give NAND
        /// outputs.
        /// </summary>
        class IC7438 : IC7408
        {
            public override string Description => "Quad 2-input NAND Gate";
            public override string DataSheet => "http://www.ti.com/lit/ds/symlink/sn74ls38.pdf";
            public override int NumPins => 14;

            public override void Execute(Pin[] pins)
            {
                if (SetOff(13, 6, pins))
                    return;

                pins[2].value = !(pins[0].value && pins[1].value);
                pins[5].value = !(pins[3].value && pins[4].value);
                pins[7].value = !(pins[8].value && pins[9].value);
                pins[10].value = !(pins[11].value && pins[12].value);
            }
        }

        /// <summary>
        /// Identical to IC7438 in pins and logic; only the description and datasheet differ.
        /// </summary>
        class IC7437 : IC7438
        {
            public override string Description => "Quad 2-input NAND Buffer";
            public override string DataSheet => "http://www.ti.com/lit/ds/symlink/sn74ls37.pdf";
        }

        class IC7402 : IC
        {
            public override string Description => "Quad 2-input NOR Gate";
            public override string DataSheet => "http://www.nxp.com/documents/data_sheet/74HC_HCT02.pdf";
            public override int NumPins => 14;

            public override void SetupPins(Pin[] pins)
            {
                // Gates 1 and 2 place the output before the inputs, and gates 3 and 4 place it
                // after, so index patterns differ between the two halves.
                pins[0] = new Pin("1Y" ) { output = true};
                pins[1] = new Pin("1A");
                pins[2] = new Pin("1B");

                pins[3] = new Pin("2Y" ) { output = true};
                pins[4] = new Pin("2A");
                pins[5] = new Pin("2B");

                pins[6] = new Pin("GND");
                pins[7] = new Pin("3A");
                pins[8] = new Pin("3B");
                pins[9] = new Pin("3Y") { output = true };
                pins[10] = new Pin("4A");

                pins[11] = new Pin("4B");
                pins[12] = new Pin("4Y") { output = true };
                pins[13] = new Pin("VCC");
            }

            public override void Execute(Pin[] pins)
            {
                if (SetOff(13, 6, pins))
                    return;

                // Each output is high only when both of its inputs are low.
                pins[0].value = !(pins[1].value || pins[2].value);
                pins[3].value = !(pins[4].value || pins[5].value);
                pins[9].value = !(pins[7].value || pins[8].value);
                pins[12].value = !(pins[10].value || pins[11].value);
            }
        }

        class IC7486 : IC
        {
            public override string Description => "Quad 2-input XOR Gate";
            public override string DataSheet => "http://www.nxp.com/documents/data_sheet/74HC_HCT86.pdf";
            public override int NumPins => 14;

            public override void SetupPins(Pin[] pins)
            {
                pins[0] = new Pin("1A");
                pins[1] = new Pin("1B");
                pins[2] = new Pin("1Y") { output = true };

                pins[3] = new Pin("2A");
                pins[4] = new Pin("2B");
                pins[5] = new Pin("2Y") { output = true };

                pins[6] = new Pin("GND");
                pins[7] = new Pin("3Y") { output = true };
                pins[8] = new Pin("3A");
                pins[9] = new Pin("3B");
                pins[10] = new Pin("4Y") { output = true };

                pins[11] = new Pin("4A");
                pins[12] = new Pin("4B");
                pins[13] = new Pin("VCC");
            }

            public override void Execute(Pin[] pins)
            {
                if (SetOff(13, 6, pins))
                    return;

                // !(!A || B) is A && !B, so each output is (A && !B) || (!A && B), which is XOR:
                // high for inputs 1,0 or 0,1 and low for 0,0 or 1,1.
                pins[2].value = !(!pins[0].value || pins[1].value) || (!pins[0].value && pins[1].value);
                pins[5].value = !(!pins[3].value || pins[4].value) || (!pins[3].value && pins[4].value);
                pins[7].value = !(!pins[8].value || pins[9].value) || (!pins[8].value && pins[9].value);
                pins[10].value = !(!pins[11].value || pins[12].value) || (!pins[11].value && pins[12].value);
            }
        }

		class IC74148 : IC
		{
			/// <summary>
			/// Scratch copy of inputs 0 to 7 in priority order, refilled on each call while the
			/// chip is enabled.
			/// </summary>
			bool[] _inputs = new bool[8];

			public override string Description => "8-line to 3-line Priority Encoder";
			public override string DataSheet => "http://www.ti.com/lit/ds/symlink/sn74ls148.pdf";
			public override int NumPins => 16;

			public override void SetupPins(Pin[] pins)
			{
				pins[0] = new Pin("4");
				pins[1] = new Pin("5");
				pins[2] = new Pin("6");
				pins[3] = new Pin("7");
				pins[4] = new Pin("EI");
				pins[5] = new Pin("A2") {output = true};
				pins[6] = new Pin("A1") {output = true};
				pins[7] = new Pin("GND");
				pins[8] = new Pin("A0") {output = true};
				pins[9] = new Pin("0");
				pins[10] = new Pin("1");
				pins[11] = new Pin("2");
				pins[12] = new Pin("3");
				pins[13] = new Pin("GS") {output = true};
				pins[14] = new Pin("EO") {output = true};
				pins[15] = new Pin("VCC");
			}

			public override void Execute(Pin[] pins)
			{
				if (SetOff(15, 7, pins))
					return;

				// EI is active low; when it is high the chip is disabled, and A2 to A0, GS and EO
				// are all driven high.
				if (pins[4].value)
				{
					// Value 7 goes to pins 8, 6 and 5, which SetupPins names A0, A1 and A2, so all
					// three address outputs go high.
					DigitalIC.Write3BitBinary(7, 8, 6, 5, pins);
					pins[13].value = true;
					pins[14].value = true;
				}
				else
				{
					_inputs[0] = pins[9].value;
					_inputs[1] = pins[10].value;
					_inputs[2] = pins[11].value;
					_inputs[3] = pins[12].value;
					_inputs[4] = pins[0].value;
					_inputs[5] = pins[1].value;
					_inputs[6] = pins[2].value;
					_inputs[7] = pins[3].value;
					var activeCount = 0;

					// Inputs are active low. Counting from input 7 down and stopping at the first
					// low input gives the complement of the highest active input: if 7 and 6 are
					// high and 5 is low, activeCount is 2, which is 7 - 5.
					for (var i = 7; i >= 0; i--)
					{
						if (!_inputs[i])
							break;

						activeCount += 1;
					}

					// All eight inputs high means none is active: address 7 with GS high and EO
					// low.
					if (activeCount == 8)
					{
						//No Active High Inputs..
						DigitalIC.Write3BitBinary(7, 8, 6, 5, pins);
						pins[13].value = true;
						pins[14].value = false;
					}
					else
					{
						// An active input exists, so the complemented code is written and GS goes
						// low with EO high.
						DigitalIC.Write3BitBinary(activeCount, 8, 6, 5, pins);
						pins[13].value = false;
						pins[14].value = true;
					}
				}
			}
		}

		class IC74153 : IC
        {
            public override string Description => "Dual 4-input Multiplexer";
            public override string DataSheet => "http://www.nxp.com/documents/data_sheet/74HC_HCT153.pdf";
            public override int NumPins => 16;

            public override void SetupPins(Pin[] pins)
            {
                pins[0] = new Pin("E1") { lineOver = true };
                pins[1] = new Pin("SB"); //Shared S0, S1
                pins[2] = new Pin("1C3");
                pins[3] = new Pin("1C2");
                pins[4] = new Pin("1C1");
                pins[5] = new Pin("1C0");
                pins[6] = new Pin("Y1") { output = true };
                pins[7] = new Pin("GND");
                pins[8] = new Pin("Y2") { output = true };
                pins[9] = new Pin("2C0");
                pins[10] = new Pin("2C1");
                pins[11] = new Pin("2C2");
                pins[12] = new Pin("2C3");
                pins[13] = new Pin("SA"); //Shared S0, S1
                pins[14] = new Pin("E2") { lineOver = true };
                pins[15] = new Pin("VCC");
            }

            /// <summary>
            /// s0 is SA and s1 is SB, shared by both halves; e is that half's active-low enable, i0
            /// to i3 are its data inputs and z its output.
            /// </summary>
            static void ExecuteMultiplexer4(int s0, int s1, int e, int i0, int i1, int i2, int i3, int z, Pin[] pins)
            {
                var sA = pins[s0].value;
                var sB = pins[s1].value;

                // Enable high forces the output low before the select lines are looked at.
                if (pins[e].value)
                {
                    pins[z].value = false;
                }
                else if (!sA && !sB)
                {
                    // Selection by SA and SB: both low picks C0, SA alone C1, SB alone C2 and both
                    // high C3.
                    pins[z].value = pins[i0].value;
                }
                else if (sA && !sB)
                {
                    pins[z].value = pins[i1].value;
                }
                else if (!sA && sB)
                {
                    pins[z].value = pins[i2].value;
                }
                else if (sA)
                {
                    if (sB)
                    {
                        pins[z].value = pins[i3].value;
                    }
                }
            }

            public override void Execute(Pin[] pins)
            {
                if (SetOff(15, 7, pins))
                    return;

                // Section 1 reads 1C0 to 1C3 at indices 5 down to 2 and writes Y1 at 6; section 2
                // reads 2C0 to 2C3 at 9 to 12 and writes Y2 at 8.
                ExecuteMultiplexer4(13, 1, 0, 5, 4, 3, 2, 6, pins);
                ExecuteMultiplexer4(13, 1, 14, 9, 10, 11, 12, 8, pins);
            }
        }

        class IC74154 : IC
        {
            public override string Description => "4-line to 16-line Decoder";
            public override string DataSheet => "http://www.nxp.com/documents/data_sheet/74HC_HCT154.pdf";
            public override int NumPins => 24;

            public override void SetupPins(Pin[] pins)
            {
                pins[0] = new Pin("0") {output = true};
                pins[1] = new Pin("1") {output = true};
                pins[2] = new Pin("2") {output = true};
                pins[3] = new Pin("3") {output = true};
                pins[4] = new Pin("4") {output = true};
                pins[5] = new Pin("5") {output = true};
                pins[6] = new Pin("6") {output = true};
                pins[7] = new Pin("7") {output = true};
                pins[8] = new Pin("8") {output = true};
                pins[9] = new Pin("9") {output = true};
                pins[10] = new Pin("10") {output = true};
                pins[11] = new Pin("GND");
                pins[12] = new Pin("11"){ output = true };
                pins[13] = new Pin("12") {output = true};
                pins[14] = new Pin("13") {output = true};
                pins[15] = new Pin("14") {output = true};
                pins[16] = new Pin("15") {output = true};

                pins[17] = new Pin("G1");
                pins[18] = new Pin("G2");
                pins[19] = new Pin("D");
                pins[20] = new Pin("C");
                pins[21] = new Pin("B");
                pins[22] = new Pin("A");
                pins[23] = new Pin("VCC");
            }

            /// <summary>
            /// Maps output number to pin index, skipping GND at index 11: outputs 0 to 10 use the
            /// same index, and outputs 11 to 15 use index plus one (output 13 is at index 14).
            /// </summary>
            static int BitToPin(int bit)
            {
                if (bit <= 10)
                {
                    return bit;
                }
                else if (bit <= 15)
                {
                    return bit + 1;
                }
                else return 0;
            }

            public override void Execute(Pin[] pins)
            {
                if (SetOff(23, 11, pins))
                    return;

                // All sixteen outputs start high on each call, so only the selected one ends low.
                for (int i = 0; i <= 10; i++)
                {
                    pins[i].value = true;
                }

                for (int i = 12; i <= 16; i++)
                {
                    pins[i].value = true;
                }

                // Either gate input high leaves every output high.
                if (pins[17].value || pins[18].value) //G1, G2A
                {
                    return;
                }

                // Forms D·8 + C·4 + B·2 + A from indices 19 to 22; for example D=1, C=1, B=0, A=1
                // gives 13.
                int bits = ((!pins[19].value ? 0 : 1) << 3) | ((!pins[20].value ? 0 : 1) << 2) | ((!pins[21].value ? 0 : 1) << 1) | ((!pins[22].value ? 0 : 1));

                // Drives the one selected output low; with bits 13 this is index 14, the pin named
                // "13".
                pins[BitToPin(bits)].value = false;
            }
        }

        class IC74157 : IC
        {
            public override string Description => "Quad 2-input Multiplexer";
            public override string DataSheet => "http://www.nxp.com/documents/data_sheet/74HC_HCT157.pdf";
            public override int NumPins => 16;

            public override void SetupPins(Pin[] pins)
            {
                pins[0] = new Pin("S");
                pins[1] = new Pin("A1");
                pins[2] = new Pin("B1");
                pins[3] = new Pin("Y1") { output = true };
                pins[4] = new Pin("A2");
                pins[5] = new Pin("B2");
                pins[6] = new Pin("Y2") { output = true };
                pins[7] = new Pin("GND");
                pins[8] = new Pin("Y3") { output = true };
                pins[9] = new Pin("B3");
                pins[10] = new Pin("A3");
                pins[11] = new Pin("Y4") { output = true };
                pins[12] = new Pin("B4");
                pins[13] = new Pin("A4");
                pins[14] = new Pin("E") { lineOver = true};
                pins[15] = new Pin("VCC");
            }

            /// <summary>
            /// The enable e is active low: high forces the output low, otherwise S low passes input
            /// a and S high passes input b.
            /// </summary>
            static void ExecuteMultiplexer2(int s, int e, int a, int b, int y, Pin[] pins)
            {
                var sA = pins[s].value;

                if (pins[e].value)
                {
                    pins[y].value = false;
                }
                else if (!sA)
                {
                    pins[y].value = pins[a].value;
                }
                else if (sA)
                {
                    pins[y].value = pins[b].value;
                }
            }

            public override void Execute(Pin[] pins)
            {
                if (SetOff(15, 7, pins))
                    return;

                // All four sections share select S at index 0 and enable E at index 14.
                ExecuteMultiplexer2(0, 14, 1, 2, 3, pins);
                ExecuteMultiplexer2(0, 14, 4, 5, 6, pins);
                // Sections 3 and 4 list their pins in the reverse order of sections 1 and 2 (A at
                // 10, B at 9, Y at 8; A at 13, B at 12, Y at 11).
                ExecuteMultiplexer2(0, 14, 10, 9, 8, pins);
                ExecuteMultiplexer2(0, 14, 13, 12, 11, pins);
            }
        }

        class IC74163 : IC
        {
            public override string Description => "Synchronous 4-bit Counter";
            public override string DataSheet => "http://www.nxp.com/documents/data_sheet/74HC_HCT163.pdf";
            public override int NumPins => 16;

            public override void SetupPins(Pin[] pins)
            {
                pins[0] = new Pin("CLR") { lineOver = true };
                pins[1] = new Pin("") {clock = true};
                pins[2] = new Pin("A");
                pins[3] = new Pin("B");
                pins[4] = new Pin("C");
                pins[5] = new Pin("D");
                pins[6] = new Pin("ENP");
                pins[7] = new Pin("GND");
                pins[8] = new Pin("LOAD") { lineOver = true };
                pins[9] = new Pin("ENT");
                pins[10] = new Pin("QD") { output = true };
                pins[11] = new Pin("QC") { output = true };
                pins[12] = new Pin("QB") { output = true };
                pins[13] = new Pin("QA") { output = true };
                pins[14] = new Pin("RCO") { output = true };
                pins[15] = new Pin("VCC");
            }

            /// <summary>
            /// Clock level from the previous call, for detecting the low-to-high transition.
            /// </summary>
            bool _lastCp = false;
            int _count = 0; //4-Bits..

            public override void Execute(Pin[] pins)
            {
                if (SetOff(15, 7, pins))
                {
                    return;
                }

                var cp = pins[1].value;

                // All changes to the count happen only on a rising clock edge, so clear, load and
                // count are synchronous.
                if (!_lastCp && cp) //Execute Action During Raising Edge..
                {
                    var reset = pins[0].value;

                    // CLR is active low and overrides load and count when low at the edge.
                    if (!reset)
                    {
                        _count = 0;
                    }
                    else
                    {
                        var load = pins[8].value;

                        // LOAD is active low; when it is low at the edge, the count takes the
                        // value read from the A to D inputs (indices 2 to 5).
                        if (!load)
                        {
                            _count = DigitalIC.Read4BitBinary(2, 3, 4, 5, pins);
                        }
                        else
                        {
                            var countT = pins[6].value;
                            var countP = pins[9].value;

                            // Counting needs both enable inputs (indices 6 and 9) high at the
                            // edge; otherwise the count holds.
                            if (countT && countP)
                            {
                                _count = (_count + 1) & 31;
                            }
                        }
                    }
                }

                // Outputs are rewritten on every call, not only on edges, with QA at index 13 down
                // to QD at index 10.
                DigitalIC.Write4BitBinary(_count, 13, 12, 11, 10, pins);

                // RCO goes high only when QA to QD are all high and the enable at index 9 is high,
                // which a following counter can use as its enable.
                pins[14].value = pins[10].value && pins[11].value && pins[12].value && pins[13].value && pins[9].value;

                _lastCp = cp;
            }
        }

        class IC74164 : IC
        {
            public override string Description => "8-bit Serial-in Shift Register";
            public override string DataSheet => "http://www.nxp.com/documents/data_sheet/74HC_HCT164.pdf";
            public override int NumPins => 14;

            public override void SetupPins(Pin[] pins)
            {
                pins[0] = new Pin("DSA");
                pins[1] = new Pin("DSB");
                pins[2] = new Pin("Q0") { output = true };
                pins[3] = new Pin("Q1") { output = true };
                pins[4] = new Pin("Q2") { output = true };
                pins[5] = new Pin("Q3") { output = true };

                pins[6] = new Pin("GND");
                pins[7] = new Pin("") { clock = true };
                pins[8] = new Pin("MR") { lineOver = true };
                pins[9] = new Pin("Q4") { output = true };
                pins[10] = new Pin("Q5") { output = true };
                pins[11] = new Pin("Q6") { output = true };
                pins[12] = new Pin("Q7") { output = true };
                pins[13] = new Pin("VCC");
            }

            bool _lastCp = false;

            /// <summary>
            /// Shift stages; _q[0] drives Q0 and _q[7] drives Q7, with Q4 to Q7 at indices 9 to 12.
            /// </summary>
            readonly bool[] _q = new bool[8];

            public override void Execute(Pin[] pins)
            {
                if (SetOff(13, 6, pins))
                    return;

                var cp = pins[7].value;
                // True only on a low-to-high clock transition between calls.
                var cpAct = (_lastCp ? false : cp);
                var mr = pins[8].value;

                // MR is active low and clears every stage on each call it is held low, without
                // needing a clock edge.
                if (!mr)
                {
                    for (int i = 0; i < 8; i++)
                    {
                        _q[i] = false;
                    }
                }
                else
                {
                    // Serial data is the AND of DSA and DSB, so one of them can act as an enable
                    // for the other.
                    var ds = pins[0].value && pins[1].value;

                    if (cpAct)
                    {
                        // Stages are shifted from the top down so each takes its neighbour's old
                        // value; the previous _q[7] is lost.
                        _q[7] = _q[6];
                        _q[6] = _q[5];
                        _q[5] = _q[4];
                        _q[4] = _q[3];
                        _q[3] = _q[2];
                        _q[2] = _q[1];
                        _q[1] = _q[0];
                        _q[0] = ds;
                    }
                }

                // Outputs are refreshed on every call, so a clear shows up even without a clock
                // edge.
                pins[2].value = _q[0];
                pins[3].value = _q[1];
                pins[4].value = _q[2];
                pins[5].value = _q[3];
                pins[9].value = _q[4];
                pins[10].value = _q[5];
                pins[11].value = _q[6];
                pins[12].value = _q[7];

                _lastCp = cp;
            }
        }

        class IC74166 : IC
        {
            public override string Description => "8-bit Shift Register";
            public override string DataSheet => "http://www.nxp.com/documents/data_sheet/74HC_HCT166.pdf";
            public override int NumPins => 16;

            public override void SetupPins(Pin[] pins)
            {
                pins[0] = new Pin("DS");
                pins[1] = new Pin("P0");
                pins[2] = new Pin("P1");
                pins[3] = new Pin("P2");
                pins[4] = new Pin("P3");
                pins[5] = new Pin("CP2");
                pins[6] = new Pin("CP1");
                pins[7] = new Pin("GND");
                pins[8] = new Pin("MR") { lineOver = true };
                pins[9] = new Pin("P4");
                pins[10] = new Pin("P5");
                pins[11] = new Pin("P6");
                pins[12] = new Pin("Q7") { output = true };
                pins[13] = new Pin("P7");
                pins[14] = new Pin("PE") { lineOver = true };
                pins[15] = new Pin("VCC");
            }

            bool _lastCp1 = false;
            bool _lastCp2 = false;

            /// <summary>
            /// Shift stages; only _q[7] reaches a pin (Q7 at index 12), while the others stay
            /// internal.
            /// </summary>
            bool[] _q = new bool[8];

            public override void Execute(Pin[] pins)
            {
                if (SetOff(15, 7, pins))
                    return;

                var cp1 = pins[6].value;
                var cp2 = pins[5].value;

                // The register clocks on a rising edge of CP1 OR CP2, so either held high
                // inhibits the other.
                var cp = !(_lastCp1 || _lastCp2) && (cp1 || cp2);

                var mr = pins[8].value;

                // MR is active low and empties the register on any call where it is low, with no
                // clock needed.
                if (!mr)
                {
                    for (int i = 0; i < 8; i++)
                    {
                        _q[i] = false;
                    }
                }
                else
                {
                    var pe = pins[14].value;

                    // PE is active low: low with a clock edge loads P0 to P7 in parallel, so Q7
                    // then shows P7.
                    if (!pe && cp)
                    {
                        _q[0] = pins[1].value;
                        _q[1] = pins[2].value;
                        _q[2] = pins[3].value;
                        _q[3] = pins[4].value;
                        _q[4] = pins[9].value;
                        _q[5] = pins[10].value;
                        _q[6] = pins[11].value;
                        _q[7] = pins[13].value;
                    }
                    else if (pe)
                    {
                        if (cp)
                        {
                            for (int i = 7; i >= 1; i--)
                            {
                                _q[i] = _q[i - 1];
                            }

                            _q[0] = pins[0].value;
                        }
                    }
                }

                // Written on every call, so a clear shows at Q7 immediately.
                pins[12].value = _q[7];

                _lastCp1 = cp1;
                _lastCp2 = cp2;
            }
        }

        class IC74175 : IC
        {
            public override string Description => "Quad D Flip-flops";
            public override string DataSheet => "http://www.nxp.com/documents/data_sheet/74HC_HCT175.pdf";
            public override int NumPins => 16;

            public override void SetupPins(Pin[] pins)
            {
                pins[0] = new Pin("MR") { lineOver = true };
                pins[1] = new Pin("Q0") { output = true };
                pins[2] = new Pin("Q0") { output = true, lineOver = true };
                pins[3] = new Pin("D0");
                pins[4] = new Pin("D1");
                pins[5] = new Pin("Q1") { output = true, lineOver = true };
                pins[6] = new Pin("Q1") { output = true };
                pins[7] = new Pin("GND");
                pins[8] = new Pin("CP");
                pins[9] = new Pin("Q2") { output = true };
                pins[10] = new Pin("Q2") { output = true, lineOver = true };
                pins[11] = new Pin("D2");
                pins[12] = new Pin("D3");
                pins[13] = new Pin("Q3") { output = true, lineOver = true };
                pins[14] = new Pin("Q3") { output = true };
                pins[15] = new Pin("VCC");
            }

            /// <summary>
            /// Copies D to Q and writes the complement to the barred output; callers invoke it only
            /// on a clock edge.
            /// </summary>
            static void ExecuteDFlipFlop(int d, int q, int qn, Pin[] pins)
            {
                pins[q].value = pins[d].value;
                pins[qn].value = !pins[q].value;
            }

            bool _lastCp = false;

            public override void Execute(Pin[] pins)
            {
                if (SetOff(15, 7, pins))
                    return;

                var cp = pins[8].value;

                // MR is active low; each output pin is set to its lineOver flag, so every Q goes
                // low and every barred Q goes high. Pins not yet set up (null) are skipped.
                if (!pins[0].value)
                {
                    for (int i = 0; i < pins.Length; i++)
                    {
                        if (pins[i] != null && pins[i].output)
                        {
                            pins[i].value = pins[i].lineOver;
                        }
                    }
                }
                else if (!_lastCp)
                {
                    if (cp)
                    {
                        // Flip-flop 0 uses D0=3, Q0=1, barred Q0=2; the others follow the index
                        // lists in the calls below.
                        ExecuteDFlipFlop(3, 1, 2, pins);
                        ExecuteDFlipFlop(4, 6, 5, pins);
                        ExecuteDFlipFlop(11, 9, 10, pins);
                        ExecuteDFlipFlop(12, 14, 13, pins);
                    }
                }

                // Saved even while MR is held low, so releasing MR with CP already high does not
                // count as an edge.
                _lastCp = cp;
            }
        }

        class IC74283 : IC
        {
            public override string Description => "4-bit Binary Adder";
            public override string DataSheet => "http://www.ti.com/lit/ds/symlink/sn74ls283.pdf";
            public override int NumPins => 16;

            public override void SetupPins(Pin[] pins)
            {
                pins[0] = new Pin("S2") { output = true};
                pins[1] = new Pin("B2");
                pins[2] = new Pin("A2");
                pins[3] = new Pin("S1") { output = true};
                pins[4] = new Pin("A1");
                pins[5] = new Pin("B1");
                pins[6] = new Pin("C0");
                pins[7] = new Pin("GND");
                pins[8] = new Pin("C4") { output = true};
                pins[9] = new Pin("S4") { output = true};
                pins[10] = new Pin("B4");
                pins[11] = new Pin("A4");
                pins[12] = new Pin("S3") { output = true};
                pins[13] = new Pin("A3");
                pins[14] = new Pin("B3");
                pins[15] = new Pin("VCC");
            }

            public override void Execute(Pin[] pins)
            {
                if (SetOff(15, 7, pins))
                    return;

                // A is read from A1 to A4 at indices 4, 2, 13 and 11, and B from B1 to B4 at 5, 1,
                // 14 and 10.
                var a = DigitalIC.Read4BitBinary(4, 2, 13, 11, pins);
                var b = DigitalIC.Read4BitBinary(5, 1, 14, 10, pins);
                // The sum ranges from 0 (all inputs low) to 31 (15 + 15 + carry in); for example 9
                // + 8 + 1 = 18.
                var c = a + b + (!pins[6].value ? 0 : 1);

                // Sum bits go to S1 to S4 at indices 3, 0, 12 and 9; the low four bits of 18 are
                // 0010, so only S2 is high.
                DigitalIC.Write4BitBinary(c, 3, 0, 12, 9, pins);

                // Bit 4 (value 16) of the sum is the carry out; 18 & 0x10 is 16, so C4 goes high.
                pins[8].value = !((c & 0x10) == 0); //Carry Number(5th-Bit)
            }
        }
    }
}
