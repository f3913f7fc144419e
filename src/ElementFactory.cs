/*
 * Maps the first token of a circuit dump line to an element class and builds the element.
 * ParseType turns the token into an integer id, and Create looks that id up in the Types table.
 * When the id is found, Create reads the two end points and the flags, then hands the rest of the
 * tokenizer to that element's constructor. Each element class reports its own id through
 * GetTypeId, and the table must use the same id so a saved line rebuilds the same class.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Circuit.Elements;

namespace Circuit
{
    /// <summary>
    /// Builds elements from dump lines: "type x1 y1 x2 y2 flags tokens...". A type is a number or
    /// a one-letter code whose character value is the number.
    /// </summary>
    public static class ElementFactory
    {
        /// <summary>
        /// Every table entry has this shape, so the factory can call any element constructor the
        /// same way. st arrives positioned after the flags, and the constructor reads its own
        /// further tokens from it.
        /// </summary>
        delegate CircuitElm Ctor (CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st);

        /// <summary>
        /// Char keys convert to their integer values, so letter codes and numeric ids share one key
        /// space. A duplicate key, including a letter and a number of equal value, makes the
        /// initializer's Add throw when the class is first used. Adding an element needs an entry
        /// here under the id its GetTypeId returns, as AdcElm does with 167.
        /// </summary>
        static readonly Dictionary<int, Ctor> Types = new Dictionary<int, Ctor> {
            { 'w', (s, xa, ya, xb, yb, f, st) => new WireElm (s, xa, ya, xb, yb, f, st) },
            { 'g', (s, xa, ya, xb, yb, f, st) => new GroundElm (s, xa, ya, xb, yb, f, st) },
            { 'r', (s, xa, ya, xb, yb, f, st) => new ResistorElm (s, xa, ya, xb, yb, f, st) },
            { 'v', (s, xa, ya, xb, yb, f, st) => new VoltageElm (s, xa, ya, xb, yb, f, st) },
            { 'R', (s, xa, ya, xb, yb, f, st) => new RailElm (s, xa, ya, xb, yb, f, st) },
            { 'A', (s, xa, ya, xb, yb, f, st) => new AntennaElm (s, xa, ya, xb, yb, f, st) },
            { 's', (s, xa, ya, xb, yb, f, st) => new SwitchElm (s, xa, ya, xb, yb, f, st) },
            { 'x', (s, xa, ya, xb, yb, f, st) => new TextElm (s, xa, ya, xb, yb, f, st) },
            { 90, (s, xa, ya, xb, yb, f, st) => new BuzzerElm (s, xa, ya, xb, yb, f, st) },
            { 269, (s, xa, ya, xb, yb, f, st) => new MicrophoneElm (s, xa, ya, xb, yb, f, st) },
            { 280, (s, xa, ya, xb, yb, f, st) => new ThermistorElm (s, xa, ya, xb, yb, f, st) },
            { 299, (s, xa, ya, xb, yb, f, st) => new GaugeElm (s, xa, ya, xb, yb, f, st) },
            { 'i', (s, xa, ya, xb, yb, f, st) => new CurrentElm (s, xa, ya, xb, yb, f, st) },
            { 170, (s, xa, ya, xb, yb, f, st) => new SweepElm (s, xa, ya, xb, yb, f, st) },
            { 'c', (s, xa, ya, xb, yb, f, st) => new CapacitorElm (s, xa, ya, xb, yb, f, st) },
            { 'l', (s, xa, ya, xb, yb, f, st) => new InductorElm (s, xa, ya, xb, yb, f, st) },
            { 174, (s, xa, ya, xb, yb, f, st) => new PotElm (s, xa, ya, xb, yb, f, st) },
            { 181, (s, xa, ya, xb, yb, f, st) => new LampElm (s, xa, ya, xb, yb, f, st) },
            { 282, (s, xa, ya, xb, yb, f, st) => new DCMotorElm (s, xa, ya, xb, yb, f, st) },
            { 283, (s, xa, ya, xb, yb, f, st) => new CrystalOscillatorElm (s, xa, ya, xb, yb, f, st) },
            { 284, (s, xa, ya, xb, yb, f, st) => new SolarCellElm (s, xa, ya, xb, yb, f, st) },
            { 285, (s, xa, ya, xb, yb, f, st) => new SpeakerElm (s, xa, ya, xb, yb, f, st) },
            { 'T', (s, xa, ya, xb, yb, f, st) => new TransformerElm (s, xa, ya, xb, yb, f, st) },
            { 169, (s, xa, ya, xb, yb, f, st) => new TappedTransformerElm (s, xa, ya, xb, yb, f, st) },
            { 'S', (s, xa, ya, xb, yb, f, st) => new Switch2Elm (s, xa, ya, xb, yb, f, st) },
            { 159, (s, xa, ya, xb, yb, f, st) => new AnalogSwitchElm (s, xa, ya, xb, yb, f, st) },
            { 160, (s, xa, ya, xb, yb, f, st) => new AnalogSwitch2Elm (s, xa, ya, xb, yb, f, st) },
            { 178, (s, xa, ya, xb, yb, f, st) => new RelayElm (s, xa, ya, xb, yb, f, st) },
            { (int)Constants.SerializationIdentifier.PortElm, (s, xa, ya, xb, yb, f, st) => new PortElm (s, xa, ya, xb, yb, f, st) },
            { 290, (s, xa, ya, xb, yb, f, st) => new SubcircuitElm (s, xa, ya, xb, yb, f, st) },
            { 150, (s, xa, ya, xb, yb, f, st) => new AndGateElm (s, xa, ya, xb, yb, f, st) },
            { 151, (s, xa, ya, xb, yb, f, st) => new NandGateElm (s, xa, ya, xb, yb, f, st) },
            { 156, (s, xa, ya, xb, yb, f, st) => new JKFlipFlopElm (s, xa, ya, xb, yb, f, st) },
            { 201, (s, xa, ya, xb, yb, f, st) => new AccelerometerElm (s, xa, ya, xb, yb, f, st) },
            { 202, (s, xa, ya, xb, yb, f, st) => new BcdToSevenSegElm (s, xa, ya, xb, yb, f, st) },
            { 242, (s, xa, ya, xb, yb, f, st) => new ArduinoElm (s, xa, ya, xb, yb, f, st) },
            { 274, (s, xa, ya, xb, yb, f, st) => new IC7400Elm (s, xa, ya, xb, yb, f, st) },
            { 275, (s, xa, ya, xb, yb, f, st) => new IC4000Elm (s, xa, ya, xb, yb, f, st) },
            { 278, (s, xa, ya, xb, yb, f, st) => new IC78xxElm (s, xa, ya, xb, yb, f, st) },
            { 'I', (s, xa, ya, xb, yb, f, st) => new InverterElm (s, xa, ya, xb, yb, f, st) },
            { 154, (s, xa, ya, xb, yb, f, st) => new XorGateElm (s, xa, ya, xb, yb, f, st) },
            { 155, (s, xa, ya, xb, yb, f, st) => new DFlipFlopElm (s, xa, ya, xb, yb, f, st) },
            { 157, (s, xa, ya, xb, yb, f, st) => new SevenSegElm (s, xa, ya, xb, yb, f, st) },
            { 164, (s, xa, ya, xb, yb, f, st) => new CounterElm (s, xa, ya, xb, yb, f, st) },
            { 165, (s, xa, ya, xb, yb, f, st) => new TimerElm (s, xa, ya, xb, yb, f, st) },
            { 166, (s, xa, ya, xb, yb, f, st) => new DacElm (s, xa, ya, xb, yb, f, st) },
            { 167, (s, xa, ya, xb, yb, f, st) => new AdcElm (s, xa, ya, xb, yb, f, st) },
            { (int)Constants.SerializationIdentifier.OrGateElm, (s, xa, ya, xb, yb, f, st) => new OrGateElm (s, xa, ya, xb, yb, f, st) },
            { 153, (s, xa, ya, xb, yb, f, st) => new NorGateElm (s, xa, ya, xb, yb, f, st) },
            { 'd', (s, xa, ya, xb, yb, f, st) => new DiodeElm (s, xa, ya, xb, yb, f, st) },
            { 162, (s, xa, ya, xb, yb, f, st) => new LedElm (s, xa, ya, xb, yb, f, st) },
            { 'z', (s, xa, ya, xb, yb, f, st) => new ZenerElm (s, xa, ya, xb, yb, f, st) },
            { 177, (s, xa, ya, xb, yb, f, st) => new ScrElm (s, xa, ya, xb, yb, f, st) },
            { 't', (s, xa, ya, xb, yb, f, st) => new TransistorElm (s, xa, ya, xb, yb, f, st) },
            { 'f', (s, xa, ya, xb, yb, f, st) => new MosfetElm (s, xa, ya, xb, yb, f, st) },
            { 'j', (s, xa, ya, xb, yb, f, st) => new JfetElm (s, xa, ya, xb, yb, f, st) },
            { 'a', (s, xa, ya, xb, yb, f, st) => new OpAmpElm (s, xa, ya, xb, yb, f, st) },
            { 228, (s, xa, ya, xb, yb, f, st) => new VoltageComparatorElm (s, xa, ya, xb, yb, f, st) },
            { (int)Constants.SerializationIdentifier.PhotoresistorElm, (s, xa, ya, xb, yb, f, st) => new PhotoresistorElm (s, xa, ya, xb, yb, f, st) },
        };

        /// <summary>
        /// A number, or the value of a one-character code; -1 for anything else.
        /// </summary>
        public static int ParseType (string token)
        {
            int t;
            // Invariant culture keeps parsing independent of the device locale, and a leading sign
            // or surrounding spaces are accepted.
            if (int.TryParse (token, NumberStyles.Integer, CultureInfo.InvariantCulture, out t)) {
                return t;
            }
            // Example: "170" gives 170, and "w" is not an integer, so it gives its character
            // value, the key of the 'w' entry. A single digit such as "5" always parses as the
            // number 5. "ab" gives -1, which has no entry.
            return token.Length == 1 ? token[0] : -1;
        }

        /// <summary>
        /// The element a dump line describes, or null for an unknown type. Throws on a bad header.
        /// </summary>
        public static CircuitElm Create (CirSim sim, string line)
        {
            var st = new StringTokenizer (line);
            int type = ParseType (st.nextToken ());
            Ctor ctor;
            // The type is checked before any coordinate is read, so an unknown type returns null
            // without reading or failing on the rest of its header.
            if (!Types.TryGetValue (type, out ctor)) {
                return null;
            }
            // The header fields come in a fixed order: first point, second point, then the flags.
            int xa = st.nextInt ();
            int ya = st.nextInt ();
            int xb = st.nextInt ();
            int yb = st.nextInt ();
            int f = st.nextInt ();
            return ctor (sim, xa, ya, xb, yb, f, st);
        }
    }
}
