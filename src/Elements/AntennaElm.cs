/*
 * Drives one node from ground with a generated radio signal through a single voltage source: an
 * amplitude-modulated or frequency-modulated sine. Settings are read from the tokenizer in a fixed
 * order, and dump writes them back in that same order. stamp places the source, and doStep updates
 * its value from getVoltage. For FM the phase is accumulated across calls and cleared by reset,
 * and which edit fields appear depends on the chosen mode.
 */
using System;
using System.Collections.Generic;
using CrossGraphics;

namespace Circuit.Elements
{
    class AntennaElm : RailElm
    {
        double signalFrequency;
        double carrierFrequency;
        double carrierAmplitude;
        double frequencyDeviation;
        int modeIndex = 0;
        double fmphase;
        protected CircuitPoint tipPoint;

        const int AM = 0, FM = 1;

        /// <summary>
        /// After the base tokens come mode, signal frequency, carrier frequency, carrier amplitude
        /// and deviation, with defaults 0 (AM), 10 Hz, 2000 Hz, 1 V and 100 Hz.
        /// </summary>
        public AntennaElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : base(sim, xa, ya, xb, yb, f, st)
        {
            waveform = WF_DC;
            modeIndex = st.NextInt(0);
            signalFrequency = st.NextDouble(10);
            carrierFrequency = st.NextDouble(2000);
            carrierAmplitude = st.NextDouble(1);
            frequencyDeviation = st.NextDouble(100);
        }

        public override string DescriptionText => "Receives radio waves and converts them into electric power.";
        public override string WikipediaUrl => "http://en.wikipedia.org/wiki/Antenna_(radio)";

        public override IEnumerable<string> Links
        {
            get
            {
                yield return WikipediaUrl;
                if (modeIndex == AM)
                    yield return "http://en.wikipedia.org/wiki/Amplitude_modulation";
                else
                    yield return "http://en.wikipedia.org/wiki/Frequency_modulation";
            }
        }

        public override int GetTypeId()
        {
            return 65;
        }

        public override string dump()
        {
            return base.dump() + " " + DV(modeIndex) + " " + DV(signalFrequency) + " " + DV(carrierFrequency) + " " + DV(carrierAmplitude) + " " + DV(frequencyDeviation);
        }

        public override void stamp()
        {
            Circuit.stampVoltageSource(0, nodes[0], voltSource);
        }

        public override void doStep()
        {
            Circuit.updateVoltageSource(0, nodes[0], voltSource, getVoltage());
        }

        public override void reset()
        {
            base.reset();
            fmphase = 0;
        }

        /// <summary>
        /// Requests a simulation rate sixteen times the highest frequency present. With the
        /// defaults this is 2000 × 16 = 32000 for AM and (2000 + 100) × 16 = 33600 for FM.
        /// </summary>
        public override double MinSimBandwidth
        {
            get
            {
                if (modeIndex == AM) return carrierFrequency * 16;
                return (carrierFrequency + frequencyDeviation) * 16;
            }
        }

        protected override double getVoltage()
        {
            double sigval = Math.Sin(2 * Math.PI * signalFrequency * Circuit.SimTime);
            if (modeIndex == AM)
            {
                // The envelope swings between 0 and twice the carrier amplitude, because the
                // signal term runs from -1 to 1.
                double inpval = carrierAmplitude * (1 + sigval) * Math.Sin(2 * Math.PI * carrierFrequency * Circuit.SimTime);
                return inpval;
            }
            else
            {
                // Each call advances the phase by one time step at the instantaneous frequency.
                // The FM output therefore depends on how many times this is called, not only on
                // the time, and reset sets the phase back to zero.
                fmphase += 2 * Math.PI * (carrierFrequency + frequencyDeviation * sigval) * Circuit.SimTimeStep;
                double fmval = carrierAmplitude * Math.Sin(fmphase);
                return fmval;
            }
        }

        protected override string GetTitle()
        {
            return modeIndex == AM ? "AM" : "FM";
        }

        public override void getInfo(string[] arr)
        {
            base.getInfo(arr);
            arr[0] = modeIndex == AM ? "AM Antenna" : "FM Antenna";
        }

        public override void UpdatePoints()
        {
            base.UpdatePoints();
            // The tip sits 80% of the way from point1 to lead2, and draw joins both cap points to
            // it.
            tipPoint = interpPoint(point1, lead2, .8);
        }

        protected override void draw(IGraphics g)
        {
            base.draw(g);
            setVoltageColor(g, volts[0]);
            drawThickLine(g, _cap0, tipPoint);
            drawThickLine(g, _cap1, tipPoint);
        }

        public override EditInfo getEditInfo(int n)
        {
            if (n == 0)
            {
                var ei = new EditInfo("Modulation");
                ei.Choice = new Choice();
                ei.Choice.Add("AM");
                ei.Choice.Add("FM");
                ei.Choice.SelectedIndex = modeIndex;
                return ei;
            }
            if (n == 1) return new EditInfo("Signal Frequency (Hz)", signalFrequency);
            if (n == 2) return new EditInfo("Carrier Frequency (Hz)", carrierFrequency);
            if (n == 3) return new EditInfo("Carrier Amplitude (V)", carrierAmplitude);
            // The deviation field exists only in FM mode.
            if (n == 4 && modeIndex == FM) return new EditInfo("Frequency Deviation (Hz)", frequencyDeviation);
            return null;
        }

        public override void setEditValue(int n, EditInfo ei)
        {
            if (n == 0)
            {
                int oldIndex = modeIndex;
                modeIndex = ei.Choice.SelectedIndex;
                // A mode change requests a new dialog, so the deviation field appears or
                // disappears.
                ei.NeedsNewDialog = (oldIndex != modeIndex);
            }
            else if (n == 1)
            {
                signalFrequency = ei.Value;
            }
            else if (n == 2)
            {
                carrierFrequency = ei.Value;
            }
            else if (n == 3)
            {
                carrierAmplitude = ei.Value;
            }
            else if (n == 4)
            {
                frequencyDeviation = ei.Value;
            }
        }
    }
}
