/*
 * Tests circuit editing with no screen. Each test builds a CirSim from a dump text: a header plus
 * the resistor line R, sometimes with more lines. It reads that text and wraps the simulator in a
 * CircuitEditor whose view ignores redraws and menus. The tests check hit testing of posts and
 * bodies, auto-routed wires going round elements, moves that keep wires connected, and the
 * grouping of undo steps. They also check how sequences of began, moved, ended and cancelled
 * touches, made by T, leave edits and selections behind.
 */
using System;
using System.Drawing;
using System.Linq;
using Circuit;
using Circuit.Elements;
using CrossGraphics;
using Xunit;
using static Circuit.Tests.SimulatorTests;

namespace Circuit.Tests
{
    public class EditingTests
    {
        /// <summary>
        /// A resistor from 128,128 to 224,128. The test points are picked against it: 176,130 lies
        /// on its body midway, and 220,135 lies within radius 20 of its second post.
        /// </summary>
        const string R = "r 128 128 224 128 0 1000\n";

        /// <summary>
        /// The editor only needs a view that holds the circuit. Every redraw and menu call here
        /// does nothing, and OpenSubcircuit always reports failure.
        /// </summary>
        internal class View : ICircuitView
        {
            public CirSim Circuit { get; set; }
            public void RedrawCircuit() { }
            public void RedrawInter() { }
            public bool OpenSubcircuit(string path) { return false; }
            public void ShowElementEditor(CircuitElm e) { }
            public void ShowSelectionEditMenu(CanvasTouch t, bool onElement) { }
            public void HideSelectionEditMenu() { }
        }

        static CircuitEditor Editor(string dump, out CirSim sim)
        {
            sim = new CirSim(new MemoryUndoRepository(dump));
            sim.ReadDump(dump);
            return new CircuitEditor(new View { Circuit = sim });
        }

        [Fact]
        public void HitTestIsNeverNullAndNamesThePostOrTheBody()
        {
            Editor(Header(0.00390625) + R, out var sim);
            // 600,600 is far from every element, so HitTest still returns a result, but with a
            // null Element.
            Assert.Null(sim.HitTest(new PointF(600, 600), 20).Element);
            // 220,135 is 4 and 7 away from the post at 224,128, inside radius 20. So Post and
            // Point are both 1, and the reported point is the post itself, not the touch.
            var post = sim.HitTest(new PointF(220, 135), 20);
            Assert.Equal(1, post.Post);
            Assert.Equal(1, post.Point);
            Assert.Equal(new CircuitPoint(224, 128), post.CurrentCircuitPoint);
            // 176,130 is 48 away from each post, so the body is hit and Post stays null.
            var body = sim.HitTest(new PointF(176, 130), 20);
            Assert.NotNull(body.Element);
            Assert.Null(body.Post);
        }

        [Fact]
        public void AutoRouteGoesAroundElementsAndPreviewsAreReplaced()
        {
            // The grounds stand at x 64 and x 288 on y 128, either side of the resistor. A
            // straight wire between them would run over it.
            Editor(Header(0.00390625) + R + "g 64 128 64 192 0\ng 288 128 288 192 0\n", out var sim);
            var path = new[] { new CircuitPoint(64, 128), new CircuitPoint(288, 128) }.ToList();
            sim.AutoRoutePath(path, false);
            sim.AutoRoutePath(path, true);
            var wires = sim.GetAllElements().OfType<WireElm>().ToList();
            Assert.DoesNotContain(wires, w => sim.LineSegmentOverlapsElement(w.point1, w.point2));
            // No wire may run along y 128 across the resistor's span from 128 to 224, so the route
            // has to detour around it.
            Assert.DoesNotContain(wires, w => w.point1.Y == 128 && w.point2.Y == 128 && Math.Min(w.point1.X, w.point2.X) < 224 && Math.Max(w.point1.X, w.point2.X) > 128);
            // Even so, post 0 of each ground must still be joined through wires.
            Assert.True(sim.WirePathBetweenPostsExists(SimulatorTests.Elm<GroundElm>(sim), 0, SimulatorTests.Elm<GroundElm>(sim, 1), 0));
            sim.DeleteAutoRouted(true);
            Assert.Equal(wires.Count, sim.GetAllElements().OfType<WireElm>().Count());
        }

        [Fact]
        public void KeepConnectedRoutesWiresToMovedPosts()
        {
            // The header's "false" becomes "true"; with that setting, the move below must keep the
            // resistor joined to the ground.
            Editor(Header(0.00390625).Replace("false", "true") + R + "w 224 128 320 128 0\ng 320 128 320 192 0\n", out var sim);
            var r = SimulatorTests.Elm<ResistorElm>(sim);
            r.Selected = true;
            // Moving 64 down takes the resistor's second post from 224,128 to 224,192, away from
            // the wire's end, so a new wire path is needed.
            sim.MoveSelected(0, 64);
            Assert.True(sim.WirePathBetweenPostsExists(r, 1, SimulatorTests.Elm<GroundElm>(sim), 0));
        }

        /// <summary>
        /// One touch with a finger handle and a canvas point. Calls that reuse a handle describe
        /// the same finger.
        /// </summary>
        static CanvasTouch[] T(int handle, float x, float y)
        {
            return new[] { new CanvasTouch { Handle = (IntPtr)handle, CanvasLocation = new PointF(x, y) } };
        }

        [Fact]
        public void ElementsAddedInsideOneEditUndoTogether()
        {
            var ed = Editor(Header(0.00390625) + R, out var sim);
            // Both wires are added inside one edit, so a single Undo removes both and only the
            // resistor is left.
            sim.BeginEdit("Add Wires");
            ed.AddElement(sim.ConstructWire(0, 0, 64, 0));
            ed.AddElement(sim.ConstructWire(0, 0, 0, 64));
            sim.EndEdit();
            sim.Undo();
            Assert.Single(sim.GetAllElements());
        }

        [Fact]
        public void CancelledWiringLeavesNoEditOpen()
        {
            var ed = Editor(Header(0.00390625) + R, out var sim);
            ed.SetWiringMode();
            var ts = T(1, 64, 320);
            ed.TouchesBegan(ts, CanvasKeys.None);
            ed.TouchesCancelled(ts);
            // Adding an element here must record its own undo step. That can only happen if the
            // cancelled wiring touch closed its edit.
            ed.AddElement("Wire", "w 0 0 64 0 0");
            Assert.True(sim.CanUndo);
        }

        [Fact]
        public void CancelledPointDragKeepsItsEditAndTheNextDragMovesTheElement()
        {
            var ed = Editor(Header(0.00390625) + R, out var sim);
            var r = SimulatorTests.Elm<ResistorElm>(sim);
            // This drags the second post 64 to the right, from 224 to 288, and is then cancelled;
            // its undo step must remain.
            ed.TouchesBegan(T(1, 220, 135), CanvasKeys.None);
            ed.TouchesMoved(T(1, 284, 135));
            ed.TouchesCancelled(T(1, 284, 135));
            Assert.True(sim.CanUndo);
            // A second finger then drags the body 64 down. Both ends move from y 128 to 192, and
            // the earlier post move to x 288 is kept.
            ed.TouchesBegan(T(2, 176, 130), CanvasKeys.None);
            ed.TouchesMoved(T(2, 176, 194));
            ed.TouchesEnded(T(2, 176, 194));
            Assert.Equal("ResistorElm 128,192 288,192", r.ToString());
        }

        [Fact]
        public void EveryDragWithoutRealTimeMovingShowsItsPreview()
        {
            Editor(Header(0.00390625) + R, out var sim);
            // EditingMode is driven directly so that ShowContainer, the preview, can be counted.
            var mode = new EditingMode(new View { Circuit = sim });
            var shown = 0;
            mode.ShowContainer += c => shown++;
            // The drags are 4 and then 64 down, 68 in total. Each must show the preview once, yet
            // the resistor ends exactly 64 lower, at y 192.
            foreach (var dy in new[] { 4, 64 })
            {
                mode.TouchesBegan(sim, T(1, 176, 130), CanvasKeys.None);
                mode.TouchesMoved(sim, T(1, 176, 130 + dy), CanvasKeys.None);
                mode.TouchesEnded(sim, T(1, 176, 130 + dy));
            }
            Assert.Equal(2, shown);
            Assert.Equal("ResistorElm 128,192 224,192", SimulatorTests.Elm<ResistorElm>(sim).ToString());
        }

        [Fact]
        public void TouchAfterAPinchLiftedAtOnceSelects()
        {
            var ed = Editor(Header(0.00390625) + R, out var sim);
            var a = T(1, 400, 400)[0];
            var b = T(2, 500, 500)[0];
            // Two fingers far from the circuit make a pinch, and both are lifted in one call. The
            // later tap on the body must still select it, so no pinch state may be left.
            ed.TouchesBegan(new[] { a }, CanvasKeys.None);
            ed.TouchesBegan(new[] { b }, CanvasKeys.None);
            ed.TouchesEnded(new[] { a, b });
            ed.TouchesBegan(T(3, 176, 130), CanvasKeys.None);
            ed.TouchesEnded(T(3, 176, 130));
            Assert.True(SimulatorTests.Elm<ResistorElm>(sim).Selected);
        }
    }
}
