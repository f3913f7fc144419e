using System.Linq;
using Circuit;
using Circuit.Elements;
using Xunit;
using static Circuit.Tests.SimulatorTests;

namespace Circuit.Tests
{
    /// <summary>
    /// Gates and chips driven by rails. Pins sit 32 apart: a chip's west pins go down from its
    /// point1, east pins are (sizeX + 1) * 32 to the right (a 14- or 16-pin DIP: x = 128, pin
    /// n - 1 at the top). Outputs are read through 100 kΩ probes to ground.
    /// </summary>
    public class ChipTests
    {
        static string Rail(int x, int y, double v)
        {
            return "R " + x + " " + y + " " + (x - 32) + " " + y + " 0 0 40 " + CircuitElm.DV(v) + " 0 0 0.5 \n";
        }

        static string Probe(int x, int y)
        {
            return "r " + x + " " + y + " " + x + " " + (y + 16) + " 0 100000\ng " + x + " " + (y + 16) + " " + x + " " + (y + 48) + " 0\n";
        }

        static double Out(CirSim sim, int probe)
        {
            return Elm<ResistorElm>(sim, probe).getVoltageDiff();
        }

        static void Set(CirSim sim, int rail, double v, int steps = 3)
        {
            var ei = Elm<RailElm>(sim, rail).GetEditValues().First();
            ei.Value = v;
            sim.SetEditValue(ei);
            Step(sim, steps);
        }

        [Theory]
        [InlineData(150, "0001")]
        [InlineData(151, "1110")]
        [InlineData(152, "0111")]
        [InlineData(153, "1000")]
        public void GatesFollowTheirTruthTables(int type, string table)
        {
            for (int i = 0; i < 4; i++) {
                var sim = Run(Header(0.001) + type + " 0 0 96 0 0 2\n" + Rail(0, -32, 5 * (i >> 1)) + Rail(0, 32, 5 * (i & 1)) + Probe(96, 0), 2);
                Assert.Equal(table[i] == '1' ? 5 : 0, Out(sim, 0), 6);
            }
        }

        [Fact]
        public void JKFlipFlopTogglesOnFallingClockEdges()
        {
            var sim = Run(Header(0.001) + "156 0 0 0 64 0\n" + Rail(0, 0, 5) + Rail(0, 32, 0) + Rail(0, 64, 5) + Probe(96, 0) + Probe(96, 64), 2);
            Assert.Equal(0, Out(sim, 0), 6);
            Assert.Equal(5, Out(sim, 1), 6);
            Set(sim, 1, 5);
            Assert.Equal(0, Out(sim, 0), 6);
            Set(sim, 1, 0);
            Assert.Equal(5, Out(sim, 0), 6);
            Assert.Equal(0, Out(sim, 1), 6);
            Set(sim, 1, 5);
            Set(sim, 1, 0);
            Assert.Equal(0, Out(sim, 0), 6);
        }

        [Fact]
        public void BcdDecoderLightsTheSegmentsOfFive()
        {
            // Inputs D, C, B, A go down the west side; segments a to g down the east side.
            var probes = string.Concat(Enumerable.Range(0, 7).Select(k => Probe(96, 32 * k)));
            var sim = Run(Header(0.001) + "202 0 0 0 64 0\n" + Rail(0, 32, 5) + Rail(0, 96, 5) + probes, 2);
            var lit = string.Concat(Enumerable.Range(0, 7).Select(k => Out(sim, k) > 2.5 ? "1" : "0"));
            Assert.Equal("1011011", lit);
        }

        [Fact]
        public void Ttl7400NandsItsInputsOnlyWhenPowered()
        {
            foreach (var vcc in new[] { 5.0, 3.0 }) {
                var sim = Run(Header(0.001) + "274 0 0 0 64 0 7400\n" + Rail(128, 0, vcc) + "g 0 192 0 224 0\n" +
                    Rail(0, 0, 5) + Rail(0, 32, 5) + Rail(0, 96, 5) + Probe(0, 64) + Probe(0, 160), 3);
                Assert.Equal(0, Out(sim, 0), 6);
                Assert.Equal(vcc == 5 ? 5 : 0, Out(sim, 1), 6);
            }
        }

        [Fact]
        public void Cmos4001ThresholdAndHighFollowTheSupply()
        {
            // VDD 10 V: true above 7 V, high outputs at 10 V.
            var sim = Run(Header(0.001) + "275 0 0 0 64 0 4001\n" + Rail(128, 0, 10) + "g 0 192 0 224 0\n" +
                Rail(0, 0, 6) + Probe(0, 64), 3);
            Assert.Equal(10, Out(sim, 0), 6);
            Set(sim, 1, 8);
            Assert.Equal(0, Out(sim, 0), 6);
        }

        [Fact]
        public void D7474PresetSetsAndClearResets()
        {
            // CLR1 (0,0), PR1 (0,96), Q1 (0,128), Q1-bar (0,160); GND (0,192), VCC (128,0).
            var sim = Run(Header(0.001) + "274 0 0 0 64 0 7474\n" + Rail(128, 0, 5) + "g 0 192 0 224 0\n" +
                Rail(0, 0, 5) + Rail(0, 96, 0) + Probe(0, 128) + Probe(0, 160), 3);
            Assert.Equal(5, Out(sim, 0), 6);
            Assert.Equal(0, Out(sim, 1), 6);
            Set(sim, 2, 5, 1);
            Set(sim, 1, 0);
            Assert.Equal(0, Out(sim, 0), 6);
            Assert.Equal(5, Out(sim, 1), 6);
        }

        [Fact]
        public void LoadedChipShowsItsChipNameAsItsLabel()
        {
            Assert.Contains(">7474<", SemiconductorTests.Svg(Run(Header(0.001) + "274 0 0 0 64 0 7474\n")));
        }

        [Fact]
        public void Shift74595OutputEnableDisablesAndRestoresTheOutputsAndQ7SShowsTheEighthBit()
        {
            // East side from the top: VCC, Q0, DS, OE, STCP, SHCP, MR, Q7S; GND at (0,224).
            var sim = Run(Header(0.001) + "274 0 0 0 64 0 74595\n" + Rail(128, 0, 5) + "g 0 224 0 256 0\n" +
                Rail(128, 64, 5) + Rail(128, 96, 0) + Rail(128, 128, 0) + Rail(128, 160, 0) + Rail(128, 192, 5) +
                Probe(128, 32) + Probe(128, 224), 3);
            Set(sim, 4, 5);
            Set(sim, 4, 0);
            Assert.Equal(0, Out(sim, 0), 6);
            Set(sim, 3, 5);
            Assert.Equal(5, Out(sim, 0), 6);
            Set(sim, 2, 5);
            Assert.Equal(0, Out(sim, 0), 3);
            Set(sim, 2, 0, 0);
            for (int i = 0; i < 2; i++) {
                System.Threading.Thread.Sleep(20);
                sim.Update(false); // as the updater does: many steps in one call
            }
            Assert.Equal(5, Out(sim, 0), 6);
            Set(sim, 1, 0);
            for (int i = 1; i < 8; i++) {
                Assert.Equal(0, Out(sim, 1), 6);
                Set(sim, 4, 5);
                Set(sim, 4, 0);
            }
            Assert.Equal(5, Out(sim, 1), 6);
        }

        [Fact]
        public void Shift74166ClockInhibitHoldsTheRegister()
        {
            // West from the top: DS, P0-P3, CP2, CP1, GND; east: VCC, PE, P7, Q7, P6, P5, P4, MR.
            var sim = Run(Header(0.001) + "274 0 0 0 64 0 74166\n" + Rail(128, 0, 5) + "g 0 224 0 256 0\n" + Rail(128, 32, 5) +
                Rail(128, 224, 5) + Rail(0, 0, 0) + Rail(0, 160, 5) + Rail(0, 192, 0) + Probe(128, 96), 3);
            Set(sim, 3, 5); // DS high after the first step's edge of CP2 shifted in a 0
            for (int n = 1; n <= 16; n++) {
                if (n == 9) Set(sim, 4, 0); // CP2, the clock inhibit, goes low
                Set(sim, 5, 5);
                Set(sim, 5, 0);
                Assert.Equal(n == 16 ? 5 : 0, Out(sim, 0), 6);
            }
        }

        [Fact]
        public void Counter7493CountsUpOnFallingEdges()
        {
            // INB (0,0), VCC (0,128); GND (128,128), QD (128,96), QB (128,160), QC (128,192).
            var sim = Run(Header(0.001) + "274 0 0 0 64 0 7493\n" + Rail(0, 128, 5) + "g 128 128 128 160 0\n" + Rail(0, 0, 0) +
                Probe(128, 160) + Probe(128, 192) + Probe(128, 96), 3);
            for (int n = 1; n <= 5; n++) {
                Set(sim, 1, 5);
                Set(sim, 1, 0, 4); // QC and QD follow one step after the stage before
                int count = Enumerable.Range(0, 3).Sum(k => Out(sim, k) > 2.5 ? 1 << k : 0);
                Assert.Equal(n, count);
            }
        }

        [Fact]
        public void Regulator7805HoldsFiveVoltsAboveItsDropout()
        {
            // IN (0,0), OUT (128,0), GND (64,64).
            var sim = Run(Header(0.001) + "278 0 0 0 64 0\n" + Rail(0, 0, 12) + "g 64 64 64 96 0\n" + Probe(128, 0), 2);
            Assert.Equal(5, Out(sim, 0), 6);
            Set(sim, 0, 7);
            Assert.Equal(0, Out(sim, 0), 6);
        }

        [Fact]
        public void AccelerometerAndArduinoDriveTheirOutputs()
        {
            // Accelerometer X at (96,0); the Arduino's 3V3 pin is the fifth west pin.
            var sim = new CirSim(new NoCircuitRepo());
            sim.GetCurrentAccel = a => a[0] = 0.5;
            sim.ReadDump(Header(0.001) + "201 0 0 0 64 0 4\n" + Probe(96, 0) + "242 0 256 0 320 0 \n" + Probe(0, 384));
            sim.Update(true);
            Assert.False(sim.HasError, sim.ErrorMessage);
            Assert.Equal(2, Out(sim, 0), 6);
            Assert.Equal(3.3, Out(sim, 1), 6);
        }

        [Fact]
        public void ArduinoControllerTakesASourceWithoutAnInterpreter()
        {
            // Nothing supplies a script engine, so a new source leaves the controller idle.
            var c = GenericChipControllers.Activate("Arduino", "Uno");
            c.SetSource("void setup()\n{\n}\n\nvoid loop()\n{\n}");
            Assert.False(c.Execute(0.001, new ChipElm.Pin[0]));
        }

        [Fact]
        public void FlipXMovesTheWestPinsEast()
        {
            var sim = new CirSim(new NoCircuitRepo());
            sim.ReadDump(Header(0.001) + "156 0 0 0 64 0\n");
            var jk = sim.GetAllElements().Single();
            var ei = jk.GetEditValues().First();
            ei.checkbox.Checked = true;
            sim.SetEditValue(ei);
            Assert.Equal(new CircuitPoint(96, 0), jk.getPost(0));
            Assert.Equal(new CircuitPoint(0, 0), jk.getPost(3));
            Assert.StartsWith("156 0 0 0 64 1024", jk.dump());
        }
    }
}
