using System;

namespace Circuit.Elements
{
    /// <summary>
    /// 555 timer. Three equal internal resistors divide Vcc: the control pin sits at 2/3 Vcc,
    /// the threshold comparator compares against it and the trigger comparator against half of
    /// it. Trigger below ctl/2 sets the latch (output high, discharge off); threshold above ctl
    /// resets it (output low, discharge to ground); reset below 0.7 V holds it reset. With flag 2
    /// the chip has a ground pin; without it the chip's ground is the circuit's.
    /// </summary>
    public class TimerElm : ChipElm
    {
        const int FLAG_GROUND = 2;
        const int N_DIS = 0, N_THR = 1, N_TRG = 2, N_CTL = 3, N_OUT = 4, N_RST = 5, N_VCC = 6, N_GND = 7;
        const double DividerResistance = 5000;
        const double DischargeOn = 10, DischargeOff = 1e9;

        bool _out;
        double _outV;

        public TimerElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : base(sim, xa, ya, xb, yb, f, st)
        {
        }

        public override string DescriptionText => "Timer IC used in oscillators, pulse generators and delays.";
        public override string WikipediaUrl => "http://en.wikipedia.org/wiki/555_timer_IC";

        public override string getChipName()
        {
            return "555 Timer";
        }

        bool HasGroundPin => IsFlagSet(FLAG_GROUND);

        protected override void CreatePins()
        {
            sizeX = 3;
            sizeY = 3;
            pins = new Pin[HasGroundPin ? 8 : 7];
            pins[N_DIS] = new Pin(0, SIDE_W, "dis");
            pins[N_THR] = new Pin(1, SIDE_W, "th");
            pins[N_TRG] = new Pin(2, SIDE_W, "tr");
            pins[N_CTL] = new Pin(2, SIDE_E, "ctl");
            pins[N_OUT] = new Pin(0, SIDE_E, "out") { output = true };
            pins[N_RST] = new Pin(2, SIDE_N, "rst") { lineOver = true };
            pins[N_VCC] = new Pin(0, SIDE_N, "Vcc");
            if (HasGroundPin)
                pins[N_GND] = new Pin(1, SIDE_S, "gnd");
        }

        int Ground => HasGroundPin ? nodes[N_GND] : 0;

        /// <summary>
        /// Vcc, ctl, dis, out and gnd are joined inside by the divider, the discharge transistor
        /// and the output stage; th, tr and rst only sense.
        /// </summary>
        static bool IsPowered(int n)
        {
            return n == N_DIS || n == N_CTL || n == N_OUT || n == N_VCC || n == N_GND;
        }

        public override bool getConnection(int n1, int n2)
        {
            return IsPowered(n1) && IsPowered(n2);
        }

        public override bool hasGroundConnection(int n)
        {
            return !HasGroundPin && IsPowered(n);
        }

        public override void stamp()
        {
            int gnd = Ground;
            Circuit.stampResistor(nodes[N_VCC], nodes[N_CTL], DividerResistance);
            Circuit.stampResistor(nodes[N_CTL], gnd, 2 * DividerResistance);
            Circuit.stampVoltageSource(gnd, nodes[N_OUT], pins[N_OUT].voltSource);
            Circuit.stampNonLinear(nodes[N_DIS]);
        }

        /// <summary>
        /// The latch changes once per step, from the last step's voltages.
        /// </summary>
        public override void startIteration()
        {
            double vg = HasGroundPin ? volts[N_GND] : 0;
            double ctl = volts[N_CTL] - vg;
            if (volts[N_TRG] - vg < ctl / 2)
                _out = true;
            else if (volts[N_THR] - vg > ctl)
                _out = false;
            if (volts[N_RST] - vg < 0.7)
                _out = false;
            pins[N_OUT].value = _out;
        }

        public override void doStep()
        {
            int gnd = Ground;
            double vg = HasGroundPin ? volts[N_GND] : 0;
            Circuit.stampResistor(nodes[N_DIS], gnd, _out ? DischargeOff : DischargeOn);
            double v = _out ? volts[N_VCC] - vg : 0;
            // A moving supply changes the high level, so the step is solved again.
            if (Math.Abs(v - _outV) > 1e-6)
                Circuit.Converged = false;
            _outV = v;
            Circuit.updateVoltageSource(gnd, nodes[N_OUT], pins[N_OUT].voltSource, v);
        }

        public override void reset()
        {
            base.reset();
            _out = false;
            _outV = 0;
        }

        public override EditInfo getEditInfo(int n)
        {
            if (n == 2)
                return new EditInfo("Ground Pin", HasGroundPin);
            return base.getEditInfo(n);
        }

        public override void setEditValue(int n, EditInfo ei)
        {
            if (n == 2)
            {
                SetFlag(FLAG_GROUND, ei.checkbox.Checked);
                SetupPins();
                return;
            }
            base.setEditValue(n, ei);
        }

        public override int GetTypeId()
        {
            return 165;
        }
    }
}
