/*
 * Simulates a DC motor as an electrical branch coupled to a one-state mechanical model. The branch
 * runs from post 0 through the inductance to internal node 2, then through the resistance to post
 * 1. The back-EMF is stamped as a current source beside the resistance. Once per timestep,
 * startIteration advances the rotor speed from the last solved current. On each iteration, doStep
 * restamps the inductor's history source and the back-EMF from that speed, and calculateCurrent
 * then reads the solved current back for the next startIteration. Edits pass through Fix, which
 * keeps the divisors positive.
 */
using System;
using CrossGraphics;

namespace Circuit.Elements
{
    /// <summary>
    /// A DC motor: the armature's inductance and resistance in series with a back-EMF k * speed;
    /// its torque k * current turns the rotor's inertia against viscous friction. Tokens:
    /// resistance, inductance, k (V s/rad), inertia (kg m^2), friction (N m s).
    /// </summary>
    public class DCMotorElm : CircuitElm
    {
        /// <summary>
        /// Companion model of the armature inductance between nodes 0 and 2; reset clears it
        /// together with the rotor state.
        /// </summary>
        readonly Inductor _ind = new Inductor();
        double _resistance, _inductance, _k, _inertia, _friction;
        /// <summary>
        /// Rotor speed in rad/s, and its angle for the drawing.
        /// </summary>
        double _speed, _angle;

        public DCMotorElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st)
            : base(sim, xa, ya, xb, yb, f)
        {
            _resistance = st.NextDouble(2);
            _inductance = st.NextDouble(0.01);
            _k = st.NextDouble(0.05);
            _inertia = st.NextDouble(1e-4);
            _friction = st.NextDouble(1e-5);
        }

        public override string DescriptionText { get { return "Turns electric current into rotation; turning, it generates a back-EMF proportional to its speed."; } }
        public override string WikipediaUrl { get { return "http://en.wikipedia.org/wiki/DC_motor"; } }

        void Fix()
        {
            if (_resistance <= 0)
            {
                _resistance = 2;
            }
            if (_inductance <= 0)
            {
                _inductance = 0.01;
            }
            if (_inertia <= 0)
            {
                _inertia = 1e-4;
            }
            _friction = Math.Max(0, _friction);
        }

        public override int GetTypeId()
        {
            return 282;
        }

        public override string dump()
        {
            return base.dump() + " " + DV(_resistance) + " " + DV(_inductance) + " " + DV(_k) + " " + DV(_inertia) + " " + DV(_friction);
        }

        /// <summary>
        /// Node 2 sits between the inductance and the resistance.
        /// </summary>
        public override int getInternalNodeCount()
        {
            return 1;
        }

        /// <summary>
        /// Volts generated at the present speed: with the default k of 0.05, 100 rad/s gives 5 V.
        /// </summary>
        double BackEmf { get { return _k * _speed; } }

        public override void UpdatePoints()
        {
            base.UpdatePoints();
            calcLeads(36);
            setBbox(point1, point2, 18);
        }

        protected override void draw(IGraphics g)
        {
            draw2Leads(g);
            var c = interpPoint(lead1, lead2, 0.5);
            setVoltageColor(g, (volts[0] + volts[1]) / 2);
            drawThickCircle(g, c.X, c.Y, 18);
            SetElementColor(g);
            drawCenteredText(g, "M", c.X, c.Y, true, false);
            // A mark on the rotor turning with it.
            var tip = new CircuitPoint(c.X + (int)Math.Round(14 * Math.Cos(_angle)), c.Y - (int)Math.Round(14 * Math.Sin(_angle)));
            g.FillOval(tip.X - 2, tip.Y - 2, 4, 4);
            if (Circuit.ShowValues)
            {
                // Converts rad/s to rpm by multiplying by 60 / (2π), so 100 rad/s shows about 955
                // rpm.
                drawValues(g, getShortUnitText(_speed * 30 / Math.PI, "rpm"), 18);
            }
            doDots(g);
            drawPosts(g);
        }

        public override void reset()
        {
            base.reset();
            _ind.Reset();
            _speed = _angle = 0;
        }

        public override void stamp()
        {
            // The inductor starts from the present current, with the same false third argument
            // InductorElm passes when its trapezoidal box is ticked.
            _ind.Setup(_inductance, current, false);
            _ind.Stamp(Circuit, nodes[0], nodes[2]);
            // The back-EMF in series with the resistance, as its Norton equivalent.
            Circuit.stampResistor(nodes[2], nodes[1], _resistance);
            // Both right-hand sides are flagged because the back-EMF source changes every step
            // along with the speed.
            Circuit.stampRightSide(nodes[2]);
            Circuit.stampRightSide(nodes[1]);
        }

        /// <summary>
        /// J dw/dt = k i - b w, with the last step's current and the friction taken implicitly.
        /// </summary>
        public override void startIteration()
        {
            double dt = Circuit.SimTimeStep;
            // Solves J (w' - w) / dt = k i - b w' for w'. With k 0.05, J 1e-4, b 1e-5, dt 1e-5 s
            // and 1 A from rest, w' = 0.005 / (1 + 1e-6), about 0.005 rad/s.
            _speed = (_speed + dt * _k * current / _inertia) / (1 + dt * _friction / _inertia);
            // Kept within one turn; only the drawing reads the angle.
            _angle = (_angle + _speed * dt) % (2 * Math.PI);
            _ind.StartIteration();
        }

        public override void doStep()
        {
            // Inductor history first, then the back-EMF as a Norton source of -k w / R from node 2
            // to node 1, across the resistance.
            _ind.DoStep(Circuit, nodes[0], nodes[2]);
            Circuit.stampCurrentSource(nodes[2], nodes[1], -BackEmf / _resistance);
        }

        public override void calculateCurrent()
        {
            // The inductor's current is the whole branch's current, since all parts are in series;
            // startIteration turns it into torque.
            current = _ind.CalculateCurrent(volts[0], volts[2]);
        }

        public override void getInfo(string[] arr)
        {
            arr[0] = "DC Motor";
            arr[1] = "I = " + getCurrentDText(getCurrent());
            arr[2] = "Vd = " + getVoltageDText(getVoltageDiff());
            arr[3] = "speed = " + getUnitText(_speed * 30 / Math.PI, "rpm");
            arr[4] = "back-EMF = " + getVoltageText(BackEmf);
            arr[5] = "torque = " + getUnitText(_k * current, "N\u00b7m");
        }

        public override bool CanScope(int x)
        {
            // Indices 3, 4 and 5 add speed, back-EMF and torque to current and voltage.
            return x >= SCOPE_CURRENT && x <= 5;
        }

        public override double getScopeValue(int x)
        {
            switch (x)
            {
                case SCOPE_CURRENT:
                    return getCurrentD();
                case SCOPE_VOLTAGE_DIFF:
                    return getVoltageDiffD();
                case 3:
                    return _speed * 30 / Math.PI;
                case 4:
                    return BackEmf;
            }
            // Any other index, in practice 5, gives the torque k * i.
            return _k * current;
        }

        public override string getScopeUnits(int x)
        {
            // Back-EMF at index 4 falls through to volts, together with the voltage difference.
            return x == SCOPE_CURRENT ? "A" : x == 3 ? "rpm" : x == 5 ? "N\u00b7m" : "V";
        }

        public override EditInfo getEditInfo(int n)
        {
            switch (n)
            {
                case 0:
                    return new EditInfo("Armature Resistance (\u03a9)", _resistance) { IsPositive = true };
                case 1:
                    return new EditInfo("Armature Inductance (H)", _inductance) { IsPositive = true };
                case 2:
                    return new EditInfo("EMF Constant (V\u00b7s/rad)", _k);
                case 3:
                    return new EditInfo("Inertia (kg\u00b7m\u00b2)", _inertia) { IsPositive = true };
                case 4:
                    return new EditInfo("Friction (N\u00b7m\u00b7s)", _friction) { IsPositive = true };
            }
            return null;
        }

        public override void setEditValue(int n, EditInfo ei)
        {
            switch (n)
            {
                case 0:
                    _resistance = ei.Value;
                    break;
                case 1:
                    _inductance = ei.Value;
                    break;
                case 2:
                    _k = ei.Value;
                    break;
                case 3:
                    _inertia = ei.Value;
                    break;
                case 4:
                    _friction = ei.Value;
                    break;
            }
            // Runs after every edit: a zero or negative resistance, inductance or inertia falls
            // back to its default, friction is floored at 0, and k is left as entered.
            Fix();
        }
    }
}
