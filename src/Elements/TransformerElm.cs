/*
 * Simulates magnetically coupled windings with the trapezoidal rule. stamp builds the inductance
 * matrix from the primary inductance, turns and coupling, inverts it, scales it by half the time
 * step, and stamps it as voltage-controlled currents between windings. Each step, startIteration
 * folds the previous winding currents and voltages into history currents and doStep stamps them.
 * calculateCurrent then adds the new voltages to get the winding currents for the next
 * startIteration. Windings, Turns and MakePosts are virtual, and the arithmetic loops over
 * whatever sizes they give.
 */
using System;
using CrossGraphics;

namespace Circuit.Elements
{
    /// <summary>
    /// Coupled windings on one core: the primary between posts 0 (top) and 1 on the left of the
    /// box from (x, y) to (x2, y2), the secondary between posts 2 and 3 on the right. Each
    /// winding is an inductor, coupled to the others by k; the trapezoidal companion model turns
    /// the inverse inductance matrix into conductances. Tokens: primary inductance (H), turns
    /// ratio (secondary / primary), coupling coefficient.
    /// </summary>
    public class TransformerElm : CircuitElm
    {
        /// <summary>
        /// Keeps the coupling below 1, because at k = 1 the inductance matrix is singular: for two
        /// windings its determinant is L² ratio² (1 - k²).
        /// </summary>
        const double MaxCoupling = 0.999999;
        protected double inductance, ratio, couplingCoef;
        CircuitPoint[] posts;
        CircuitPoint[] _coilEnds, _core;
        /// <summary>
        /// _g is the inverse inductance matrix times dt/2, set by stamp and null until then;
        /// _windingCurrents holds i(n) and _curSources the history currents, one entry per winding.
        /// </summary>
        double[,] _g;
        double[] _windingCurrents, _curSources;

        public TransformerElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st)
            : base(sim, xa, ya, xb, yb, f)
        {
            inductance = st.NextDouble(4);
            ratio = st.NextDouble(1);
            couplingCoef = st.NextDouble(0.999);
            // Arrays are sized from the winding count, so a Windings override with more rows gets
            // matching storage.
            int w = Windings.GetLength(0);
            _windingCurrents = new double[w];
            _curSources = new double[w];
            posts = MakePosts();
            allocNodes();
        }

        public override string DescriptionText { get { return "Couples two windings through a shared magnetic core, scaling AC voltage by their turns ratio."; } }
        public override string WikipediaUrl { get { return "http://en.wikipedia.org/wiki/Transformer"; } }

        /// <summary>
        /// Restores a non-positive inductance or ratio to its default and clamps the coupling into
        /// 0..MaxCoupling.
        /// </summary>
        void Fix()
        {
            if (inductance <= 0)
            {
                inductance = 4;
            }
            if (ratio <= 0)
            {
                ratio = 1;
            }
            couplingCoef = Math.Max(0, Math.Min(MaxCoupling, couplingCoef));
        }

        public override int GetTypeId()
        {
            return 'T';
        }

        public override string dump()
        {
            return base.dump() + " " + DV(inductance) + " " + DV(ratio) + " " + DV(couplingCoef);
        }

        /// <summary>
        /// The post pairs of each winding, current flowing from the first to the second.
        /// </summary>
        protected virtual int[,] Windings { get { return TwoWindings; } }

        static readonly int[,] TwoWindings = { { 0, 1 }, { 2, 3 } };

        /// <summary>
        /// Turns of each winding, relative to the primary.
        /// </summary>
        protected virtual double[] Turns { get { return new[] { 1, ratio }; } }

        public override int getPostCount()
        {
            return 4;
        }

        public override CircuitPoint getPost(int n)
        {
            return posts[n];
        }

        public override void UpdatePoints()
        {
            base.UpdatePoints();
            posts = MakePosts();
            LayoutCoils();
        }

        protected virtual CircuitPoint[] MakePosts()
        {
            // Posts are the box's corners: 0 at (x, y), 1 at (x, y2), 2 at (x2, y) and 3 at (x2,
            // y2).
            return new[] { point1, new CircuitPoint(x, y2), new CircuitPoint(x2, y), point2 };
        }

        /// <summary>
        /// Each winding's coil runs between the two posts' leads, a third of the way in.
        /// </summary>
        void LayoutCoils()
        {
            var wd = Windings;
            int n = wd.GetLength(0);
            _coilEnds = new CircuitPoint[2 * n];
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < 2; j++)
                {
                    var p = posts[wd[i, j]];
                    // Coil ends sit a third of the way in from their side: for x = 0 and x2 = 60,
                    // the left coil is at 20 and the right at 40, while the core lines below fall
                    // at 27 and 33.
                    int cx = p.X == x ? x + (x2 - x) / 3 : x2 - (x2 - x) / 3;
                    _coilEnds[2 * i + j] = new CircuitPoint(cx, p.Y);
                }
            }
            _core = new[] {
                new CircuitPoint(x + (x2 - x) * 9 / 20, y), new CircuitPoint(x + (x2 - x) * 9 / 20, y2),
                new CircuitPoint(x + (x2 - x) * 11 / 20, y), new CircuitPoint(x + (x2 - x) * 11 / 20, y2),
            };
            setBbox(x, y, x2, y2);
        }

        protected override void draw(IGraphics g)
        {
            var wd = Windings;
            int n = wd.GetLength(0);
            for (int i = 0; i < n; i++)
            {
                int a = wd[i, 0], b = wd[i, 1];
                var ca = _coilEnds[2 * i];
                var cb = _coilEnds[2 * i + 1];
                setVoltageColor(g, volts[a]);
                drawThickLine(g, posts[a], ca);
                setVoltageColor(g, volts[b]);
                drawThickLine(g, posts[b], cb);
                setVoltageColor(g, (volts[a] + volts[b]) / 2);
                // Coils bulge away from the core; a positive bulge goes towards +x when going down.
                int away = Math.Sign(2 * posts[a].X - x - x2);
                InductorElm.DrawCoil(g, ca, cb, 6 * away * Math.Sign(cb.Y - ca.Y), 3);
            }
            SetElementColor(g);
            drawThickLine(g, _core[0], _core[1], 2);
            drawThickLine(g, _core[2], _core[3], 2);
            // Dots mark the winding ends of the same polarity.
            for (int i = 0; i < n; i++)
            {
                var ca = _coilEnds[2 * i];
                // Each dot sits 8 pixels towards its winding's own side and 4 below the coil's
                // first end.
                int dxs = posts[wd[i, 0]].X == x ? -8 : 8;
                g.FillOval(ca.X + dxs - 2, ca.Y + 4, 5, 5);
            }
            drawPosts(g);
        }

        public override bool getConnection(int n1, int n2)
        {
            // Posts 0 and 1 are the primary's; the rest the secondary's.
            return (n1 < 2) == (n2 < 2);
        }

        /// <summary>
        /// Trapezoidal rule on v = L di/dt: i(n+1) = i(n) + dt/2 L^-1 (v(n+1) + v(n)), so each
        /// winding is a conductance to every winding's voltage plus a current source.
        /// </summary>
        public override void stamp()
        {
            var wd = Windings;
            var turns = Turns;
            int n = turns.Length;
            var l = new double[n, n];
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < n; j++)
                {
                    // Self terms are L t_i², and mutual terms are k L t_i t_j. With L = 4 H, ratio
                    // 2 and k = 0.999 the matrix is [[4, 7.992], [7.992, 16]].
                    double m = inductance * turns[i] * turns[j];
                    l[i, j] = i == j ? m : couplingCoef * m;
                }
            }
            _g = Invert(l);
            // h is the dt/2 of the trapezoidal rule.
            double h = Circuit.SimTimeStep / 2;
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < n; j++)
                {
                    _g[i, j] *= h;
                    // Stamps the current driven through winding i by winding j's voltage; these
                    // terms together form the conductance part of the companion model.
                    Circuit.stampVCCurrentSource(nodes[wd[i, 0]], nodes[wd[i, 1]], nodes[wd[j, 0]], nodes[wd[j, 1]], _g[i, j]);
                }
                // Both nodes of each winding are registered with stampRightSide, since doStep
                // stamps a new current source between them every step.
                Circuit.stampRightSide(nodes[wd[i, 0]]);
                Circuit.stampRightSide(nodes[wd[i, 1]]);
            }
        }

        /// <summary>
        /// Gauss-Jordan inverse of a small symmetric positive definite matrix.
        /// </summary>
        static double[,] Invert(double[,] a)
        {
            int n = a.GetLength(0);
            // Works on a copy so the caller's matrix is untouched; inv starts as the identity and
            // receives the same row operations.
            var m = (double[,])a.Clone();
            var inv = new double[n, n];
            for (int i = 0; i < n; i++)
            {
                inv[i, i] = 1;
            }
            for (int c = 0; c < n; c++)
            {
                // No row swaps are made, so every pivot must be nonzero, which holds for the
                // positive definite matrices stamp builds while the coupling stays below 1.
                double p = m[c, c];
                for (int j = 0; j < n; j++)
                {
                    m[c, j] /= p;
                    inv[c, j] /= p;
                }
                for (int r = 0; r < n; r++)
                {
                    if (r == c)
                    {
                        continue;
                    }
                    double f = m[r, c];
                    for (int j = 0; j < n; j++)
                    {
                        m[r, j] -= f * m[c, j];
                        inv[r, j] -= f * inv[c, j];
                    }
                }
            }
            return inv;
        }

        double WindingVoltage(int i)
        {
            var wd = Windings;
            return volts[wd[i, 0]] - volts[wd[i, 1]];
        }

        /// <summary>
        /// From the secondary's top post to its bottom one.
        /// </summary>
        double SecondaryVoltage { get { return volts[2] - volts[getPostCount() - 1]; } }

        public override void startIteration()
        {
            // Skipped until stamp has built _g.
            if (_g == null)
            {
                return;
            }
            int n = _curSources.Length;
            for (int i = 0; i < n; i++)
            {
                double s = _windingCurrents[i];
                for (int j = 0; j < n; j++)
                {
                    // History term i(n) + _g v(n), the part of i(n+1) known before the step is
                    // solved.
                    s += _g[i, j] * WindingVoltage(j);
                }
                _curSources[i] = s;
            }
        }

        public override void doStep()
        {
            var wd = Windings;
            for (int i = 0; i < _curSources.Length; i++)
            {
                Circuit.stampCurrentSource(nodes[wd[i, 0]], nodes[wd[i, 1]], _curSources[i]);
            }
        }

        public override void calculateCurrent()
        {
            if (_g == null)
            {
                return;
            }
            int n = _curSources.Length;
            for (int i = 0; i < n; i++)
            {
                double s = _curSources[i];
                for (int j = 0; j < n; j++)
                {
                    // Completes i(n+1) = history + _g v(n+1) with the voltages just solved.
                    s += _g[i, j] * WindingVoltage(j);
                }
                _windingCurrents[i] = s;
            }
            // The element's current is the primary's.
            current = _windingCurrents[0];
        }

        public override void reset()
        {
            base.reset();
            // Zeroing both arrays restarts the windings from no stored current.
            Array.Clear(_windingCurrents, 0, _windingCurrents.Length);
            Array.Clear(_curSources, 0, _curSources.Length);
        }

        public override double getVoltageDiff()
        {
            return WindingVoltage(0);
        }

        public override void getInfo(string[] arr)
        {
            arr[0] = "Transformer";
            arr[1] = "L = " + getUnitText(inductance, "H");
            // Shown as 1:ratio, rounded to four decimals.
            arr[2] = "Ratio = 1:" + DV(Math.Round(ratio, 4));
            arr[3] = "Vd1 = " + getVoltageText(WindingVoltage(0));
            arr[4] = "Vd2 = " + getVoltageText(SecondaryVoltage);
            arr[5] = "I1 = " + getCurrentText(_windingCurrents[0]);
            arr[6] = "I2 = " + getCurrentText(_windingCurrents[1]);
        }

        public override bool CanScope(int x)
        {
            // 3 and 4 are the primary and secondary voltages, 5 and 6 their currents;
            // getScopeUnits gives volts up to 4 and amps above.
            return x >= 3 && x <= 6;
        }

        public override double getScopeValue(int x)
        {
            return x == 3 ? WindingVoltage(0) : x == 4 ? SecondaryVoltage : x == 5 ? _windingCurrents[0] : _windingCurrents[1];
        }

        public override string getScopeUnits(int x)
        {
            return x <= 4 ? "V" : "A";
        }

        public override EditInfo getEditInfo(int n)
        {
            switch (n)
            {
                case 0:
                    return new EditInfo("Primary Inductance (H)", inductance) { IsPositive = true };
                case 1:
                    return new EditInfo("Ratio", ratio) { IsPositive = true };
                case 2:
                    // The editor offers 0 to 1 in 0.001 steps, but Fix then caps the value at
                    // MaxCoupling.
                    return new EditInfo("Coupling Coefficient", couplingCoef, 0, 1, 0.001);
            }
            return null;
        }

        public override void setEditValue(int n, EditInfo ei)
        {
            switch (n)
            {
                case 0:
                    inductance = ei.Value;
                    break;
                case 1:
                    ratio = ei.Value;
                    break;
                case 2:
                    couplingCoef = ei.Value;
                    break;
            }
            Fix();
        }

        protected override int GetDefaultEditInfoIndex()
        {
            // The ratio field is the one edited by default.
            return 1;
        }
    }
}
