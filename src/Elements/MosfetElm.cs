/*
 * Models a three-post field-effect transistor as a nonlinear element for the circuit solver. stamp
 * marks drain and source as nonlinear and adds a tiny fixed conductance between them. Each doStep
 * then linearises the square-law current around the latest node voltages, stamps the tangent as
 * conductances plus a current source, and clears Converged while the operating point still moves.
 * P-channel parts reuse the N-channel equations by multiplying voltages by pnp (-1) on the way in
 * and currents by pnp on the way out. calculateCurrent re-evaluates at the final voltages for the
 * info text and scope.
 */
using System;
using CrossGraphics;

namespace Circuit.Elements
{
    /// <summary>
    /// Field-effect transistor, square-law model: off below the threshold, Ids = beta ((Vgs - Vt) Vds
    /// - Vds^2 / 2) in the linear region and beta (Vgs - Vt)^2 / 2 in saturation; drain and source
    /// swap roles when Vds is negative. Posts: gate (point1), drain, source. Flag 1: P-channel.
    /// Tokens: threshold voltage (N-channel sense), beta.
    /// </summary>
    public class MosfetElm : CircuitElm
    {
        public const int FlagPChannel = 1;
        protected const int hs = 16;
        /// <summary>
        /// Stamped between drain and source on every analysis, so those nodes keep a path even when
        /// the channel is off and Evaluate gives no conductance.
        /// </summary>
        const double Gmin = 1e-9;
        /// <summary>
        /// A change of more than this many volts in vgs or vds since the last linearisation marks
        /// the step as not yet converged.
        /// </summary>
        const double Tolerance = 1e-3;
        const double MaxGateStep = 0.5;

        /// <summary>
        /// +1 for N-channel, -1 for P-channel; it multiplies both voltages and currents.
        /// </summary>
        protected readonly int pnp;
        protected double vt, beta;
        // The last linearisation point (N-channel sense, source as the reference).
        double vgs, vds;
        /// <summary>
        /// ids is the drain current in circuit sense from calculateCurrent; gm is the gate
        /// transconductance from the latest Evaluate.
        /// </summary>
        double ids, gm;
        /// <summary>
        /// 0 off, 1 linear, 2 saturation, as set by the latest Evaluate.
        /// </summary>
        int mode;
        protected CircuitPoint drainBar, drainCorner, drainPost, sourceBar, sourceCorner, sourcePost;

        public MosfetElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st)
            : base(sim, xa, ya, xb, yb, f)
        {
            pnp = IsFlagSet(FlagPChannel) ? -1 : 1;
            // vt is stored in N-channel sense; getInfo shows pnp * vt.
            vt = st.NextDouble(DefaultThreshold);
            beta = st.NextDouble(DefaultBeta);
        }

        public override string DescriptionText { get { return "A transistor whose gate voltage controls the current between drain and source."; } }
        public override string WikipediaUrl { get { return "http://en.wikipedia.org/wiki/MOSFET"; } }

        protected virtual double DefaultThreshold { get { return 1.5; } }
        protected virtual double DefaultBeta { get { return 0.02; } }
        protected virtual string TypeName { get { return "MOSFET"; } }
        protected virtual string ThresholdName { get { return "Threshold Voltage"; } }

        public override int GetTypeId()
        {
            return 'f';
        }

        public override string dump()
        {
            return base.dump() + " " + DV(vt) + " " + DV(beta);
        }

        public override int getPostCount()
        {
            return 3;
        }

        public override CircuitPoint getPost(int n)
        {
            return n == 0 ? point1 : n == 1 ? drainPost : sourcePost;
        }

        public override int GetPostDirection(int n)
        {
            return n == 0 ? point2.DirectionTo(point1) : n == 1 ? drainCorner.DirectionTo(drainPost) : sourceCorner.DirectionTo(sourcePost);
        }

        /// <summary>
        /// The gate draws no current.
        /// </summary>
        public override bool getConnection(int n1, int n2)
        {
            return n1 != 0 && n2 != 0;
        }

        /// <summary>
        /// A point back px from point2 towards point1, side px across.
        /// </summary>
        protected CircuitPoint At(double back, double side)
        {
            // With dn 64 and back 12 the fraction is 1 - 12/64 = 0.8125. An element no longer than
            // back gets fraction 0, at point1.
            return interpPoint(point1, point2, dn > back ? 1 - back / dn : 0, side);
        }

        public override void UpdatePoints()
        {
            base.UpdatePoints();
            // The drain and source posts sit half the element's length either side of point2,
            // further out than the bars at hs.
            double ps = dn / 2;
            drainBar = At(12, hs);
            drainCorner = At(0, hs);
            drainPost = At(0, ps);
            sourceBar = At(12, -hs);
            sourceCorner = At(0, -hs);
            sourcePost = At(0, -ps);
            setBbox(point1, point2, ps);
        }

        protected override void draw(IGraphics g)
        {
            setVoltageColor(g, volts[1]);
            drawThickLine(g, drainBar, drainCorner);
            drawThickLine(g, drainCorner, drainPost);
            setVoltageColor(g, volts[2]);
            drawThickLine(g, sourceBar, sourceCorner);
            drawThickLine(g, sourceCorner, sourcePost);
            SetElementColor(g);
            // The channel line overhangs both bars by 4 px.
            drawThickLine(g, At(12, -hs - 4), At(12, hs + 4));
            setVoltageColor(g, volts[0]);
            drawGate(g);
            if (Circuit.ShowValues)
            {
                drawValues(g, "", hs);
            }
            drawPosts(g);
        }

        /// <summary>
        /// The gate lead and an insulated plate beside the channel; a P-channel gate has a bubble.
        /// </summary>
        protected virtual void drawGate(IGraphics g)
        {
            drawThickLine(g, point1, At(20, 0));
            drawThickLine(g, At(20, -hs), At(20, hs));
            if (pnp == -1)
            {
                var c = At(26, 0);
                setBlankColor(g);
                g.FillOval(c.X - 4, c.Y - 4, 8, 8);
                setVoltageColor(g, volts[0]);
                drawThickCircle(g, c.X, c.Y, 4);
            }
        }

        public override void reset()
        {
            base.reset();
            // Clearing the linearisation point makes the next run start from an off transistor.
            vgs = vds = ids = gm = 0;
            mode = 0;
        }

        public override void stamp()
        {
            Circuit.stampNonLinear(nodes[1]);
            Circuit.stampNonLinear(nodes[2]);
            Circuit.stampConductance(nodes[1], nodes[2], Gmin);
        }

        public override void doStep()
        {
            double vgsNew = pnp * (volts[0] - volts[2]);
            double vdsNew = pnp * (volts[1] - volts[2]);
            // Compares with the point used by the previous iteration, before the gate clamp below
            // updates it.
            if (Math.Abs(vgsNew - vgs) > Tolerance || Math.Abs(vdsNew - vds) > Tolerance)
            {
                Circuit.Converged = false;
            }
            // Small gate steps keep the iteration from jumping between regions.
            vgs = Math.Max(vgs - MaxGateStep, Math.Min(vgs + MaxGateStep, vgsNew));
            // Only the gate voltage is limited. From vgs 0, a new value of 3 V is taken as 0.5,
            // then 1.0 on the next iteration, while Converged stays false; vds follows at once.
            vds = vdsNew;
            int d = nodes[1], s = nodes[2];
            double gs = vgs, ds = vds;
            // When Vds is negative the posts swap roles, so the equations see the new source. Vgs
            // 2 and Vds -1 give gs = 3 and ds = 1, keeping ds non-negative as Evaluate requires.
            if (ds < 0)
            {
                d = nodes[2];
                s = nodes[1];
                gs = vgs - vds;
                ds = -vds;
            }
            double gds;
            double i = Evaluate(gs, ds, out gds);
            // Current into d is pnp * i(gs, ds); its slopes in the node voltages keep their sign.
            Circuit.stampMatrix(d, nodes[0], gm);
            Circuit.stampMatrix(d, d, gds);
            Circuit.stampMatrix(d, s, -gm - gds);
            Circuit.stampMatrix(s, nodes[0], -gm);
            Circuit.stampMatrix(s, d, -gds);
            Circuit.stampMatrix(s, s, gm + gds);
            // ieq is the constant part of the tangent, i - gm*gs - gds*ds, returned to circuit
            // sense. For an N-channel device with vt 1.5, beta 0.02 and gs 2.5 in saturation: i =
            // 0.01, gm = 0.02 and gds = 0, so ieq = 0.01 - 0.05 = -0.04.
            double ieq = pnp * (i - gm * gs - gds * ds);
            Circuit.stampRightSide(d, -ieq);
            Circuit.stampRightSide(s, ieq);
        }

        /// <summary>
        /// The drain current for gs and ds >= 0; sets gm, mode and the output conductance.
        /// </summary>
        double Evaluate(double gs, double ds, out double gds)
        {
            // Overdrive above threshold; at or below zero the transistor is off.
            double ov = gs - vt;
            if (ov <= 0)
            {
                mode = 0;
                gm = gds = 0;
                return 0;
            }
            // Linear while ds < ov. At ds = ov both branches give beta ov^2 / 2, gm = beta ov and
            // gds = 0, so the current and its slopes are continuous across the boundary.
            if (ds < ov)
            {
                mode = 1;
                gm = beta * ds;
                gds = beta * (ov - ds);
                return beta * (ov * ds - ds * ds / 2);
            }
            mode = 2;
            gm = beta * ov;
            gds = 0;
            return beta * ov * ov / 2;
        }

        public override void calculateCurrent()
        {
            // Uses the actual voltages rather than the gate-clamped vgs, and negates the result
            // when drain and source swap. This Evaluate also overwrites gm and mode, so getInfo
            // reports the final operating point.
            double gs = pnp * (volts[0] - volts[2]), ds = pnp * (volts[1] - volts[2]);
            double gds;
            ids = ds < 0 ? -pnp * Evaluate(gs - ds, -ds, out gds) : pnp * Evaluate(gs, ds, out gds);
        }

        public override void getInfo(string[] arr)
        {
            arr[0] = TypeName + (pnp == -1 ? " (P-Ch)" : " (N-Ch)");
            arr[1] = "Ids = " + getCurrentText(ids);
            arr[2] = "Vgs = " + getVoltageText(volts[0] - volts[2]);
            arr[3] = "Vds = " + getVoltageText(volts[1] - volts[2]);
            arr[4] = "Vt = " + getVoltageText(pnp * vt);
            arr[5] = "Mode = " + (mode == 0 ? "off" : mode == 1 ? "linear" : "saturation");
            arr[6] = "gm = " + getUnitText(gm, "A/V");
        }

        public override bool CanScope(int x)
        {
            // Scope channels: 1 drain current, 2 Vgs, 3 Vds.
            return x >= 1 && x <= 3;
        }

        public override double getScopeValue(int x)
        {
            return x == 1 ? ids : x == 2 ? volts[0] - volts[2] : volts[1] - volts[2];
        }

        public override EditInfo getEditInfo(int n)
        {
            if (n == 0)
            {
                return new EditInfo(ThresholdName + " (V)", vt);
            }
            if (n == 1)
            {
                var ei = new EditInfo("Beta (A/V\u00b2)", beta);
                ei.IsPositive = true;
                return ei;
            }
            return null;
        }

        public override void setEditValue(int n, EditInfo ei)
        {
            if (n == 0)
            {
                // The threshold takes any value, including a negative one. Beta keeps its old
                // value unless the new one is positive.
                vt = ei.Value;
            }
            else if (n == 1 && ei.Value > 0)
            {
                beta = ei.Value;
            }
        }
    }
}
