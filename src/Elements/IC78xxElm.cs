/*
 * Models a fixed-output linear regulator chip with IN, OUT and GND pins, drawn from a static table
 * of nine part names keyed by name. The chosen part's rated voltage drives doStep, which sets a
 * single voltage source on OUT. The part name is read from the saved token after the base fields,
 * written back by dump, and can be changed through edit field 2, which lists every table entry and
 * re-creates the pins after a change.
 */
using CrossGraphics;
using Refractored.Xam.Settings;
using Refractored.Xam.Settings.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Circuit.Elements
{
    /// <summary>
    ///     78xx voltage regulator.
    /// </summary>
    public class IC78xxElm : ChipElm
    {
        /// <summary>
        /// Immutable pairing of a part name with its regulated output voltage in volts.
        /// </summary>
        private class IC
        {
            public readonly string Name;
            public readonly double Voltage;

            public IC(string name, double volt)
            {
                Name = name;
                Voltage = volt;
            }
        }

        #region ICTypes

        /// <summary>
        /// Built once in the static constructor and shared by all instances; ToDictionary would
        /// throw on a duplicate name.
        /// </summary>
        private static Dictionary<string, IC> _icTypes;
        private IC _ic;

        static IC78xxElm()
        {
            var icTypes = new[] {
				new IC("7805", 5),
				new IC("7806", 6),
				new IC("7808", 8),
				new IC("7809", 9),
				new IC("7810", 10),
				new IC("7812", 12),
				new IC("7815", 15),
				new IC("7818", 18),
				new IC("7824", 24)
			};
            _icTypes = icTypes.ToDictionary(ic => ic.Name);
        }

        /// <summary>
        /// Returns null rather than throwing when the name is not in the table.
        /// </summary>
        private static IC MakeIC(String name)
        {
            IC ic;
            if (_icTypes.TryGetValue(name, out ic))
                return ic;

            return null;
        }

        #endregion ICTypes

        #region Construction

        public IC78xxElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : base(sim, xa, ya, xb, yb, f, st)
        {
            // 7805 is the fallback when the saved token is missing, unreadable or names an unknown
            // part.
            _ic = MakeIC("7805");
            // Any exception while reading the part token is swallowed, so the 7805 default stays.
            try
            {
                var ic = MakeIC(st.nextToken());
                if (ic != null)
                    _ic = ic;
            }
            catch (Exception)
            {
                // ignored
            }

            SetupPins();
        }

        public override string dump()
        {
            // Writes the part name last so the constructor can read it back with one nextToken
            // call after the base fields.
            return base.dump() + " " + DV(_ic == null ? "?" : _ic.Name);
        }

        #endregion Construction

        public override string DescriptionText => "78xx series of fixed linear voltage regulator integrated circuits.";
        public override string WikipediaUrl => "http://en.wikipedia.org/wiki/78xx";

        public override string getChipName()
        {
            return _ic != null ? _ic.Name + " Voltage Regulator" : "78xx Series IC";
        }

        #region CreatePins

        protected override bool needsBits()
        {
            return false;
        }

        /// <summary>
        /// Pin 0 is OUT on the east side and is the only output, pin 1 is IN on the west, and pin 2
        /// is GND on the south.
        /// </summary>
        protected override void CreatePins()
        {
            sizeX = 3;
            sizeY = 2;
            pins = new Pin[3];
            pins[0] = new Pin(0, SIDE_E, "OUT") { Element = this, output = true };
            pins[1] = new Pin(0, SIDE_W, "IN") { Element = this };
            pins[2] = new Pin(1, SIDE_S, "GND") { Element = this };
        }

        #endregion CreatePins
        /// <summary>
        /// Output regulates only when IN exceeds GND by at least 2.2 V plus the rated voltage. For
        /// example, a 7805 with IN at 7.2 V above GND puts OUT at GND plus 5 V, but at 7.1 V above
        /// GND OUT drops to 0.
        /// </summary>
        public override void doStep()
        {
            double v = 0;
            if (_ic != null)
            {
                var diff = volts[1] - volts[2];
                if (diff >= 2.2 + _ic.Voltage) v = _ic.Voltage + volts[2];
            }

            Circuit.updateVoltageSource(0, nodes[0], pins[0].voltSource, v);
        }

        public override int getVoltageSourceCount()
        {
            return 1;
        }

        public override int getPostCount()
        {
            return 3;
        }

        public override int GetTypeId()
        {
            return 278;
        }

        protected override void draw(IGraphics g)
        {
            base.draw(g);
            // The part name is drawn under the box only when the element has no name of its own.
            if (string.IsNullOrEmpty(Name) && _ic != null)
            {
                g.SetColor(Circuit.Theme.ElementTextColor);
                g.DrawString(_ic.Name, boundingBox.Left, boundingBox.Bottom + 2);
            }
        }

        #region Edit

        /// <summary>
        /// The label begins with the part name and a space, which setEditValue relies on when it
        /// splits the selected text.
        /// </summary>
        private static string ICEditName(IC ic)
        {
            return ic.Name + " (" + ic.Voltage + " V)";
        }

        public override EditInfo getEditInfo(int n)
        {
            if (n == 2)
            {
                var ei = new EditInfo("IC");
                ei.Choice = new Choice();
                foreach (var kvp in _icTypes)
                    ei.Choice.Add(ICEditName(kvp.Value));

                // The sort is a plain string sort of labels such as "7805 (5 V)", not a sort by
                // voltage.
                ei.Choice.Sort();
                if (_ic != null) ei.Choice.SelectedItem = ICEditName(_ic);
                ei.NeedsNewDialog = true;
                return ei;
            }
            return base.getEditInfo(n);
        }

        public override void setEditValue(int n, EditInfo ei)
        {
            if (n == 2)
            {
                ei.NeedsNewDialog = true;
                // The text before the first space is used as the lookup key. The pins are then
                // rebuilt and repositioned for the new part.
                _ic = MakeIC(ei.Choice.SelectedItem.Split(' ')[0]);
                SetupPins();
                UpdatePoints();
            }
            else
            {
                base.setEditValue(n, ei);
            }
        }

        #endregion Edit
    }
}
