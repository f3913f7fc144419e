/*
 * Runs small circuits written as dump text and compares element voltages and currents with
 * closed-form results: RC charging, LC ringing, a current source, transformers, a relay, a
 * potentiometer, a lamp, a DC motor, a sweep, a solar cell, a crystal and switches. Rail writes a
 * source line reaching 64 units up from a point, and Step runs the simulator while keeping the
 * largest magnitude of a probe value. Elements are picked by type and by index in dump order, so
 * reordering dump lines changes which element a test reads. The audio tests replace the player and
 * recorder factories with stubs that record what the simulator hands them.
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
    public class PassiveTests
    {
        /// <summary>
        /// Writes a line from (x, y) to (x, y - 64) with the voltage formatted by CircuitElm.DV,
        /// the same text shape as the rail in SimulatorTests.DividerGivesItsMidVoltage.
        /// </summary>
        static string Rail(int x, int y, double v) => $"R {x} {y} {x} {y - 64} 0 0 1 {CircuitElm.DV(v)} 0 0 0.5 \n";

        /// <summary>
        /// Samples f after each of n updates and returns the largest absolute value, or 0 when n is
        /// 0; it fails with the simulator's error message if an error stands at the end.
        /// </summary>
        static double Step(CirSim sim, int n, Func<double> f)
        {
            double max = 0;
            for (int i = 0; i < n; i++) {
                sim.Update(true);
                max = Math.Max(max, Math.Abs(f()));
            }
            Assert.False(sim.HasError, sim.ErrorMessage);
            return max;
        }

        [Fact]
        public void RcChargesTo63PercentAtOneTimeConstant()
        {
            // The time constant is 1000 * 1e-5 = 10 ms, or 100 steps of 0.1 ms, and 10 V * (1 -
            // e^-1) = 6.32 V.
            var sim = Run(Header(1e-4) + Rail(0, 0, 10) + "r 0 0 0 64 0 1000\nc 0 64 0 128 0 1e-5 0\ng 0 128 0 192 0\n", 100);
            // The source steps on at t = 0, which the trapezoidal rule sees half a step late.
            Assert.InRange(Elm<CapacitorElm>(sim).getVoltageDiff(), 6.29, 6.33);
        }

        [Fact]
        public void LcRingsAtItsResonantFrequency()
        {
            // The capacitor line starts at 5 V and the wires put the inductor across it; no steps
            // are run, so the loop sees the ringing from its first step.
            var sim = Run(Header(1e-6) + "c 0 0 0 64 0 1e-6 5\nl 64 0 64 64 0 1e-3 0\nw 0 0 64 0 0\nw 0 64 64 64 0\ng 0 64 0 128 0\n", 0);
            var c = Elm<CapacitorElm>(sim);
            var crossings = new System.Collections.Generic.List<double>();
            // Starting from the initial 5 V makes the first sign change count.
            double last = 5;
            while (crossings.Count < 3) {
                sim.Update(true);
                if (Math.Sign(c.getVoltageDiff()) != Math.Sign(last)) {
                    crossings.Add(sim.SimTime);
                }
                last = c.getVoltageDiff();
            }
            // 2 pi sqrt(LC) = 198.7 us, to a step either way.
            Assert.InRange(crossings[2] - crossings[0], 197e-6, 200.5e-6);
        }

        [Theory]
        [InlineData("0.01", 1000, 10)]
        public void CurrentSourceDrivesAResistor(string tokens, int ohms, double volts)
        {
            // 0.01 A through 1000 ohms gives 10 V.
            var sim = Run(Header(0.01) + "i 0 64 0 0 0 " + tokens + "\nr 0 0 64 0 0 " + ohms + "\nw 64 0 64 64 0\nw 64 64 0 64 0\ng 0 64 0 128 0\n");
            Assert.Equal(volts, Elm<ResistorElm>(sim).getVoltageDiff(), 6);
        }
        [Theory]
        [InlineData("T 0 0 64 64 0 4 2 0.999\nr 64 0 64 64 0 1000\n", 20)]
        [InlineData("169 0 0 64 64 0 4 2 0.999\nr 64 0 64 32 0 1000\nr 64 32 64 64 0 1000\n", 10)]
        public void TransformerGivesItsTurnsRatio(string parts, double amplitude)
        {
            // The 50 Hz, 10 V source runs 400 steps of 0.1 ms (two periods) to settle, then Step
            // samples one more period for the peak: 20 V across one load, or 10 V across one of
            // two equal halves.
            var sim = Run(Header(1e-4) + "v 0 64 0 0 0 1 50 10 0 0 0.5 \n" + parts + "g 0 64 0 128 0\n", 400);
            var r = Elm<ResistorElm>(sim);
            Assert.InRange(Step(sim, 200, () => r.getVoltageDiff()), 0.97 * amplitude, amplitude);
            // In phase with the primary, a quarter period on at the peak.
            Step(sim, 50, () => 0);
            Assert.True(r.getVoltageDiff() * Elm<VoltageElm>(sim).getVoltageDiff() > 0);
        }

        [Fact]
        public void RelayClosesItsContactWhenItsCoilIsDriven()
        {
            // The contacts connect a 10 V rail through two 100 ohm resistors to ground, so the
            // closed side carries 10 / 100 = 0.1 A; nc is the first resistor in the dump and no
            // the second.
            var sim = Run(Header(1e-3) + Rail(0, 0, 5) + "178 0 0 64 0 0 1 0.2 20 0.1\ng 64 0 64 32 0\n" + Rail(0, -64, 10) +
                "r 64 -64 128 -64 0 100\nr 64 -96 128 -96 0 100\nw 128 -64 128 -96 0\ng 128 -64 128 0 0\n");
            var nc = Elm<ResistorElm>(sim);
            var no = Elm<ResistorElm>(sim, 1);
            Assert.Equal(0.1, nc.getCurrent(), 3);
            Assert.Equal(0, no.getCurrent(), 3);
            // The coil current 0.25 (1 - e^(-t/10ms)) passes 0.1 A after about 5 ms.
            Step(sim, 4, () => 0);
            Assert.Equal(0, no.getCurrent(), 3);
            // Seven steps of 1 ms in all, past the 5 ms crossing.
            Step(sim, 3, () => 0);
            Assert.Equal(0.1, no.getCurrent(), 3);
            Assert.Equal(0, nc.getCurrent(), 3);
        }

        [Fact]
        public void PotDividesAndFollowsATouch()
        {
            var sim = Run(Header(0.01) + Rail(0, 0, 10) + "174 0 0 0 64 0 1000 0.5\ng 0 64 0 128 0\nr 32 32 32 96 0 1000\ng 32 96 32 160 0\n");
            var load = Elm<ResistorElm>(sim);
            // 500 ohms over 500 || 1000.
            Assert.Equal(4, load.getVoltageDiff(), 6);
            // A touch moves the wiper to the touch's position, which takes effect on the next
            // update.
            Elm<PotElm>(sim).TouchesBegan(new[] { new CanvasTouch { CanvasLocation = new PointF(5, 40) } });
            sim.Update(true);
            // The track runs from y 16 to 48: 750 ohms over 250 || 1000.
            Assert.Equal(10 * 200 / 950.0, load.getVoltageDiff(), 6);
        }

        [Fact]
        public void LampResistanceRisesToItsHotValue()
        {
            // The hot 144 ohms is 120 squared over 100, two of the values in the lamp's line.
            var sim = Run(Header(0.01) + Rail(0, 0, 120) + "181 0 0 0 64 0 100 120 0.4\ng 0 64 0 128 0\n");
            var lamp = Elm<LampElm>(sim);
            Func<double> r = () => lamp.getVoltageDiff() / lamp.getCurrent();
            // Cold 144 / (1 + 0.0045 * 2550) = 11.5 ohms, heated for one step.
            Assert.InRange(r(), 20, 40);
            // 500 steps of 10 ms, five seconds, let it heat fully.
            Step(sim, 500, r);
            Assert.Equal(144, r(), 1);
        }

        [Fact]
        public void MotorSpeedsUpUntilItsBackEmfNearlyMeetsTheSupply()
        {
            var sim = Run(Header(1e-3) + Rail(0, 0, 12) + "282 0 0 0 64 0 2 0.01 0.05 1e-4 1e-5\ng 0 64 0 128 0\n", 2000);
            var m = Elm<DCMotorElm>(sim);
            // w = V k / (R b + k^2), and the current just covers the friction: b w / k.
            double w = 12 * 0.05 / (2 * 1e-5 + 0.05 * 0.05);
            // Scope value 4 is k * w, about 11.905 V, just under the 12 V supply.
            Assert.Equal(0.05 * w, m.getScopeValue(4), 3);
            // 1e-5 * 238.1 / 0.05 is about 0.0476 A.
            Assert.Equal(1e-5 * w / 0.05, m.getCurrent(), 5);
        }

        [Fact]
        public void SweepFrequencyRises()
        {
            var sim = Run(Header(1e-4) + "170 0 0 0 -64 0 20 4000 5 0.1\nr 0 0 0 64 0 1000\ng 0 64 0 128 0\n", 100);
            var sw = Elm<SweepElm>(sim);
            double f1 = sw.getScopeValue(3);
            Step(sim, 400, () => 0);
            // After 500 steps of 0.1 ms, t = 0.05 s, halfway through a 0.1 s rise from 20 to 4000:
            // 20 + 3980 * 0.5 = 2010.
            Assert.Equal(20 + 3980 * 0.05 / 0.1, sw.getScopeValue(3), 6);
            Assert.True(sw.getScopeValue(3) > f1);
        }

        [Fact]
        public void SolarCellOpenCircuitVoltage()
        {
            var sim = Run(Header(0.01) + "284 0 64 0 0 0 0.5 1e-10 1\ng 0 64 0 128 0\n");
            // 0.025865 * ln(5e9 + 1) is about 0.578 V.
            Assert.Equal(0.025865 * Math.Log(0.5 / 1e-10 + 1), Elm<SolarCellElm>(sim).getVoltageDiff(), 5);
        }

        [Fact]
        public void CrystalPassesOnlyItsResistanceAtSeriesResonance()
        {
            // 1 / (2 pi sqrt(1e-7)) is about 503.3 Hz; a step of 1 / (200 f) gives 200 steps per
            // period, so 1800 steps settle nine periods before one more is sampled.
            double f = 1 / (2 * Math.PI * Math.Sqrt(0.01 * 1e-5));
            var sim = Run(Header(1 / (200 * f)) + "v 0 64 0 0 0 1 " + CircuitElm.DV(f) + " 1 0 0 0.5 \n" +
                "283 0 0 64 0 0 1e-5 1e-9 0.01 10\nw 64 0 64 64 0\nw 64 64 0 64 0\ng 0 64 0 128 0\n", 1800);
            var x = Elm<CrystalOscillatorElm>(sim);
            // At series resonance only the 10 ohms limits the 1 V source, so the peak current
            // nears 0.1 A.
            Assert.InRange(Step(sim, 200, () => x.getCurrent()), 0.098, 0.1);
        }

        /// <summary>
        /// Puts 5 V on the common and a control rail at (32, 32), and two 100 ohm loads from the
        /// throws at y -32 and 32 to ground, each carrying 5 / 100 = 0.05 A when selected.
        /// </summary>
        static string SpdtDump(string sw, double control) => Header(0.01) + Rail(0, 0, 5) + sw + Rail(32, 32, control) +
            "r 64 -32 128 -32 0 100\nr 64 32 128 32 0 100\ng 128 -32 128 0 0\ng 128 32 128 64 0\n";

        [Fact]
        public void SwitchesRouteTheirCommon()
        {
            var sim = Run(SpdtDump("S 0 0 64 0 0 0 false\n", 0));
            Assert.Equal(0.05, Elm<ResistorElm>(sim).getCurrent(), 6);
            var s2 = Elm<Switch2Elm>(sim);
            // SetNeedsAnalysis makes the next step use the new connection.
            s2.toggle(new[] { s2 });
            sim.SetNeedsAnalysis();
            Step(sim, 1, () => 0);
            Assert.Equal(0.05, Elm<ResistorElm>(sim, 1).getCurrent(), 6);
            Assert.Equal(0, Elm<ResistorElm>(sim).getCurrent(), 6);

            foreach (var c in new[] { 5.0, 0 }) {
                sim = Run(SpdtDump("160 0 0 64 0 0 20 1e10 2.5\n", c));
                // A control of 5 V routes to the first load and 0 V to the second; 5 / 120 A is
                // the 100 ohm load plus 20 ohms in series.
                Assert.Equal(5 / 120.0, Elm<ResistorElm>(sim, c > 0 ? 0 : 1).getCurrent(), 6);
                Assert.Equal(0, Elm<ResistorElm>(sim, c > 0 ? 1 : 0).getCurrent(), 6);
                sim = Run(Header(0.01) + Rail(0, 0, 5) + "159 0 0 0 64 0 20 1e10 2.5\nr 0 64 0 128 0 180\ng 0 128 0 192 0\n" + Rail(32, 32, c));
                // The single-throw version passes 5 / (180 + 20) = 0.025 A only when the control
                // is high.
                Assert.Equal(c > 0 ? 0.025 : 0, Elm<ResistorElm>(sim).getCurrent(), 6);
            }
        }

        class Player : AudioPlayer
        {
            /// <summary>
            /// NaN until the simulator emits a sample.
            /// </summary>
            public double Last = double.NaN;
            public bool Stopped;
            public Player(int rate) : base(rate) { }
            public override void EmitSample(CirSim circuit, double volts) => Last = volts;
            public override void Stop() => Stopped = true;
        }

        class Recorder : IAudioRecorder
        {
            public int Samples;
            public Recorder(int rate) => SimFrequency = rate;
            public int SimFrequency { get; }
            /// <summary>
            /// Counts each call and always returns 1.
            /// </summary>
            public double NextSample(CirSim circuit) { Samples++; return 1; }
            public void Stop() { }
        }

        [Fact]
        public void SpeakerPlaysItsVoltageAndMicrophoneSamplesAtAudioRate()
        {
            Player p = null;
            Recorder r = null;
            // The factories keep the instances they make in p and r, so the test can read them
            // afterwards.
            var sim = new CirSim(new NoCircuitRepo()) { NewAudioPlayer = rate => p = new Player(rate), NewAudioRecorder = rate => r = new Recorder(rate) };
            // The microphone drives a diode, so each step takes several solver iterations.
            sim.ReadDump(Header(0.01) + Rail(0, 0, 2.5) + "285 0 0 0 64 0\ng 0 64 0 128 0\n269 64 0 64 64 0 0.3 1\nd 64 0 64 64 0\ng 64 64 64 128 0\n");
            Step(sim, 2, () => 0);
            // The player is made at 44100 even though the step is 10 ms.
            Assert.Equal(44100, p.SimFrequency);
            Assert.Equal(0.5, p.Last, 9);
            // One recorder sample per step, two in all, however many solver iterations a step
            // takes.
            Assert.Equal(2, r.Samples);
            Assert.Equal(0.3, Elm<MicrophoneElm>(sim).getVoltageDiff(), 9);
            // Removing the speaker stops its player.
            sim.RemoveElement(Elm<SpeakerElm>(sim));
            Assert.True(p.Stopped);
        }

        [Fact]
        public void MicrophoneHoldsZeroWhenItsRecorderCannotBeMadeAtANewStep()
        {
            Recorder r = null;
            // The factory succeeds once, then throws on every later call.
            var sim = new CirSim(new NoCircuitRepo()) { NewAudioRecorder = rate => r == null ? r = new Recorder(rate) : throw new InvalidOperationException("recorder busy") };
            sim.ReadDump(Header(0.01) + "269 0 0 0 64 0 0.3 1\nr 0 0 0 64 0 1000\ng 0 64 0 128 0\n");
            Step(sim, 1, () => 0);
            Assert.Equal(0.3, Elm<MicrophoneElm>(sim).getVoltageDiff(), 9);
            // A shorter step asks for a faster recorder, which cannot be made.
            sim.TimeStepSetting = 1e-5;
            Step(sim, 2, () => 0);
            // The microphone reads 0 instead of failing, and Step's error check confirms no
            // simulator error is left.
            Assert.Equal(0, Elm<MicrophoneElm>(sim).getVoltageDiff(), 9);
        }
    }
}
