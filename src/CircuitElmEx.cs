/*
 * Unions the bounding boxes of a sequence of circuit elements; a null or empty sequence yields an
 * empty rectangle at the origin.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Circuit
{
    public static class CircuitElmEx
    {
        public static Rectangle GetBoundingBox(this IEnumerable<CircuitElm> elmList)
        {
            var rect = new Rectangle(0, 0, 0, 0);
            if (elmList == null) return rect;
            foreach(var elm in elmList)
            {
                // first element, so just take its bounding box
                if (rect.Width == 0 && rect.Height == 0)
                {
                    // Replacing rather than unioning keeps the origin of the empty start rectangle
                    // out of the result.
                    rect = elm.boundingBox;
                }
                else
                {
                    rect = Rectangle.Union(rect, elm.boundingBox);
                }
            }
            return rect;
        }
    }
}
