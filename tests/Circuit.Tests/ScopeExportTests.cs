/*
 * Attaches scopes to a simulated 5 V, 50 Hz source across a 1k resistor and checks what they
 * record, save and draw. The tests cover sample history against the sine, expression tracks, the
 * scope line written into a dump and read back, the SVG drawn with its scale labels, and the
 * scope's edit values. The last test checks the SVG and HTML exporters on the template circuit.
 * ScopeOn is the shared setup: it adds a scope to the simulator and puts a permanent voltage track
 * on the resistor. Each test then steps the simulator so the scope collects values.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Circuit.Elements;
using Xunit;

namespace Circuit.Tests
{
    public class ScopeExportTests
    {
        // 5 V, 50 Hz across a 1k resistor whose top node is the source's + side.
        static readonly string Ac =
            SimulatorTests.Header(0.0001) +
            "v 0 64 0 0 0 1 50 5 0 0 0.5\n" +
            "r 64 0 64 64 0 1000\n" +
            "w 0 0 64 0 0\n" +
            "w 0 64 64 64 0\n" +
            "g 0 64 0 128 0\n";

        /// <summary>
        /// Adds the scope to the simulator before placing a permanent track on the first resistor's
        /// voltage difference; r is returned for later lookups.
        /// </summary>
        static Scope ScopeOn(CirSim sim, out ResistorElm r)
        {
            r = SimulatorTests.Elm<ResistorElm>(sim);
            var s = new Scope();
            sim.AddScope(s);
            s.AddTrack(r, CircuitElm.SCOPE_VOLTAGE_DIFF, ScopeTrackRetentionPolicy.Permanent, null);
            return s;
        }

        [Fact]
        public void NodeTrackFollowsTheSine()
        {
            var sim = SimulatorTests.Run(Ac);
            var s = ScopeOn(sim, out var r);
            // 500 steps of 0.1 ms, 50 ms of history.
            for (int i = 0; i < 500; i++) sim.Update(true);
            var tr = s.GetTrack(r, CircuitElm.SCOPE_VOLTAGE_DIFF);
            // Age 0 is the newest sample; Time(age) gives the time it was taken, so each stored
            // value matches the sine at that time.
            for (int age = 0; age < 250; age++) {
                var t = s.TimeGraph.Time(age);
                Assert.Equal(5 * Math.Sin(2 * Math.PI * 50 * t), tr.Values.Hist(age), 6);
            }
            Assert.Equal(5, tr.MaxValue, 2);
            Assert.Equal(-5, tr.MinValue, 2);
            Assert.Equal(50, tr.Frequency, 0);
            Assert.Equal(sim.SimTime, s.TimeGraph.Time(0), 12);
        }

        [Fact]
        public void ExpressionTrackComputesFromElementAndTime()
        {
            var sim = SimulatorTests.Run(Ac);
            var s = ScopeOn(sim, out var r);
            // E1.2 names an element and one of its values by index; it follows the source's sine,
            // so the difference stays 0 at every step.
            var e = Expression.Parse("5*sin(2*pi*50*t) - E1.2", sim.GetAllElements(), CultureInfo.InvariantCulture);
            var tr = s.AddTrack(e, ScopeTrackRetentionPolicy.Permanent);
            for (int i = 0; i < 37; i++) {
                sim.Update(true);
                Assert.Equal(0, tr.Value, 9);
            }
            // The resistor track and the expression track.
            Assert.Equal(2, s.Tracks.Count);
        }

        [Fact]
        public void ScopeLineSurvivesDumpAndRead()
        {
            var sim = SimulatorTests.Run(Ac);
            // Header leaves the second dump line empty when there are no scopes.
            Assert.Equal("", sim.DumpCircuit().Split('\n')[1]);
            var s = ScopeOn(sim, out var r);
            s.AddTrack(Expression.Parse("2 * E1.1", sim.GetAllElements(), CultureInfo.InvariantCulture),
                ScopeTrackRetentionPolicy.Permanent).ToggleTrigger(0.5);
            s.SetSelectedElementTracks(SimulatorTests.Elm<VoltageElm>(sim)); // auto tracks are not saved
            var dump = sim.DumpCircuit();
            var line = dump.Split('\n')[1];
            // The scope line lists the resistor track as E1.2, then the expression escaped for the
            // URL ("2 * E1.1" becomes "2%20%2A%20E1.1"), then the trigger settings as name=value
            // pairs.
            Assert.StartsWith("E1.2 ", line);
            Assert.Contains("2%20%2A%20E1.1 ", line);
            Assert.Contains("&TriggerLevel=0.5&TriggerEvent=1", line);

            // Reading the dump back rebuilds both saved tracks and the trigger level, and dumps
            // the same text.
            var sim2 = SimulatorTests.Run(dump);
            var s2 = sim2.ActiveScope;
            Assert.Equal(2, s2.Tracks.Count);
            Assert.NotNull(s2.GetTrack(SimulatorTests.Elm<ResistorElm>(sim2), CircuitElm.SCOPE_VOLTAGE_DIFF));
            Assert.Equal(0.5, s2.Tracks[1].UserTrigger.Level);
            Assert.Equal(dump, sim2.DumpCircuit());

            // A dump without the line leaves no tracks on the replaced elements.
            sim2.ReadDump(Ac);
            Assert.Empty(s2.Tracks);
        }

        [Fact]
        public void ScopeDrawsGridLabelsAndTraceAndEditsItsSettings()
        {
            var sim = SimulatorTests.Run(Ac);
            var s = ScopeOn(sim, out var r);
            for (int i = 0; i < 300; i++) sim.Update(true);
            s.Frame = new System.Drawing.RectangleF(0, 0, 400, 200);
            s.DrawBackground = true;
            var svg = SemiconductorTests.Svg(s.Frame, s.Draw);
            Assert.Contains(">2.5V/div<", svg);   // +-5 V on 4 round divisions
            Assert.Contains(">3.2 ms/div<", svg); // 256 samples of 0.1 ms on 8 divisions
            // Parse throws if the drawn SVG is not well-formed XML.
            XDocument.Parse(svg);

            var eis = s.EditValues.ToList();
            Assert.Equal(2, eis.Count);
            // The first edit value sets the number of displayed samples; clearing the second's
            // checkbox hides track 0.
            eis[0].Value = 100;
            s.SetEditValue(eis[0]);
            eis[1].checkbox.Checked = false;
            s.SetEditValue(eis[1]);
            Assert.Equal(100, s.TimeGraph.NumDisplaySamples);
            Assert.True(s.Tracks[0].Hidden);
        }

        [Fact]
        public void SvgExportIsADocumentAndHtmlExportHoldsTheSvgAndThePartsList()
        {
            var sim = SimulatorTests.Run(SimulatorTests.Template);
            Assert.Equal("svg", XDocument.Parse(Export(sim, "SVG")).Root.Name.LocalName);
            var html = Export(sim, "HTML");
            Assert.Contains("<svg", html);
            Assert.Contains("viewBox=\"432 221 153 207\"", html); // down past the ground's last bar at y 426
            Assert.Contains("<h2>Parts List</h2>", html);
            Assert.Contains("<tr><td>Resistor</td><td>Resistance (\u03a9) = 1k</td><td>1</td>", html);
            // Wires are left out of the parts list.
            Assert.DoesNotContain("<td>Wire</td>", html);
        }

        static string Export(CirSim sim, string name)
        {
            var ms = new MemoryStream();
            // Single throws unless exactly one exporter has this display name; the stream is
            // rewound so the reader starts at the beginning.
            Exporter.GetAll().Single(x => x.DisplayName == name).ExportAsync(sim, ms).Wait();
            ms.Position = 0;
            return new StreamReader(ms).ReadToEnd();
        }
    }
}
