/*
 * Models a light-dependent resistor on top of ResistorElm. The light level in lux is read from the
 * saved token stream, clamped to at least 0.1, and mapped to the inherited Resistance through a
 * piecewise-linear lookup table. The light value is drawn as a label and written back after the
 * base resistor data. Editing the light value reruns the same clamp and lookup.
 */
using System;
using CrossGraphics;
using System.Collections;
using Math = System.Math;

namespace Circuit.Elements
{
    public class PhotoresistorElm : ResistorElm
    {
        private double _light;
        private const double MinLight = .1;

        public PhotoresistorElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st)
            : base(sim, xa, ya, xb, yb, f, st)
        {
            // The base constructor consumes its own tokens first, so the light value comes next,
            // in the same order dump writes it.
            _light = Math.Max(MinLight, st.NextDouble(1000));
            SetResistance();
        }

        public override string DescriptionText => 
            "A resistor whose resistance decreases with increasing incident light intensity.";
        public override string WikipediaUrl => "http://en.wikipedia.org/wiki/Photoresistor";

        public override string dump() => base.dump() + " " + DV(_light);

        /// <summary>
        /// Equals the table value at 1000 lux.
        /// </summary>
        protected override double GetDefaultResistance() => 300;

        private void SetResistance()
        {
            Resistance = Vals.Interpolate(_light);
        }

        public override int GetTypeId() => (int) Constants.SerializationIdentifier.PhotoresistorElm;

        public override void UpdatePoints()
        {
            base.UpdatePoints();
            _center = interpPoint(lead1, lead2, .5);
            _arrow0 = MakeArrow(interpPoint(lead1, lead2, -.55, 32), interpPoint(lead1, lead2, -.2, 19), .8, 3);
            _arrow1 = MakeArrow(interpPoint(lead1, lead2, -.3, 40), interpPoint(lead1, lead2, .05, 27), .8, 3);
            setBbox(point1, point2, 30);
        }

        private CircuitPoint[] _arrow0;
        private CircuitPoint[] _arrow1;
        private CircuitPoint _center;

        protected override void draw(IGraphics g)
        {
            draw2Leads(g);
 
            SetElementColor(g);
            drawThickCircle(g, _center.X, _center.Y, 23);
            DrawArrow(g, _arrow0);
            DrawArrow(g, _arrow1);

            DrawRectangle(g);

            string s = null;
            // The lux label is shown only when values are displayed and flag bit 4 is clear.
            if (Circuit.ShowValues && !IsFlagSet(4))
            {
                s = getShortUnitText(_light, "lux");
            }
            drawValues(g, s, 18);

            doDots(g);
            drawPosts(g);
        }

        public override void getInfo(string[] arr)
        {
            base.getInfo(arr);
            arr[0] = "Photoresistor";
        }

        protected override int GetDefaultEditInfoIndex() => 0;

        public override EditInfo getEditInfo(int n)
        {
            if (n == 0)
            {
                var ei = new EditInfo("Light (lux)", _light);
                ei.IsPhysical = false;
                ei.IsPositive = true;
                return ei;
            }
            return null;
        }

        public override void setEditValue(int n, EditInfo ei)
        {
            // Only index 0 changes the light, but resistance is recomputed for any index.
            if (n == 0)
                _light = Math.Max(MinLight, ei.Value);
            SetResistance();
        }

        /// <summary>
        /// Implementing IEnumerable lets the collection-initializer syntax below call Add. The x
        /// values must be added in increasing order for the segment search in Interpolate to work.
        /// </summary>
        private class Graph : IEnumerable
        {
            private struct Point
            {
                public double X, Y;

                public Point(double x, double y)
                {
                    X = x;
                    Y = y;
                }
            }

            private Point[] Points;
            private readonly System.Collections.Generic.List<Point> _pointsList = new System.Collections.Generic.List<Point>();

            public double Interpolate(double x)
            {
                // Add clears the cached array, so the list is copied again on the first lookup
                // after any addition.
                if (Points == null)
                {
                    Points = _pointsList.ToArray();
                }
                int pointsLength = Points.Length;

                // Inputs outside the table clamp to the end values, so anything above 10000 lux
                // stays at 100 ohms.
                if (x < Points[0].X) 
                    return Points[0].Y;
                if (x > Points[pointsLength - 1].X) 
                    return Points[pointsLength - 1].Y;

                // Finds the first segment whose right end is at or beyond x and interpolates
                // linearly in lux. For 50 lux, t=(50−10)/90≈0.444 between (10, 10000) and (100,
                // 1500), which gives about 6222 ohms.
                for (int i = 0; i < pointsLength - 1; i++)
                {
                    if (x > Points[i + 1].X) continue;
                    var dx = Points[i + 1].X - Points[i].X;
                    var dy = Points[i + 1].Y - Points[i].Y;
                    var t = (x - Points[i].X)/dx;
                    return Points[i].Y + t*dy;
                }
                return Points[pointsLength - 1].Y;
            }

            public void Add(double x, double y)
            {
                _pointsList.Add(new Point(x, y));
                Points = null;
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return Points.GetEnumerator();
            }
        }

        private static readonly Graph Vals = new Graph
        {
            { .1, 600000 },
            {1, 70000 },
            {10, 10000 },
            { 100, 1500 },
            {1000, 300},
            {10000, 100},     
        };
    }
}
