/*
 * Turns the simulator's current acceleration into three chip outputs. Each step fetches an X/Y/Z
 * reading through a host callback and drives one voltage source per pin with that component times
 * a peak amplitude. The amplitude is written by dump, read back by the constructor and editable as
 * field 2.
 */
using System;

namespace Circuit.Elements
{
    public class AccelerometerElm : ChipElm
    {
        static string[] _names = { "X", "Y", "Z" };
        double _peakAmplitude = 5;
        /// <summary>
        /// Holds the last X, Y, Z reading. It keeps its previous values (initially zeros) when no
        /// callback is registered.
        /// </summary>
        double[] _accel = new double[3];
        public AccelerometerElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st): base(sim, xa, ya, xb, yb, f, st)
        {
            _peakAmplitude = 5;
            // Any exception from reading the saved value is swallowed, leaving the amplitude at 5
            // so the element still loads.
            try {
                _peakAmplitude = st.NextDouble(5);
            } catch (Exception) {
            }
        }
        
        public override string DescriptionText {
            get { return "Measures the proper acceleration of the simulator."; }
        }

        public override string WikipediaUrl {
            get { return "http://en.wikipedia.org/wiki/Accelerometer"; }
        }
        public override string dump() {
            return base.dump() + " " + DV(_peakAmplitude);
        }
        public override string getChipName() {
            return "Accelerometer";
        }
        protected override bool needsBits() {
            return false;
        }
        protected override void CreatePins()
        {
            sizeX = 2;
            sizeY = 3;
            // Three east-side output pins, each with its own voltage source, matching
            // getVoltageSourceCount and getPostCount.
            pins = new Pin[3];
            for (var i = 0; i != 3; i++) {
                pins[i] = new Pin(i, SIDE_E, _names[i]);
                pins[i].output = true;
            }
        }
        public override void doStep() {
            if (Circuit.GetCurrentAccel != null) {
                Circuit.GetCurrentAccel(_accel);
            }
            // Output is amplitude times reading. With the default 5, an X reading of 1 drives pin
            // X at 5 V and -0.5 drives it at -2.5 V.
            Circuit.updateVoltageSource(0, nodes[0], pins[0].voltSource, _peakAmplitude * _accel[0]);
            Circuit.updateVoltageSource(0, nodes[1], pins[1].voltSource, _peakAmplitude * _accel[1]);
            Circuit.updateVoltageSource(0, nodes[2], pins[2].voltSource, _peakAmplitude * _accel[2]);
        }
        public override int getVoltageSourceCount() {
            return 3;
        }
        public override int getPostCount() {
            return 3;
        }
        public override int GetTypeId(){
            return 201;
        }

        /// <summary>
        /// Index 2 is claimed for the amplitude, which shadows any base field at that index.
        /// setEditValue must test the same index.
        /// </summary>
        public override EditInfo getEditInfo(int n) {
            if (n == 2) {
                var ei = new EditInfo("Voltage @ 1g", _peakAmplitude);
                return ei;
            }
            return base.getEditInfo(n);
        }
        public override void setEditValue(int n, EditInfo ei) {	
            if (n == 2)
                _peakAmplitude = ei.Value;
            else
                base.setEditValue(n, ei);
        }
    }
}
