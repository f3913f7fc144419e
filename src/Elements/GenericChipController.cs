/*
 * Base controller that drives no pins: Execute reports no change, and SetSource only calls Reset,
 * which does nothing unless overridden.
 */
namespace Circuit.Elements
{
    public class GenericChipController
    {
        public double LogicTrueVoltage { get; protected set; }

        public virtual bool Execute(double timeStep, ChipElm.Pin[] pins)
        {
            return false;
        }

        public virtual void SetSource(string source)
        {
            Reset();
        }

        public virtual void Reset()
        {
        }
    }
}
