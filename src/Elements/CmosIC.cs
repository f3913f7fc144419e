/*
 * Sets the voltage limits for CMOS chips: at least 3 between the supply pins, with output high
 * capped at 18.
 */
using System;
using System.Linq;

namespace Circuit.Elements
{
    public abstract class CmosIC : DigitalIC
    {
        protected CmosIC()
        {
        }
        public override double MinPowerDifferentialVoltage
        {
            get { return 3; }
        }

        public override double MinTrueDifferentialVoltage
        {
            // The supply difference comes from SetOff. For example, a 10 V supply gives a true
            // threshold of 7.
            get { return HighOutputDifferentialVoltage * 0.7; }
        }

        public override double HighOutputDifferentialVoltage
        {
            get { return Math.Min(18, powerDifferentialVoltage); }
        }
    }
}
