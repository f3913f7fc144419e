/*
 * Holds a complex number in two public double fields, with its squared magnitude, scaling by a
 * real factor and an "R + Ii" text form.
 */
namespace Circuit
{
    public struct Complex
    {
        public static readonly Complex Zero = new Complex (0, 0);
        public double R, I;
        public Complex (double real)
        {
            R = real;
            I = 0;
        }
        public Complex (double real, double imaginary)
        {
            R = real;
            I = imaginary;
        }
        /// <summary>
        /// Skips the square root, so 3 + 4i gives 25.
        /// </summary>
        public double MagnitudeSquared {
            get
            {
                return R*R + I*I;
            }
        }
        public static Complex operator * (Complex z, double a)
        {
            return new Complex (z.R * a, z.I * a);
        }
        public override string ToString ()
        {
            return string.Format("{0} + {1}i", R, I);
        }
    }
}
