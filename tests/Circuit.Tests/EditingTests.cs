using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Circuit;
using Circuit.Elements;
using CrossGraphics;
using Xunit;

namespace Circuit.Tests
{
    public class EditingTests
    {
        const string Head = "$ 1 32 0.00390625 0 5 50 White 1024 1024 false\n\n";
        const string R = "r 128 128 224 128 0 1000\n";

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

        static CircuitEditor Editor(string dump, out CirSim sim, ICircuitRepository repo = null)
        {
            sim = new CirSim(repo ?? new MemoryUndoRepository(dump));
            sim.ReadDump(dump);
            return new CircuitEditor(new View { Circuit = sim });
        }

        // One finger down at the first point, through the others, and up, as the view sends it.
        static void Drag(CanvasContent c, params float[] xy)
        {
            var t = new CanvasTouch { Handle = (IntPtr)1, TapCount = 1, CanvasLocation = new PointF(xy[0], xy[1]) };
            var ts = new[] { t };
            c.TouchesBegan(ts, CanvasKeys.None);
            for (int i = 2; i < xy.Length; i += 2) {
                t.CanvasPreviousLocation = t.CanvasLocation;
                t.CanvasLocation = new PointF(xy[i], xy[i + 1]);
                c.TouchesMoved(ts);
            }
            c.TouchesEnded(ts);
        }

        static string LastTitle(CirSim sim)
        {
            return sim.Repository.GetUndoHistory(10).Last(h => h.IsActive).Title;
        }

        [Fact]
        public void TapSelectsDragMovesAndWiringModeDrawsRoutedWires()
        {
            var ed = Editor(Head + R + "g 288 320 288 384 0\n", out var sim);
            var r = SimulatorTests.Elm<ResistorElm>(sim);
            Drag(ed, 176, 128);
            Assert.True(r.Selected);
            Drag(ed, 176, 128, 200, 150, 240, 192);
            Assert.Equal("r 192 192 288 192 0 1000", r.dump());
            Assert.Equal("Move Resistor", LastTitle(sim));

            ed.SetWiringMode();
            Drag(ed, 288, 192, 288, 256, 288, 320);
            var g = SimulatorTests.Elm<GroundElm>(sim);
            Assert.True(sim.WirePathBetweenPostsExists(r, 1, g, 0));
            Assert.Equal("Wiring", LastTitle(sim));
            Assert.False(ed.IsMoveMode);
            sim.Undo();
            Assert.Empty(sim.GetAllElements().OfType<WireElm>());
        }

        [Fact]
        public void ClipboardEditsCarryTheirTitlesAndUndoRedoRestoreTheDump()
        {
            var ed = Editor(Head + R, out var sim);
            var d0 = sim.DumpCircuit();
            Drag(ed, 176, 128);
            ed.Copy();
            Assert.True(sim.CanPaste);
            ed.LastCircuitPoint = new CircuitPoint(320, 330);
            ed.Paste();
            Assert.Equal("Paste", LastTitle(sim));
            Assert.Equal("r 320 320 416 320 0 1000", sim.GetSelectedElements().Single().dump());
            var d1 = sim.DumpCircuit();
            ed.Duplicate();
            Assert.Equal("Duplicate Element", LastTitle(sim));
            Assert.Equal(3, sim.GetAllElements().Count);
            ed.SelectAll();
            ed.Cut();
            Assert.Equal("Cut Elements", LastTitle(sim));
            Assert.Empty(sim.GetAllElements());
            ed.Paste();
            ed.Delete();
            Assert.Equal("Delete Elements", LastTitle(sim));
            for (int i = 0; i < 5; i++) {
                sim.Undo();
            }
            Assert.Equal(d0, sim.DumpCircuit());
            sim.Redo();
            Assert.Equal(d1, sim.DumpCircuit());
        }

        [Fact]
        public void FileRepositoryWritesItsFileOnEachEdit()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".icircuit");
            try {
                var ed = Editor(Head + R, out var sim, new FileRepository(path, Head + R));
                ed.AddElement("Wire", "w 0 0 64 0 0");
                Assert.Equal(sim.DumpCircuit(), File.ReadAllText(path));
                Assert.Contains("w 0 0 64 0 0", sim.DumpCircuit());
                sim.Undo();
                Assert.Equal(Head + R, File.ReadAllText(path));
            } finally {
                File.Delete(path);
            }
        }

        [Fact]
        public void DialTurnsTheSelectedElementsDefaultValue()
        {
            var ed = Editor(Head + R, out var sim);
            Drag(ed, 176, 128);
            var dial = new Dial { Info = sim.GetSelectedElements()[0].DefaultEditInfo, Frame = new RectangleF(0, 0, 200, 200) };
            dial.Draw(new NullGraphics());
            // 2.5 digits of 9 clockwise from the top, in the outer ring (one decimal).
            double a = 2.5 * 2 * Math.PI / 9;
            Drag(dial, 100 + 80 * (float)Math.Sin(a), 100 - 80 * (float)Math.Cos(a));
            Assert.Equal(2500, SimulatorTests.Elm<ResistorElm>(sim).Resistance, 6);
            Assert.Equal("Edit " + dial.Info.Name, LastTitle(sim));
        }

        [Fact]
        public void HitTestIsNeverNullAndNamesThePostOrTheBody()
        {
            Editor(Head + R, out var sim);
            Assert.Null(sim.HitTest(new PointF(600, 600), 20).Element);
            var post = sim.HitTest(new PointF(220, 135), 20);
            Assert.Equal(1, post.Post);
            Assert.Equal(1, post.Point);
            Assert.Equal(new CircuitPoint(224, 128), post.CurrentCircuitPoint);
            var body = sim.HitTest(new PointF(176, 130), 20);
            Assert.NotNull(body.Element);
            Assert.Null(body.Post);
        }

        [Fact]
        public void AutoRouteGoesAroundElementsAndPreviewsAreReplaced()
        {
            Editor(Head + R + "g 64 128 64 192 0\ng 288 128 288 192 0\n", out var sim);
            var path = new[] { new CircuitPoint(64, 128), new CircuitPoint(288, 128) }.ToList();
            sim.AutoRoutePath(path, false);
            sim.AutoRoutePath(path, true);
            var wires = sim.GetAllElements().OfType<WireElm>().ToList();
            Assert.DoesNotContain(wires, w => sim.LineSegmentOverlapsElement(w.point1, w.point2));
            Assert.DoesNotContain(wires, w => w.point1.Y == 128 && w.point2.Y == 128 && Math.Min(w.point1.X, w.point2.X) < 224 && Math.Max(w.point1.X, w.point2.X) > 128);
            Assert.True(sim.WirePathBetweenPostsExists(SimulatorTests.Elm<GroundElm>(sim), 0, SimulatorTests.Elm<GroundElm>(sim, 1), 0));
            sim.DeleteAutoRouted(true);
            Assert.Equal(wires.Count, sim.GetAllElements().OfType<WireElm>().Count());
        }

        [Fact]
        public void KeepConnectedRoutesWiresToMovedPosts()
        {
            Editor(Head.Replace("false", "true") + R + "w 224 128 320 128 0\ng 320 128 320 192 0\n", out var sim);
            var r = SimulatorTests.Elm<ResistorElm>(sim);
            r.Selected = true;
            sim.MoveSelected(0, 64);
            Assert.True(sim.WirePathBetweenPostsExists(r, 1, SimulatorTests.Elm<GroundElm>(sim), 0));
        }

        [Fact]
        public void CancelledWiringLeavesNoEditOpen()
        {
            var ed = Editor(Head + R, out var sim);
            ed.SetWiringMode();
            var ts = new[] { new CanvasTouch { Handle = (IntPtr)1, CanvasLocation = new PointF(64, 320) } };
            ed.TouchesBegan(ts, CanvasKeys.None);
            ed.TouchesCancelled(ts);
            ed.AddElement("Wire", "w 0 0 64 0 0");
            Assert.True(sim.CanUndo);
        }
    }
}
