/*
 * Models a linear two-terminal resistor. The resistance is read from the saved tokens and stamped
 * once into the circuit matrix as a fixed conductance between the two nodes. The current is then
 * recomputed from the solved node voltages by Ohm's law. Drawing, info text, scope values and the
 * single edit field all read the same Resistance property.
 */
using System;
using CrossGraphics;

namespace Circuit.Elements
{
    public class ResistorElm : CircuitElm
    {
        public ResistorElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st)
            : base(sim, xa, ya, xb, yb, f)
        {
            // Falls back to GetDefaultResistance() when the token is absent; subclasses override
            // that method to change the default.
            Resistance = st.NextDouble(GetDefaultResistance());
        }

        public override string DescriptionText { get { return "Opposes the current through it in proportion to the voltage across it."; } }
        public override string WikipediaUrl { get { return "http://en.wikipedia.org/wiki/Resistor"; } }

        public double Resistance { get; set; }

        protected virtual double GetDefaultResistance()
        {
            return 1000;
        }

        public override int GetTypeId()
        {
            return 'r';
        }

        public override string dump()
        {
            // The resistance is the only value appended after the base fields, which is the one
            // token the constructor reads back.
            return base.dump() + " " + DV(Resistance);
        }

        public override void UpdatePoints()
        {
            base.UpdatePoints();
            calcLeads(32);
            setBbox(point1, point2, 8);
        }

        public override void stamp()
        {
            Circuit.stampResistor(nodes[0], nodes[1], Resistance);
        }

        public override void calculateCurrent()
        {
            // Positive current flows from post 0 to post 1; for example 5 V and 0 V across 1000 Ω
            // gives 5 / 1000 = 5 mA.
            current = (volts[0] - volts[1]) / Resistance;
        }

        protected override void draw(IGraphics g)
        {
            draw2Leads(g);
            setVoltageColor(g, (volts[0] + volts[1]) / 2);
            DrawRectangle(g);
            if (Circuit.ShowValues)
            {
                drawValues(g, getShortUnitText(Resistance, "\u03a9"), 10);
            }
            doDots(g);
            drawPosts(g);
        }

        public override void getInfo(string[] arr)
        {
            arr[0] = "Resistor";
            arr[1] = "I = " + getCurrentDText(getCurrent());
            arr[2] = "Vd = " + getVoltageDText(getVoltageDiff());
            arr[3] = "R = " + getUnitText(Resistance, "\u03a9");
            arr[4] = "P = " + getUnitText(getPower(), "W");
        }

        public override bool CanScope(int x)
        {
            // getScopeValue returns the voltage difference for any index other than current, so
            // only these two are offered.
            return x == SCOPE_CURRENT || x == SCOPE_VOLTAGE_DIFF;
        }

        public override double getScopeValue(int x)
        {
            return x == SCOPE_CURRENT ? getCurrentD() : getVoltageDiffD();
        }

        public override EditInfo getEditInfo(int n)
        {
            if (n == 0)
            {
                var ei = new EditInfo("Resistance (\u03a9)", Resistance);
                ei.IsPositive = true;
                return ei;
            }
            return null;
        }

        public override void setEditValue(int n, EditInfo ei)
        {
            // Zero or negative entries are ignored and the previous resistance stays.
            if (n == 0 && ei.Value > 0)
            {
                Resistance = ei.Value;
            }
        }
    }
}
