/*
 * Base class for simulated logic chips. Subclasses declare their pins in SetupPins and compute
 * output values in Execute, usually calling SetOff first. SetOff records ground and the supply
 * difference, and forces outputs false when the supply is too low. The voltage thresholds are
 * abstract, so each chip family supplies its own, and some of them read the supply difference
 * stored by SetOff.
 */
namespace Circuit.Elements
{
    public abstract class DigitalIC
    {
        protected DigitalIC()
        {
        }

        public string Name 
        {
            // Drops the first two characters of the runtime type name, so a class named IC4011
            // reports 4011.
            get { return this.GetType().Name.Substring(2); } // Remove IC Prefix
        }
        public abstract string Description { get; }
        public virtual string DataSheet
        {
            get { return ""; }
        }    
        public abstract int NumPins { get; }

        public double GroundVoltage { get; private set; }

        /// <summary>
        /// Execute sets this when pin roles change, so the host element recounts its voltage
        /// sources.
        /// </summary>
        public bool NeedsAnalysis = false;

        protected double powerDifferentialVoltage = 0;
        
        public abstract void SetupPins(ChipElm.Pin[] pins);
        
        public abstract void Execute(ChipElm.Pin[] pins);

        public virtual void Reset() {}

        protected bool SetOff(int vccPin, int gndPin, ChipElm.Pin[] pins)
        {
            GroundVoltage = pins[gndPin].Voltage;
            double v = pins[vccPin].Voltage;
            powerDifferentialVoltage = v - GroundVoltage;
            if (powerDifferentialVoltage < MinPowerDifferentialVoltage)
            {
                foreach (ChipElm.Pin p in pins)
                {
                    if (p.output) p.value = false;
                }
                return true;
            }
            return false;
        }

        public abstract double HighOutputDifferentialVoltage { get; }
        public abstract double MinPowerDifferentialVoltage { get; }
        public abstract double MinTrueDifferentialVoltage { get; }

        protected static int Read4BitBinary(int a, int b, int c, int d, ChipElm.Pin[] pins)
        {
            // Pins a, b, c and d give bits 1, 2, 4 and 8, so a and d true reads as 9.
            return (pins[d].value ? 1 : 0) << 3 | (pins[c].value ? 1 : 0) << 2 | (pins[b].value ? 1 : 0) << 1 | (pins[a].value ? 1 : 0);
        }

        protected static void Write4BitBinary(int val, int a, int b, int c, int d, ChipElm.Pin[] pins)
        {
            pins[a].value = (val & 1) != 0;
            pins[b].value = (val & 2) != 0;
            pins[c].value = (val & 4) != 0;
            pins[d].value = (val & 8) != 0;
        }

        protected static void Write3BitBinary(int val, int a, int b, int c, ChipElm.Pin[] pins)
        {
            pins[a].value = (val & 1) != 0;
            pins[b].value = (val & 2) != 0;
            pins[c].value = (val & 4) != 0;
        }

    }
}
