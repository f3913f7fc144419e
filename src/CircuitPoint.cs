using System;

namespace Circuit
{
    /// <summary>
    /// A mutable point on the circuit's integer grid. Points compare by value, so they can key a
    /// dictionary; a point used as a key must not be moved while it is one.
    /// </summary>
    public class CircuitPoint
    {
        public int X;
        public int Y;

        public const int DirectionNone = 0;
        public const int DirectionRight = 1;
        public const int DirectionDown = 2;
        public const int DirectionLeft = 3;
        public const int DirectionUp = 4;

        public CircuitPoint ()
        {
        }

        public CircuitPoint (int x, int y)
        {
            X = x;
            Y = y;
        }

        public CircuitPoint (double x, double y)
        {
            X = (int)Math.Round (x);
            Y = (int)Math.Round (y);
        }

        public CircuitPoint (CircuitPoint p)
        {
            X = p.X;
            Y = p.Y;
        }

        /// <summary>
        /// The main direction from this point to p: right, down, left or up (y grows down), or
        /// none for the same point. Diagonals go by the longer axis, horizontal on a tie.
        /// </summary>
        public int DirectionTo (CircuitPoint p)
        {
            int dx = p.X - X;
            int dy = p.Y - Y;
            if (dx == 0 && dy == 0) {
                return DirectionNone;
            }
            if (Math.Abs (dx) >= Math.Abs (dy)) {
                return dx > 0 ? DirectionRight : DirectionLeft;
            }
            return dy > 0 ? DirectionDown : DirectionUp;
        }

        public double DistanceSquaredTo (CircuitPoint p)
        {
            double dx = p.X - X;
            double dy = p.Y - Y;
            return dx * dx + dy * dy;
        }

        public double DistanceTo (CircuitPoint p)
        {
            return Math.Sqrt (DistanceSquaredTo (p));
        }

        /// <summary>
        /// True when this point lies on the segment from a to b, ends included.
        /// </summary>
        public bool IsInLineSegment (CircuitPoint a, CircuitPoint b)
        {
            long cross = (long)(b.X - a.X) * (Y - a.Y) - (long)(b.Y - a.Y) * (X - a.X);
            if (cross != 0) {
                return false;
            }
            return Math.Min (a.X, b.X) <= X && X <= Math.Max (a.X, b.X) &&
                Math.Min (a.Y, b.Y) <= Y && Y <= Math.Max (a.Y, b.Y);
        }

        public override bool Equals (object obj)
        {
            var p = obj as CircuitPoint;
            return p != null && p.X == X && p.Y == Y;
        }

        public override int GetHashCode ()
        {
            return X * 7919 + Y;
        }

        public override string ToString ()
        {
            return string.Format ("({0}, {1})", X, Y);
        }
    }
}
