/*
 * Models a bipolar transistor as a nonlinear element that is solved by linearising it again on
 * every iteration. stamp adds the parts that never change. Each iteration, doStep reads the node
 * voltages and turns them into NPN-sense junction voltages, then limits how far they move. It
 * evaluates the Ebers-Moll currents and their slopes and stamps each terminal's linearised current
 * through StampTerminal. calculateCurrent then recomputes Ic and Ib from the final voltages for
 * the info panel, the scope and the current dots. The pnp sign carries every quantity between real
 * and NPN sense, so one set of equations serves both polarities.
 */
using System;
using CrossGraphics;

namespace Circuit.Elements
{
    /// <summary>
    /// Bipolar junction transistor, Ebers-Moll transport model. Posts: base (point1), collector,
    /// emitter. Tokens: polarity (1 NPN, -1 PNP), forward current gain.
    /// </summary>
    public class TransistorElm : CircuitElm
    {
        /// <summary>
        /// Half-size of the symbol in pixels. It sets how far the base bar sits from point2 and how
        /// far the bar and the collector and emitter corners reach sideways.
        /// </summary>
        const int hs = 16;
        const double SaturationCurrent = 1e-13;
        const double ReverseBeta = 1;
        /// <summary>
        /// Small fixed conductance from base to collector and from base to emitter, stamped once.
        /// It gives the base a linear path to the other nodes alongside the junction slopes.
        /// </summary>
        const double Gmin = 1e-12;
        /// <summary>
        /// If a junction voltage moves more than this many volts between iterations, the circuit is
        /// marked as not converged.
        /// </summary>
        const double Tolerance = 1e-3;
        /// <summary>
        /// Computed once from the saturation current and handed to Diode.Limit for both junctions.
        /// </summary>
        static readonly double Vcrit = Diode.CriticalVoltage(SaturationCurrent);

        /// <summary>
        /// +1 for NPN, -1 for PNP. It multiplies node voltages into NPN sense and multiplies
        /// NPN-sense currents back into real sense.
        /// </summary>
        readonly int pnp;
        double beta;
        // The junction voltages (NPN sense) of the last linearisation.
        double vbe, vbc;
        /// <summary>
        /// Real-sense collector and base currents from calculateCurrent, read by getInfo and the
        /// scope.
        /// </summary>
        double ic, ib;
        CircuitPoint baseEnd, barA, barB, collBar, collCorner, collPost, emitBar, emitCorner, emitPost;
        CircuitPoint[] arrow;

        public TransistorElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st)
            : base(sim, xa, ya, xb, yb, f)
        {
            // Only a token of -1 gives a PNP; a missing token, 1, 0 or any other value gives an
            // NPN.
            pnp = st.NextInt(1) == -1 ? -1 : 1;
            beta = st.NextDouble(100);
        }

        public override string DescriptionText { get { return "Amplifies or switches: a small base current controls a much larger collector current."; } }
        public override string WikipediaUrl { get { return "http://en.wikipedia.org/wiki/Bipolar_junction_transistor"; } }

        public override int GetTypeId()
        {
            return 't';
        }

        public override string dump()
        {
            // Writes polarity then gain, the order in which the constructor reads them.
            return base.dump() + " " + pnp + " " + DV(beta);
        }

        public override int getPostCount()
        {
            return 3;
        }

        public override CircuitPoint getPost(int n)
        {
            // The collector and emitter posts exist only after UpdatePoints has run.
            return n == 0 ? point1 : n == 1 ? collPost : emitPost;
        }

        public override int GetPostDirection(int n)
        {
            return n == 0 ? baseEnd.DirectionTo(point1) : n == 1 ? collCorner.DirectionTo(collPost) : emitCorner.DirectionTo(emitPost);
        }

        public override void UpdatePoints()
        {
            base.UpdatePoints();
            // f is the fraction along point1 to point2 where the base bar sits, hs pixels short of
            // point2. For a length of 64, f = 1 - 16/64 = 0.75. If the element is shorter than hs,
            // the bar sits on point1.
            double f = dn > hs ? 1 - hs / dn : 0;
            // The collector and emitter posts lie half the length to either side of point2; for a
            // length of 64 they sit 32 pixels off the axis.
            double ps = dn / 2;
            baseEnd = interpPoint(point1, point2, f);
            barA = interpPoint(point1, point2, f, -hs);
            barB = interpPoint(point1, point2, f, hs);
            collBar = interpPoint(point1, point2, f, hs / 2);
            collCorner = interpPoint(point1, point2, 1, hs);
            collPost = interpPoint(point1, point2, 1, ps);
            emitBar = interpPoint(point1, point2, f, -hs / 2);
            emitCorner = interpPoint(point1, point2, 1, -hs);
            emitPost = interpPoint(point1, point2, 1, -ps);
            // The emitter arrow points away from the bar for NPN and toward it for PNP.
            arrow = pnp == 1 ? MakeArrow(emitBar, emitCorner, 0.4, 4) : MakeArrow(emitCorner, emitBar, 0.4, 4);
            setBbox(point1, point2, ps);
        }

        protected override void draw(IGraphics g)
        {
            setVoltageColor(g, volts[0]);
            drawThickLine(g, point1, baseEnd);
            drawThickLine(g, barA, barB, 5);
            setVoltageColor(g, volts[1]);
            drawThickLine(g, collBar, collCorner);
            drawThickLine(g, collCorner, collPost);
            setVoltageColor(g, volts[2]);
            drawThickLine(g, emitBar, emitCorner);
            drawThickLine(g, emitCorner, emitPost);
            DrawArrow(g, arrow);
            if (Circuit.ShowValues)
            {
                drawValues(g, "", hs);
            }
            doDots(g);
            drawPosts(g);
        }

        public override void reset()
        {
            base.reset();
            // Zeroing the stored junction voltages makes the next doStep limit and linearise
            // around zero bias.
            vbe = vbc = ic = ib = 0;
        }

        public override void stamp()
        {
            // All three nodes get new entries from doStep on every iteration.
            Circuit.stampNonLinear(nodes[0]);
            Circuit.stampNonLinear(nodes[1]);
            Circuit.stampNonLinear(nodes[2]);
            Circuit.stampConductance(nodes[0], nodes[1], Gmin);
            Circuit.stampConductance(nodes[0], nodes[2], Gmin);
        }

        public override void doStep()
        {
            // For a PNP whose base is 0.7 V below its emitter, pnp = -1 gives vbeNew = 0.7, so the
            // same forward-bias formulas apply.
            double vbeNew = pnp * (volts[0] - volts[2]);
            double vbcNew = pnp * (volts[0] - volts[1]);
            // The comparison is against the last limited values and happens before limiting, so a
            // step that limiting clips still counts as unconverged.
            if (Math.Abs(vbeNew - vbe) > Tolerance || Math.Abs(vbcNew - vbc) > Tolerance)
            {
                Circuit.Converged = false;
            }
            // The limited voltages, not the raw ones, become the point where the currents and
            // slopes below are evaluated. They are also the baseline for the next convergence
            // check.
            vbe = Diode.Limit(vbeNew, vbe, Vcrit);
            vbc = Diode.Limit(vbcNew, vbc, Vcrit);
            double vt = Diode.ThermalVoltage;
            double ef = SaturationCurrent * Math.Exp(vbe / vt);
            double er = SaturationCurrent * Math.Exp(vbc / vt);
            // iF and iR are each junction's diode current, zero at zero bias. gf and gr are their
            // derivatives, since the derivative of Is·e^(v/vt) is that exponential term divided by
            // vt.
            double iF = ef - SaturationCurrent, iR = er - SaturationCurrent;
            double gf = ef / vt, gr = er / vt;
            // With ReverseBeta of 1, k = 2.
            double k = 1 + 1 / ReverseBeta;
            // NPN-sense currents into the collector and base, with their slopes in vbe and vbc.
            double icn = iF - iR * k, ibn = iF / beta + iR / ReverseBeta;
            StampTerminal(nodes[1], icn, gf, -gr * k);
            StampTerminal(nodes[0], ibn, gf / beta, gr / ReverseBeta);
            // The emitter current is minus the sum of the other two, so its slopes are the negated
            // sums: -(gf + gf/beta) in vbe and -(-gr·k + gr/ReverseBeta) in vbc.
            StampTerminal(nodes[2], -icn - ibn, -gf - gf / beta, gr * k - gr / ReverseBeta);
        }

        /// <summary>
        /// Terminal current i(vbe, vbc), linearised: its slopes in the node voltages keep their
        /// sign for a PNP, its constant part flips.
        /// </summary>
        void StampTerminal(int n, double i, double dbe, double dbc)
        {
            // vbe = pnp(Vb - Ve) and vbc = pnp(Vb - Vc), and the real current is pnp times i. So
            // pnp appears twice in each slope and cancels, giving the base dbe + dbc, the emitter
            // -dbe and the collector -dbc.
            Circuit.stampMatrix(n, nodes[0], dbe + dbc);
            Circuit.stampMatrix(n, nodes[2], -dbe);
            Circuit.stampMatrix(n, nodes[1], -dbc);
            // The constant part of the tangent, i - dbe·vbe - dbc·vbc, becomes real current only
            // after multiplying by pnp, and moves to the right side negated.
            Circuit.stampRightSide(n, -pnp * (i - dbe * vbe - dbc * vbc));
        }

        public override void calculateCurrent()
        {
            double vt = Diode.ThermalVoltage;
            // Recomputed from the solved voltages without limiting, so these currents can differ
            // from the ones doStep stamped.
            double iF = SaturationCurrent * (Math.Exp(pnp * (volts[0] - volts[2]) / vt) - 1);
            double iR = SaturationCurrent * (Math.Exp(pnp * (volts[0] - volts[1]) / vt) - 1);
            ic = pnp * (iF - iR * (1 + 1 / ReverseBeta));
            ib = pnp * (iF / beta + iR / ReverseBeta);
            // The element's current, and so its dots, follows the base current.
            current = ib;
        }

        public override void getInfo(string[] arr)
        {
            arr[0] = pnp == 1 ? "Transistor (NPN)" : "Transistor (PNP)";
            arr[1] = "Ic = " + getCurrentText(ic);
            arr[2] = "Ib = " + getCurrentText(ib);
            // These show real voltages, so a conducting PNP shows a negative Vbe.
            arr[3] = "Vbe = " + getVoltageText(volts[0] - volts[2]);
            arr[4] = "Vbc = " + getVoltageText(volts[0] - volts[1]);
            arr[5] = "Vce = " + getVoltageText(volts[1] - volts[2]);
            arr[6] = "\u03b2 = " + DV(beta);
        }

        public override bool CanScope(int x)
        {
            // 1 is Ic, 2 is Ib, 3 is Vbe, 4 is Vbc and 5 is Vce, matching getScopeValue;
            // getScopeUnits gives amps for 1 and 2.
            return x >= 1 && x <= 5;
        }

        public override double getScopeValue(int x)
        {
            switch (x)
            {
                case 1:
                    return ic;
                case 2:
                    return ib;
                case 3:
                    return volts[0] - volts[2];
                case 4:
                    return volts[0] - volts[1];
                case 5:
                    return volts[1] - volts[2];
            }
            return 0;
        }

        public override string getScopeUnits(int x)
        {
            return x <= 2 ? "A" : "V";
        }

        public override EditInfo getEditInfo(int n)
        {
            if (n == 0)
            {
                var ei = new EditInfo("Beta (Gain)", beta);
                ei.IsPositive = true;
                return ei;
            }
            return null;
        }

        public override void setEditValue(int n, EditInfo ei)
        {
            // A zero or negative gain is ignored, since doStep divides by beta.
            if (n == 0 && ei.Value > 0)
            {
                beta = ei.Value;
            }
        }
    }
}
