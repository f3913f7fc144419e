using System;
using System.Linq;
using Circuit;
using Circuit.Elements;
using Xunit;

namespace Circuit.Tests
{
    public class SimulatorTests
    {
        public const string Template =
            "$ 1 32 0.00390625 0 5 50 White 1024 1024 false\n" +
            "\n" +
            "v 448 320 448 256 0 0 1 5 0 0 0.5 \n" +
            "r 576 256 576 320 0 1000\n" +
            "w 576 320 576 352 0\n" +
            "w 576 352 448 352 0\n" +
            "w 448 352 448 320 0\n" +
            "w 576 256 576 224 0\n" +
            "w 576 224 448 224 0\n" +
            "w 448 224 448 256 0\n" +
            "g 448 352 448 416 0\n";

        public static CirSim Run(string dump, int steps = 1)
        {
            var sim = new CirSim(new NoCircuitRepo());
            sim.ReadDump(dump);
            for (int i = 0; i < steps; i++) {
                sim.Update(true);
            }
            Assert.False(sim.HasError, sim.ErrorMessage);
            return sim;
        }

        public static T Elm<T>(CirSim sim, int i = 0) where T : CircuitElm
        {
            return sim.GetAllElements().OfType<T>().ElementAt(i);
        }

        [Fact]
        public void TemplateCircuitDrivesFiveMilliampsAndDumpsItselfBack()
        {
            var sim = Run(Template);
            Assert.Equal(0.005, Elm<ResistorElm>(sim).getCurrent(), 9);
            Assert.Equal(5, Elm<VoltageElm>(sim).getVoltageDiff(), 9);
            Assert.Equal(Template, sim.DumpCircuit());
        }

        [Fact]
        public void DividerGivesItsMidVoltage()
        {
            var sim = Run("$ 1 32 0.001 0 5 50 White 1024 1024 false\n\n" +
                "R 0 0 0 -64 0 0 1 10 0 0 0.5 \n" +
                "r 0 0 0 64 0 1000\n" +
                "r 0 64 0 128 0 3000\n" +
                "g 0 128 0 192 0\n");
            Assert.Equal(2.5, Elm<ResistorElm>(sim).getVoltageDiff(), 9);
            Assert.Equal(2.5e-3, Elm<ResistorElm>(sim, 1).getCurrent(), 9);
        }

        [Fact]
        public void AcSourceFollowsItsSine()
        {
            var sim = Run("$ 1 32 0.001 0 5 50 White 1024 1024 false\n\n" +
                "v 0 64 0 0 0 1 50 2 0 0 0.5 \n" +
                "r 0 0 64 0 0 100\n" +
                "w 64 0 64 64 0\n" +
                "w 64 64 0 64 0\n" +
                "g 0 64 0 128 0\n", 5);
            double t = sim.SimTime;
            Assert.Equal(2 * Math.Sin(2 * Math.PI * 50 * t), Elm<ResistorElm>(sim).getVoltageDiff(), 6);
        }

        [Fact]
        public void DependentSourceFollowsItsFormula()
        {
            var sim = Run("$ 1 32 0.01 0 5 50 White 1024 1024 false\n\n" +
                "v 0 64 0 0 0 6 1 5 0 0 0.5 " + Uri.EscapeDataString("2*t+1") + "\n" +
                "r 0 0 64 0 0 100\n" +
                "w 64 0 64 64 0\n" +
                "w 64 64 0 64 0\n" +
                "g 0 64 0 128 0\n", 11);
            Assert.Equal(2 * sim.SimTime + 1, Elm<ResistorElm>(sim).getVoltageDiff(), 6);
            // A minus after an element reference is subtraction; after a number's exponent it is
            // the exponent's sign.
            var r = Elm<ResistorElm>(sim);
            r.Name = "R1";
            var elms = new System.Collections.Generic.List<CircuitElm> { r };
            var inv = System.Globalization.CultureInfo.InvariantCulture;
            Assert.Equal(r.getVoltageDiff() - 1, Expression.Parse("R1.vd-1", elms, inv).Eval(0), 9);
            Assert.Equal(r.getVoltageDiff() - 1, Expression.Parse("E0.2-1", elms, inv).Eval(0), 9);
            Assert.Equal(1.5e-3, Expression.Parse("1.5e-3", elms, inv).Eval(0), 12);
        }

        [Fact]
        public void SwitchOpensAndClosesItsBranch()
        {
            var sim = Run("$ 1 32 0.01 0 5 50 White 1024 1024 false\n\n" +
                "R 0 0 0 -64 0 0 1 10 0 0 0.5 \n" +
                "s 0 0 0 64 0 0 false\n" +
                "r 0 64 0 128 0 100\n" +
                "g 0 128 0 192 0\n");
            Assert.Equal(0.1, Elm<ResistorElm>(sim).getCurrent(), 9);
            var sw = Elm<SwitchElm>(sim);
            sw.toggle(new CircuitElm[] { sw });
            sim.SetNeedsAnalysis();
            sim.Update(true);
            Assert.False(sim.HasError);
            Assert.Equal(0, Elm<ResistorElm>(sim).getCurrent(), 9);
        }

        [Fact]
        public void ErrorsAreReported()
        {
            string message = null;
            var sim = new CirSim(new NoCircuitRepo());
            sim.Error += (s, e) => message = e.Message;
            sim.ReadDump("$ 1 32 0.01 0 5 50 White 1024 1024 false\n\nv 0 64 0 0 0 0 1 5 0 0 0.5 \nr 0 0 0 64 0 100\n");
            sim.Update(true);
            Assert.True(sim.HasError);
            Assert.Equal("No ground!", message);

            sim.ReadDump("$ 1 32 0.01 0 5 50 White 1024 1024 false\n\nv 0 64 0 0 0 0 1 5 0 0 0.5 \nw 0 0 0 64 0\ng 0 64 0 128 0\n");
            sim.Update(true);
            Assert.True(sim.HasError);
            Assert.IsType<VoltageElm>(sim.ErrorElement);

            // Parallel wires and a second ground on a grounded node are no loop.
            Run("$ 1 32 0.01 0 5 50 White 1024 1024 false\n\nv 0 64 0 0 0 0 1 5 0 0 0.5 \nr 0 0 64 0 0 100\n" +
                "w 64 0 64 64 0\nw 64 0 64 64 0\nw 64 64 0 64 0\ng 0 64 0 128 0\ng 64 64 64 128 0\n");
        }

        [Fact]
        public void EachBasicElementRoundTripsThroughItsDump()
        {
            var lines = new[] {
                "v 0 64 0 0 0 2 40 2.5 2.5 0 0.25 ",
                "R 0 0 0 -64 0 1 1000 5 0 0 0.5 ",
                "A 64 64 64 0 0 0 1 5 0 0 0.5  1 10 2000 1 100",
                "s 0 0 0 64 0 1 true",
                "x 0 0 32 0 9 24 Two%20words",
                "299 0 0 64 64 0 3 1 0 V1.vd%2A2",
                "r 0 0 0 64 0 4700",
                "w 0 0 64 0 0",
                "g 0 0 0 64 0",
                "90 0 0 0 64 0 1000 440",
                "280 0 0 0 64 0 1000 300 3000",
                "279 0 0 0 64 0 300 40",
                "269 0 0 0 64 0",
            };
            foreach (var line in lines) {
                var sim = new CirSim(new NoCircuitRepo());
                var e = ElementFactory.Create(sim, line);
                Assert.NotNull(e);
                var again = ElementFactory.Create(sim, e.dump());
                Assert.Equal(e.dump(), again.dump());
            }
            // Names survive a dump and read, as expressions refer to them.
            var named = new CirSim(new NoCircuitRepo());
            named.ReadDump(Template);
            named.GetAllElements()[1].Name = "R 1";
            var text = named.DumpCircuit();
            named.ReadDump(text);
            Assert.Equal("R 1", named.GetAllElements()[1].Name);
            Assert.Equal(text, named.DumpCircuit());
        }
    }
}
