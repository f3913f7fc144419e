/*
 * Models a relay as a coil and contacts that share only the switching state. The coil is an
 * Inductor model between the first coil post and an internal node, in series with a resistor to
 * the second coil post. Each pole's contacts are two resistors from the common, stamped on every
 * doStep with a low or high value. startIteration decides from the coil current of the last
 * completed step whether the relay is energized, so the contacts lag the coil by one step and stay
 * fixed within an iteration. Changing the pole count changes the post count, so the nodes are
 * reallocated.
 */
using System;
using CrossGraphics;

namespace Circuit.Elements
{
    /// <summary>
    /// A relay: a coil (inductance and resistance in series) from point1 to point2, and above it
    /// one changeover contact per pole. While the coil current is at least the switching current,
    /// each pole's common (post 3p) joins its normally-open post (3p + 2); otherwise its
    /// normally-closed post (3p + 1). The coil posts come last. Tokens: poles, coil inductance
    /// (H), coil resistance, switching current (A).
    /// </summary>
    public class RelayElm : CircuitElm
    {
        /// <summary>
        /// Resistance of a closed contact. An open contact gets OffResistance, so both contact
        /// paths are always in the matrix.
        /// </summary>
        const double OnResistance = 0.05;
        const double OffResistance = 1e6;
        const int MaxPoles = 6;
        /// <summary>
        /// Holds the coil's state across stamp, startIteration, doStep and calculateCurrent.
        /// </summary>
        readonly Inductor _coil = new Inductor();
        int _poles;
        double _inductance, _coilResistance, _onCurrent;
        bool _energized;
        CircuitPoint[] _posts, _contacts, _levers;

        public RelayElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st)
            : base(sim, xa, ya, xb, yb, f)
        {
            _poles = st.NextInt(1);
            _inductance = st.NextDouble(0.2);
            _coilResistance = st.NextDouble(20);
            _onCurrent = st.NextDouble(0.1);
            allocNodes();
        }

        public override string DescriptionText { get { return "A switch moved by an electromagnet: current through its coil pulls its contacts over."; } }
        public override string WikipediaUrl { get { return "http://en.wikipedia.org/wiki/Relay"; } }

        /// <summary>
        /// Clamps the pole count to 1..MaxPoles and replaces any non-positive coil value with the
        /// constructor's default.
        /// </summary>
        void Fix()
        {
            _poles = Math.Max(1, Math.Min(MaxPoles, _poles));
            if (_inductance <= 0)
            {
                _inductance = 0.2;
            }
            if (_coilResistance <= 0)
            {
                _coilResistance = 20;
            }
            if (_onCurrent <= 0)
            {
                _onCurrent = 0.1;
            }
        }

        public override int GetTypeId()
        {
            return 178;
        }

        public override string dump()
        {
            return base.dump() + " " + _poles + " " + DV(_inductance) + " " + DV(_coilResistance) + " " + DV(_onCurrent);
        }

        /// <summary>
        /// Posts 0 to 3 * _poles - 1 are contacts. With 2 poles the coil posts are 6 and 7, and the
        /// internal node is nodes[8].
        /// </summary>
        int CoilPost { get { return 3 * _poles; } }

        public override int getPostCount()
        {
            return 3 * _poles + 2;
        }

        /// <summary>
        /// Between the coil's inductance and its resistance.
        /// </summary>
        public override int getInternalNodeCount()
        {
            return 1;
        }

        public override CircuitPoint getPost(int n)
        {
            // Before the first layout _posts is null, so the second coil post maps to point2 and
            // every other post to point1.
            return _posts != null ? _posts[n] : n == CoilPost + 1 ? point2 : point1;
        }

        public override void UpdatePoints()
        {
            base.UpdatePoints();
            calcLeads(32);
            int gs = GridSize;
            _posts = new CircuitPoint[getPostCount()];
            _contacts = new CircuitPoint[2 * _poles];
            _levers = new CircuitPoint[_poles];
            for (int p = 0; p < _poles; p++)
            {
                // Each pole two grid cells above the last; its normally-open post a cell higher.
                int h = 2 * gs * (p + 1);
                // With gs 16, pole 0's common and normally-closed posts are 32 px above the coil
                // line and its normally-open post is at 48 px; pole 1 starts at 64 px.
                _posts[3 * p] = interpPoint(point1, point2, 0, h);
                _posts[3 * p + 1] = interpPoint(point1, point2, 1, h);
                _posts[3 * p + 2] = interpPoint(point1, point2, 1, h + gs);
                _levers[p] = interpPoint(lead1, point2, 0, h);
                _contacts[2 * p] = interpPoint(lead1, lead2, 1, h);
                _contacts[2 * p + 1] = interpPoint(lead1, lead2, 1, h + gs / 2);
            }
            _posts[CoilPost] = point1;
            _posts[CoilPost + 1] = point2;
            setBbox(point1, point2, 8);
            // Grows the box to take in the top pole's common and normally-open posts.
            adjustBbox(_posts[3 * _poles - 3], _posts[3 * _poles - 1]);
        }

        protected override void draw(IGraphics g)
        {
            draw2Leads(g);
            setVoltageColor(g, (volts[CoilPost] + volts[CoilPost + 1]) / 2);
            InductorElm.DrawCoil(g, lead1, lead2, 8, 4);
            for (int p = 0; p < _poles; p++)
            {
                setVoltageColor(g, volts[3 * p]);
                drawThickLine(g, _posts[3 * p], _levers[p]);
                for (int k = 0; k < 2; k++)
                {
                    setVoltageColor(g, volts[3 * p + 1 + k]);
                    drawThickLine(g, _contacts[2 * p + k], _posts[3 * p + 1 + k]);
                }
                SetElementColor(g);
                // The lever reaches the normally-open contact while energized, otherwise the
                // normally-closed one.
                drawThickLine(g, _levers[p], _contacts[2 * p + (_energized ? 1 : 0)]);
            }
            if (Circuit.ShowValues)
            {
                drawValues(g, "", 12);
            }
            drawPosts(g);
        }

        public override void reset()
        {
            base.reset();
            _coil.Reset();
            _energized = false;
        }

        public override void stamp()
        {
            int c0 = nodes[CoilPost], c1 = nodes[CoilPost + 1], mid = nodes[CoilPost + 2];
            // Gives the coil model the inductance and the element's current as last set by
            // calculateCurrent.
            _coil.Setup(_inductance, current, false);
            _coil.Stamp(Circuit, c0, mid);
            Circuit.stampResistor(mid, c1, _coilResistance);
            for (int p = 0; p < _poles; p++)
            {
                // The commons are marked nonlinear because their contact resistances are stamped
                // again in every doStep.
                Circuit.stampNonLinear(nodes[3 * p]);
            }
        }

        /// <summary>
        /// The contacts follow the coil current at the end of the last step.
        /// </summary>
        public override void startIteration()
        {
            // Evaluated before _coil.StartIteration, so it sees the current at the end of the
            // previous step. The threshold applies to either direction of coil current.
            _energized = Math.Abs(_coil.Current) >= _onCurrent;
            _coil.StartIteration();
        }

        public override void doStep()
        {
            _coil.DoStep(Circuit, nodes[CoilPost], nodes[CoilPost + 2]);
            for (int p = 0; p < _poles; p++)
            {
                // When energized, the normally-closed path opens at OffResistance and the
                // normally-open path closes at OnResistance; when released, the reverse.
                Circuit.stampResistor(nodes[3 * p], nodes[3 * p + 1], _energized ? OffResistance : OnResistance);
                Circuit.stampResistor(nodes[3 * p], nodes[3 * p + 2], _energized ? OnResistance : OffResistance);
            }
        }

        public override void calculateCurrent()
        {
            // The coil current comes from the inductor model across the first coil post and the
            // internal node.
            current = _coil.CalculateCurrent(volts[CoilPost], volts[CoilPost + 2]);
        }

        public override double getVoltageDiff()
        {
            return volts[CoilPost] - volts[CoilPost + 1];
        }

        /// <summary>
        /// The coil and each pole are separate circuits.
        /// </summary>
        public override bool getConnection(int n1, int n2)
        {
            // Groups posts by three. With P poles the coil posts 3P and 3P + 1 both give P, so
            // they join only each other. A pole's common and both its contacts form one group
            // whatever the contact state.
            return n1 / 3 == n2 / 3;
        }

        public override void getInfo(string[] arr)
        {
            arr[0] = "Relay";
            arr[1] = "coil I = " + getCurrentDText(getCurrent());
            arr[2] = "coil Vd = " + getVoltageDText(getVoltageDiff());
            arr[3] = _energized ? "energized" : "released";
        }

        public override bool CanScope(int x)
        {
            return x == SCOPE_CURRENT || x == SCOPE_VOLTAGE_DIFF;
        }

        public override double getScopeValue(int x)
        {
            return x == SCOPE_CURRENT ? getCurrentD() : getVoltageDiffD();
        }

        public override EditInfo getEditInfo(int n)
        {
            switch (n)
            {
                case 0:
                    return new EditInfo("Inductance (H)", _inductance) { IsPositive = true };
                case 1:
                    return new EditInfo("Coil Resistance (\u03a9)", _coilResistance) { IsPositive = true };
                case 2:
                    return new EditInfo("Switching Current (A)", _onCurrent) { IsPositive = true };
                case 3:
                    return new EditInfo("Number of Poles", _poles, 1, MaxPoles, 1) { IsIntegral = true };
            }
            return null;
        }

        public override void setEditValue(int n, EditInfo ei)
        {
            switch (n)
            {
                case 0:
                    _inductance = ei.Value;
                    break;
                case 1:
                    _coilResistance = ei.Value;
                    break;
                case 2:
                    _onCurrent = ei.Value;
                    break;
                case 3:
                    // Fix clamps the new count before allocNodes sizes the nodes for the new post
                    // count.
                    _poles = ei.IntegralValue;
                    Fix();
                    allocNodes();
                    break;
            }
            // Runs after every edit, so a non-positive inductance, resistance or switching current
            // falls back to its default instead of being kept.
            Fix();
        }
    }
}
