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
        delegate CircuitElm Ctor (CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st);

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
            { (int)Constants.SerializationIdentifier.PhotoresistorElm, (s, xa, ya, xb, yb, f, st) => new PhotoresistorElm (s, xa, ya, xb, yb, f, st) },
        };

        public static bool IsKnownType (int type)
        {
            return Types.ContainsKey (type);
        }

        /// <summary>
        /// A number, or the value of a one-character code; -1 for anything else.
        /// </summary>
        public static int ParseType (string token)
        {
            int t;
            if (int.TryParse (token, NumberStyles.Integer, CultureInfo.InvariantCulture, out t)) {
                return t;
            }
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
            if (!Types.TryGetValue (type, out ctor)) {
                return null;
            }
            int xa = st.nextInt ();
            int ya = st.nextInt ();
            int xb = st.nextInt ();
            int yb = st.nextInt ();
            int f = st.nextInt ();
            return ctor (sim, xa, ya, xb, yb, f, st);
        }
    }
}
