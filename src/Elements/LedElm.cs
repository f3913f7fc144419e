/*
 * Draws a diode whose circle fills with a colour blended from the theme's dim LED colour to its
 * lit one, by the share of Diode.ReferenceCurrent flowing through it. The electrical behaviour is
 * the inherited diode, with a larger default forward drop.
 */
using System;
using CrossGraphics;

namespace Circuit.Elements
{
    /// <summary>
    /// A light-emitting diode: a diode with a larger forward voltage, drawn lit in proportion to
    /// its current up to Diode.ReferenceCurrent.
    /// </summary>
    public class LedElm : DiodeElm
    {
        /// <summary>
        /// Radius in pixels of the lamp circle, also used to widen the bounding box so the circle
        /// fits inside it.
        /// </summary>
        const int cr = 12;
        CircuitPoint centre;

        public LedElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st)
            : base(sim, xa, ya, xb, yb, f, st)
        {
        }

        public override string DescriptionText { get { return "A diode that gives off light when current flows through it."; } }
        public override string WikipediaUrl { get { return "http://en.wikipedia.org/wiki/Light-emitting_diode"; } }

        protected override double DefaultForwardDrop { get { return 2.1; } }

        public override int GetTypeId()
        {
            return 162;
        }

        public override void UpdatePoints()
        {
            base.UpdatePoints();
            // Recomputed on every layout so the circle follows the element's midpoint.
            centre = interpPoint(point1, point2, 0.5);
            setBbox(point1, point2, cr);
        }

        protected override void draw(IGraphics g)
        {
            var theme = Circuit.Theme;
            // w is clamped to 0..1. Half the reference current gives 0.5 and a colour midway
            // between dim and lit, and reverse current gives 0, fully dim.
            double w = Math.Max(0, Math.Min(1, current / Diode.ReferenceCurrent));
            var dim = theme.LedDimColor;
            var lit = theme.LedLitColor;
            g.SetColor(new Color((int)(dim.Red + (lit.Red - dim.Red) * w), (int)(dim.Green + (lit.Green - dim.Green) * w),
                (int)(dim.Blue + (lit.Blue - dim.Blue) * w)));
            // Filled before the outline, diode symbol and dots, so those draw on top of it.
            g.FillOval(centre.X - cr, centre.Y - cr, 2 * cr, 2 * cr);
            SetElementColor(g);
            drawThickCircle(g, centre.X, centre.Y, cr);
            drawDiode(g);
            doDots(g);
            drawPosts(g);
        }

        public override void getInfo(string[] arr)
        {
            base.getInfo(arr);
            arr[0] = "LED";
        }
    }
}
