using System;
using CrossGraphics;

namespace Circuit.Elements
{
    /// <summary>
    /// A loudspeaker: its voice coil is a resistor, and the voltage across it plays as sound,
    /// the circuit's voltage range at full scale. Tokens: those of the resistor.
    /// </summary>
    public class SpeakerElm : AudioResistorElm
    {
        CircuitPoint[] _magnet, _cone;

        public SpeakerElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st)
            : base(sim, xa, ya, xb, yb, f, st)
        {
        }

        public override string DescriptionText { get { return "Plays the voltage across it as sound."; } }
        public override string WikipediaUrl { get { return "http://en.wikipedia.org/wiki/Loudspeaker"; } }

        protected override double GetDefaultResistance()
        {
            return 8;
        }

        public override int GetTypeId()
        {
            return 285;
        }

        /// <summary>
        /// The voltage across the speaker, the circuit's voltage range at full scale.
        /// </summary>
        protected override double Sample()
        {
            double range = Circuit.VoltageRange > 0 ? Circuit.VoltageRange : 5;
            return getVoltageDiff() / range;
        }

        public override void UpdatePoints()
        {
            base.UpdatePoints();
            calcLeads(16);
            _magnet = newPointArray(4);
            interpPoint2(lead1, lead2, _magnet[0], _magnet[1], 0, 6);
            interpPoint2(lead1, lead2, _magnet[3], _magnet[2], 1, 6);
            // The cone opens away from the line, on the side of negative offsets.
            _cone = new CircuitPoint[4];
            _cone[0] = interpPoint(lead1, lead2, 0, -6);
            _cone[1] = interpPoint(lead1, lead2, 1, -6);
            _cone[2] = interpPoint(lead1, lead2, 1.6, -18);
            _cone[3] = interpPoint(lead1, lead2, -0.6, -18);
            setBbox(point1, point2, 18);
        }

        protected override void draw(IGraphics g)
        {
            draw2Leads(g);
            setVoltageColor(g, (volts[0] + volts[1]) / 2);
            g.DrawPolygon(createPolygon(_magnet), ThickLineWidth);
            SetElementColor(g);
            g.DrawPolygon(createPolygon(_cone), ThickLineWidth);
            if (Circuit.ShowValues)
            {
                drawValues(g, getShortUnitText(Resistance, "\u03a9"), 18);
            }
            doDots(g);
            drawPosts(g);
        }

        public override void getInfo(string[] arr)
        {
            base.getInfo(arr);
            arr[0] = "Speaker";
        }
    }
}
