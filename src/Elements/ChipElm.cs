/*
 * Shared machinery for digital chips drawn as a box with pins on its sides. A subclass fills pins
 * and the box size in CreatePins, and SetupPins sizes the node arrays to match. UpdatePoints then
 * turns each pin's side and position into a post and a stub, applying the flip flags. Every output
 * pin, and every pin joined to another through ConnectedTo, owns one voltage source, numbered in
 * pin order. doStep samples the inputs into the pins, calls execute and drives the outputs; pin
 * values persist between steps, so a subclass can keep its state in its outputs.
 */
using System;
using CrossGraphics;

namespace Circuit.Elements
{
    /// <summary>
    /// Base of the chips: a box with pins on its four sides. Output pins are voltage sources to
    /// ground; the default doStep samples the inputs, calls execute() and drives the outputs.
    /// </summary>
    /// <remarks>
    /// Layout, with s the pin spacing (a whole number of grid cells, at least 16): point1 is the
    /// post of the top west pin; west pins go down from it, east pins sit (sizeX + 1)·s to its
    /// right, north pins s above and south pins sizeY·s below, starting one s to the right.
    /// </remarks>
    public abstract class ChipElm : CircuitElm
    {
        protected const int SIDE_N = 0, SIDE_S = 1, SIDE_W = 2, SIDE_E = 3;
        /// <summary>
        /// These flag bits mirror the layout left-right and top-bottom; they change only the
        /// geometry, not the pin numbering.
        /// </summary>
        const int FLAG_FLIP_X = 1024, FLAG_FLIP_Y = 2048;

        protected Pin[] pins;
        protected int sizeX, sizeY;
        /// <summary>
        /// Read from the dump after the flags when needsBits() is true, and written back there.
        /// </summary>
        protected int bits;
        /// <summary>
        /// Clock level seen by the previous execute, kept for subclasses that detect edges; reset
        /// clears it.
        /// </summary>
        protected bool lastClock;

        Polygon _body;

        protected ChipElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st)
            : base(sim, xa, ya, xb, yb, f)
        {
            // bits must be read before SetupPins, because CreatePins may size the pins from it.
            if (needsBits())
            {
                bits = st.NextInt(defaultBitCount());
            }
            SetupPins();
        }

        /// <summary>
        /// One pin: where it sits (side and position along it), how it is drawn, and its state.
        /// </summary>
        public class Pin
        {
            public Pin(string text)
            {
                this.text = text;
            }

            public Pin(int pos, int side, string text)
            {
                this.pos = pos;
                this.side = side;
                this.text = text;
            }

            public string text { get; set; }
            public bool value { get; set; }
            public bool output { get; set; }
            public bool clock { get; set; }
            public bool bubble { get; set; }
            public bool lineOver { get; set; }
            public double Voltage { get; set; }
            /// <summary>
            /// Index of this pin's voltage source, set by setVoltageSource for output and channel
            /// pins and used by stamp and doStep.
            /// </summary>
            public int voltSource;
            /// <summary>
            /// The pin this one is joined to by a 0 V source (an analog switch channel); -1 for none.
            /// </summary>
            public int ConnectedTo = -1;
            public int side { get; set; }
            public int pos { get; set; }
            public CircuitElm Element { get; set; }
            /// <summary>
            /// The current out of an output pin into the circuit.
            /// </summary>
            public double current;

            /// <summary>
            /// post is where wires attach; stub is where the pin's line meets the body.
            /// </summary>
            internal CircuitPoint post, stub;
            /// <summary>
            /// Unit step from the post into the body: (1, 0) on the west, (-1, 0) on the east, (0,
            /// 1) on the north and (0, -1) on the south.
            /// </summary>
            internal int inX, inY;
        }

        public override bool IsResizable { get { return false; } }

        protected virtual bool needsBits()
        {
            return false;
        }

        protected virtual int defaultBitCount()
        {
            return 4;
        }

        public virtual string getChipName()
        {
            return GetType().Name;
        }

        protected virtual string ChipLabel
        {
            get { return getChipName(); }
        }

        /// <summary>
        /// Builds the pins, then sizes nodes and volts for them; the caller updates the geometry.
        /// </summary>
        protected void SetupPins()
        {
            CreatePins();
            nodes = null;
            volts = null;
            allocNodes();
        }

        protected abstract void CreatePins();

        /// <summary>
        /// Sets the output pins' values from the input pins' values.
        /// </summary>
        protected virtual void execute()
        {
        }

        protected virtual double GroundVoltage
        {
            get { return 0; }
        }

        protected virtual double MinTrueDifferentialVoltage
        {
            get { return 2.5; }
        }

        /// <summary>
        /// An output's voltage above GroundVoltage when its value is true.
        /// </summary>
        protected virtual double HighOutputDifferentialVoltage
        {
            get { return 5; }
        }

        protected bool VoltageIsTrue(double v)
        {
            // The comparison is strict, so with the defaults 3 V reads true and exactly 2.5 V
            // reads false.
            return v - GroundVoltage > MinTrueDifferentialVoltage;
        }

        public override string dump()
        {
            return needsBits() ? base.dump() + " " + bits : base.dump();
        }

        #region Geometry

        public override void UpdatePoints()
        {
            base.UpdatePoints();
            int s = PinSpacing;
            // For example, with s = 16, x = 100, y = 200, sizeX = 2 and sizeY = 4, the body spans
            // 108 to 140 across and 192 to 256 down. West pin 1 then has its post at (100, 216)
            // and its stub at (108, 216), and an east pin at that position has its post at (148,
            // 216).
            int left = x + s / 2, top = y - s / 2, right = left + sizeX * s, bottom = top + sizeY * s;
            bool fx = IsFlagSet(FLAG_FLIP_X), fy = IsFlagSet(FLAG_FLIP_Y);
            foreach (var p in pins)
            {
                if (p == null)
                {
                    continue;
                }
                int side = p.side, pos = p.pos;
                if (side == SIDE_W || side == SIDE_E)
                {
                    if (fx)
                    {
                        // Flipping X swaps the west and east sides for these pins, and flipping Y
                        // reverses their order down the side, so with sizeY 4 position 0 becomes
                        // 3.
                        side = side == SIDE_W ? SIDE_E : SIDE_W;
                    }
                    if (fy)
                    {
                        pos = sizeY - 1 - pos;
                    }
                    int py = y + pos * s;
                    bool w = side == SIDE_W;
                    p.post = new CircuitPoint(w ? x : right + s / 2, py);
                    p.stub = new CircuitPoint(w ? left : right, py);
                    p.inX = w ? 1 : -1;
                    p.inY = 0;
                }
                else
                {
                    if (fy)
                    {
                        // For north and south pins the roles swap: Y swaps the side and X reverses
                        // the order along it.
                        side = side == SIDE_N ? SIDE_S : SIDE_N;
                    }
                    if (fx)
                    {
                        pos = sizeX - 1 - pos;
                    }
                    // North and south pins start one spacing to the right of x, so with s = 16 and
                    // x = 100, position 0 sits at 116.
                    int px = x + (pos + 1) * s;
                    bool n = side == SIDE_N;
                    p.post = new CircuitPoint(px, n ? y - s : bottom + s / 2);
                    p.stub = new CircuitPoint(px, n ? top : bottom);
                    p.inX = 0;
                    p.inY = n ? 1 : -1;
                }
            }
            _body = createPolygon(new[] {
                new CircuitPoint(left, top), new CircuitPoint(right, top),
                new CircuitPoint(right, bottom), new CircuitPoint(left, bottom)
            });
            // The box reaches up to the north posts at y - s and half a spacing beyond the east
            // and south edges.
            setBbox(x, y - s, right + s / 2, bottom + s / 2);
        }

        public override int getPostCount()
        {
            return pins.Length;
        }

        public override CircuitPoint getPost(int n)
        {
            // Missing pins, and pins not yet laid out, report point1.
            return n < pins.Length && pins[n] != null && pins[n].post != null ? pins[n].post : point1;
        }

        public override int GetPostDirection(int n)
        {
            if (n >= pins.Length || pins[n] == null)
            {
                return CircuitPoint.DirectionNone;
            }
            var p = pins[n];
            // The direction is opposite to the inward step: a west pin, which points right into
            // the body, reports DirectionLeft.
            return p.inX > 0 ? CircuitPoint.DirectionLeft : p.inX < 0 ? CircuitPoint.DirectionRight :
                p.inY > 0 ? CircuitPoint.DirectionUp : CircuitPoint.DirectionDown;
        }

        #endregion

        #region Simulation

        bool HasSource(Pin p)
        {
            // Output pins are sources to ground, and channel pins are sources to their partner
            // pin.
            return p != null && (p.output || p.ConnectedTo >= 0);
        }

        Pin SourcePin(int j)
        {
            foreach (var p in pins)
            {
                // The decrement runs only for pins that have a source, so j counts among those:
                // with pins in, out, in, out, j = 1 returns the last pin.
                if (HasSource(p) && j-- == 0)
                {
                    return p;
                }
            }
            return null;
        }

        public override int getVoltageSourceCount()
        {
            int n = 0;
            foreach (var p in pins)
            {
                if (HasSource(p))
                {
                    n++;
                }
            }
            return n;
        }

        public override void setVoltageSource(int j, int vs)
        {
            // Storing vs in the pin lets stamp and doStep reach the source through the pin without
            // recounting.
            base.setVoltageSource(j, vs);
            var p = SourcePin(j);
            if (p != null)
            {
                p.voltSource = vs;
            }
        }

        public override void setCurrent(int j, double c)
        {
            var p = SourcePin(j);
            if (p != null)
            {
                // The output current is kept for getInfo.
                p.current = c;
            }
        }

        public override bool getConnection(int n1, int n2)
        {
            // Only an analog switch channel conducts between two pins.
            return n1 < pins.Length && n2 < pins.Length && pins[n1] != null && pins[n2] != null &&
                (pins[n1].ConnectedTo == n2 || pins[n2].ConnectedTo == n1);
        }

        public override bool hasGroundConnection(int n)
        {
            // An output's source returns to ground, so the pin has a path there.
            return n < pins.Length && pins[n] != null && pins[n].output;
        }

        public override void stamp()
        {
            // The loop is also bounded by getPostCount, which a subclass may report as smaller
            // than the number of pins.
            for (int i = 0; i < pins.Length && i < getPostCount(); i++)
            {
                var p = pins[i];
                if (p == null)
                {
                    continue;
                }
                if (p.output)
                {
                    // The node 0 end is ground; the source's value is set later by doStep through
                    // updateVoltageSource.
                    Circuit.stampVoltageSource(0, nodes[i], p.voltSource);
                }
                else if (p.ConnectedTo >= 0)
                {
                    // A 0 V source from the partner pin's node to this pin's node joins the two
                    // pins as a closed channel.
                    Circuit.stampVoltageSource(nodes[p.ConnectedTo], nodes[i], p.voltSource, 0);
                }
            }
        }

        public override void doStep()
        {
            // The order matters: inputs are read from this iteration's solution before execute
            // runs, and outputs are driven after it, so the logic sees current inputs and the
            // matrix gets the new outputs.
            int n = Math.Min(pins.Length, getPostCount());
            for (int i = 0; i < n; i++)
            {
                var p = pins[i];
                if (p != null && !p.output)
                {
                    p.Voltage = volts[i];
                    p.value = VoltageIsTrue(p.Voltage);
                }
            }
            execute();
            for (int i = 0; i < n; i++)
            {
                var p = pins[i];
                if (p != null && p.output)
                {
                    // A true output sits HighOutputDifferentialVoltage above GroundVoltage, which
                    // is 5 V with the defaults; a false output sits at GroundVoltage.
                    Circuit.updateVoltageSource(0, nodes[i], p.voltSource,
                        GroundVoltage + (p.value ? HighOutputDifferentialVoltage : 0));
                }
            }
        }

        public override void reset()
        {
            base.reset();
            lastClock = false;
        }

        #endregion

        #region Drawing

        protected override void draw(IGraphics g)
        {
            int n = Math.Min(pins.Length, getPostCount());
            for (int i = 0; i < n; i++)
            {
                var p = pins[i];
                if (p == null || p.post == null)
                {
                    continue;
                }
                setVoltageColor(g, volts[i]);
                var end = p.bubble ? new CircuitPoint(p.stub.X - 6 * p.inX, p.stub.Y - 6 * p.inY) : p.stub;
                drawThickLine(g, p.post, end);
                SetElementColor(g);
                if (p.bubble)
                {
                    g.DrawOval(p.stub.X - 3 * p.inX - 3, p.stub.Y - 3 * p.inY - 3, 6, 6, 2);
                }
                int inset = 4;
                if (p.clock)
                {
                    // A triangle on the body edge marks an edge-triggered input.
                    int tx = p.inY * 6, ty = p.inX * 6;
                    var tip = new CircuitPoint(p.stub.X + 8 * p.inX, p.stub.Y + 8 * p.inY);
                    drawThickLine(g, new CircuitPoint(p.stub.X + tx, p.stub.Y + ty), tip, 2);
                    drawThickLine(g, new CircuitPoint(p.stub.X - tx, p.stub.Y - ty), tip, 2);
                    inset = 10;
                }
                DrawPinName(g, p, inset);
            }
            SetElementColor(g);
            if (_body != null)
            {
                g.DrawPolygon(_body, ThickLineWidth);
            }
            var label = ChipLabel;
            if (!string.IsNullOrEmpty(label) && _body != null)
            {
                // The label goes in the middle when it fits between the pin names.
                var b = _body.Points;
                g.SetFont(ValueFont);
                // 48 pixels of the body width are held back for the pin names on the two sides.
                if (g.GetFontMetrics().StringWidth(label) <= b[2].X - b[0].X - 48)
                {
                    drawCenteredText(g, label, (int)((b[0].X + b[2].X) / 2), (int)((b[0].Y + b[2].Y) / 2), true, false);
                }
            }
            drawPosts(g);
        }

        void DrawPinName(IGraphics g, Pin p, int inset)
        {
            if (string.IsNullOrEmpty(p.text))
            {
                return;
            }
            g.SetFont(ValueFont);
            var fm = g.GetFontMetrics();
            int w = fm.StringWidth(p.text);
            int cx = p.stub.X + inset * p.inX, cy = p.stub.Y + inset * p.inY;
            // West names start at the anchor, east names end at it, and north and south names are
            // centred on it.
            int left = p.inX > 0 ? cx : p.inX < 0 ? cx - w : cx - w / 2;
            if (p.inY != 0)
            {
                // North and south names move another half line height inward so they clear the
                // edge.
                cy += p.inY * fm.Height / 2;
            }
            drawCenteredText(g, p.text, left, cy, false, false);
            if (p.lineOver)
            {
                // The overline is drawn half a line height above the name's vertical centre.
                int ly = cy - fm.Height / 2;
                g.DrawLine(left, ly, left + w, ly, 1);
            }
        }

        #endregion

        #region Info and editing

        public override void getInfo(string[] arr)
        {
            arr[0] = getChipName();
            int a = 1;
            int n = Math.Min(pins.Length, getPostCount());
            // Pins without names are skipped, and the loop stops once arr is full, so later pins
            // may go unlisted.
            for (int i = 0; i < n && a < arr.Length; i++)
            {
                var p = pins[i];
                if (p == null || string.IsNullOrEmpty(p.text))
                {
                    continue;
                }
                // A "/" prefix marks names that are drawn with an overline.
                var s = (p.lineOver ? "/" : "") + p.text + " = " + getVoltageText(volts[i]);
                if (p.output)
                {
                    s += ", " + getCurrentText(p.current);
                }
                arr[a++] = s;
            }
        }

        /// <summary>
        /// 0 and 1 mirror the chip; subclasses use 2 and up.
        /// </summary>
        public override EditInfo getEditInfo(int n)
        {
            if (n == 0)
            {
                return new EditInfo("Flip X", IsFlagSet(FLAG_FLIP_X));
            }
            if (n == 1)
            {
                return new EditInfo("Flip Y", IsFlagSet(FLAG_FLIP_Y));
            }
            return null;
        }

        public override void setEditValue(int n, EditInfo ei)
        {
            if (n == 0)
            {
                SetFlag(FLAG_FLIP_X, ei.checkbox.Checked);
            }
            else if (n == 1)
            {
                SetFlag(FLAG_FLIP_Y, ei.checkbox.Checked);
            }
        }

        #endregion
    }
}
