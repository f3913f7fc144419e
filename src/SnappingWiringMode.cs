/*
 * Lets the user draw a wire path with one touch. The touch point is snapped to the grid, each
 * accepted move either extends the last segment or starts a new one, and on release one wire is
 * added per segment inside a circuit edit. TouchesBegan opens the edit, TouchesMoved grows the
 * stroke through OnEndPointMoved, and TouchesEnded or TouchesCancelled commits or cancels it and
 * resets the shared state. Subclasses change how moves are accepted and how wires are built
 * through the virtual hooks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Circuit.Elements;
using CrossGraphics;
using Color = CrossGraphics.Color;

namespace Circuit
{
    public class SnappingWiringMode : InteractionMode
    {
        protected class Stroke
        {
            public readonly List<CircuitPoint> Points = new List<CircuitPoint>();
        }

        /// <summary>
        /// Holds at most one stroke in this class: one is added only while not wiring, and each
        /// path that clears _wiring also clears the list.
        /// </summary>
        protected List<Stroke> _strokes = new List<Stroke>();
        /// <summary>
        /// Handle of the touch drawing the wire; IntPtr.Zero means no touch is tracked.
        /// </summary>
        private IntPtr _wiringTouch = IntPtr.Zero;
        private bool _wiring = false;

        public bool ContinueAfterTouchEnded { get; set; }

        public SnappingWiringMode(ICircuitView view) : base(view)
        {
            ContinueAfterTouchEnded = true;
        }

        public override bool TouchesShouldBegin (CirSim circuit, CanvasTouch[] touches)
        {
            return true;
        }
        public override bool DelaysContentTouches { get { return false; } }

        /// <summary>
        /// Rejects a move that would revisit a stroke point, overlap a stroke segment or cross an
        /// element, and returns false with the stroke unchanged. A move that keeps the last
        /// segment's direction slides the last point instead. From (0,0),(10,0), a move to (20,0)
        /// gives equal angles and the stroke becomes (0,0),(20,0), while a move to (10,10) changes
        /// the angle and appends a point.
        /// </summary>
        protected virtual bool OnEndPointMoved(CirSim circuit, CircuitPoint nn)
        {
            bool changed = false;

            Stroke stroke = _strokes[_strokes.Count - 1];
            int i = stroke.Points.Count - 1;

            bool overlap = false;

            // look for other points in this segment set
            for (int j = 0; j < stroke.Points.Count && !overlap; j++) {
                CircuitPoint other = stroke.Points[j];
                if (nn.X == other.X && nn.Y == other.Y) {
                    overlap = true;
                }
            }

            // look for segments of this segment set overlapped by endpoint
            if(!overlap && stroke.Points.Count > 1) {
                CircuitPoint start = stroke.Points[i];
                CircuitPoint end = nn;
                for (int j = 0; j < stroke.Points.Count - 1 && !overlap; j++) {
                    CircuitPoint segStart = stroke.Points[j];
                    CircuitPoint segEnd = stroke.Points[j + 1];
                    overlap = LineSegment.SegmentsOverlap(segStart, segEnd, start, end);
                }
            }

            // look for overlap with elements
            if (!overlap) {
                overlap = circuit.LineSegmentOverlapsElement (stroke.Points[i], nn);
            }

            // if points overlap then don't let the end movement happen
            if (!overlap) {
                bool newsegment = true;
                // A single point has no previous direction, so an accepted move always appends.
                if (i > 0) {
                    int dx1 = stroke.Points[i].X - stroke.Points[i-1].X;
                    int dy1 = stroke.Points[i].Y - stroke.Points[i-1].Y;

                    int dx2 = nn.X - stroke.Points[i].X;
                    int dy2 = nn.Y - stroke.Points[i].Y;

                    double thetaprev = Math.Atan2((double)dy1, (double)dx1);
                    double theta = Math.Atan2((double)dy2, (double)dx2);

                    // The Atan2 angles are compared with a small tolerance, so a move in the same
                    // direction counts as one segment.
                    if (Math.Abs(theta - thetaprev) < 0.0001) {
                        changed = true;
                        newsegment = false;
                        stroke.Points[i] = nn;
                    }
                }
                if (newsegment) {
                    stroke.Points.Add(nn);
                    changed = true;
                }
            }
            return changed;
        }

        public override void TouchesBegan (CirSim circuit, CanvasTouch[] touches, CanvasKeys keys)
        {
            CanvasTouch ct = touches[0];
            PointF pt = ct.CanvasLocation;
            CirSim.Hit h = circuit.HitTest(pt, 20f);
            // A touch on the body of a non-wire element, away from its posts and points, does not
            // start wiring.
            if (h.Element != null && h.Point == null && h.Post == null && !(h.Element is WireElm)) {
                return;
            }
            // start a wiring
            if (!_wiring) {
                circuit.BeginEdit("Wiring");
                _wiringTouch = ct.Handle;
                Stroke st = new Stroke();
                st.Points.Add(circuit.Snap(ct.CanvasLocation));
                _strokes.Add(st);
                _wiring = true;
            }
        }

        public override void TouchesMoved(CirSim circuit, CanvasTouch[] touches, CanvasKeys keys)
        {
            if (!_wiring)
                return;

            bool changes = false;
            // Only the touch that started the wire is followed, and other fingers are ignored.
            CanvasTouch ct = touches.FirstOrDefault(t => t.Handle == _wiringTouch);
            if (ct == null)
                return;

            CircuitPoint nn = circuit.Snap(ct.CanvasLocation);

            changes = changes || OnEndPointMoved (circuit, nn);
            if (changes) {
                View.RedrawInter ();
            }
        }

        public override bool TouchesEnded (CirSim circuit, CanvasTouch[] touches)
        {
            bool result = false;
            if (!_wiring)
                return result;
            if (_wiringTouch == IntPtr.Zero) {
            	return result;
            }

            // If the tracked touch is not among the ended ones, wiring stays open and false is
            // returned.
            CanvasTouch ct = touches.FirstOrDefault(t => t.Handle == _wiringTouch);
            if (ct == null) {
                return result;
            }
            // A stroke with a single point, as from a tap, adds nothing and the edit is cancelled.
            if (_strokes.Count == 1 && (_strokes [0]).Points.Count > 1) {
                Stroke stroke = _strokes[0];
                circuit.SplitWiresContainingPoint(stroke.Points.First());
                circuit.SplitWiresContainingPoint(stroke.Points.Last());

                AddWires(circuit, stroke.Points);
                circuit.CleanupWiring ();
                circuit.SetNeedsAnalysis ();
                circuit.EndEdit ();

                result = true;
            } else {
                // no wires added
                circuit.CancelEdit();
            }

            _wiring = false;

            _strokes.Clear ();
            _wiringTouch = IntPtr.Zero;
            View.RedrawInter ();

            // Even after wires are added, false is returned when ContinueAfterTouchEnded is off.
            return result && ContinueAfterTouchEnded;
        }

        public override void TouchesCancelled (CirSim circuit, CanvasTouch[] touches)
        {
            base.TouchesCancelled (circuit, touches);
            // Only an open edit is cancelled, and the reset below runs in every case.
            if (_wiring) {
                circuit.CancelEdit ();
            }
            _wiring = false;
            _strokes.Clear ();
            _wiringTouch = IntPtr.Zero;
            View.RedrawInter ();
        }

        /// <summary>
        /// n points give n - 1 wires, one for each consecutive pair.
        /// </summary>
        protected virtual void AddWires(CirSim circuit, List<CircuitPoint> ps) {
            for(int i = 0; i < ps.Count-1; i++) {
                CircuitPoint start = ps[i];
                CircuitPoint end = ps[i+1];

                WireElm newWire = circuit.ConstructWire(start.X, start.Y, end.X, end.Y);
                circuit.AddElement(newWire);
            }
        }

        protected virtual Color GetDirectLineColor(CirSim circuit)
        {
            return circuit.Theme.WiringLineColor;
        }

        public override void Draw (CirSim circuit, IGraphics g, float pointsPerInch)
        {
            g.SetColor(GetDirectLineColor(circuit));

            // render the line being wired (if any)
            foreach (Stroke stroke in _strokes) {
                g.BeginLines (true);

                // Each segment is drawn 4 units wide between BeginLines and EndLines.
                for (int i = 0; i < stroke.Points.Count - 1; i++) {
                    CircuitPoint start = stroke.Points[i];
                    CircuitPoint end = stroke.Points[i+1];
                    g.DrawLine (start.X, start.Y, end.X, end.Y, 4);
                }

                g.EndLines ();
            }
        }
    }
}
