/*
 * Extends the resistor element by deriving its resistance from a temperature and three
 * coefficients through the Steinhart–Hart relation 1/T = A + B·ln R + C·(ln R)³. Construction and
 * each edit feed SetResistance, which solves that cubic for ln R and assigns the result to
 * Resistance; simulation is left to the resistor base. Drawing adds a bent diagonal line across
 * the resistor body and, when values are shown, the temperature in kelvin.
 */
using System;
using System.Linq;
using CrossGraphics;

namespace Circuit.Elements
{
	    /// <summary>
        /// Thermistor
        /// </summary>
        public class ThermistorElm : ResistorElm
        {
            private double _a;
            private double _b;
            private double _c;
            private double _t;
            /// <summary>
            /// Floors that keep 1/T and the division by C finite.
            /// </summary>
            private const double MinTemperature = 1e-12;
            private const double MinParam = 1e-12;
            
            private CircuitPoint[] _linePoints;

            public ThermistorElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : base(sim, xa, ya, xb, yb, f, st)
            {
                // Read after the resistor's own fields, in the same order dump writes them. With
                // these defaults the resistance comes out near 3 kΩ at 298.15 K.
                _a = st.NextDouble(0.0014d);
                _b = st.NextDouble(0.000237d);
                _c = st.NextDouble(0.000000099d);
                _t = st.NextDouble(298.15d);
                SetResistance();
            }
            
            public override string DescriptionText { get { return "A type of resistor whose resistance " + 
                "varies significantly with temperature."; } }
            
            public override string WikipediaUrl { get { return "http://en.wikipedia.org/wiki/Thermistor"; } }
            
            public override string dump()
            {
                return base.dump() + " " + DV(_a) + " " + DV(_b) + " " + DV(_c) + " " + DV(_t);
            }

            protected override double GetDefaultResistance()
            {
                return 3000d;
            }

            private void SetResistance()
            {
                if (_t <= 0)
                {
                    _t = MinTemperature;
                }
                if (_c <= 0)
                {
                    _c = MinParam;
                }
                // Rewrites the relation as x³ + (B/C)x + (A − 1/T)/C = 0 with x = ln R and applies
                // Cardano's formula: r is the constant term, s the discriminant and t its square
                // root. With the defaults, r ≈ −19737, s ≈ 6.06e8 and t ≈ 24607, the two cube
                // roots are about 32.55 and 24.52, so ln R ≈ 8.03 and R ≈ 3.07 kΩ.
                double r = ((_a - 1 / _t) / _c);
                double s = (Math.Pow(_b / (3 * _c), 3d) + r * r / 4d);
                // Clamped at zero so Math.Sqrt never gets a negative input.
                if (s < 0)
                {
                    s = 0;
                }
                double t = Math.Sqrt(s);

                // Whenever s was not clamped, t ≥ |r|/2, so both bases are non-negative and
                // Math.Pow gives real cube roots; the exponent approximates one third.
                Resistance = Math.Pow(Math.E, Math.Pow(t - r / 2d, 0.333333333333333d) - Math.Pow(t + r / 2d, 0.333333333333333d));
            }


            
            public override int GetTypeId()
            {
                return 280;
            }
            

            
            


            public override void UpdatePoints()
            {
                base.UpdatePoints();
                // The marking runs from lead2 at offset 13 across to 30% of the way at offset −13,
                // then along offset −13 to just past lead1.
                _linePoints = new CircuitPoint[]
                {
                        interpPoint(lead1, lead2, 1,   13),
                        interpPoint(lead1, lead2, 0.3, -13),
                        interpPoint(lead1, lead2, -0.1,-13),
                };

                setBbox(point1, point2, 15);
            }
            
            protected override void draw(IGraphics g)
            {
                draw2Leads(g);
                setPowerColor(g, true);
                DrawRectangle(g);

                SetElementColor(g);
                drawThickLine(g, _linePoints[0], _linePoints[1]);
                drawThickLine(g, _linePoints[1], _linePoints[2]);

                string tempS = null;
                if (Circuit.ShowValues && !IsFlagSet(4))
                {
                    tempS = getShortUnitText(_t, "K");
                }
                
                drawValues(g, tempS, 13);
                doDots(g);
                drawPosts(g);
            }
            
            public override void getInfo(string[] arr)
            {
                base.getInfo(arr);
                arr[0] = "Thermistor";
            }
            #region EditElm
            
            protected override int GetDefaultEditInfoIndex()
            {
                // Index 0 is the temperature entry in getEditInfo.
                return 0;
            }
            
            public override EditInfo getEditInfo(int n)
            {
                if (n == 0)
                {
                    EditInfo ei = new EditInfo("Temperature (K)", _t);
                    ei.IsPhysical = false;
                    return ei;
                }
                if (n == 1)
                {
                    return new EditInfo("A", _a);
                }
                if (n == 2)
                {
                    return new EditInfo("B", _b);
                }
                if (n == 3)
                {
                    return new EditInfo("C", _c);
                }
                return null;
            }
            
            public override void setEditValue(int n, EditInfo ei)
            {
                switch (n)
                {
                    case 0:
                        // Each edited value is floored at a tiny positive number before resistance
                        // is recomputed. A and B therefore cannot go negative through the editor,
                        // although loaded values are not floored.
                        _t = Math.Max(MinTemperature, ei.Value);
                        break;
                    case 1:
                        _a = Math.Max(MinParam, ei.Value);
                        break;
                    case 2:
                        _b = Math.Max(MinParam, ei.Value);
                        break;
                    case 3:
                        _c = Math.Max(MinParam, ei.Value);
                        break;
                }
                SetResistance();
            }
            #endregion

        }
    }
