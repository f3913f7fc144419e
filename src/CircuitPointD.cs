namespace Circuit
{
    /// <summary>
    /// Point with double coordinates, for positions that fall between integer grid points.
    /// </summary>
    public struct CircuitPointD
    {
        public double X;
        public double Y;

        public CircuitPointD(double x, double y)
        {
            X = x;
            Y = y;
        }

        public CircuitPointD(CircuitPoint p)
        {
            X = p.X;
            Y = p.Y;
        }

        /// <summary>
        /// The point at fraction f along a to b, moved g across the line: r1 by +g along
        /// (dy, -dx)/length, r2 by -g. For a zero-length a to b both are the point itself.
        /// </summary>
        public static void InterpPoint2(ref CircuitPointD a, ref CircuitPointD b, out CircuitPointD r1, out CircuitPointD r2, double f, double g)
        {
            var dx = b.X - a.X;
            var dy = b.Y - a.Y;
            var len = System.Math.Sqrt(dx * dx + dy * dy);
            var ox = len > 0 ? g * dy / len : 0;
            var oy = len > 0 ? -g * dx / len : 0;
            var x = a.X + f * dx;
            var y = a.Y + f * dy;
            r1 = new CircuitPointD(x + ox, y + oy);
            r2 = new CircuitPointD(x - ox, y - oy);
        }

        public override string ToString()
        {
            return string.Format("[{0}, {1}]", X, Y);
        }
    }
}
