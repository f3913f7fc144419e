/*
 * Models a voltage-controlled switch as one resistor between posts 0 and 1, with its value chosen
 * again on every solver iteration. stamp only marks the two path nodes as nonlinear, so nothing is
 * stamped until doStep compares the control voltage with the threshold. doStep then records the
 * state in isOn and stamps the matching resistance through StampPaths. A change of state clears
 * Converged, so the solver repeats the step with the new resistance. Subclasses can move the
 * control post, add throws and stamp other paths through ControlPost, GetThrow, StampPaths and
 * LayoutControl.
 */
using System;
using CrossGraphics;

namespace Circuit.Elements
{
    /// <summary>
    /// An analog switch: the path from post 0 to post 1 has the on resistance while the control
    /// post is above the threshold, the off resistance otherwise. The control draws no current.
    /// Tokens: on resistance, off resistance, threshold (V).
    /// </summary>
    public class AnalogSwitchElm : CircuitElm
    {
        /// <summary>
        /// Sideways offset in pixels of the open lever's tip from the switch axis; half of it sets
        /// the length of the control stub.
        /// </summary>
        protected const int OpenHs = 16;
        protected double ron, roff, threshold;
        /// <summary>
        /// Last decided state; draw, calculateCurrent, getInfo and the next doStep all read it.
        /// </summary>
        protected bool isOn;
        CircuitPoint _control, _controlTip;
        CircuitPoint[] _lever;

        public AnalogSwitchElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st)
            : base(sim, xa, ya, xb, yb, f)
        {
            ron = st.NextDouble(20);
            roff = st.NextDouble(1e10);
            threshold = st.NextDouble(2.5);
            allocNodes();
        }

        public override string DescriptionText { get { return "A switch closed by a voltage on its control input rather than by hand."; } }
        public override string WikipediaUrl { get { return "http://en.wikipedia.org/wiki/Analogue_switch"; } }

        /// <summary>
        /// After an edit, a non-positive on resistance becomes 20, and an off resistance not above
        /// the on resistance becomes 1e10: with ron 100 and roff 50, roff is reset to 1e10.
        /// </summary>
        void Fix()
        {
            if (ron <= 0)
            {
                ron = 20;
            }
            if (roff <= ron)
            {
                roff = 1e10;
            }
        }

        public override int GetTypeId()
        {
            return 159;
        }

        public override string dump()
        {
            return base.dump() + " " + DV(ron) + " " + DV(roff) + " " + DV(threshold);
        }

        public override int getPostCount()
        {
            return 3;
        }

        protected virtual int ControlPost { get { return 2; } }

        public override CircuitPoint getPost(int n)
        {
            // Any post other than 0 and the control post goes to GetThrow, which here returns
            // point2 for every such index.
            return n == 0 ? point1 : n == ControlPost ? _control : GetThrow(n);
        }

        protected virtual CircuitPoint GetThrow(int n)
        {
            return point2;
        }

        /// <summary>
        /// The control post, a grid cell beside the middle of the switch on the given side.
        /// </summary>
        protected void LayoutControl(int side)
        {
            int gs = GridSize;
            // The midpoint of the switch is pushed one grid cell to the chosen side and then
            // snapped to the grid so wires can attach: with a grid of 8, (101, 59) becomes (104,
            // 56).
            var p = interpPoint(point1, point2, 0.5, side * gs);
            _control = new CircuitPoint((int)Math.Round((double)p.X / gs) * gs, (int)Math.Round((double)p.Y / gs) * gs);
            // The tip stays unsnapped, half of OpenHs off the axis, where the control line meets
            // the lever.
            _controlTip = interpPoint(point1, point2, 0.5, side * (OpenHs / 2));
            adjustBbox(_control, _controlTip);
        }

        public override void UpdatePoints()
        {
            base.UpdatePoints();
            calcLeads(32);
            // Index 0 is the open position, lead2 lifted OpenHs pixels sideways; index 1 is lead2
            // itself, the closed position.
            _lever = new[] { interpPoint(lead1, lead2, 1, OpenHs), lead2 };
            setBbox(point1, point2, OpenHs);
            LayoutControl(1);
        }

        protected override void draw(IGraphics g)
        {
            draw2Leads(g);
            SetElementColor(g);
            drawThickLine(g, lead1, isOn ? _lever[1] : _lever[0]);
            DrawControl(g);
            if (Circuit.ShowValues)
            {
                drawValues(g, "", OpenHs + 8);
            }
            doDots(g);
            drawPosts(g);
        }

        protected void DrawControl(IGraphics g)
        {
            setVoltageColor(g, volts[ControlPost]);
            drawThickLine(g, _control, _controlTip, 2);
        }

        protected double Resistance(bool on)
        {
            return on ? ron : roff;
        }

        public override void stamp()
        {
            // The resistance depends on the solution, so doStep stamps it on each iteration
            // instead of stamp doing it once here.
            Circuit.stampNonLinear(nodes[0]);
            Circuit.stampNonLinear(nodes[1]);
        }

        /// <summary>
        /// The control decides the path; a change of state needs another iteration.
        /// </summary>
        public override void doStep()
        {
            // The comparison is strict, so a control exactly at the threshold leaves the switch
            // open.
            bool on = volts[ControlPost] > threshold;
            if (on != isOn)
            {
                Circuit.Converged = false;
            }
            isOn = on;
            StampPaths();
        }

        protected virtual void StampPaths()
        {
            Circuit.stampResistor(nodes[0], nodes[1], Resistance(isOn));
        }

        public override void calculateCurrent()
        {
            // The current counts from post 0 to post 1, through whichever resistance the last
            // doStep chose.
            current = (volts[0] - volts[1]) / Resistance(isOn);
        }

        public override void reset()
        {
            base.reset();
            isOn = false;
        }

        public override bool getConnection(int n1, int n2)
        {
            // The control post joins nothing, so only posts 0 and 1 count as connected.
            return n1 != ControlPost && n2 != ControlPost;
        }

        public override void getInfo(string[] arr)
        {
            arr[0] = "Analog Switch";
            arr[1] = isOn ? "closed" : "open";
            arr[2] = "Vd = " + getVoltageDText(getVoltageDiff());
            arr[3] = "I = " + getCurrentDText(getCurrent());
            arr[4] = "Vc = " + getVoltageText(volts[ControlPost]);
        }

        public override bool CanScope(int x)
        {
            // Scope values 2, 3 and 4 are the path voltage, the path current and the control
            // voltage, as getScopeValue and getScopeUnits map them.
            return x >= 2 && x <= 4;
        }

        public override double getScopeValue(int x)
        {
            return x == 2 ? getVoltageDiffD() : x == 3 ? getCurrentD() : volts[ControlPost];
        }

        public override string getScopeUnits(int x)
        {
            return x == 3 ? "A" : "V";
        }

        public override EditInfo getEditInfo(int n)
        {
            switch (n)
            {
                case 0:
                    return new EditInfo("On Resistance (\u03a9)", ron) { IsPositive = true };
                case 1:
                    return new EditInfo("Off Resistance (\u03a9)", roff) { IsPositive = true };
                case 2:
                    // The threshold may be zero or negative, so it is not marked positive.
                    return new EditInfo("Threshold (V)", threshold);
            }
            return null;
        }

        public override void setEditValue(int n, EditInfo ei)
        {
            switch (n)
            {
                case 0:
                    ron = ei.Value;
                    break;
                case 1:
                    roff = ei.Value;
                    break;
                case 2:
                    threshold = ei.Value;
                    break;
            }
            Fix();
        }
    }
}
