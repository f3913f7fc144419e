/*
 * Models a two-position switch. When closed it is stamped into the circuit matrix as a zero-volt
 * source, so the solver treats it as a wire; when open it adds no equations. The position field
 * drives all behaviour: 1 means open and 0 means closed, and the source count, stamping, current,
 * connectivity, drawing, info and scope output all branch on it. Touch handlers call
 * SetNeedsAnalysis after changing position so the source count and stamps are rebuilt together. A
 * momentary switch flips when touched and returns to its saved position when the touch ends or is
 * cancelled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CrossGraphics;

namespace Circuit.Elements
{
    /// <summary>
    /// Switch
    /// </summary>
    public class SwitchElm : CircuitElm
    {
        /// <summary>
        /// 0 means closed and 1 means open; toggle steps through 0..posCount-1 and wraps back to 0.
        /// </summary>
        protected int position;
        protected int posCount;
        
        /// <summary>
        /// Position captured when a touch begins and restored when it ends or is cancelled; starts
        /// at 1, open.
        /// </summary>
        private int _interactionStartPosition = 1;
        
        CircuitPoint sps, sps2, mp1, mp2;
        
		/// <summary>
		/// Reads the position and then the momentary flag. If a read throws, the remaining defaults
		/// stay, so a saved line with only a position keeps that position and stays non-momentary.
		/// </summary>
		public SwitchElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : base(sim,xa,ya,xb,yb,f) {
			position = 1;
			IsMomentary = false;
			posCount = 2;
			try {
				position = st.NextInt(1);
				IsMomentary = st.nextToken() == "true";
			} catch (Exception ) {}	    
		}
        
        public override string DescriptionText { get { return "Can break an electrical circuit, interrupting the " +
            "current or diverting it from one conductor to another."; } }
        
        public override string WikipediaUrl { get { return "http://en.wikipedia.org/wiki/SPST_switch"; } }

		public bool IsMomentary { get; protected set; }

        public override int GetTypeId()
        {
            return 115;
        }
        /// <summary>
        /// Writes the position and then the momentary flag, in the order the constructor reads them
        /// back.
        /// </summary>
        public override string dump()
		{ return base.dump() + " " + DV(position) + " " + (!IsMomentary ? "false" : "true"); }

		public override bool IsPolarityReversible { get { return true; } }

        public override void UpdatePoints()
        {
            base.UpdatePoints();
            calcLeads(32);
            sps = new CircuitPoint();
            sps2 = new CircuitPoint();
            mp1 = new CircuitPoint();
            mp2 = new CircuitPoint();
            setBbox(point1, point2, 22);
        }
        
        protected override void  draw(IGraphics g)
        {
		    // A normal switch drawn open runs its blade from lead1 at offset 0 to lead2 at offset
		    // 16, which tilts it; closed puts both ends at offset 0. A momentary switch draws a
		    // bar raised 12 at both ends when open and 4 when closed, so the bar stays parallel to
		    // the leads.
		    int openhs = !IsMomentary ? 16 : 12 ;
		    int hs1 = !IsMomentary ? 0 : 4; 
		    int hs2 = position == 1 ? (!IsMomentary) ? 0 : openhs : hs1;
		    int hs = position == 1 ? openhs : hs1;
		    draw2Leads(g);
		    
		    setVoltageColor(g, volts[0]);
            int radius = 4;
            int diameter = radius * 2;
            g.FillOval(lead1.X - radius, lead1.Y - radius, diameter, diameter);
            setVoltageColor(g, volts[1]);
            g.FillOval(lead2.X - radius, lead2.Y - radius, diameter, diameter);
		    
		    SetElementColor(g);
		    interpPoint(lead1, lead2, sps, 0, hs2);
			interpPoint(lead1, lead2, sps2, 1, hs);
			drawThickLine(g, sps, sps2);
			if ( IsMomentary)
			{
				// Adds a short plunger stub at the bar's midpoint, running from offset 3 to 6.
				interpPoint(sps, sps2, mp1, 0.5, 3);
				interpPoint(sps, sps2, mp2, 0.5, 6);
				drawThickLine(g, mp1, mp2, 6);
			}
		    
		    if (this.Circuit.ShowValues)
		    {
                drawValues(g, "", 16);
		    }
		    
		    // Current dots are drawn only when closed, since the open state has no voltage source
		    // carrying current.
		    if (position == 0)
			{
			    doDots(g);
			}
		    drawPosts(g);
        }
        
        /// <summary>Switch elements respond to touches when momentary</summary>
        public override bool UserInteractionEnabled
        {
            get
            {
                return IsMomentary;
            }
        }
        
        /// <summary>Handles user touches</summary>
        public override void TouchesBegan(CanvasTouch[] touches)
        {
            // Toggles from the saved position; with two positions a normally open push switch
            // closes while held.
            if (IsMomentary)
            {
                _interactionStartPosition = position;
                toggle(new SwitchElm[] { this });
                this.Circuit.SetNeedsAnalysis();
            }
        }
        
        /// <summary>Handles user touches</summary>
        public override void TouchesEnded(CanvasTouch[] touches)
        {
            if (IsMomentary)
            {
                position = _interactionStartPosition;
                this.Circuit.SetNeedsAnalysis();
            }
        }
        
        /// <summary>Handles user touches</summary>
        public override void TouchesCancelled(CanvasTouch[] touches)
        {
            if (IsMomentary)
            {
                position = _interactionStartPosition;
                this.Circuit.SetNeedsAnalysis();
            }
        }
        
        /// <summary>
        /// An open switch has no voltage source, so any current left over from the closed state is
        /// cleared here.
        /// </summary>
        public override void calculateCurrent()
        {
            if (position == 1)
                voltSourceCurrent = 0;
        }
        
        public override void stamp()
        {
            // Closed is a 0 V source between the two nodes, forcing them to equal voltage and
            // letting the solver report the current through it.
            if (position == 0)
            {
                this.Circuit.stampVoltageSource(nodes[0], nodes[1], voltSource, 0);
            }
        }
        
        public override int getVoltageSourceCount()
        {
            // Must agree with stamp, which stamps a source only while closed.
            return (position == 1) ? 0 : 1;
        }
        
        public virtual void toggle(IEnumerable<CircuitElm> elmList)
        {
            position++;
            if (position >= posCount)
                position = 0;
        }
        
        public override void getInfo(string[] arr)
        {
            arr[0] = !IsMomentary ? "SPST Switch" : "SPST Push Switch";
            if (position == 1)
            {
                arr[1] = "Open";
                arr[2] = "Vd = " + getVoltageDText(getVoltageDiff());
            }
            else
            {
                arr[1] = "Closed";
                arr[2] = "Vd = 0 V";
                arr[3] = "V = " + getVoltageText(volts[0]);
                arr[4] = "I = " + getCurrentDText(getCurrent());
            }
        }
        
        public override bool CanScope(int x)
        {
            // Only indexes 2, 3 and 4 yield values in getScopeValue.
            return x > 1;
        }
        
        public override double getScopeValue(int x)
        {
            // Open reports only the voltage across the switch at index 2. Closed reports 0 V at 2,
            // the node voltage at 3 and the current at 4, matching getScopeUnits, where 4 and
            // above are amperes.
            if (position == 1)
            {
                if (x == 2)
                    return getVoltageDiffD();
            }
            else
            {
                if (x == 2) return 0;
                if (x == 3) return volts[0];
                if (x == 4) return getCurrentD();
            }
            return 0;
        }
        
        public override string getScopeUnits(int x)
        {
            return (x >= 4) ? "A" : "V";
        }
        
        public override bool getConnection(int n1, int n2)
        {
            // All terminal pairs count as connected only while closed.
            return position == 0;
        }
        
		public override bool isWire()
		{ return true; }
        
        public override EditInfo getEditInfo(int n)
        {
            if (n == 0)
            {
                return new EditInfo("Closed", position == 0);
            } else if (n == 1)
            {
                return new EditInfo("Momentary", IsMomentary);
            }
            return null;
        }
        
        public override void setEditValue(int n, EditInfo ei)
        {
            if (n == 0)
            {
                // Checked means closed, position 0; NeedsNewDialog is set so the dialog is rebuilt
                // after the change.
                position = ei.checkbox.Checked ? 0 : 1;
                ei.NeedsNewDialog = true;
            } else if (n == 1)
            {
                IsMomentary = ei.checkbox.Checked;
            }
        }
    }
}
