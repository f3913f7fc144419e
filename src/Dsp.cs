/*
 * Signal-processing helpers: Hann windows, an in-place radix-2 FFT over ComplexData, and
 * element-wise array operations. SetupFft builds a chain of work nodes with bit-reversed output
 * slots for one power-of-two size; Fft copies data into that chain, runs its butterfly stages in
 * double precision and scatters the results back in natural order.
 */
using System;

namespace Circuit
{
    public static class Dsp
    {
        /// <summary>
        /// Rounds log2 up, so 1024 gives 10 and 1000 also gives 10.
        /// </summary>
        public static int GetNLog2(int n)
        {
            return (int)Math.Ceiling(Math.Log(n) / Math.Log(2));
        }

        // http://en.wikipedia.org/wiki/Window_function#Hann_.28Hanning.29_window
        public static double[] CreateHannWindowD(int n)
        {
            // Divides by n - 1, so the first and last weights are both 0 and the window is
            // symmetric; the float version below computes the same in double and narrows each
            // weight.
            var window = new double[n];
            for (var i = 0; i < n; i++){
                window[i] = .5 * (1 - Math.Cos(2 * Math.PI * i / (n - 1)));
            }
            return window;
        }

        public static float[] CreateHannWindow(int n)
        {
            var window = new float[n];
            for (var i = 0; i < n; i++){
                window[i] = (float)(.5 * (1 - Math.Cos(2 * Math.PI * i / (n - 1))));
            }
            return window;
        }

        /// <summary>
        /// Work node for Fft: the current value, the node that follows it in natural order, and the
        /// output index it is written back to.
        /// </summary>
        class FftElement
        {
            public double R;
            public double I;
            public FftElement Next;
            public int BitReverseTarget;
        }

        class FftSetup : IDisposable
        {
            public readonly FftElement[] Elements;
            
            public FftSetup(int n)
            {
                Elements = new FftElement [n];
            }
            
            public void Dispose()
            {
            }
        }

        public static IDisposable SetupFft(int nlog2)
        {
            // For nlog2 = 3 the chain has 8 nodes, and node 1 (001) writes to slot 4 (100), node 6
            // (110) to slot 3 (011).
            var numSamples = 1 << nlog2;
            var s = new FftSetup(numSamples);
            var elms = s.Elements;
            for (var i = 0; i < numSamples; i++)
                elms [i] = new FftElement ();
            for (var i = 0; i < numSamples - 1; i++)
                elms [i].Next = elms [i + 1];
            for (int i = 0; i < numSamples; i++) {
                var irev = BitReverse(i, nlog2);
                elms [i].BitReverseTarget = irev;
            }
            return s;
        }

        public static void Fft(ComplexData data, object setup, bool forward)
        {
            // The setup is what SetupFft returned for exactly data.Length points.
            var elements = ((FftSetup)setup).Elements;
            
            var n = data.Length;
            var nlog2 = GetNLog2(n);
            // i counts butterflies per block, j is the distance between a and b, k the block size
            // and l the twiddle step; for n = 8 the stages run (i, j, k, l) = (4, 4, 8, 1), (2, 2,
            // 4, 2), then (1, 1, 2, 4).
            int i = n >> 1;
            int j = n >> 1;
            int k = n;
            int l = 1;
            
            bool reverse = !forward;
            
            var p = elements [0];
            var inputIndex = 0;
            // The inverse transform scales by 1/n while copying in; the forward one leaves values
            // as they are.
            double scale = reverse ? 1.0 / n : 1.0;
            while (p != null)
            {
                p.R = scale * data.Reals [inputIndex];
                p.I = scale * data.Imags [inputIndex];
                
                p = p.Next;
                inputIndex++;
            }
            
            for (uint logstep = 0; logstep < nlog2; ++logstep)
            {
                var angle = l * 2 * Math.PI / n;
                if (forward)
                    angle *= -1;

                var cosrad = Math.Cos(angle);
                var sinrad = Math.Sin(angle);

                for (var start = 0; start < n; start += k) {
                    var a = elements [start];
                    var b = elements [start + j];
                    
                    double wr = 1,  wi = 0;
                    
                    for (uint m = 0; m < i; ++m) {
                        double tr = a.R;
                        double ti = a.I;
                        
                        double tmpr = b.R;
                        double tmpi = b.I;
                        
                        a.R = tr + tmpr;
                        a.I = ti + tmpi;
                        
                        tmpr = tr - tmpr;
                        tmpi = ti - tmpi;
                        
                        b.R = tmpr * wr - tmpi * wi;
                        b.I = tmpr * wi + tmpi * wr;
                        
                        a = a.Next;
                        b = b.Next;
                        
                        var rr = wr;
                        
                        // Rotates w by one angle step through the cos/sin pair instead of calling
                        // Math.Cos again; rr keeps the old wr for the imaginary part.
                        wr = wr * cosrad - wi * sinrad;
                        wi = rr * sinrad + wi * cosrad;
                    }
                }
                j >>= 1;
                i >>= 1;
                k >>= 1;
                l <<= 1;

            }
            
            // Stage output lies in bit-reversed order, so each node is written to its
            // BitReverseTarget slot, narrowing double to float.
            p = elements[0];
            for (; p != null; p = p.Next)
            {
                int ind = p.BitReverseTarget;
                data.Reals [ind] = (float)p.R;
                data.Imags [ind] = (float)p.I;
            }
        }
                

        /// <summary>
        /// Moves the low bit of x onto y numBits times: x = 6 (110) with 3 bits gives 3 (011).
        /// </summary>
        static int BitReverse (int x, int numBits) {
            int y = 0;
            for (int i = 0; i < numBits; i++) {
                y <<= 1;
                y |= x & 0x1;
                x >>= 1;
            }
            return y;
        }

        public static void SquaredMagnitudes(ComplexData data, double[] output)
        {
            // Works over output.Length bins only, so a shorter output keeps just the first squared
            // magnitudes.
            var len = output.Length;
            for (var i = 0; i < len; i++){
                var r = data.Reals [i];
                var im = data.Imags [i];
                var m = r * r + im * im;
                output[i] = m;
            }
        }

        static double MyTruncate (double d)
        {
        if (d > 0)
            {
                return Math.Floor(d);
            }
            else
            {
                return -Math.Floor(-d);
            }
        }

        public static void Lint(float[] a, float[] b, float[] output)
        {
            var xlen = output.Length;
            for (var i = 0; i < xlen; i++)
            {
                // Linear interpolation of a at fractional positions b: b[i] = 2.25 gives a[2] +
                // 0.25 × (a[3] - a[2]); each trunc + 1 must be a valid index of a.
                var trunc = (int)Math.Truncate(b[i]);
                float dl = b[i] - trunc;
                output[i] = a[trunc] + dl * (a[trunc + 1] - a[trunc]);
            }
        }

        public static void MultiplyAndAdd(float[] a, float b, float c, float[] output)
        {
            var len = output.Length;
            for (var i = 0; i < len; i++){
                output[i] = a[i] * b + c;                
            }
        }


        public static void Clip(float[] a, float b, float c, float[] output)
        {
            int len = output.Length;
            for (var i = 0; i < len; i++){
                // Clamps each value into [b, c]: with b = 0 and c = 1, -0.3 becomes 0 and 1.4
                // becomes 1.
                if (a[i] < b) output[i] = b;
                else if (a[i] > c) output[i] = c;
                else output[i] = a[i];
            }
        }

    }
}
