using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using CrossGraphics;
using Color = CrossGraphics.Color;

namespace Circuit
{
    /// <summary>
    /// Base of every circuit element: its geometry on the grid, its nodes and voltage sources in
    /// the simulation, drawing, the dump format and editing.
    /// </summary>
    public class CircuitElm
    {
        /// <summary>
        /// The ValueIndex of the "Name" entry that GetEditValues(true) adds.
        /// </summary>
        public const int NameValueIndex = -1;
        public const int SCOPE_CURRENT = 1;
        public const int SCOPE_VOLTAGE_DIFF = 2;
        public const double MinAudioSimBandwidth = 44100;
        protected const int ThickLineWidth = 3;

        protected int x, y, x2, y2, flags;
        protected int dx, dy;
        protected double dn, dpx1, dpy1;
        public CircuitPoint point1, point2;
        protected CircuitPoint lead1, lead2;
        public Rectangle boundingBox;

        protected int[] nodes;
        protected double[] volts;
        protected int voltSource;
        protected double voltSourceCurrent;
        protected double current;
        protected double curcount;

        string _name = "";
        bool _drawVoltage = true, _drawValues = true, _drawDots = true;

        protected CircuitElm(CirSim sim, int xa, int ya, int xb, int yb, int f)
        {
            Circuit = sim;
            x = xa;
            y = ya;
            x2 = xb;
            y2 = yb;
            flags = f;
            CanBeNamed = true;
            nodes = new int[2];
            volts = new double[2];
            point1 = new CircuitPoint(x, y);
            point2 = new CircuitPoint(x2, y2);
            lead1 = point1;
            lead2 = point2;
            boundingBox = new Rectangle(Math.Min(x, x2), Math.Min(y, y2), Math.Abs(x2 - x) + 1, Math.Abs(y2 - y) + 1);
        }

        #region Identity

        public CirSim Circuit { get; set; }

        public virtual int GetTypeId()
        {
            return 0;
        }

        /// <summary>
        /// The user-facing name of the part: the first info row, else the class name.
        /// </summary>
        public string ElementTypeName {
            get {
                try {
                    allocNodes();
                    var arr = new string[16];
                    getInfo(arr);
                    if (!string.IsNullOrEmpty(arr[0])) {
                        return arr[0];
                    }
                } catch (Exception ex) {
                    Log.Error(ex);
                }
                return DefaultTypeName;
            }
        }

        string DefaultTypeName {
            get {
                var n = GetType().Name;
                return n.EndsWith("Elm", StringComparison.Ordinal) ? n.Substring(0, n.Length - 3) : n;
            }
        }

        /// <summary>
        /// The element's name, or its type name when it has none.
        /// </summary>
        public string Title {
            get { return string.IsNullOrEmpty(Name) ? ElementTypeName : Name; }
        }

        public virtual string DescriptionText { get { return ""; } }
        public virtual string WikipediaUrl { get { return null; } }

        public virtual IEnumerable<string> Links {
            get {
                if (!string.IsNullOrEmpty(WikipediaUrl)) {
                    yield return WikipediaUrl;
                }
            }
        }

        /// <summary>
        /// Never null. Setting it calls OnNameChanged.
        /// </summary>
        public string Name {
            get { return _name; }
            set {
                _name = value ?? "";
                OnNameChanged();
            }
        }

        protected virtual void OnNameChanged()
        {
        }

        protected bool CanBeNamed { get; set; }

        /// <summary>
        /// The subcircuit this element belongs to in the simulation; null at the top level.
        /// </summary>
        public string DependentContext { get; set; }

        public bool IsDeleted { get; private set; }

        public virtual void delete()
        {
            IsDeleted = true;
        }

        public bool Selected { get; set; }

        public bool IsPolarityReversed { get; set; }

        public override string ToString()
        {
            return GetType().Name + " " + x + "," + y + " " + x2 + "," + y2;
        }

        #endregion

        #region Geometry

        public virtual void UpdatePoints()
        {
            dx = x2 - x;
            dy = y2 - y;
            dn = Math.Sqrt(dx * dx + dy * dy);
            dpx1 = dn == 0 ? 0 : dy / dn;
            dpy1 = dn == 0 ? 0 : -dx / dn;
            point1 = new CircuitPoint(x, y);
            point2 = new CircuitPoint(x2, y2);
            lead1 = point1;
            lead2 = point2;
            setBbox(x, y, x2, y2);
        }

        public virtual int getPostCount()
        {
            return 2;
        }

        /// <summary>
        /// Post 0 is point1 even for an element with no posts.
        /// </summary>
        public virtual CircuitPoint getPost(int n)
        {
            return n == 0 ? point1 : point2;
        }

        /// <summary>
        /// The direction a wire leaves post n, pointing away from the element.
        /// </summary>
        public virtual int GetPostDirection(int n)
        {
            if (n == 0) {
                return point2.DirectionTo(point1);
            }
            if (n == 1) {
                return point1.DirectionTo(point2);
            }
            return CircuitPoint.DirectionNone;
        }

        /// <summary>
        /// The resize handles: 0 is point1, 1 is point2.
        /// </summary>
        public CircuitPoint GetPoint(int n)
        {
            return n == 0 ? point1 : point2;
        }

        public virtual bool IsResizable { get { return true; } }

        /// <summary>
        /// Moves handle n to (px, py) and recomputes the geometry.
        /// </summary>
        public void MovePoint(int n, int px, int py)
        {
            if (n == 0) {
                x = px;
                y = py;
            } else {
                x2 = px;
                y2 = py;
            }
            UpdatePoints();
        }

        public void Move(int ddx, int ddy)
        {
            x += ddx;
            y += ddy;
            x2 += ddx;
            y2 += ddy;
            UpdatePoints();
        }

        /// <summary>
        /// Leads of total length len centred between the points; shorter elements have none.
        /// </summary>
        protected void calcLeads(int len)
        {
            if (dn < len || len == 0) {
                lead1 = point1;
                lead2 = point2;
                return;
            }
            lead1 = interpPoint(point1, point2, (dn - len) / (2 * dn));
            lead2 = interpPoint(point1, point2, (dn + len) / (2 * dn));
        }

        protected void setBbox(int ax, int ay, int bx, int by)
        {
            int l = Math.Min(ax, bx), t = Math.Min(ay, by);
            boundingBox = new Rectangle(l, t, Math.Max(ax, bx) - l + 1, Math.Max(ay, by) - t + 1);
        }

        /// <summary>
        /// The box around a and b, widened by w on either side of the line between them.
        /// </summary>
        protected void setBbox(CircuitPoint a, CircuitPoint b, double w)
        {
            setBbox(a.X, a.Y, b.X, b.Y);
            double len = a.DistanceTo(b);
            if (len == 0) {
                boundingBox.Inflate((int)w, (int)w);
                return;
            }
            int px = (int)Math.Round((b.Y - a.Y) / len * w);
            int py = (int)Math.Round(-(b.X - a.X) / len * w);
            adjustBbox(a.X + px, a.Y + py, a.X - px, a.Y - py);
            adjustBbox(b.X + px, b.Y + py, b.X - px, b.Y - py);
        }

        protected void adjustBbox(int ax, int ay, int bx, int by)
        {
            var r = boundingBox;
            int l = Math.Min(r.Left, Math.Min(ax, bx));
            int t = Math.Min(r.Top, Math.Min(ay, by));
            int rr = Math.Max(r.Right, Math.Max(ax, bx) + 1);
            int bb = Math.Max(r.Bottom, Math.Max(ay, by) + 1);
            boundingBox = new Rectangle(l, t, rr - l, bb - t);
        }

        protected void adjustBbox(CircuitPoint a, CircuitPoint b)
        {
            adjustBbox(a.X, a.Y, b.X, b.Y);
        }

        /// <summary>
        /// The point a fraction f of the way from a to b.
        /// </summary>
        public static CircuitPoint interpPoint(CircuitPoint a, CircuitPoint b, double f)
        {
            var p = new CircuitPoint();
            interpPoint(a, b, p, f);
            return p;
        }

        /// <summary>
        /// The point a fraction f of the way from a to b, moved g across the line: positive g
        /// goes to the side of (dy, -dx).
        /// </summary>
        public static CircuitPoint interpPoint(CircuitPoint a, CircuitPoint b, double f, double g)
        {
            var p = new CircuitPoint();
            interpPoint(a, b, p, f, g);
            return p;
        }

        public static void interpPoint(CircuitPoint a, CircuitPoint b, CircuitPoint result, double f)
        {
            result.X = (int)Math.Floor(a.X * (1 - f) + b.X * f + .48);
            result.Y = (int)Math.Floor(a.Y * (1 - f) + b.Y * f + .48);
        }

        public static void interpPoint(CircuitPoint a, CircuitPoint b, CircuitPoint result, double f, double g)
        {
            double gx = b.Y - a.Y;
            double gy = a.X - b.X;
            double len = Math.Sqrt(gx * gx + gy * gy);
            if (len > 0) {
                gx *= g / len;
                gy *= g / len;
            }
            result.X = (int)Math.Floor(a.X * (1 - f) + b.X * f + gx + .48);
            result.Y = (int)Math.Floor(a.Y * (1 - f) + b.Y * f + gy + .48);
        }

        /// <summary>
        /// Two points a fraction f along a to b, g either side of the line.
        /// </summary>
        public static void interpPoint2(CircuitPoint a, CircuitPoint b, CircuitPoint r1, CircuitPoint r2, double f, double g)
        {
            interpPoint(a, b, r1, f, g);
            interpPoint(a, b, r2, f, -g);
        }

        /// <summary>
        /// The circuit's grid size, or 32 while the element is in no circuit.
        /// </summary>
        protected int GridSize { get { return Circuit != null ? Circuit.GridSize : 32; } }

        /// <summary>
        /// The spacing of chip pins and gate inputs: the fewest whole grid cells spanning at least 16.
        /// </summary>
        protected int PinSpacing {
            get {
                int g = Circuit != null && Circuit.GridSize > 0 ? Circuit.GridSize : 32;
                return g * ((16 + g - 1) / g);
            }
        }

        protected static CircuitPoint[] newPointArray(int n)
        {
            var a = new CircuitPoint[n];
            for (int i = 0; i < n; i++) {
                a[i] = new CircuitPoint();
            }
            return a;
        }

        protected static Polygon createPolygon(CircuitPoint[] a)
        {
            var p = new Polygon();
            foreach (var pt in a) {
                p.AddPoint(new PointF(pt.X, pt.Y));
            }
            return p;
        }

        protected static Polygon createPolygon(params CircuitPoint[][] parts)
        {
            return createPolygon(parts.SelectMany(a => a).ToArray());
        }

        /// <summary>
        /// An arrow from `from` to `to`: [from, to, and the two corners of a head whose base sits a
        /// fraction len along the shaft, width either side].
        /// </summary>
        protected static CircuitPoint[] MakeArrow(CircuitPoint from, CircuitPoint to, double len, double width)
        {
            var a = new CircuitPoint[4];
            a[0] = from;
            a[1] = to;
            a[2] = interpPoint(from, to, len, width);
            a[3] = interpPoint(from, to, len, -width);
            return a;
        }

        #endregion

        #region Nodes and simulation

        /// <summary>
        /// Sizes nodes and volts for the posts and internal nodes, keeping the values already there.
        /// </summary>
        public void allocNodes()
        {
            int n = Math.Max(2, getPostCount() + getInternalNodeCount());
            if (nodes == null || nodes.Length != n) {
                var nn = new int[n];
                var vv = new double[n];
                if (nodes != null) {
                    Array.Copy(nodes, nn, Math.Min(n, nodes.Length));
                    Array.Copy(volts, vv, Math.Min(n, volts.Length));
                }
                nodes = nn;
                volts = vv;
            }
        }

        public int GetNode(int n)
        {
            return n < nodes.Length ? nodes[n] : 0;
        }

        public void SetNode(int p, int n)
        {
            if (p >= nodes.Length) {
                allocNodes();
            }
            nodes[p] = n;
        }

        public void setNodeVoltage(int n, double v)
        {
            if (n >= volts.Length) {
                allocNodes();
            }
            volts[n] = v;
        }

        public virtual int getInternalNodeCount()
        {
            return 0;
        }

        public virtual int getVoltageSourceCount()
        {
            return 0;
        }

        /// <summary>
        /// The solver hands out voltage source numbers: j counts this element's own sources.
        /// </summary>
        public virtual void setVoltageSource(int j, int vs)
        {
            if (j == 0) {
                voltSource = vs;
            }
        }

        /// <summary>
        /// The solver's current through this element's source j.
        /// </summary>
        public virtual void setCurrent(int j, double c)
        {
            current = c;
            voltSourceCurrent = c;
        }

        /// <summary>
        /// True when post n is tied to ground inside the element.
        /// </summary>
        public virtual bool hasGroundConnection(int n)
        {
            return false;
        }

        public virtual void stamp()
        {
        }

        public virtual void doStep()
        {
        }

        public virtual void startIteration()
        {
        }

        public virtual void calculateCurrent()
        {
        }

        public virtual void reset()
        {
            for (int i = 0; i < volts.Length; i++) {
                volts[i] = 0;
            }
            current = 0;
            voltSourceCurrent = 0;
            curcount = 0;
        }

        public virtual bool getConnection(int n1, int n2)
        {
            return true;
        }

        public virtual bool isWire()
        {
            return false;
        }

        /// <summary>
        /// The lowest sample rate, in Hz, at which this element still works.
        /// </summary>
        public virtual double MinSimBandwidth { get { return 0; } }

        /// <summary>
        /// True for elements that play or record sound, so the circuit runs in real time.
        /// </summary>
        public virtual bool NeedsAudioSimBandwidth { get { return false; } }

        #endregion

        #region Values and text

        public virtual double getVoltageDiff()
        {
            return volts[0] - volts[1];
        }

        public double getCurrent()
        {
            return current;
        }

        public virtual double getPower()
        {
            return getVoltageDiff() * current;
        }

        public double getCurrentD()
        {
            return IsPolarityReversed ? -getCurrent() : getCurrent();
        }

        public double getVoltageDiffD()
        {
            return IsPolarityReversed ? -getVoltageDiff() : getVoltageDiff();
        }

        public virtual bool IsPolarityReversible { get { return true; } }

        static readonly string[] Prefixes = { "p", "n", "\u00b5", "m", "", "k", "M", "G", "T" };

        static string FormatUnit(double v, string u, string format, string sep)
        {
            double va = Math.Abs(v);
            if (va < 1e-14 || double.IsNaN(v)) {
                return "0" + sep + u;
            }
            if (double.IsInfinity(v)) {
                return (v > 0 ? "" : "-") + "\u221e" + sep + u;
            }
            int i = (int)Math.Floor(Math.Log10(va) / 3) + 4;
            i = Math.Max(0, Math.Min(Prefixes.Length - 1, i));
            double scaled = v / Math.Pow(1000, i - 4);
            if (Math.Abs(scaled) >= 999.5 && i < Prefixes.Length - 1) {
                scaled /= 1000;
                i++;
            }
            return scaled.ToString(format, CultureInfo.InvariantCulture) + sep + Prefixes[i] + u;
        }

        /// <summary>
        /// Three significant figures with an SI prefix: 0.005 A is "5 mA".
        /// </summary>
        public static string getUnitText(double v, string u)
        {
            return FormatUnit(v, u, "0.##", " ");
        }

        /// <summary>
        /// Like getUnitText, with fewer digits and no space: "4.7k\u03a9".
        /// </summary>
        public static string getShortUnitText(double v, string u)
        {
            return FormatUnit(v, u, "0.#", "");
        }

        public static string getVoltageText(double v)
        {
            return getUnitText(v, "V");
        }

        public static string getCurrentText(double i)
        {
            return getUnitText(i, "A");
        }

        public string getVoltageDText(double v)
        {
            return getUnitText(IsPolarityReversed ? -v : v, "V");
        }

        public string getCurrentDText(double i)
        {
            return getUnitText(IsPolarityReversed ? -i : i, "A");
        }

        #endregion

        #region Info and scope

        /// <summary>
        /// Fills rows of "Name = value" text; the list ends at the first null or empty row.
        /// </summary>
        public virtual void getInfo(string[] arr)
        {
            arr[0] = DefaultTypeName;
        }

        public IEnumerable<string> Infos {
            get {
                var arr = new string[32];
                getInfo(arr);
                return arr.TakeWhile(s => !string.IsNullOrEmpty(s)).ToList();
            }
        }

        public static string GetInfoName(string row)
        {
            int i = row.IndexOf('=');
            return (i >= 0 ? row.Substring(0, i) : row).Trim();
        }

        /// <summary>
        /// x is an info row index.
        /// </summary>
        public virtual bool CanScope(int x)
        {
            return false;
        }

        public virtual double getScopeValue(int x)
        {
            return 0;
        }

        public virtual string getScopeUnits(int x)
        {
            return x == SCOPE_CURRENT ? "A" : "V";
        }

        #endregion

        #region Drawing

        /// <summary>
        /// Draws the element; the flags choose voltage colours, value labels and current dots.
        /// </summary>
        public void Draw(IGraphics g, int unused, bool showVoltage, bool showValues, bool showDots)
        {
            _drawVoltage = showVoltage;
            _drawValues = showValues;
            _drawDots = showDots;
            try {
                draw(g);
            } finally {
                _drawVoltage = _drawValues = _drawDots = true;
            }
        }

        protected virtual void draw(IGraphics g)
        {
            setVoltageColor(g, volts[0]);
            drawThickLine(g, point1, point2);
            drawPosts(g);
        }

        Theme Theme { get { return Circuit != null && Circuit.Theme != null ? Circuit.Theme : DefaultTheme; } }
        static readonly Theme DefaultTheme = new WhiteTheme();

        protected void draw2Leads(IGraphics g)
        {
            if (!point1.Equals(lead1)) {
                setVoltageColor(g, volts[0]);
                drawThickLine(g, point1, lead1);
            }
            if (!point2.Equals(lead2)) {
                setVoltageColor(g, volts[1]);
                drawThickLine(g, lead2, point2);
            }
        }

        /// <summary>
        /// The resistor-like body between the leads, outlined in the current colour.
        /// </summary>
        protected void DrawRectangle(IGraphics g)
        {
            var p = newPointArray(4);
            interpPoint2(lead1, lead2, p[0], p[1], 0, 6);
            interpPoint2(lead1, lead2, p[3], p[2], 1, 6);
            g.DrawPolygon(createPolygon(p), ThickLineWidth);
        }

        protected void drawPosts(IGraphics g)
        {
            int pc = getPostCount();
            for (int i = 0; i < pc; i++) {
                var p = getPost(i);
                setVoltageColor(g, i < volts.Length ? volts[i] : 0);
                if (i == 0 && DrawsSquarePost0) {
                    g.FillRect(p.X - 3, p.Y - 3, 7, 7);
                } else {
                    g.FillOval(p.X - 3, p.Y - 3, 7, 7);
                }
            }
        }

        protected bool DrawsSquarePost0 { get; set; }

        /// <summary>
        /// Moving dots along the element show its current.
        /// </summary>
        protected void doDots(IGraphics g)
        {
            if (Circuit == null || !Circuit.ShowDots || !_drawDots || Math.Abs(current) < 1e-9 || dn < 1) {
                return;
            }
            const int spacing = 16;
            double offset = curcount % spacing;
            if (offset < 0) {
                offset += spacing;
            }
            g.SetColor(Theme.SelectColor ?? Theme.ElementColor);
            for (double d = offset; d <= dn; d += spacing) {
                var p = interpPoint(point1, point2, d / dn);
                g.FillRect(p.X - 2, p.Y - 2, 4, 4);
            }
        }

        /// <summary>
        /// Moves the current dots for dt seconds of real time.
        /// </summary>
        public void UpdateDots(double dt)
        {
            double speed = Circuit != null ? Circuit.CurrentDotSpeed : 1;
            double step = current * speed * dt;
            if (Math.Abs(step) > 8) {
                step = Math.Sign(step) * 8;
            }
            curcount += step;
            if (Math.Abs(curcount) > 1e6) {
                curcount = 0;
            }
        }

        protected void setBlankColor(IGraphics g)
        {
            g.SetColor(Theme.BackgroundColor);
        }

        public void SetElementColor(IGraphics g)
        {
            g.SetColor(Selected ? Theme.SelectColor : Theme.ElementColor);
        }

        protected void SetElementFillColor(IGraphics g)
        {
            g.SetColor(Theme.ElementFillColor);
        }

        /// <summary>
        /// Green for positive, red for negative, grey at zero, scaled by the circuit's voltage
        /// range; the selection colour when selected.
        /// </summary>
        protected void setVoltageColor(IGraphics g, double v)
        {
            if (Selected) {
                g.SetColor(Theme.SelectColor);
                return;
            }
            if (Circuit == null || !Circuit.ShowVoltage || !_drawVoltage) {
                g.SetColor(Theme.ElementColor);
                return;
            }
            double range = Circuit.VoltageRange > 0 ? Circuit.VoltageRange : 5;
            double t = Math.Max(-1, Math.Min(1, v / range));
            const int gray = 128;
            if (t >= 0) {
                g.SetColor(new Color((int)(gray * (1 - t)), (int)(gray + (200 - gray) * t), (int)(gray * (1 - t))));
            } else {
                t = -t;
                g.SetColor(new Color((int)(gray + (230 - gray) * t), (int)(gray * (1 - t)), (int)(gray * (1 - t))));
            }
        }

        /// <summary>
        /// With showPower, the element colour stands for the power drawn; otherwise nothing changes.
        /// </summary>
        protected void setPowerColor(IGraphics g, bool showPower)
        {
            if (showPower) {
                SetElementColor(g);
            }
        }

        protected static void drawThickLine(IGraphics g, CircuitPoint a, CircuitPoint b)
        {
            g.DrawLine(a.X, a.Y, b.X, b.Y, ThickLineWidth);
        }

        protected static void drawThickLine(IGraphics g, CircuitPoint a, CircuitPoint b, int width)
        {
            g.DrawLine(a.X, a.Y, b.X, b.Y, width);
        }

        protected static void drawThickLine(IGraphics g, ref CircuitPointD a, ref CircuitPointD b)
        {
            g.DrawLine((float)a.X, (float)a.Y, (float)b.X, (float)b.Y, ThickLineWidth);
        }

        protected static void drawThickCircle(IGraphics g, int cx, int cy, int r)
        {
            g.DrawOval(cx - r, cy - r, 2 * r, 2 * r, ThickLineWidth);
        }

        protected static readonly Font ValueFont = Font.SystemFontOfSize(12);

        /// <summary>
        /// Text centred on (cx, cy), or starting at cx when centerX is false; withBackground
        /// clears a box behind it first.
        /// </summary>
        protected void drawCenteredText(IGraphics g, string s, int cx, int cy, bool centerX, bool withBackground)
        {
            if (string.IsNullOrEmpty(s)) {
                return;
            }
            g.SetFont(ValueFont);
            var fm = g.GetFontMetrics();
            int w = fm.StringWidth(s);
            int left = centerX ? cx - w / 2 : cx;
            int top = cy - fm.Height / 2;
            if (withBackground) {
                g.SetColor(Theme.TextBackgroundColor ?? Theme.BackgroundColor);
                g.FillRect(left - 2, top - 1, w + 4, fm.Height + 2);
            }
            g.SetColor(Selected ? Theme.SelectColor : Theme.ElementTextColor);
            g.DrawString(s, left, top);
            adjustBbox(left, top, left + w, top + fm.Height);
        }

        /// <summary>
        /// The value text (or the name when it is empty) beside the middle of the element, hs
        /// across from its line.
        /// </summary>
        protected void drawValues(IGraphics g, string s, double hs)
        {
            if (string.IsNullOrEmpty(s)) {
                s = Name;
            }
            if (string.IsNullOrEmpty(s) || !_drawValues) {
                return;
            }
            g.SetFont(ValueFont);
            var fm = g.GetFontMetrics();
            int w = fm.StringWidth(s);
            var mid = interpPoint(point1, point2, 0.5);
            int xc, yc;
            if (dx == 0 || Math.Abs(dy) > Math.Abs(dx)) {
                // Mostly vertical: to the right of the line.
                xc = mid.X + (int)Math.Abs(hs) + 2;
                yc = mid.Y - fm.Height / 2;
            } else {
                // Mostly horizontal: above the line.
                xc = mid.X - w / 2;
                yc = mid.Y - (int)Math.Abs(hs) - fm.Height;
            }
            g.SetColor(Selected ? Theme.SelectColor : Theme.ElementTextColor);
            g.DrawString(s, xc, yc);
            adjustBbox(xc, yc, xc + w, yc + fm.Height);
        }

        protected void DrawArrow(IGraphics g, CircuitPoint[] arrow)
        {
            drawThickLine(g, arrow[0], arrow[1], 2);
            g.FillPolygon(createPolygon(new[] { arrow[1], arrow[2], arrow[3] }));
        }

        public virtual bool isCenteredText()
        {
            return false;
        }

        #endregion

        #region Dump and flags

        /// <summary>
        /// "type x1 y1 x2 y2 flags": types below 127 are written as their character.
        /// </summary>
        public virtual string dump()
        {
            int t = GetTypeId();
            string ts = t > 32 && t < 127 ? ((char)t).ToString() : t.ToString(CultureInfo.InvariantCulture);
            return ts + " " + x + " " + y + " " + x2 + " " + y2 + " " + flags;
        }

        public static string DV(double d)
        {
            return d.ToString(CultureInfo.InvariantCulture);
        }

        public static string DV(bool b)
        {
            return b ? "1" : "0";
        }

        public static string DV(string s)
        {
            return s ?? "";
        }

        protected bool IsFlagSet(int f)
        {
            return (flags & f) != 0;
        }

        protected void SetFlag(int f)
        {
            flags |= f;
        }

        protected void SetFlag(int f, bool v)
        {
            if (v) {
                flags |= f;
            } else {
                flags &= ~f;
            }
        }

        protected void ClearFlag(int f)
        {
            flags &= ~f;
        }

        #endregion

        #region Editing

        public virtual EditInfo getEditInfo(int n)
        {
            return null;
        }

        public virtual void setEditValue(int n, EditInfo ei)
        {
        }

        protected virtual int GetDefaultEditInfoIndex()
        {
            return 0;
        }

        /// <summary>
        /// The numeric value the dial turns, or null when the element has none.
        /// </summary>
        public EditInfo DefaultEditInfo {
            get {
                int n = GetDefaultEditInfoIndex();
                var ei = getEditInfo(n);
                if (ei == null || ei.textf != null || ei.Choice != null || ei.checkbox != null || ei.FilePicker != null) {
                    return null;
                }
                Bind(ei, n);
                return ei;
            }
        }

        void Bind(EditInfo ei, int n)
        {
            ei.Element = this;
            ei.Circuit = Circuit;
            // An element may choose its own ValueIndex (GaugeElm uses 100 and 101).
            if (ei.ValueIndex == 0) {
                ei.ValueIndex = n;
            }
        }

        /// <summary>
        /// The element's edit values, bound to it and its circuit. includeName adds the name
        /// first, for elements that can be named.
        /// </summary>
        public IEnumerable<EditInfo> GetEditValues(bool includeName = false)
        {
            var list = new List<EditInfo>();
            if (includeName && CanBeNamed) {
                var ne = new EditInfo("Name", Name);
                ne.ValueIndex = NameValueIndex;
                ne.Element = this;
                ne.Circuit = Circuit;
                list.Add(ne);
            }
            for (int n = 0; n < 100; n++) {
                var ei = getEditInfo(n);
                if (ei == null) {
                    break;
                }
                Bind(ei, n);
                list.Add(ei);
            }
            return list;
        }

        #endregion

        #region Touch

        public virtual bool UserInteractionEnabled { get { return false; } }

        public virtual void TouchesBegan(CanvasTouch[] touches)
        {
        }

        public virtual void TouchesMoved(CanvasTouch[] touches)
        {
        }

        public virtual void TouchesEnded(CanvasTouch[] touches)
        {
        }

        public virtual void TouchesCancelled(CanvasTouch[] touches)
        {
        }

        #endregion
    }
}
