/*
 * Models a buzzer as an audio resistor of fixed polarity, 1000 ohms by default, that produces a
 * sine tone at an editable frequency when the voltage across it exceeds a threshold. The angular
 * frequency is cached and recomputed wherever the frequency changes. draw renders the buzzer as a
 * filled disc with a small blank centre.
 */
using CrossGraphics;
using System;

namespace Circuit.Elements
{
    public class BuzzerElm : AudioResistorElm
    {
        private const double DefaultFrequency = 261.63;
        private double _frequency = DefaultFrequency;
        private double _omega = 2 * Math.PI * DefaultFrequency;

        public BuzzerElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st)
            : base(sim, xa, ya, xb, yb, f, st)
        {
            // The frequency token follows the base tokens, and dump writes it back in the same
            // place; without it the default 261.63 Hz is used.
            _frequency = st.NextDouble(DefaultFrequency);
            _omega = 2 * Math.PI * _frequency;
        }

        public override string DescriptionText => $"Plays { DefaultFrequency} Hz audio when the DC voltage is greater than 2 V.";

        public override string dump()
        {
            return base.dump() + " " + DV(_frequency);
        }

        protected override double GetDefaultResistance()
        {
            return 1000;
        }

        public override int GetTypeId()
        {
            return 90;
        }

        public override bool IsPolarityReversible => false;

        protected override double Sample()
        {
            // Below 2 V, including any negative voltage, the tone is silenced. Above it the
            // amplitude equals the voltage, so 5 V gives a sine with a 5 V peak at the set
            // frequency.
            double volt = getVoltageDiff();
            if (volt < 2)
            {
                volt = 0;
            }
            return volt * Math.Sin(_omega * Circuit.SimTime);
        }

        public override void UpdatePoints()
        {
            base.UpdatePoints();
            calcLeads(Circuit.GridSize);
        }

        protected override void draw(IGraphics g)
        {
            int segments = 8;
            setBbox(point1, point2, segments * 2 * 1.45f);
            draw2Leads(g);
            CircuitPoint cen = interpPoint(lead1, lead2, .5);
            int circleSize = Circuit.GridSize / 2;
            setVoltageColor(g, (volts[0] + volts[1]) / 2);
            g.FillOval(cen.X - circleSize, cen.Y - circleSize, circleSize * 2, circleSize * 2);
            // Integer arithmetic makes the inner disc a fifth of the outer radius, rounded down: a
            // radius of 8 gives 1.
            circleSize = circleSize * 200 / 1000;
            setBlankColor(g);
            g.FillOval(cen.X - circleSize, cen.Y - circleSize, circleSize * 2, circleSize * 2);
            if (Circuit.ShowValues)
            {
                drawValues(g, "", 16);
            }
            doDots(g);
            drawPosts(g);
        }

        public override void getInfo(string[] arr)
        {
            base.getInfo(arr);
            arr[0] = "Buzzer";
        }

        public override EditInfo getEditInfo(int n)
        {
            if (n == 0)
            {
                return new EditInfo("Frequency (Hz)", _frequency);
            }
            return null;
        }

        public override void setEditValue(int n, EditInfo ei)
        {
            if (n == 0)
            {
                _frequency = ei.Value;
                // Omega is recomputed here because Sample reads only the cached value.
                _omega = 2 * Math.PI * _frequency;
            }
        }
    }
}
