/*
 * A two-way analog switch that shares the single switch's control handling and token format. It
 * adds a second throw, so its drawing, stamped paths and current all depend on which throw the
 * control selects.
 */
using System;
using CrossGraphics;

namespace Circuit.Elements
{
    /// <summary>
    /// A double-throw analog switch: post 0 is the common, joined to post 1 while the control
    /// (post 3) is above the threshold and to post 2 otherwise. Tokens: those of the analog switch.
    /// </summary>
    public class AnalogSwitch2Elm : AnalogSwitchElm
    {
        CircuitPoint[] _throws, _contacts;

        public AnalogSwitch2Elm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st)
            : base(sim, xa, ya, xb, yb, f, st)
        {
        }

        public override string DescriptionText { get { return "Connects its common terminal to one of two others, chosen by the voltage on its control input."; } }

        public override int GetTypeId()
        {
            return 160;
        }

        public override int getPostCount()
        {
            return 4;
        }

        protected override int ControlPost { get { return 3; } }

        protected override CircuitPoint GetThrow(int n)
        {
            // Posts 1 and 2 map to throw points 0 and 1; any other n falls outside the array.
            return _throws[n - 1];
        }

        public override void UpdatePoints()
        {
            // Runs first because it sets point1, point2, lead1 and lead2, which are used below.
            base.UpdatePoints();
            int gs = GridSize;
            // The throws sit one grid step either side of the line at the point2 end, and the
            // contacts sit OpenHs either side of lead2.
            _throws = new[] { interpPoint(point1, point2, 1, gs), interpPoint(point1, point2, 1, -gs) };
            _contacts = new[] { interpPoint(lead1, lead2, 1, OpenHs), interpPoint(lead1, lead2, 1, -OpenHs) };
            setBbox(point1, point2, gs);
            LayoutControl(-1);
        }

        protected override void draw(IGraphics g)
        {
            setVoltageColor(g, volts[0]);
            drawThickLine(g, point1, lead1);
            for (int i = 0; i < 2; i++)
            {
                setVoltageColor(g, volts[i + 1]);
                drawThickLine(g, _contacts[i], _throws[i]);
            }
            SetElementColor(g);
            // The blade goes to the upper contact when on and to the lower one otherwise, matching
            // the post StampPaths favours.
            drawThickLine(g, lead1, _contacts[isOn ? 0 : 1]);
            DrawControl(g);
            doDots(g);
            drawPosts(g);
        }

        protected override void StampPaths()
        {
            // Both paths are stamped every time, each with the resistance for its own state, so
            // exactly one of the two calls gets the "on" argument.
            Circuit.stampResistor(nodes[0], nodes[1], Resistance(isOn));
            Circuit.stampResistor(nodes[0], nodes[2], Resistance(!isOn));
        }

        public override void calculateCurrent()
        {
            // Current is taken through the selected throw only: the voltage across it divided by
            // ron.
            current = (volts[0] - volts[isOn ? 1 : 2]) / ron;
        }

        public override void getInfo(string[] arr)
        {
            base.getInfo(arr);
            arr[0] = "Analog Switch (SPDT)";
            arr[1] = isOn ? "to 1" : "to 2";
            arr[2] = "Vd = " + getVoltageDText(volts[0] - volts[isOn ? 1 : 2]);
        }
    }
}
