using System;
using CrossGraphics;

namespace Circuit.Elements
{
    /// <summary>
    /// Seven-segment display: inputs a to g light their segments when they are logic high.
    /// </summary>
    public class SevenSegElm : ChipElm
    {
        static readonly string[] Names = { "a", "b", "c", "d", "e", "f", "g" };

        public SevenSegElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : base(sim, xa, ya, xb, yb, f, st)
        {
        }

        public override string DescriptionText => "Display of seven bars that shows a digit.";
        public override string WikipediaUrl => "http://en.wikipedia.org/wiki/Seven-segment_display";

        public override string getChipName()
        {
            return "7-Segment Display";
        }

        /// <summary>
        /// The digit takes the body's middle, so no label is drawn there.
        /// </summary>
        protected override string ChipLabel => "";

        protected override void CreatePins()
        {
            sizeX = 4;
            sizeY = 7;
            pins = new Pin[7];
            for (int i = 0; i < 7; i++)
                pins[i] = new Pin(i, SIDE_W, Names[i]);
        }

        protected override void draw(IGraphics g)
        {
            base.draw(g);
            // The digit sits in the body right of the pin names: half as wide as it is tall.
            var b = boundingBox;
            int h = b.Height * 3 / 5;
            int w = h / 2;
            int cx = b.Left + b.Width * 5 / 8, top = b.Top + (b.Height - h) / 2;
            int l = cx - w / 2, r = cx + w / 2, m = top + h / 2, bot = top + h;
            var ends = new[] {
                new[] { l, top, r, top }, new[] { r, top, r, m }, new[] { r, m, r, bot }, new[] { l, bot, r, bot },
                new[] { l, m, l, bot }, new[] { l, top, l, m }, new[] { l, m, r, m }
            };
            var theme = Circuit.Theme;
            for (int i = 0; i < 7; i++)
            {
                g.SetColor(pins[i].value ? theme.LedLitColor : theme.LedDimColor);
                var e = ends[i];
                g.DrawLine(e[0], e[1], e[2], e[3], 5);
            }
        }

        public override void getInfo(string[] arr)
        {
            arr[0] = getChipName();
            string lit = "";
            for (int i = 0; i < 7; i++)
                if (pins[i].value)
                    lit += Names[i];
            arr[1] = "lit = " + (lit.Length > 0 ? lit : "none");
        }

        public override int GetTypeId()
        {
            return 157;
        }
    }
}
