/*
 * Fixes the TTL limits: the chip runs only with at least 4.5 between its supply pins, drives
 * outputs 5 above ground, and uses 2.5 as its true threshold.
 */
namespace Circuit.Elements
{
    public abstract class TtlIC : DigitalIC
    {
        protected TtlIC()
        {
        }
        public override double MinPowerDifferentialVoltage
        {
            get { return 4.5; }
        }

        public override double MinTrueDifferentialVoltage
        {
            get { return 2.5; }
        }

        public override double HighOutputDifferentialVoltage
        {
            get { return 5; }
        }
    }
}
