/*
 * End-to-end tests of the Android editor running on the host. Each test clears storage, writes a
 * circuit as Test.cir and opens it from the chooser list. It then drives the app with touches at
 * circuit coordinates, menu items, list rows, typed text, Back and Up. Results are checked in the
 * simulator, in the saved file and in the host's text rendering of the screen. At converts circuit
 * points to view pixels, and Until polls while the simulation thread runs. The tests share the
 * "Host" collection, so xUnit runs them one after another, and Dispose relaunches the home screen.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Android.App;
using Android.Views;
using Circuit.Droid;
using Circuit.Elements;
using Xunit;

namespace Circuit.Tests
{
    // The circuit editor and the screens it opens, driven on the host stand-in, each test on an emptied storage folder.
    [Collection("Host")]
    public class EditorScreenTests : IDisposable
    {
        const int CircuitView = Resource.Id.circuitView;
        /// <summary>
        /// The path of Test.cir, set by Open. Tests read it back to check that each edit was saved
        /// straight away.
        /// </summary>
        string file;

        // Closing the app stops the editor's simulation thread.
        public void Dispose() => Host.Launch(typeof(HomeActivity));

        /// <summary>
        /// The circuit view is looked up on the current activity at each use, so after a relaunch
        /// it refers to the new screen.
        /// </summary>
        static CircuitOpenGLView View => Host.Current.FindViewById<CircuitOpenGLView>(CircuitView);
        static string Folder => CircuitFolderReference.RootFolderPath;

        /// <summary>A fresh device, lying flat, holding the circuit as Test.cir, opened from the file browser.</summary>
        CirSim Open(string dump = SimulatorTests.Template)
        {
            // Storage is emptied first, so no file from an earlier test appears in the chooser.
            Storage.Clear();
            Host.Tilt(0, 0, 9.80665f); // lying flat
            Directory.CreateDirectory(Folder);
            File.WriteAllText(file = Path.Combine(Folder, "Test.cir"), dump);
            Host.Launch(typeof(ChooseCircuitActivity));
            Host.Item(Resource.Id.listView1, 1);
            return View.Circuit;
        }

        /// <summary>Waits (at most 5 s) for the simulation thread to make the condition true.</summary>
        static void Until(Func<bool> done)
        {
            // 250 polls of 20 ms give 5 s. The closing assert checks the condition once more, so a
            // timeout fails the test.
            for (var i = 0; i < 250 && !done(); i++) Host.Wait(20);
            Assert.True(done());
        }

        /// <summary>Where a circuit point shows on circuitView.</summary>
        static PointF At(int x, int y)
        {
            // The private _viewableArea is the circuit rectangle currently shown; it maps linearly
            // onto the view. For example, a point at X plus half of Width lands at half of the
            // view's width.
            var a = (RectangleF)typeof(CircuitOpenGLView).GetField("_viewableArea", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(View);
            return new PointF((x - a.X) / a.Width * View.Width, (y - a.Y) / a.Height * View.Height);
        }

        /// <summary>A finger down at one circuit point, held for the given time, moved to another and lifted.</summary>
        static void Touch(int x, int y, int hold = 0, int x2 = -1, int y2 = -1)
        {
            PointF a = At(x, y), b = x2 < 0 ? a : At(x2, y2);
            Host.Touch(CircuitView, MotionEventActions.Down, a.X, a.Y);
            Host.Wait(hold);
            // The finger passes the midpoint first, so a drag reports two moves; for a plain tap
            // all three points are the same.
            Host.Touch(CircuitView, MotionEventActions.Move, (a.X + b.X) / 2, (a.Y + b.Y) / 2);
            Host.Touch(CircuitView, MotionEventActions.Move, b.X, b.Y);
            Host.Touch(CircuitView, MotionEventActions.Up, b.X, b.Y);
            if (hold == 0) Host.Wait(310); // the next tap is not a double tap
        }

        /// <summary>
        /// Down and up at one view pixel, with no wait and no move. Two calls in a row therefore
        /// count as a double tap, as the inspector test uses.
        /// </summary>
        static void Tap(int viewId, float x, float y)
        {
            Host.Touch(viewId, MotionEventActions.Down, x, y);
            Host.Touch(viewId, MotionEventActions.Up, x, y);
        }

        /// <summary>
        /// Gives the element count, then the first letter of each selected element's type. For
        /// example, "9:R" means nine elements with only the resistor selected.
        /// </summary>
        static string Selection(CirSim sim) => sim.GetAllElements().Count + ":" + string.Join("", sim.GetSelectedElements().Select(e => e.GetType().Name[0]));

        /// <summary>
        /// In the screen text a view's id name stands after two spaces and before one, so a longer
        /// id containing the name does not match.
        /// </summary>
        static bool Shown(int id) => Host.Screen().Contains("  " + Host.NameOf(id) + " ");

        [Fact]
        public void OpenedCircuitRunsAndTouchesSelectMoveAndWireSavingEachEditForUndo()
        {
            var sim = Open();
            // A freshly opened circuit is titled with the file name without its extension and has
            // nothing to undo.
            Assert.Equal(("Test", false), (Host.Current.Title, sim.CanUndo));
            var t = sim.SimTime;
            Until(() => sim.SimTime > t + 0.05);
            var r = SimulatorTests.Elm<ResistorElm>(sim);
            Assert.Equal(0.005, r.getCurrent(), 6);

            // A tap on the resistor's middle selects it alone and shows the dial.
            Touch(576, 288);
            Assert.Equal("9:R", Selection(sim));
            Assert.True(Shown(Resource.Id.dialView));
            // Dragging the body 64 right moves both ends from x 576 to 640, and the file is
            // rewritten at once.
            Touch(576, 288, 0, 640, 288);
            Assert.Equal("ResistorElm 640,256 640,320", r.ToString());
            Assert.Contains("r 640 256 640 320 0 1000", File.ReadAllText(file));
            // Moved away, the resistor loses its wires, so its current drops to zero.
            Until(() => Math.Abs(r.getCurrent()) < 1e-9);

            // After this menu item the drags draw wires from the old post points at x 576 to the
            // new ones at 640. This rejoins the resistor and brings back 0.005 A.
            Host.Menu(Resource.Id.selectionToolButton);
            Touch(576, 256, 0, 640, 256);
            Touch(576, 320, 0, 640, 320);
            Assert.Contains("w 640 224 640 256 0", File.ReadAllText(file));
            Until(() => Math.Abs(r.getCurrent() - 0.005) < 1e-6);

            // Three undos, for the move and the two wires, restore the template text apart from
            // trailing spaces. A fourth undo has nothing to undo and throws.
            for (var i = 0; i < 3; i++) Host.Menu(Resource.Id.undo);
            Assert.Equal(SimulatorTests.Template.Replace(" \n", "\n"), File.ReadAllText(file).Replace(" \n", "\n"));
            Assert.Throws<InvalidOperationException>(() => Host.Menu(Resource.Id.undo));
            // Leaving the editor saves the texts the OpenGL view drew.
            Host.Back();
            Assert.Contains("\t5V\n", File.ReadAllText(Path.Combine(Host.StorageRoot, "Android", "data", Host.PackageName, "cache", "CircuitView.shapes")));
        }

        [Fact]
        public void PaletteElementLandsWhereTheCircuitWasLastTouched()
        {
            var sim = Open();
            // This tap records the last touched point, where the palette's resistor then lands:
            // its first end at 704,448, its second 64 below.
            Touch(704, 448);
            Host.Menu(Resource.Id.addElementMenuButton);
            Assert.Contains("[11] AddElement_icon ImageView bitmap 100x100  AddElement_text TextView \"Resistor\"", Host.Screen());
            Host.Item(Resource.Id.AddElement_gridView, 11);
            Assert.Equal("EditCircuitActivity", Host.Current.GetType().Name);
            var r = SimulatorTests.Elm<ResistorElm>(sim, 1);
            Assert.Equal("ResistorElm 704,448 704,512", r.ToString());
            Assert.Contains(r.dump(), File.ReadAllText(file));
        }

        [Fact]
        public void ContextMenusCutCopyPasteDuplicateDeleteAndSelect()
        {
            var sim = Open();
            // A 510 ms hold opens the context menu at that point, and the item is then chosen.
            void Menu(int x, int y, int item) { Touch(x, y, 510); Host.Menu(item); }

            Menu(704, 288, Resource.Id.selectAllCircuitMenuButton);
            Assert.Equal("9:VRWWWWWWG", Selection(sim));
            // Nothing has been copied yet, so Paste is not offered.
            Assert.DoesNotContain("Paste", Host.Screen());
            // Tapping an empty spot clears the selection, a tap then selects the resistor, and a
            // hold shows its context menu.
            Touch(704, 288);
            Touch(576, 288);
            Touch(576, 288, 510);
            Assert.Contains("context menu \"Resistor\": cut", Host.Screen());
            // Expanding the selection adds the resistor's two wires.
            Host.Menu(Resource.Id.expandSelectionCircuitMenuButton);
            Assert.Equal("9:RWW", Selection(sim));
            Menu(576, 288, Resource.Id.copyCircuitMenuButton);
            // Cutting removes those three elements, leaving 6 with nothing selected.
            Menu(576, 288, Resource.Id.cutCircuitMenuButton);
            Assert.Equal("6:", Selection(sim));
            Assert.DoesNotContain("r 576", File.ReadAllText(file));

            // Pasting at 704,288 puts the resistor's first end there.
            Menu(704, 288, Resource.Id.pasteCircuitMenuButton);
            Assert.Equal("9:RWW", Selection(sim));
            Assert.Contains("r 704 288 704 352 0 1000", File.ReadAllText(file));
            // Duplicating adds three copies, giving 12; deleting the selected three leaves 11 and
            // hides the dial, because nothing is selected.
            Menu(704, 320, Resource.Id.duplicateCircuitMenuButton);
            Assert.Equal("12:RWW", Selection(sim));
            Menu(704, 320, Resource.Id.deleteCircuitMenuButton);
            Assert.Equal("11:", Selection(sim));
            Assert.False(Shown(Resource.Id.dialView));
            Host.Menu(Resource.Id.undo);
            Assert.Equal(12, sim.GetAllElements().Count);
        }

        [Fact]
        public void DialAndInspectorEditTheElementAndTheCircuitSettings()
        {
            var sim = Open();
            var r = SimulatorTests.Elm<ResistorElm>(sim);
            Touch(576, 288);
            Tap(Resource.Id.dialView, 111, 105); // the dial's digit 3
            // The digit takes the resistance from the template's 1000 to 3000.
            Assert.Equal(3000, r.Resistance);
            Assert.Contains("r 576 256 576 320 0 3000", File.ReadAllText(file));

            Tap(Resource.Id.dialView, 80, 80); // its centre
            Assert.Contains("InspectActivity \"Resistor\"", Host.Screen());
            // Row 0 sets the name, and row 1 takes an expression: 2*3k evaluates to 6000.
            Host.Text(Resource.Id.InspectListView, "Load", 0);
            Host.Text(Resource.Id.InspectListView, "2*3k", 1);
            Assert.Equal(("Load", 6000), (r.Name, r.Resistance));
            Host.Back();
            Assert.Contains("r 576 256 576 320 0 6000", File.ReadAllText(file));
            // One undo brings the resistance back to 3000.
            Host.Menu(Resource.Id.undo);
            Assert.Equal(3000, SimulatorTests.Elm<ResistorElm>(sim).Resistance);
            var p = At(576, 288);
            Tap(CircuitView, p.X, p.Y);
            Tap(CircuitView, p.X, p.Y); // a double tap opens the inspector too
            Assert.Contains("InspectActivity \"Resistor\"", Host.Screen());
            Host.Back();

            // A tap on an empty spot deselects, so the inspect button opens the circuit's
            // settings.
            Touch(704, 448);
            Host.Menu(Resource.Id.inspectButton);
            Assert.Contains("[4] TextView \"Show Current\"  Switch \"\" on", Host.Screen());
            // Row 4 switches Show Current off. Row 2 opens the theme chooser, where White is
            // starred as current, and choice 1 picks Black.
            Host.Item(Resource.Id.InspectListView, 4);
            Host.Item(Resource.Id.InspectListView, 2);
            Assert.Contains("choose: *0 \"White\"", Host.Screen());
            Host.Choose(1);
            Assert.Contains("[2] TextView \"Theme\"  TextView \"Black\"", Host.Screen());
            // Leaving with Up applies the settings to the simulator and saves them in the file's
            // header line.
            Host.Up();
            Assert.Equal((false, "Black"), (sim.ShowDots, sim.ThemeName));
            Assert.StartsWith("$ 0 32 0.00390625 0 5 50 Black", File.ReadAllText(file));
        }

        [Fact]
        public void ResizedDialDrawsItsArrowAtItsNewCentre()
        {
            static string Arrow(Dial d)
            {
                // Takes the first polygon drawn by the dial, rendered as SVG.
                return System.Text.RegularExpressions.Regex.Match(SemiconductorTests.Svg(d.Frame, d.Draw), "<polygon points=\"[^\"]*\"").Value;
            }
            var dial = new Dial { Frame = new RectangleF(0, 0, 160, 160) };
            // The dial is drawn once at 160 by 160 before the resize. After the resize its arrow
            // must match that of a dial made at the new size.
            Arrow(dial);
            dial.Frame = new RectangleF(0, 0, 320, 240);
            Assert.Equal(Arrow(new Dial { Frame = dial.Frame }), Arrow(dial));
        }

        [Fact]
        public void MiniScopeOpensTheScopeScreenAndTheMeterAddsValuesToIt()
        {
            var sim = Open(File.ReadAllText(Path.Combine(Host.AssetsFolder, "Examples", "Switch.cir")));
            Host.Menu(Resource.Id.addElementMenuButton);
            Host.Item(Resource.Id.AddElement_gridView, 26); // a lamp, selected, no scope yet
            Tap(Resource.Id.dialView, 80, 80);
            Tap(Resource.Id.Meter, 100, 68); // the meter's third row makes the scope
            // The meter shows the lamp's resistance.
            Assert.Contains("\"R = 11.54 Ω\"", Host.Screen());
            Host.Back();
            Touch(448, 320);
            // The screen text is polled because the simulation thread updates the reading.
            Until(() => Host.Screen().Contains("\"I = 50 mA\""));

            // Tapping the mini scope opens ScopeActivity, where a formula track is added. The
            // inspector lists it as row 4, and back in the editor the active scope holds 4 tracks.
            Tap(Resource.Id.miniScopeView, 50, 50);
            Host.Menu(Resource.Id.addTrack);
            Host.Text(Resource.Id.formulaEdit, "2*E2.2+1");
            Host.Ok();
            Assert.Contains("ScopeActivity", Host.Screen());
            Host.Menu(Resource.Id.inspect);
            Assert.Contains("[4] TextView \"2*E2.2+1\"", Host.Screen());
            Host.Back();
            Host.Up();
            Assert.Equal(4, sim.ActiveScope.Tracks.Count());
        }

        [Fact]
        public void SubcircuitPickerListsTheCircuitsWithPorts()
        {
            var sim = Open(SimulatorTests.Header(0.00390625) + "290 704 448 704 512 0 \n");
            // Plain.cir is the bare template, while Lib/Port.cir adds one 281 line. Only the
            // latter is offered, by its path relative to the folder, and once chosen the element
            // has one post.
            File.WriteAllText(Path.Combine(Folder, "Plain.cir"), SimulatorTests.Template);
            Directory.CreateDirectory(Path.Combine(Folder, "Lib"));
            File.WriteAllText(Path.Combine(Folder, "Lib", "Port.cir"), SimulatorTests.Template + "281 448 224 384 224 0 1\n");
            Touch(704, 480);
            Host.Menu(Resource.Id.inspectButton);
            Host.Item(Resource.Id.InspectListView, 1);
            Assert.Contains("choose: 0 \"Lib/Port.cir\"", Host.Screen());
            Host.Choose(0);
            var sub = SimulatorTests.Elm<SubcircuitElm>(sim);
            Assert.Equal(("Lib/Port.cir", 1), (sub.CircuitPath, sub.getPostCount()));
            Assert.Contains("[1] TextView \"Circuit\"  TextView \"Lib/Port.cir\"", Host.Screen());
        }

        [Fact]
        public void AccelerometerFollowsTiltAndALeftEditorNeitherRunsNorHearsIt()
        {
            var sim = Open(SimulatorTests.Header(0.00390625) + "201 704 448 768 448 0 5\n");
            var a = SimulatorTests.Elm<AccelerometerElm>(sim);
            // Lying flat gives Z = 5 V. The tilt of 4.903325, half of 9.80665, moves the reading
            // to X = 2.5 V and Z = 0 V.
            Until(() => a.Infos.Contains("Z = 5 V, 0 A"));
            Host.Tilt(4.903325f, 0, 0);
            Until(() => a.Infos.Contains("X = 2.5 V, 0 A") && a.Infos.Contains("Z = 0 V, 0 A"));

            void Left()
            {
                Assert.Equal("ChooseCircuitActivity", Host.Current.GetType().Name);
                var t = sim.SimTime;
                Host.Wait(100);
                Assert.Equal(t, sim.SimTime);
            }
            // The editor is kept so its private state can be read after it is left.
            var editor = Host.Current;
            // Up returns to the chooser, and simulated time must then stand still for 100 ms.
            Host.Up();
            Left();
            // After tilting back to flat, the left editor's stored Z must still be 0, so it no
            // longer receives sensor readings.
            Host.Tilt(0, 0, 9.80665f);
            var values = (double[])typeof(EditCircuitActivity).GetField("_accelValues", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(editor);
            Assert.Equal(0, values[2], 3);
            // The circuit is reopened and left again with Back, and once more it must not run.
            Host.Item(Resource.Id.listView1, 1);
            sim = View.Circuit;
            Host.Back();
            Left();
        }

        [Fact]
        public void MicrophoneToneReachesTheSpeakerTrack()
        {
            Open(SimulatorTests.Header(0.00390625) + "269 704 448 704 512 0 2.192 1\n285 768 448 768 512 0 8\nw 704 448 768 448 0\nw 704 512 768 512 0\ng 704 512 704 576 0\n");
            // Waits until the screen text shows that the audio track has been created.
            Until(() => Host.Screen().Contains("audio track 44100 Hz"));
            Host.Sound(440, 0.5f, 1000);
            // Half scale on the microphone's 2.192 V peak, over the 5 V range: 7182 of 32767.
            var screens = "";
            // The screen text is gathered across polls because the peak may be shown only briefly.
            Until(() => (screens += Host.Screen()).Contains("their peak 7182"));
        }
    }
}
