/*
 * Measures text for Android drawing. A Paint's advance widths for the first 128 character codes
 * are read once into a table when a metrics object is built. String widths are then summed from
 * that table without calling back into Android.
 */
using System;

using Android.Graphics;

namespace CrossGraphics.Android
{
    internal class AndroidFontInfo {
        public Typeface Typeface;
        public AndroidFontMetrics FontMetrics;
    }
        
    public class AndroidImage : IImage
    {
        public Bitmap Bitmap;
    }

    public class AndroidFontMetrics : IFontMetrics
    {
        const int NumWidths = 128;
        float[] _widths;
        static char[] _chars ;

        /// <summary>
        /// Codes 0 through 32 are filled with a space, so control characters and the space itself
        /// all measure as a space; codes 33 to 127 map to themselves.
        /// </summary>
        static AndroidFontMetrics ()
        {
            _chars = new char[NumWidths];
            for (var i = 0; i < NumWidths; i++) {
                if (i <= 32) {
                        _chars [i] = ' ';
                }
                else {
                        _chars [i] = (char)i;
                }
            }
        }
        public AndroidFontMetrics(Paint paint)
        {
            _widths = new float[NumWidths];

            paint.GetTextWidths(_chars, 0, NumWidths, _widths);            
          
            // Paint ascent is negative above the baseline, so its magnitude is rounded to the
            // nearest pixel.
            Ascent = (int)(Math.Abs(paint.Ascent()) + 0.5f);

            // Descent is halved before rounding; for example, 5.0 becomes 2.5, plus 0.5 gives 3.
            Descent = (int)((paint.Descent() / 2) + 0.5f);

            Height = Ascent;
        }
        public int StringWidth (string s, int startIndex, int length)
        {
            if (String.IsNullOrEmpty (s))
                return 0;
            
            var end = startIndex + length;
            if (end <= 0)
                return 0;
            
            var width = 0f;
            for (int i = startIndex; i < end; i++) {
                // Characters at or above 128 take the space width, so the lookup always stays
                // inside the 128-entry table.
                if (s [i] < NumWidths) {
                        width += _widths [s [i]];
                }
                else {
                        width += _widths [' '];
                }
            }

            // The sum is rounded once at the end, so fractional widths are not lost per character.
            return (int)(width + 0.5f);
        }
			
        public int Height { get; private set; }
        public int Ascent { get; private set; }
        public int Descent { get; private set; }
    }
}
