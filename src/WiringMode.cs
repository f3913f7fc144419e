/*
 * Wiring mode that auto-routes a preview path while the straight stroke is dragged, and routes the
 * final path on release. Each end-point move that changes the stroke deletes the previous preview,
 * hit-tests the end point to judge whether it lands on a node, and routes again. That hit result
 * picks both the line color and the color of the crosshair drawn at the end point.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using CrossGraphics;
using Color = CrossGraphics.Color;

namespace Circuit
{
    public class WiringMode : DirectWiringMode
    {
        /// <summary>
        /// Becomes true at the first preview route, and this class never clears it.
        /// </summary>
        public bool Wired { get; private set; } = false;

        private List<CircuitPoint> _lastAutoRoute = null;
        private CircuitPoint _lastPoint = null;

        private bool _goodHit = false;

        public WiringMode(ICircuitView view) : base(view)
        {
        }

        protected override bool OnEndPointMoved (CirSim circuit, CircuitPoint nn)
        {
            bool changed = base.OnEndPointMoved (circuit, nn);
            if (_strokes.Count > 0 && (_strokes [0]).Points.Count > 1) {
                List<CircuitPoint> ps = (_strokes [0]).Points;
                // Routing reruns only when the stroke differs from the last routed one, so moves
                // that leave the stroke unchanged don't redo it.
                if (DifferentThenLastAutoRoute (ps)) {
                    _lastAutoRoute = new List<CircuitPoint> (ps);
                    _lastPoint = _lastAutoRoute.LastOrDefault ();
                    circuit.DeleteAutoRouted (true);
                    CirSim.Hit hit = circuit.HitTest (new PointF (_lastPoint.X, _lastPoint.Y), circuit.GridSize / 4);
                    _goodHit = (hit != null && hit.Element != null);
                    // Any wire hit counts, but for other elements the hit must be on a post.
                    if (_goodHit) {
                        if (!(hit.Element is Elements.WireElm))
                            _goodHit = hit.Post != null;
                    }
                    circuit.AutoRoutePath (_lastAutoRoute, false, false);
                    Wired = true;
                }
            }
            return changed;
        }

        protected bool DifferentThenLastAutoRoute(List<CircuitPoint> path)
        {
            if (_lastAutoRoute == null) {
                return true;
            }
            if (_lastAutoRoute.Count != path.Count) {
                return true;
            }
            for (int i = 0; i < path.Count; i++) {
                if (!path[i].Equals (_lastAutoRoute [i]))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Replaces the base one-wire-per-segment behavior with a committed auto-route of the same
        /// points, after clearing the preview state so that Draw stops drawing the crosshair.
        /// </summary>
        protected override void AddWires(CirSim circuit, List<CircuitPoint> ps) {
            _lastAutoRoute = null;
            _lastPoint = null;
            _goodHit = false;
            circuit.AutoRoutePath (ps, true, false);
        }
        public bool GoodHit { get { return _goodHit; } }

        protected override Color GetDirectLineColor (CirSim circuit)
        {
            return !_goodHit ? circuit.Theme.WiringLineColor : circuit.Theme.WiringOnNodeColor;
        }

        public override void Draw (CirSim circuit, IGraphics g, float pointsPerInch)
        {
            base.Draw (circuit, g, pointsPerInch);
            if (_lastPoint != null) {
                Color col = (!_goodHit ? circuit.Theme.ReticleBadColor : circuit.Theme.ReticleOnNodeColor);
                float inches = 0.666f;
                float pixels;
                pixels = inches * pointsPerInch;
                int gridDiv;
                // The result is rounded and at least 1. For example, 160 points per inch and a
                // grid of 16 give 106.56 / 16 / 2 = 3.33, which rounds to 3, so gridSizeSnap is 48
                // and l is about 48010.
                gridDiv = (int) (pixels / circuit.GridSize / 2f + .5f);
                if (gridDiv < 1) {
                    gridDiv = 1;
                }
                int gridSizeSnap = gridDiv * circuit.GridSize;

                // draw cross hairs
                g.SetColor (col);
                float l = gridSizeSnap * 1000.2f;
                float w = 10f;
                g.DrawLine (_lastPoint.X - l, _lastPoint.Y, _lastPoint.X + l, _lastPoint.Y, w);
                g.DrawLine (_lastPoint.X, _lastPoint.Y - l, _lastPoint.X, _lastPoint.Y + l, w);
            }
        }

        public override void TouchesCancelled (CirSim circuit, CanvasTouch[] touches)
        {
            base.TouchesCancelled (circuit, touches);
            _lastPoint = null;
        }
    }
}
