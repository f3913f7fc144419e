/*
 * Treats a wire as a zero-volt voltage source, so the solver yields its current as an unknown and
 * its two nodes are held at the same voltage. A wire flagged as redundant asks for no source and
 * reports zero current. Drawing, the info panel and the scope show its current or the voltage at
 * its first end, and the two edit checkboxes choose which label is drawn.
 */
using System;
using CrossGraphics;

namespace Circuit.Elements
{
    /// <summary>
    /// A wire: a zero-volt source between its ends, so its current is known. A wire whose ends
    /// are already joined by other wires is redundant and adds nothing.
    /// </summary>
    public class WireElm : CircuitElm
    {
        /// <summary>
        /// Draws the current beside the wire; it takes precedence over ShowsVoltage.
        /// </summary>
        public bool ShowsCurrent;
        public bool ShowsVoltage;

        public WireElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st)
            : base(sim, xa, ya, xb, yb, f)
        {
        }

        public override string DescriptionText { get { return "Connects two points with no resistance."; } }
        public override string WikipediaUrl { get { return "http://en.wikipedia.org/wiki/Electrical_wiring"; } }

        public override int GetTypeId()
        {
            return 'w';
        }

        /// <summary>
        /// Set by the analysis for a wire that closes a loop of wires.
        /// </summary>
        public bool IsRedundant { get; set; }

        public override int getVoltageSourceCount()
        {
            // This count must agree with stamp, which uses voltSource only when the wire is not
            // redundant.
            return IsRedundant ? 0 : 1;
        }

        public override void stamp()
        {
            if (!IsRedundant)
            {
                // A source of 0 volts forces both nodes to the same voltage.
                Circuit.stampVoltageSource(nodes[0], nodes[1], voltSource, 0);
            }
            else
            {
                // A redundant wire has no source of its own, so its current is reported as zero.
                current = 0;
            }
        }

        public override bool isWire()
        {
            return true;
        }

        public override void UpdatePoints()
        {
            base.UpdatePoints();
            // A thin 3-pixel box around the line.
            setBbox(point1, point2, 3);
        }

        protected override void draw(IGraphics g)
        {
            setVoltageColor(g, volts[0]);
            drawThickLine(g, point1, point2);
            doDots(g);
            if (ShowsCurrent)
            {
                // If both checkboxes are set, only the current is drawn.
                drawValues(g, getCurrentDText(getCurrent()), 12);
            }
            else if (ShowsVoltage)
            {
                drawValues(g, getVoltageText(volts[0]), 12);
            }
        }

        public override void getInfo(string[] arr)
        {
            arr[0] = "Wire";
            arr[1] = "I = " + getCurrentDText(getCurrent());
            arr[2] = "V = " + getVoltageText(volts[0]);
        }

        public override bool CanScope(int x)
        {
            return x == 1 || x == 2;
        }

        public override double getScopeValue(int x)
        {
            // Scope value 1 is current; any other value gives the voltage at the first end.
            return x == 1 ? getCurrentD() : volts[0];
        }

        public override EditInfo getEditInfo(int n)
        {
            if (n == 0)
            {
                return new EditInfo("Show Current", ShowsCurrent);
            }
            if (n == 1)
            {
                return new EditInfo("Show Voltage", ShowsVoltage);
            }
            return null;
        }

        public override void setEditValue(int n, EditInfo ei)
        {
            if (n == 0)
            {
                ShowsCurrent = ei.checkbox.Checked;
            }
            else if (n == 1)
            {
                ShowsVoltage = ei.checkbox.Checked;
            }
        }
    }
}
