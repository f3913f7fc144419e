using System;

namespace Circuit
{
    /// <summary>
    /// A pn junction, I = Is (exp(V / Vt) - 1), linearised each iteration about the last voltage
    /// as a conductance and a current source. Large forward steps are limited so the exponential
    /// stays finite. A zener voltage adds a reverse breakdown current of the same form.
    /// </summary>
    public class Diode
    {
        public const double ThermalVoltage = 0.025865;

        /// <summary>
        /// The current at which the forward and zener voltages are given.
        /// </summary>
        public const double ReferenceCurrent = 0.01;

        const double Gmin = 1e-12;
        const double Tolerance = 1e-3;

        double _is, _vcrit, _zoffset;
        bool _zener;
        double _last;

        /// <summary>
        /// fwdrop and zvoltage are the forward and reverse voltages at ReferenceCurrent; a zvoltage
        /// of 0 means no breakdown.
        /// </summary>
        public void Setup(double fwdrop, double zvoltage)
        {
            _is = ReferenceCurrent * Math.Exp(-fwdrop / ThermalVoltage);
            _vcrit = CriticalVoltage(_is);
            _zener = zvoltage > 0;
            // At V = -zvoltage the breakdown term is Is exp((zvoltage - zoffset) / Vt) = ReferenceCurrent.
            _zoffset = zvoltage - fwdrop;
        }

        public void Reset()
        {
            _last = 0;
        }

        /// <summary>
        /// The voltage above which the exponential changes fastest for its size.
        /// </summary>
        public static double CriticalVoltage(double saturationCurrent, double vt = ThermalVoltage)
        {
            return vt * Math.Log(vt / (Math.Sqrt(2) * saturationCurrent));
        }

        /// <summary>
        /// The forward junction voltage to linearise about, when Newton's method jumps from vold
        /// to vnew: beyond vcrit a big step becomes a logarithmic one. vt is the junction's
        /// thermal voltage times its ideality factor.
        /// </summary>
        public static double Limit(double vnew, double vold, double vcrit, double vt = ThermalVoltage)
        {
            if (vnew > vcrit && Math.Abs(vnew - vold) > 2 * vt) {
                if (vold > 0) {
                    double arg = 1 + (vnew - vold) / vt;
                    vnew = arg > 0 ? vold + vt * Math.Log(arg) : vcrit;
                } else {
                    vnew = vt * Math.Log(vnew / vt);
                }
            }
            return vnew;
        }

        public void Stamp(CirSim sim, int anode, int cathode)
        {
            sim.stampNonLinear(anode);
            sim.stampNonLinear(cathode);
        }

        /// <summary>
        /// Stamps the junction linearised about v = V(anode) - V(cathode), limited.
        /// </summary>
        public void DoStep(CirSim sim, int anode, int cathode, double v)
        {
            if (Math.Abs(v - _last) > Tolerance) {
                sim.Converged = false;
            }
            v = Limit(v, _last, _vcrit);
            if (_zener && v < 0) {
                v = -Limit(-v - _zoffset, -_last - _zoffset, _vcrit) - _zoffset;
            }
            _last = v;
            double g;
            double i = Current(v, out g);
            sim.stampConductance(anode, cathode, g);
            sim.stampCurrentSource(anode, cathode, i - g * v);
        }

        public double CalculateCurrent(double v)
        {
            double g;
            return Current(v, out g);
        }

        double Current(double v, out double g)
        {
            double vt = ThermalVoltage;
            double ex = _is * Math.Exp(v / vt);
            double i = ex - _is + Gmin * v;
            g = ex / vt + Gmin;
            if (_zener) {
                double ez = _is * Math.Exp(-(v + _zoffset) / vt);
                i -= ez;
                g += ez / vt;
            }
            return i;
        }
    }
}
