using System;
using System.Collections.Generic;
using System.Drawing;

namespace Circuit
{
    public static class LineSegment
    {
        /// <summary>
        /// True when the two segments lie on one line and share a stretch of positive length.
        /// Segments that only touch or cross at a point do not overlap, so a route may meet a
        /// wire's end or cross it, but never run along it.
        /// </summary>
        public static bool SegmentsOverlap(CircuitPoint a1, CircuitPoint a2, CircuitPoint b1, CircuitPoint b2)
        {
            long dx = a2.X - a1.X, dy = a2.Y - a1.Y;
            long ex = b2.X - b1.X, ey = b2.Y - b1.Y;
            if ((dx == 0 && dy == 0) || (ex == 0 && ey == 0))
                return false;
            // parallel, and b1 on a's line
            if (dx * ey - dy * ex != 0)
                return false;
            if (dx * (b1.Y - a1.Y) - dy * (b1.X - a1.X) != 0)
                return false;
            // positions along a: a runs from 0 to |d|^2
            long aEnd = dx * dx + dy * dy;
            long t1 = dx * (b1.X - a1.X) + dy * (b1.Y - a1.Y);
            long t2 = dx * (b2.X - a1.X) + dy * (b2.Y - a1.Y);
            return Math.Max(0, Math.Min(t1, t2)) < Math.Min(aEnd, Math.Max(t1, t2));
        }
    }

    public static class RectangleEx
    {
        /// <summary>
        /// The smallest rectangle holding every point (points on its edges); an empty rectangle at
        /// the origin for none.
        /// </summary>
        public static Rectangle GetBoundingBox(IEnumerable<CircuitPoint> points)
        {
            var any = false;
            int minX = 0, minY = 0, maxX = 0, maxY = 0;
            foreach (var p in points)
            {
                if (!any || p.X < minX) minX = p.X;
                if (!any || p.Y < minY) minY = p.Y;
                if (!any || p.X > maxX) maxX = p.X;
                if (!any || p.Y > maxY) maxY = p.Y;
                any = true;
            }
            return Rectangle.FromLTRB(minX, minY, maxX, maxY);
        }
    }
}
