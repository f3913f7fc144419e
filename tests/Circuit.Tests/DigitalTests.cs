/*
 * Tests the simulator's digital parts by building circuits from dump text. Each test first loads
 * one element alone to learn where its posts lie, then puts rails and 1k probes to ground on those
 * exact points. It runs the simulation and checks probe voltages or element info against truth
 * tables, clock edges, conversion steps, counts and an oscillation period.
 */
using System;
using System.Linq;
using Circuit;
using Circuit.Elements;
using CrossGraphics;
using Xunit;
using static Circuit.Tests.SimulatorTests;

namespace Circuit.Tests
{
    public class DigitalTests
    {
        /// <summary>
        /// Loads a one-element dump without running it and returns the first element's posts in
        /// post order, so callers can wire to the exact coordinates.
        /// </summary>
        static CircuitPoint[] Posts(string line)
        {
            var sim = new CirSim(new NoCircuitRepo());
            sim.ReadDump(Header(1e-3) + line + "\n");
            var e = sim.GetAllElements()[0];
            return Enumerable.Range(0, e.getPostCount()).Select(e.getPost).ToArray();
        }

        // A rail at p: "0 1 v 0 0 0.5" is v volts DC, "2 f a b 0 0.5" a square wave b ± a.
        static string Rail(CircuitPoint p, string wave) => $"R {p.X} {p.Y} {p.X - 32} {p.Y} 0 {wave} \n";
        /// <summary>
        /// A DC rail whose value is written with CircuitElm.DV; the rail runs 32 units left of p so
        /// it can meet an input post.
        /// </summary>
        static string Dc(CircuitPoint p, double v) => Rail(p, "0 1 " + CircuitElm.DV(v) + " 0 0 0.5");

        // 1k from p to a ground far off: read back with ResistorElm.getVoltageDiff.
        static string Probe(CircuitPoint p) =>
            $"r {p.X} {p.Y} {p.X + 512} {p.Y + 512} 0 1000\ng {p.X + 512} {p.Y + 512} {p.X + 512} {p.Y + 544} 0\n";

        /// <summary>
        /// The index counts resistors in dump order, so any resistor placed before a probe shifts
        /// that probe's index, as in the timer test.
        /// </summary>
        static double Volts(CirSim sim, int probe = 0) => SimulatorTests.Elm<ResistorElm>(sim, probe).getVoltageDiff();

        [Fact]
        public void InverterAndXorFollowTheirTruthTables()
        {
            const string inv = "I 0 0 96 0 0 2", xor = "154 0 256 96 256 0 2";
            var ip = Posts(inv);
            var xp = Posts(xor);
            for (int a = 0; a < 2; a++)
                for (int b = 0; b < 2; b++) {
                    // Rails drive 5·a and 5·b volts. For example, with a=1 and b=0 the inverter
                    // reads 0 and the XOR reads 5.
                    var sim = SimulatorTests.Run(Header(1e-6) + inv + "\n" + xor + "\n" + Dc(ip[0], 5 * a) +
                        Dc(xp[0], 5 * a) + Dc(xp[1], 5 * b) + Probe(ip[1]) + Probe(xp[2]), 3);
                    Assert.Equal(5 - 5 * a, Volts(sim, 0), 6);
                    Assert.Equal(5 * (a ^ b), Volts(sim, 1), 6);
                }
        }

        [Fact]
        public void DFlipFlopTakesDOnlyOnTheRisingClockEdge()
        {
            const string ff = "155 0 0 0 32 0";
            var p = Posts(ff);
            // D: high for 0-2 ms, low for 2-4 ms. Clock: rises at 1 ms and 3 ms.
            var sim = SimulatorTests.Run(Header(1e-4) + ff + "\n" + Rail(p[0], "2 250 2.5 2.5 0 0.5") +
                Rail(p[1], "2 500 -2.5 2.5 0 0.5") + Probe(p[2]), 5);
            // Five steps of 0.1 ms reach 0.5 ms, before the first clock edge, so Q is still low.
            Assert.Equal(0, Volts(sim), 6);
            Step(sim, 10);
            // At 1.5 ms the clock has risen once, at 1 ms, while D was high.
            Assert.Equal(5, Volts(sim), 6);
            Step(sim, 10); // D fell at 2 ms, but Q holds until the next edge.
            Assert.Equal(5, Volts(sim), 6);
            Step(sim, 10);
            // At 3.5 ms the 3 ms edge has latched the low D.
            Assert.Equal(0, Volts(sim), 6);
        }

        [Fact]
        public void AdcAndDacRoundTripAVoltageToOneStep()
        {
            // The 4-bit ADC's outputs meet the DAC's inputs post for post.
            const string adc = "167 0 0 0 96 0";
            var a = Posts(adc);
            // From the rails, a[4] is the ADC input and a[5] its reference, while the DAC's d[5]
            // is its reference and d[4] its output.
            string dac = $"166 {a[0].X} 0 {a[0].X} 96 0";
            var d = Posts(dac);
            var sim = SimulatorTests.Run(Header(1e-6) + adc + "\n" + dac + "\n" + Dc(a[4], 3) + Dc(a[5], 5) +
                Dc(d[5], 5) + Probe(d[4]), 4);
            // 3 V of 5 V is 9.6 sixteenths: code 9, so 9/16 of 5 V.
            Assert.Equal(9 * 5 / 16.0, Volts(sim), 6);
        }

        [Fact]
        public void CounterCountsRisingClockEdges()
        {
            const string counter = "164 0 0 0 96 0";
            var c = Posts(counter);
            string dac = $"166 {c[0].X} 0 {c[0].X} 96 0";
            var d = Posts(dac);
            // A 1 kHz clock rising at 0.5, 1.5 and 2.5 ms (falling at 1 and 2); the DAC shows the count.
            var sim = SimulatorTests.Run(Header(1e-4) + counter + "\n" + dac + "\n" +
                Rail(c[4], "2 1000 -2.5 2.5 0 0.5") + Dc(d[5], 5) + Probe(d[4]), 30);
            // Thirty steps of 0.1 ms cover 3 ms and three rising edges, so the DAC gives 3/16 of 5
            // V, which is 0.9375 V.
            Assert.Equal(3 * 5 / 16.0, Volts(sim), 6);
            Assert.Contains("Count = 3", SimulatorTests.Elm<CounterElm>(sim).Infos);
        }

        [Fact]
        public void SevenSegmentDisplayLightsTheDecodedDigit()
        {
            const string dec = "202 0 0 0 64 0";
            var b = Posts(dec);
            // Placing the display at the decoder's post 4 x lines up its inputs with the decoder
            // outputs.
            string seg = $"157 {b[4].X} 0 {b[4].X} 64 0";
            // Inputs D C B A = 0 1 0 1: the digit 5.
            var sim = SimulatorTests.Run(Header(1e-6) + dec + "\n" + seg + "\n" + Dc(b[1], 5) + Dc(b[3], 5), 3);
            // The second info line lists the lit segments.
            Assert.Equal("lit = acdfg", SimulatorTests.Elm<SevenSegElm>(sim).Infos.ElementAt(1));
        }

        [Fact]
        public void TimerAstableRunsAtItsRcFrequency()
        {
            const string timer = "165 0 0 0 64 2";
            var t = Posts(timer); // dis, th, tr, ctl, out, rst, Vcc, gnd
            const double r1 = 1000, r2 = 10000, c = 1e-7;
            // r1 runs from this supply point to discharge, and r2 runs from discharge to
            // threshold. Threshold is wired to trigger, and the capacitor runs from threshold to
            // ground.
            var top = new CircuitPoint(-320, -320);
            var sim = SimulatorTests.Run(Header(1e-6) + timer + "\n" + Dc(t[6], 5) + Dc(t[5], 5) + Dc(top, 5) +
                $"r {top.X} {top.Y} {t[0].X} {t[0].Y} 0 {r1}\nr {t[0].X} {t[0].Y} {t[1].X} {t[1].Y} 0 {r2}\n" +
                $"w {t[1].X} {t[1].Y} {t[2].X} {t[2].Y} 0\ng {t[7].X} {t[7].Y} {t[7].X} {t[7].Y + 32} 0\n" +
                $"g -128 {t[1].Y} -128 {t[1].Y + 32} 0\nc {t[1].X} {t[1].Y} -128 {t[1].Y} 0 {c}\n" + Probe(t[4]), 0);
            double prev = 0, rises = 0, lastTime = 0, period = 0;
            for (int i = 0; i < 6000; i++) {
                Step(sim, 1);
                double v = Volts(sim, 2);
                // An upward crossing of 2.5 V counts as a rise. The first rise only sets lastTime,
                // and each later rise measures a period.
                if (v > 2.5 && prev <= 2.5) {
                    if (rises++ > 0)
                        period = sim.SimTime - lastTime;
                    lastTime = sim.SimTime;
                }
                prev = v;
            }
            // At least three rises mean the period comes from a full cycle after the first one.
            Assert.True(rises >= 3, "rises: " + rises);
            // 1.44 / ((1000 + 20000) · 1e-7) ≈ 686 Hz, which is a period near 1.46 ms. The 6000
            // steps of 1 µs span about four periods.
            double f = 1.44 / ((r1 + 2 * r2) * c);
            Assert.InRange(1 / period, f * 0.98, f * 1.02);
        }
    }
}
