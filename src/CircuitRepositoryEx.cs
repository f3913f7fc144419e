using System;

namespace Circuit
{
    public static class CircuitRepositoryEx
    {
        /// <summary>
        /// True when some line of the dump is a port, so the circuit can be placed as a subcircuit.
        /// </summary>
        public static bool DumpContainsPorts(string dump)
        {
            if (string.IsNullOrEmpty(dump)) {
                return false;
            }
            foreach (var line in dump.Split('\n')) {
                var t = line.Trim();
                int sp = t.IndexOf(' ');
                int type;
                // Ports dump their type as a number; one-character codes are other elements.
                if (int.TryParse(sp < 0 ? t : t.Substring(0, sp), out type) && type == (int)Constants.SerializationIdentifier.PortElm) {
                    return true;
                }
            }
            return false;
        }
    }
}
