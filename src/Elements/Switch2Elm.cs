/*
 * Models a single-pole double-throw switch with three posts. The inherited position, clamped to 0
 * or 1, picks which throw the common post joins. stamp places a zero-volt voltage source between
 * post 0 and post position + 1. getConnection, getVoltageDiff and draw all use the same index, so
 * only one throw is connected at a time.
 */
using System;
using CrossGraphics;

namespace Circuit.Elements
{
    /// <summary>
    /// A single-pole double-throw switch: post 0 is the common, joined to post 1 in position 0
    /// and to post 2 in position 1. Tokens: those of the switch.
    /// </summary>
    public class Switch2Elm : SwitchElm
    {
        const int OpenHs = 16;
        CircuitPoint[] _throws, _contacts;

        public Switch2Elm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st)
            : base(sim, xa, ya, xb, yb, f, st)
        {
            // position indexes _contacts and selects post position + 1, so token values outside
            // 0..1 are clamped.
            position = Math.Max(0, Math.Min(1, position));
            allocNodes();
        }

        public override string DescriptionText { get { return "Connects its common terminal to one of two others."; } }
        public override string WikipediaUrl { get { return "http://en.wikipedia.org/wiki/Switch#Contact_terminology"; } }

        public override int GetTypeId()
        {
            return 'S';
        }

        public override int getPostCount()
        {
            return 3;
        }

        public override CircuitPoint getPost(int n)
        {
            // Post 0 is point1; posts 1 and 2 are the two throws at the point2 end.
            return n == 0 ? point1 : _throws[n - 1];
        }

        public override void UpdatePoints()
        {
            base.UpdatePoints();
            int gs = GridSize;
            // Throws sit at point2, offset one grid step to either side; contacts sit at lead2,
            // offset OpenHs to either side.
            _throws = new[] { interpPoint(point1, point2, 1, gs), interpPoint(point1, point2, 1, -gs) };
            _contacts = new[] { interpPoint(lead1, lead2, 1, OpenHs), interpPoint(lead1, lead2, 1, -OpenHs) };
            setBbox(point1, point2, gs);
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
            // The blade is drawn from lead1 to the selected contact only.
            drawThickLine(g, lead1, _contacts[position]);
            if (Circuit.ShowValues)
            {
                drawValues(g, "", OpenHs + 8);
            }
            doDots(g);
            drawPosts(g);
        }

        public override void stamp()
        {
            // A zero-volt source ties the common to the selected throw, and the other throw is
            // left unconnected.
            Circuit.stampVoltageSource(nodes[0], nodes[position + 1], voltSource, 0);
        }

        public override int getVoltageSourceCount()
        {
            return 1;
        }

        public override void calculateCurrent()
        {
        }

        public override bool getConnection(int n1, int n2)
        {
            // True only for the common paired with the selected throw, in either order: with
            // position 1, (0, 2) and (2, 0) are connected and (0, 1) is not.
            return n1 != n2 && (n1 == 0 || n2 == 0) && (n1 == position + 1 || n2 == position + 1);
        }

        public override double getVoltageDiff()
        {
            return volts[0] - volts[position + 1];
        }

        public override void getInfo(string[] arr)
        {
            arr[0] = IsMomentary ? "SPDT Push Switch" : "SPDT Switch";
            // The throw is shown 1-based.
            arr[1] = "Throw " + (position + 1);
            arr[2] = "I = " + getCurrentDText(getCurrent());
            arr[3] = "V = " + getVoltageText(volts[0]);
        }

        public override bool CanScope(int x)
        {
            // Index 2 gives the current and 3 the common post's voltage.
            return x == 2 || x == 3;
        }

        public override double getScopeValue(int x)
        {
            return x == 2 ? getCurrentD() : volts[0];
        }

        public override string getScopeUnits(int x)
        {
            return x == 2 ? "A" : "V";
        }

        public override EditInfo getEditInfo(int n)
        {
            if (n == 0)
            {
                var ei = new EditInfo("Position");
                ei.Choice = new Choice("Throw 1", "Throw 2");
                ei.Choice.SelectedIndex = position;
                return ei;
            }
            return base.getEditInfo(n);
        }

        public override void setEditValue(int n, EditInfo ei)
        {
            if (n == 0)
            {
                // The choice index is clamped and handled here without the base class; all other
                // indices go to SwitchElm.
                position = Math.Max(0, Math.Min(1, ei.Choice.SelectedIndex));
                return;
            }
            base.setEditValue(n, ei);
        }
    }
}
