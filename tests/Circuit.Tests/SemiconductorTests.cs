using System;
using System.Drawing;
using System.IO;
using Circuit;
using Circuit.Elements;
using CrossGraphics;
using Xunit;
using static Circuit.Tests.SimulatorTests;

namespace Circuit.Tests
{
    public class SemiconductorTests
    {
        static string Rail(int x, int y, double v)
        {
            return "R " + x + " " + y + " " + x + " " + (y - 64) + " 0 0 1 " + CircuitElm.DV(v) + " 0 0 0.5\n";
        }

        /// <summary>
        /// A source of v volts, a 1k resistor and a two-post element to ground, in that order.
        /// </summary>
        static CirSim Series(string elm, double v)
        {
            return SimulatorTests.Run(Header(0.001) + Rail(0, 0, v) + "r 0 0 0 64 0 1000\n" + elm + " 0 64 0 128 0\ng 0 128 0 192 0\n", 20);
        }

        [Fact]
        public void DiodeConductsForwardAtItsDropAndBlocksBackwards()
        {
            var d = SimulatorTests.Elm<DiodeElm>(Series("d", 5));
            Assert.InRange(d.getVoltageDiff(), 0.6, 0.7);
            Assert.Equal((5 - d.getVoltageDiff()) / 1000, d.getCurrent(), 6);
            Assert.InRange(SimulatorTests.Elm<DiodeElm>(Series("d", -5)).getCurrent(), -1e-9, 0);
        }

        [Fact]
        public void ZenerClampsAtItsVoltage()
        {
            var z = SimulatorTests.Elm<ZenerElm>(Series("z", -12));
            Assert.InRange(z.getVoltageDiff(), -5.65, -5.5);
            Assert.InRange(SimulatorTests.Elm<ZenerElm>(Series("z", -4)).getCurrent(), -1e-6, 0);
        }

        [Fact]
        public void LedLightsAtItsCurrent()
        {
            var sim = Series("162", 15);
            Assert.InRange(SimulatorTests.Elm<LedElm>(sim).getVoltageDiff(), 2.1, 2.2);
            string lit = "fill=\"rgb(0,212,0)\"";
            Assert.Contains(lit, Svg(sim));
            Assert.DoesNotContain(lit, Svg(Series("162", 2)));
        }

        internal static string Svg(CirSim sim)
        {
            return Svg(new RectangleF(-100, -100, 300, 300), sim.Draw);
        }

        /// <summary>What the drawing writes as an SVG picture of the given bounds.</summary>
        internal static string Svg(RectangleF bounds, Action<IGraphics> draw)
        {
            var w = new StringWriter();
            var g = new SvgGraphics(w, bounds);
            g.BeginDrawing();
            draw(g);
            g.EndDrawing();
            return w.ToString();
        }

        /// <summary>
        /// The load current when a three-post element at (0,0)-(64,0) switches a 1k load from 10 V,
        /// its control post driven through 10k from gate volts. P types have the supply on the
        /// source or emitter and the load to ground.
        /// </summary>
        static double Load(string elm, bool p, double gate)
        {
            string drain = p ? "r 64 -32 64 -96 0 1000\ng 64 -96 64 -160 0\n" : Rail(64, -96, 10) + "r 64 -96 64 -32 0 1000\n";
            string source = p ? Rail(64, 96, 10) + "w 64 96 64 32 0\n" : "g 64 32 64 96 0\n";
            var sim = SimulatorTests.Run(Header(0.001) + drain + elm + "\n" + source + Rail(-64, 0, gate) + "r -64 0 0 0 0 10000\n", 20);
            return Math.Abs(SimulatorTests.Elm<ResistorElm>(sim).getCurrent());
        }

        [Theory]
        [InlineData("t 0 0 64 0 0 1", false, 5, 0)]
        [InlineData("t 0 0 64 0 0 -1", true, 5, 10)]
        [InlineData("f 0 0 64 0 0", false, 10, 0)]
        [InlineData("f 0 0 64 0 1", true, 0, 10)]
        [InlineData("j 0 0 64 0 0", false, 0, -10)]
        [InlineData("j 0 0 64 0 1", true, 10, 20)]
        public void TransistorsSwitchALoad(string elm, bool p, double on, double off)
        {
            Assert.InRange(Load(elm, p, on), 0.007, 0.0101);
            Assert.InRange(Load(elm, p, off), 0, 1e-6);
        }

        [Fact]
        public void ScrLatchesAfterItsGatePulse()
        {
            // Anode fed from 10 V through 100 ohms; the gate through 1k and an open switch from 5 V.
            var sim = SimulatorTests.Run(Header(0.001) + Rail(0, 0, 10) + "r 0 0 0 64 0 100\n177 0 64 0 128 0\ng 0 128 0 192 0\n" +
                Rail(96, 128, 5) + "s 96 128 64 128 0 1 false\nr 64 128 32 128 0 1000\n", 3);
            var load = SimulatorTests.Elm<ResistorElm>(sim);
            var gate = SimulatorTests.Elm<SwitchElm>(sim);
            Assert.InRange(load.getCurrent(), 0, 1e-5);
            for (int pulse = 0; pulse < 2; pulse++) {
                // Close the gate switch, then open it again: the SCR stays on.
                gate.toggle(new CircuitElm[] { gate });
                sim.SetNeedsAnalysis();
                for (int i = 0; i < 3; i++) {
                    sim.Update(true);
                }
                Assert.False(sim.HasError, sim.ErrorMessage);
                Assert.InRange(load.getCurrent(), 0.09, 0.1);
            }
        }

        [Fact]
        public void InvertingAmplifierGainsMinusR2OverR1()
        {
            // in- at (0,-32), in+ at (0,32), out at (128,0); 1k in, 4.7k feedback.
            var sim = SimulatorTests.Run(Header(0.001) + "a 0 0 128 0 0\n" + Rail(-64, -32, 1) + "r -64 -32 0 -32 0 1000\n" +
                "r 0 -32 128 -32 0 4700\nw 128 -32 128 0 0\ng 0 32 0 96 0\n", 5);
            var amp = SimulatorTests.Elm<OpAmpElm>(sim);
            Assert.Equal(-4.7, amp.getScopeValue(3), 3);
            sim = SimulatorTests.Run(Header(0.001) + "a 0 0 128 0 0\n" + Rail(-64, -32, 5) + "r -64 -32 0 -32 0 1000\n" +
                "r 0 -32 128 -32 0 4700\nw 128 -32 128 0 0\ng 0 32 0 96 0\n", 5);
            Assert.Equal(-15, SimulatorTests.Elm<OpAmpElm>(sim).getScopeValue(3), 6);
        }

        [Fact]
        public void SchmittTriggerHoldsItsRailUntilThePassedThreshold()
        {
            // in+ = out / 2; in- switched between 0 and 10 V. The output starts at the top rail.
            var sim = SimulatorTests.Run(Header(0.001) + "a 0 0 128 0 0\nr 128 0 128 64 0 10000\nw 128 64 0 64 0\nw 0 64 0 32 0\n" +
                "r 0 32 -64 32 0 10000\ng -64 32 -64 96 0\n" + Rail(-128, -32, 10) + "s -128 -32 0 -32 0 1 false\n" +
                "r 0 -32 0 -96 0 10000\ng 0 -96 0 -160 0\n", 2);
            var amp = SimulatorTests.Elm<OpAmpElm>(sim);
            var sw = SimulatorTests.Elm<SwitchElm>(sim);
            foreach (var expected in new[] { 15.0, -15.0, -15.0 }) {
                Assert.Equal(expected, amp.getScopeValue(3), 6);
                sw.toggle(new CircuitElm[] { sw });
                sim.SetNeedsAnalysis();
                sim.Update(true);
                Assert.False(sim.HasError, sim.ErrorMessage);
            }
        }

        [Fact]
        public void ComparatorSwitchesBetweenZeroAndItsTopRail()
        {
            // Flag 1 puts + at (0,-32) and - at (0,32); + follows a switch to 5 V, - sits at 2.5 V.
            var sim = SimulatorTests.Run(Header(0.001) + "228 0 0 128 0 1\n" + Rail(-128, -32, 5) + "s -128 -32 0 -32 0 0 false\n" +
                "r 0 -32 0 -96 0 10000\ng 0 -96 0 -160 0\n" + Rail(-64, 32, 2.5) + "w -64 32 0 32 0\nr 128 0 128 64 0 1000\ng 128 64 128 128 0\n", 5);
            var cmp = SimulatorTests.Elm<VoltageComparatorElm>(sim);
            Assert.Equal(15, cmp.getScopeValue(3), 6);
            var sw = SimulatorTests.Elm<SwitchElm>(sim);
            sw.toggle(new CircuitElm[] { sw });
            sim.SetNeedsAnalysis();
            sim.Update(true);
            sim.Update(true);
            Assert.Equal(0, cmp.getScopeValue(3), 6);
        }
    }
}
