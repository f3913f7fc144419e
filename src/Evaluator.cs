/*
 * Parses and evaluates numeric expressions into a result with a success flag, and formats numbers
 * with a metric prefix for display. Eval passes the text and the culture chosen at construction to
 * Expression.Parse. PrintString scales a value by the first fitting entry of Scales and formats it
 * with a pattern built once in the static constructor.
 */
using System;
using System.Globalization;

namespace Circuit
{
    /// <summary>
    /// Uses Circuit.Expression but handles strings
    /// </summary>
    public class Evaluator
    {
        /// <summary>
        /// Pairs an evaluated number with a flag saying whether parsing worked; a failed result
        /// keeps Value at 0.
        /// </summary>
        public class Result
        {
            /// <summary>
            /// One shared instance serves every failed evaluation.
            /// </summary>
            public static Result Failure = new Result();

            public Result()
            {
                Success = false;
            }

            public Result(double v)
            {
                Success = true;
                Value = v;
            }

            public double Value{ get; private set;}
            public bool Success{ get; private set;}

            public override string ToString()
            {
                return Value.ToString(CultureInfo.InvariantCulture);
            }
        }

        private IFormatProvider _format;

        public Evaluator() : this(CultureInfo.InvariantCulture) { }
        public Evaluator(IFormatProvider format)
        {
            _format = format;
        }

        public Result Eval(string expression)
        {
            // A null parse means the text could not be read; any other expression is evaluated
            // with an argument of 0.
            var exp = Expression.Parse(expression, null, _format);
            if(exp == null)
            {
                return Result.Failure;
            }
            else
            {
                return new Result(exp.Eval(0));
            }
        }

        public class ValScale
        {
            public readonly double Scale;
            public readonly string Prefix;
            public ValScale(double s,string p)
            { 
                Scale = s;
                Prefix = p;
            }
        }

        /// <summary>
        /// Ordered from largest to smallest so PrintString picks the biggest scale not above the
        /// magnitude.
        /// </summary>
        public readonly static ValScale[] Scales = new ValScale[]
        {
            new ValScale(1e18, "E"),
            new ValScale(1e15, "P"),
            new ValScale(1e12, "T"),
            new ValScale(1e9,  "G"),
            new ValScale(1e6,  "M"),
            new ValScale(1e3, "k"),
            new ValScale(1e0, ""),
            new ValScale(1e-3, "m"),
            new ValScale(1e-6, "u"),
            new ValScale(1e-9, "n"),
            new ValScale(1e-12, "p"),
            new ValScale(1e-15, "f"),
            new ValScale(1e-18, "a")
        };

        private static string[] _zeroPrecisionFormats;
        private static string[] _precisionFormats;

        static Evaluator(){
            var l = 9; // number of precision formats
            _zeroPrecisionFormats = new string[l];
            _precisionFormats = new string[l];
            for (int i = 0; i < l; i++)
            {
                // For i = 2 these are "0.00", which pads with zeroes, and "0.##", which drops
                // trailing ones.
                _zeroPrecisionFormats[i] = "0." + new string('0', i);
                _precisionFormats[i] = "0." + new string('#', i);
            }
        }

        /// <summary>
        /// Precision must lie in 0 to 8 to index the format tables. For 4700 at precision 6 the
        /// loop stops at 1e3, giving 4.7 and "k", printed as "4.7k"; zero matches no scale and gets
        /// no prefix.
        /// </summary>
        public static string PrintString(double value, int precision, bool showZeroes)
        {
            var scale = "";
            var absV = Math.Abs(value);

            for (int i = 0; i < Scales.Length; i++)
            {
                if (absV >= Scales[i].Scale) {
                    absV /= Scales[i].Scale;
                    scale = Scales[i].Prefix;
                    break;
                }
            }

            var format = "";
            if (showZeroes)
            {
                format = _zeroPrecisionFormats[precision];
            }
            else
            {
                format = _precisionFormats[precision];
            }

            // The sign is restored after scaling, so -0.002 prints as "-2m", in the current
            // culture.
            return ((value >= 0) ? absV : -absV).ToString(format) + scale;
        }

        public static string PrintString(double value)
        {
            return PrintString(value, 6, false);
        }
    }
}
