/*
 * Extends editing so a single touch on empty canvas scrolls the view and a two-finger pinch that
 * began that way zooms and pans it, while touches on elements still edit with moves applied in
 * real time. Touches are tracked by handle while down; canScroll and canZoom, decided as touches
 * begin, choose the path TouchesMoved and TouchesEnded take, and all flags reset when the last
 * finger lifts.
 */
using System;
using CrossGraphics;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace Circuit
{
    public class MoveMode : EditingMode
    {
        private IScrollableCircuitView _moveView;

        private bool canScroll = false;
        private bool isScrolling = false;

        private IZoomableCircuitView _zoomView;

        private bool canZoom = false;
        private bool isZooming = false;

        /// <summary>
        /// Touches currently down, by handle; begin adds them, end and cancel remove them.
        /// </summary>
        Dictionary<System.IntPtr, CanvasTouch> activeTouches = new Dictionary<System.IntPtr, CanvasTouch>();
        /// <summary>
        /// zoomD is the finger distance when the pinch started and zoomStart the view zoom then;
        /// the zoom follows their ratio.
        /// </summary>
        double zoomD = 1.0;
        double zoomStart = 1.0;

        public MoveMode(ICircuitView cv)
            : base (cv)
        {
            _moveView = cv as IScrollableCircuitView;
            _zoomView = cv as IZoomableCircuitView;
            MoveInRealTime = true;
        }

        public override void TouchesBegan(CirSim circuit, CanvasTouch[] touches, CanvasKeys keys)
        {
            foreach(var t in touches)
            {
                activeTouches[t.Handle] = t;
            }

            // A single touch without Shift may scroll only if it misses every element; with Shift,
            // canScroll keeps its earlier value.
            if (activeTouches.Count == 1 &&
                (keys & CanvasKeys.Shift) == 0)
            {
                // if there is an element we are gonna edit, don't scroll
                var hit = circuit.HitTest(touches[0].CanvasLocation, 20f);
                canScroll = hit.Element == null;
                isScrolling = false;
            }
            else if (activeTouches.Count == 2)
            {
                // A second finger may zoom only if the first touch could scroll.
                canZoom = canScroll;
                isZooming = false;
            }

            // Editing receives the touch only when neither scrolling nor zooming is possible.
            if (!canScroll && !canZoom)
                base.TouchesBegan(circuit, touches, keys);
        }

        public override void TouchesMoved(CirSim circuit, CanvasTouch[] touches, CanvasKeys keys)
        {
            if (canZoom && _zoomView != null && activeTouches.Count == 2)
            {
                var l = activeTouches.Values.ToArray();
                var t1 = l[0].SuperCanvasPreviousLocation;
                var t2 = l[0].SuperCanvasLocation;
                var t3 = l[1].SuperCanvasPreviousLocation;
                var t4 = l[1].SuperCanvasLocation;
                // d1 and d2 are the finger distances before and after this move, c1 and c2 the
                // midpoints; the view pans by the midpoint shift and zooms around c2.
                var d1 = Math.Sqrt((t3.X - t1.X) * (t3.X - t1.X) + (t3.Y - t1.Y) * (t3.Y - t1.Y));
                var d2 = Math.Sqrt((t4.X - t2.X) * (t4.X - t2.X) + (t4.Y - t2.Y) * (t4.Y - t2.Y));
                var c1 = new PointF((t3.X + t1.X)/2f, (t3.Y + t1.Y)/2f);
                var c2 = new PointF((t4.X + t2.X)/2f, (t4.Y + t2.Y)/2f);
                if (d2 > 0 && d1 > 0)
                {
                    if (!isZooming)
                    {
                        zoomD = d1;
                        zoomStart = _zoomView.CurrentZoom;
                    }
                    isZooming = true;
                    // Example: fingers 100 apart at pinch start with zoom 1.5, now 150 apart, give
                    // 150 / 100 × 1.5 = 2.25.
                    var zoom = (float)(d2 / zoomD * zoomStart);
    
                    _zoomView.Scroll(new PointF(c2.X - c1.X, c2.Y - c1.Y));
                    _zoomView.SetZoom(zoom, c2);
                }
            }
            else if (canScroll && _moveView != null && touches.Length == 1)
            {
                isScrolling = true;
                // simple scroll no drag
                var t = touches[0];
                // The scroll delta is the touch's super-canvas shift since its previous location.
                var dx = t.SuperCanvasLocation.X - t.SuperCanvasPreviousLocation.X;
                var dy = t.SuperCanvasLocation.Y - t.SuperCanvasPreviousLocation.Y;
                _moveView.Scroll(new PointF(dx, dy));
            }
            else
            {
                base.TouchesMoved(circuit, touches, keys);
            }
        }

        public override bool TouchesEnded(CirSim circuit, CanvasTouch[] touches)
        {
            foreach (var t in touches)
            {
                try
                {
                    activeTouches.Remove(t.Handle);
                }
                catch (Exception)
                {

                }
            }

            var result = false;
            // When the last finger lifts, editing ends its gesture normally; an unmoved touch on
            // empty canvas is replayed as a tap through the editing begin and end, which on empty
            // canvas clears the selection or shows the edit menu.
            if (activeTouches.Count == 0)
            {
                if (!canScroll)
                {
                    result = base.TouchesEnded(circuit, touches);
                }
                else if (canScroll && !isScrolling && !isZooming)
                {
                    // simulate a click event
                    var limitedTouches = touches.Take(1).ToArray();
                    base.TouchesBegan(circuit, limitedTouches, CanvasKeys.None);
                    result = base.TouchesEnded(circuit, limitedTouches);
                }
                canScroll = false;
                isScrolling = false;
                isZooming = false;
                canZoom = false;
            }
            else if (activeTouches.Count == 1)
            {
                // Lifting one of two fingers stops zooming, while scrolling stays possible with
                // the remaining one.
                canZoom = false;
            }

            return result;
        }

        public override void TouchesCancelled(CirSim circuit, CanvasTouch[] touches)
        {
            foreach (var t in touches)
            {
                try
                {
                    activeTouches.Remove(t.Handle);
                }
                catch (Exception) { }
            }
            // After a cancel, scrolling stays possible only with one finger left and zooming only
            // with two.
            canScroll = canScroll && activeTouches.Count == 1;
            canZoom = canZoom && activeTouches.Count == 2;

            base.TouchesCancelled(circuit, touches);
        }
    }
}
