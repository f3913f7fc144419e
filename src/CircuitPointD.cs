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

        public override string ToString()
        {
            return string.Format("[{0}, {1}]", X, Y);
        }
    }
}
