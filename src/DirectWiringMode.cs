/*
 * Wiring mode whose stroke is a single straight segment from the touch-down point to the current
 * snapped end point.
 */
using CrossGraphics;

namespace Circuit
{
    public class DirectWiringMode : SnappingWiringMode
    {
        public DirectWiringMode(ICircuitView view) : base(view)
        {
        }

        protected override bool OnEndPointMoved (CirSim circuit, CircuitPoint endPoint)
        {
            Stroke stroke = _strokes[_strokes.Count - 1];
            int i = stroke.Points.Count - 1;
            CircuitPoint pt = stroke.Points[i];
            if (pt.X != endPoint.X || pt.Y != endPoint.Y) {
                // The first move adds the end point and later moves overwrite it, so the stroke
                // holds at most two points.
                if (i == 0) {
                    stroke.Points.Add(endPoint);
                } else {
                    stroke.Points[i] = endPoint;
                }
                return true;
            }
            return false;
        }
    }
}
