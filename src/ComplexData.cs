/*
 * Stores n complex values as parallel real and imaginary arrays, once in double and once in float
 * precision; Dsp.Fft transforms the float form in place and Dsp.SquaredMagnitudes reads it.
 */
namespace Circuit
{
    public class ComplexDataD
    {
        public readonly double[] Reals;
        public readonly double[] Imags;
        
        public ComplexDataD(int n)
        {
            Reals = new double [n];
            Imags = new double [n];
        }
        
        public int Length {
            get {
                // Both arrays share the constructor's size, so Reals alone gives the length; the
                // references are readonly but the elements stay writable.
                return Reals.Length;
            }
        }
        
        public double GetMagnitudeSquared (int i)
        {
            return Reals[i]*Reals[i] + Imags[i]*Imags[i];
        }
    }

    public class ComplexData
    {
        public readonly float[] Reals;
        public readonly float[] Imags;
        
        public ComplexData(int n)
        {
            Reals = new float [n];
            Imags = new float [n];
        }
        
        public int Length {
            get {
                return Reals.Length;
            }
        }

        public float GetMagnitudeSquared (int i)
        {
            return Reals[i]*Reals[i] + Imags[i]*Imags[i];
        }
    }
}
