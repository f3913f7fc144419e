/*
 * Tests that a circuit dump can embed another saved dump as a subcircuit element, which
 * SubcircuitRepo resolves either from files under RootFolder or from names given to Save. Each
 * test builds a top-level dump from Header plus Place, runs it with SimulatorTests.Run and reads
 * the mid-point voltage through Out. With the 1k over 3k divider, a 10 V rail gives 10 × 3000 /
 * 4000 = 7.5 V.
 */
using System;
using System.IO;
using Circuit;
using Circuit.Elements;
using Xunit;
using static Circuit.Tests.SimulatorTests;

namespace Circuit.Tests
{
    public class SubcircuitTests
    {
        // Port 1 feeds 1k over 3k to the inner ground; port 2 is the mid point.
        static readonly string Divider = Header(0.001) +
            "281 0 0 -64 0 0 1\n" +
            "r 0 0 0 64 0 1000\n" +
            "r 0 64 0 128 0 3000\n" +
            "281 0 64 64 64 0 2\n" +
            "g 0 128 0 192 0\n";

        // A rail of v volts on the subcircuit's first post; its posts sit one grid left and right
        // of x, one grid below y.
        static string Place(string path, int x, double v)
        {
            // The path is escaped with Uri.EscapeDataString so it stays one space-free token in
            // the dump line; for example, Lib/Div.cir becomes Lib%2FDiv.cir.
            return "R " + (x - 32) + " 32 " + (x - 96) + " 32 0 0 1 " + v + " 0 0 0.5\n" +
                "290 " + x + " 0 " + x + " 64 0 " + Uri.EscapeDataString(path) + "\n";
        }

        static double Out(CirSim sim, int i)
        {
            // Reads post port index 1 of the i-th subcircuit element, which is the divider's
            // second port at its mid point.
            return SimulatorTests.Elm<SubcircuitElm>(sim, i).GetPostPort(1).getVoltageDiff();
        }

        [Fact]
        public void SavedDividerFileGivesItsMidVoltageAtItsPort()
        {
            var root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(root, "Lib"));
            File.WriteAllText(Path.Combine(root, "Lib", "Div.cir"), Divider);
            // RootFolder is static, so the finally block sets it back to null and removes the
            // folder even when the assertion fails.
            SubcircuitRepo.RootFolder = root;
            try {
                var sim = SimulatorTests.Run(Header(0.001) + Place("Lib/Div.cir", 256, 10));
                Assert.Equal(7.5, Out(sim, 0), 9);
            } finally {
                SubcircuitRepo.RootFolder = null;
                Directory.Delete(root, true);
            }
            Assert.True(CircuitRepositoryEx.DumpContainsPorts(Divider));
            Assert.False(CircuitRepositoryEx.DumpContainsPorts(SimulatorTests.Template));
        }

        [Fact]
        public void TwoInstancesOfOneSubcircuitKeepTheirOwnNodes()
        {
            new SubcircuitRepo().Save("TwoDiv", Divider);
            // Rails of 10 V and 4 V give 7.5 V and 3 V, which holds only if each instance gets its
            // own inner nodes.
            var sim = SimulatorTests.Run(Header(0.001) + Place("TwoDiv", 256, 10) + Place("TwoDiv", 512, 4));
            Assert.Equal(7.5, Out(sim, 0), 9);
            Assert.Equal(3, Out(sim, 1), 9);
        }

        [Fact]
        public void ChangedSavedSubcircuitReloadsWithItsNewPorts()
        {
            var repo = new SubcircuitRepo();
            repo.Save("Grow", Header(0.001) + "281 0 0 -64 0 0 1\nr 0 0 0 64 0 1000\ng 0 64 0 128 0\n");
            var sim = SimulatorTests.Run(Header(0.001) + Place("Grow", 256, 10));
            var old = SimulatorTests.Elm<SubcircuitElm>(sim).GetPostPort(0);
            repo.Save("Grow", Divider);
            // Saving again does not change the running sim by itself. Marking it for analysis and
            // then updating rebuilds the instance with the second port and deletes the old port
            // object.
            sim.SetNeedsAnalysis();
            sim.Update(true);
            Assert.False(sim.HasError, sim.ErrorMessage);
            Assert.Equal(7.5, Out(sim, 0), 9);
            Assert.True(old.IsDeleted);
            var port = SimulatorTests.Elm<SubcircuitElm>(sim).GetPostPort(1);
            sim.ReadDump(Header(0.001));
            Assert.True(port.IsDeleted);
        }

        [Fact]
        public void SubcircuitHoldingItselfStopsNesting()
        {
            // The saved dump places itself again; the 7.5 V result shows that nesting stops
            // instead of recursing.
            new SubcircuitRepo().Save("Self", Divider + "290 256 256 256 320 0 Self\n");
            Assert.Equal(7.5, Out(SimulatorTests.Run(Header(0.001) + Place("Self", 256, 10)), 0), 9);
        }
    }
}
