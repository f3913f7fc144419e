/*
 * Models a capacitor for a time-stepped circuit solver as a companion resistor in parallel with a
 * current source that is recomputed from the previous step. Setup picks the integration rule and
 * Stamp places the fixed resistor. Each step, StartIteration derives the source from the stored
 * voltage difference and current, and DoStep stamps it. SetNodeVoltages and CalculateCurrent then
 * record the solved result for the next step.
 */
namespace Circuit
{
    public class Capacitor
    {
        bool trapezoidal;
        double value;

        /// <summary>
        /// Per-step state carried from one step to the next; Reset restores these starting values.
        /// </summary>
        double curSourceValue = 0;
        double compResistance = 0;
        double current = 0;
        double voltdiff = .001;

        public Capacitor()
        {
        }

        public bool IsTrapezoidal => trapezoidal;

        public double Capacitance => value;

        public void Reset()
        {
            curSourceValue = 0;
            compResistance = 0;
            current = 0;
            voltdiff = .001;
        }

        public void Setup(double capacitance, bool useBackEuler)
        {
            this.value = capacitance;
            this.trapezoidal = !useBackEuler;
        }

        /// <summary>
        /// Example: with a 1 µF capacitance and a 5 µs step, backward Euler gives 5 ohms and
        /// trapezoidal gives 2.5 ohms. Both nodes' right-hand sides are stamped because the current
        /// source written in DoStep changes every step.
        /// </summary>
        public void Stamp(CirSim sim, int nodes0, int nodes1)
        {
            // for backward euler
            if (!trapezoidal)
                compResistance = sim.SimTimeStep / value;
            else
                compResistance = sim.SimTimeStep / (2 * value);
            sim.stampResistor(nodes0, nodes1, compResistance);
            sim.stampRightSide(nodes0);
            sim.stampRightSide(nodes1);
        }

        public void StartIteration()
        {
            // Call this after Stamp, because it divides by compResistance. Example: backward Euler
            // at 5 ohms with 1 V across gives -0.2 A; the trapezoidal rule also subtracts the last
            // current.
            if (trapezoidal)
                curSourceValue = -voltdiff / compResistance - current;
            else
                curSourceValue = -voltdiff / compResistance;
        }

        public double Current
        {
            get
            {
                return current;
            }
        }

        public double CalculateCurrent(double volts0, double volts1)
        {
            double vdiff = volts0 - volts1;
            // we check compResistance because this might get called
            // before stamp(), which sets compResistance, causing
            // infinite current
            if (compResistance > 0)
                current = vdiff / compResistance + curSourceValue;
            return current;
        }

        public void DoStep(CirSim sim, int nodes0, int nodes1)
        {
            sim.stampCurrentSource(nodes0, nodes1, curSourceValue);
        }

        public void SetNodeVoltages(double volts0, double volts1)
        {
            voltdiff = volts0 - volts1;
        }
    }
}
