namespace Circuit
{
    /// <summary>
    /// Companion model of an inductor, the counterpart of Capacitor: a conductance in parallel
    /// with a current source that carries the inductor's current from step to step.
    /// </summary>
    public class Inductor
    {
        bool trapezoidal;
        double value;

        double curSourceValue = 0;
        double compResistance = 0;
        double current = 0;
        double voltdiff = 0;

        public double Inductance => value;

        public double Current => current;

        /// <summary>
        /// useBackEuler false selects trapezoidal integration.
        /// </summary>
        public void Setup(double inductance, double initialCurrent, bool useBackEuler)
        {
            value = inductance;
            current = initialCurrent;
            trapezoidal = !useBackEuler;
        }

        public void Reset()
        {
            curSourceValue = 0;
            current = 0;
            voltdiff = 0;
        }

        public void Stamp(CirSim sim, int nodes0, int nodes1)
        {
            // i(n+1) = i(n) + dt/(2L) (v(n+1) + v(n)) for trapezoidal, i(n) + dt/L v(n+1) for
            // backward Euler: the v(n+1) term is this resistor.
            compResistance = trapezoidal ? 2 * value / sim.SimTimeStep : value / sim.SimTimeStep;
            sim.stampResistor(nodes0, nodes1, compResistance);
            sim.stampRightSide(nodes0);
            sim.stampRightSide(nodes1);
        }

        public void StartIteration()
        {
            curSourceValue = trapezoidal && compResistance > 0 ? voltdiff / compResistance + current : current;
        }

        public void DoStep(CirSim sim, int nodes0, int nodes1)
        {
            sim.stampCurrentSource(nodes0, nodes1, curSourceValue);
        }

        /// <summary>
        /// Also keeps the voltage for the next step's source.
        /// </summary>
        public double CalculateCurrent(double volts0, double volts1)
        {
            voltdiff = volts0 - volts1;
            if (compResistance > 0) {
                current = voltdiff / compResistance + curSourceValue;
            }
            return current;
        }
    }
}
