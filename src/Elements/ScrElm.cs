/*
 * Simulates a latching three-terminal switch: two diode junctions and a switched resistance are
 * restamped on every Newton step, and a boolean latch chooses a 1 Ω or 10 MΩ path.
 * calculateCurrent stores the anode and gate junction currents after each solve. startIteration
 * uses those stored currents to set or clear the latch before the next step's iterations, so the
 * state lags by one step. reset clears both junctions, the stored currents and the latch.
 */
using CrossGraphics;

namespace Circuit.Elements
{
    /// <summary>
    /// Silicon-controlled rectifier. Posts: anode, cathode, gate. The anode reaches the cathode
    /// through a junction (to an internal node) and a resistance that is low once a gate current
    /// above the trigger current has flowed, and stays low while the anode current exceeds the
    /// holding current. The gate is a junction to the cathode. Tokens: trigger current, holding
    /// current.
    /// </summary>
    public class ScrElm : CircuitElm
    {
        const int hs = 8;
        const double OnResistance = 1;
        const double OffResistance = 1e7;

        /// <summary>
        /// The anode junction joins post 0 to the internal node 3; the gate junction joins gate
        /// post 2 to cathode post 1.
        /// </summary>
        readonly Diode anodeJunction = new Diode();
        readonly Diode gateJunction = new Diode();
        double triggerCurrent, holdingCurrent;
        /// <summary>
        /// Junction currents from the last calculateCurrent, read by startIteration, getInfo and
        /// the scopes.
        /// </summary>
        double ia, ig;
        bool on;
        CircuitPoint[] poly, cathode;
        CircuitPoint gatePost, gateCorner;

        public ScrElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st)
            : base(sim, xa, ya, xb, yb, f)
        {
            triggerCurrent = st.NextDouble(0.001);
            holdingCurrent = st.NextDouble(0.005);
            anodeJunction.Setup(0.7, 0);
            gateJunction.Setup(0.7, 0);
        }

        public override string DescriptionText { get { return "A diode that starts conducting after a pulse of gate current and keeps conducting until its current falls below the holding current."; } }
        public override string WikipediaUrl { get { return "http://en.wikipedia.org/wiki/Silicon-controlled_rectifier"; } }

        public override int GetTypeId()
        {
            return 177;
        }

        public override string dump()
        {
            return base.dump() + " " + DV(triggerCurrent) + " " + DV(holdingCurrent);
        }

        public override int getPostCount()
        {
            return 3;
        }

        public override int getInternalNodeCount()
        {
            // The one internal node lies between the anode junction and the switched resistance
            // and is nodes[3], after the three posts.
            return 1;
        }

        public override CircuitPoint getPost(int n)
        {
            return n == 2 ? gatePost : base.getPost(n);
        }

        public override int GetPostDirection(int n)
        {
            return n == 2 ? gateCorner.DirectionTo(gatePost) : base.GetPostDirection(n);
        }

        public override void UpdatePoints()
        {
            base.UpdatePoints();
            calcLeads(16);
            poly = newPointArray(3);
            cathode = newPointArray(2);
            interpPoint2(lead1, lead2, poly[0], poly[1], 0, hs);
            interpPoint(lead1, lead2, poly[2], 1);
            interpPoint2(lead1, lead2, cathode[0], cathode[1], 1, hs);
            // The gate lead bends at gateCorner, beyond the cathode bar and offset sideways, then
            // runs to gatePost; adjustBbox widens the box to include both.
            gateCorner = interpPoint(lead1, lead2, 1.5, hs * 2);
            gatePost = interpPoint(point1, point2, 1, dn / 2);
            setBbox(point1, point2, hs);
            adjustBbox(gatePost, gateCorner);
        }

        protected override void draw(IGraphics g)
        {
            draw2Leads(g);
            setVoltageColor(g, volts[0]);
            g.FillPolygon(createPolygon(poly));
            setVoltageColor(g, volts[1]);
            drawThickLine(g, cathode[0], cathode[1]);
            setVoltageColor(g, volts[2]);
            drawThickLine(g, cathode[0], gateCorner);
            drawThickLine(g, gateCorner, gatePost);
            if (Circuit.ShowValues)
            {
                drawValues(g, "", hs + 4);
            }
            doDots(g);
            drawPosts(g);
        }

        public override void reset()
        {
            base.reset();
            anodeJunction.Reset();
            gateJunction.Reset();
            ia = ig = 0;
            on = false;
        }

        public override void stamp()
        {
            // Only the junctions are stamped here; the switched resistance is stamped in doStep so
            // that it follows the latch.
            anodeJunction.Stamp(Circuit, nodes[0], nodes[3]);
            gateJunction.Stamp(Circuit, nodes[2], nodes[1]);
        }

        /// <summary>
        /// The latch follows the currents of the last step.
        /// </summary>
        public override void startIteration()
        {
            // Gate current above the trigger sets the latch whatever the anode current; otherwise
            // it clears once the anode current is below holding, and between the two it keeps its
            // state. With the defaults of 1 mA and 5 mA, a 2 mA gate pulse turns it on, it stays
            // on after the pulse while the anode carries 10 mA, and it turns off when that falls
            // to 4 mA.
            if (ig > triggerCurrent)
            {
                on = true;
            }
            else if (ia < holdingCurrent)
            {
                on = false;
            }
        }

        public override void doStep()
        {
            // Each junction is linearised at the present voltage across it: anode minus internal
            // node, and gate minus cathode.
            anodeJunction.DoStep(Circuit, nodes[0], nodes[3], volts[0] - volts[3]);
            gateJunction.DoStep(Circuit, nodes[2], nodes[1], volts[2] - volts[1]);
            // Closed, the internal node reaches the cathode through 1 Ω; open, through 10 MΩ, so
            // the node is never left without a path.
            Circuit.stampResistor(nodes[3], nodes[1], on ? OnResistance : OffResistance);
        }

        public override void calculateCurrent()
        {
            ia = anodeJunction.CalculateCurrent(volts[0] - volts[3]);
            ig = gateJunction.CalculateCurrent(volts[2] - volts[1]);
            // The element's reported current is the anode junction's.
            current = ia;
        }

        public override void getInfo(string[] arr)
        {
            arr[0] = "SCR";
            arr[1] = "Ia = " + getCurrentText(ia);
            arr[2] = "Vak = " + getVoltageText(volts[0] - volts[1]);
            arr[3] = "Ig = " + getCurrentText(ig);
            arr[4] = "Vgk = " + getVoltageText(volts[2] - volts[1]);
            arr[5] = "State = " + (on ? "on" : "off");
        }

        public override bool CanScope(int x)
        {
            // Indices 1 to 4 are anode current, anode-cathode voltage, gate current and
            // gate-cathode voltage, matching getScopeValue and getScopeUnits.
            return x >= 1 && x <= 4;
        }

        public override double getScopeValue(int x)
        {
            switch (x)
            {
                case 1:
                    return ia;
                case 2:
                    return volts[0] - volts[1];
                case 3:
                    return ig;
                case 4:
                    return volts[2] - volts[1];
            }
            return 0;
        }

        public override string getScopeUnits(int x)
        {
            return x == 1 || x == 3 ? "A" : "V";
        }

        public override EditInfo getEditInfo(int n)
        {
            EditInfo ei = null;
            if (n == 0)
            {
                ei = new EditInfo("Trigger Current (A)", triggerCurrent);
            }
            else if (n == 1)
            {
                ei = new EditInfo("Holding Current (A)", holdingCurrent);
            }
            if (ei != null)
            {
                ei.IsPositive = true;
            }
            return ei;
        }

        public override void setEditValue(int n, EditInfo ei)
        {
            // Non-positive values are rejected for both fields before the index is checked, so the
            // previous current stays.
            if (ei.Value <= 0)
            {
                return;
            }
            if (n == 0)
            {
                triggerCurrent = ei.Value;
            }
            else if (n == 1)
            {
                holdingCurrent = ei.Value;
            }
        }
    }
}
