/*
 * Extends DiodeElm with a zener voltage that is read after the diode's own tokens and written back
 * in the same order. The zener voltage is shown in slot 5 of the info panel and edited as field 1,
 * which is also the default field. Every change of the value calls setup so the diode's derived
 * state follows it.
 */
namespace Circuit.Elements
{
    /// <summary>
    /// A diode that also conducts backwards once the reverse voltage reaches its zener voltage.
    /// Tokens: forward voltage, zener voltage (both at Diode.ReferenceCurrent).
    /// </summary>
    public class ZenerElm : DiodeElm
    {
        public ZenerElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st)
            : base(sim, xa, ya, xb, yb, f, st)
        {
            // The zener voltage defaults to 5.6 V if the token is missing. setup runs after the
            // value is assigned, so the derived state uses it.
            zvoltage = st.NextDouble(5.6);
            setup();
        }

        public override string DescriptionText { get { return "A diode that holds a steady reverse voltage once it breaks down."; } }
        public override string WikipediaUrl { get { return "http://en.wikipedia.org/wiki/Zener_diode"; } }

        public override int GetTypeId()
        {
            return 'z';
        }

        public override string dump()
        {
            // Appended after the diode's fields, matching the order the constructor reads.
            return base.dump() + " " + DV(zvoltage);
        }

        public override void getInfo(string[] arr)
        {
            base.getInfo(arr);
            arr[0] = "Zener Diode";
            // Replaces slot 5 of the diode's info with the zener voltage.
            arr[5] = "Vz = " + getVoltageText(zvoltage);
        }

        protected override int GetDefaultEditInfoIndex()
        {
            // Field 1, the zener voltage, is the one the dialog focuses first.
            return 1;
        }

        public override EditInfo getEditInfo(int n)
        {
            if (n == 1)
            {
                var ei = new EditInfo("Zener Voltage @ 10 mA (V)", zvoltage);
                ei.IsPositive = true;
                return ei;
            }
            return base.getEditInfo(n);
        }

        public override void setEditValue(int n, EditInfo ei)
        {
            // Only a positive value is stored here; a stored value also reruns setup before
            // returning.
            if (n == 1 && ei.Value > 0)
            {
                zvoltage = ei.Value;
                setup();
                return;
            }
            base.setEditValue(n, ei);
        }
    }
}
