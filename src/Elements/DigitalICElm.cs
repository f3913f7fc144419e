/*
 * Circuit element that hosts one DigitalIC, chosen by name from the subclass's ICTypes table. It
 * turns node voltages into pin logic values, runs the chip, and drives each output pin through a
 * voltage source. The constructor starts from DefaultIC and switches to the type named by the next
 * saved token when that name is known; dump writes the chip name back out. CreatePins sizes and
 * places the pins and counts voltage sources. execute recounts them and requests a new circuit
 * analysis when the chip reports a change in pin roles. doStep reads inputs, executes, then
 * updates output sources unless an analysis is pending.
 */
using System;
using System.Collections.Generic;

namespace Circuit.Elements
{
    public abstract class DigitalICElm: ChipElm
    {
        #region Private fields.

        private string _chipLabel;

        #endregion

        #region Abstract properties.

        protected abstract Dictionary<string, Type> ICTypes { get; }
        protected abstract string DefaultIC { get; }

        #endregion

        #region Fields.

        /// <summary>
        /// Null when a name is not found in ICTypes, so the members below check it before use.
        /// </summary>
        protected DigitalIC _ic = null;
        /// <summary>
        /// One source for each output pin and for each pin whose ConnectedTo is 0 or more; reported
        /// by getVoltageSourceCount.
        /// </summary>
        private int _numVoltSources = 0;
        private int _postCount = 0;

        #endregion

        protected DigitalICElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st)
            : base(sim, xa, ya, xb, yb, f, st)
        {
            _ic = MakeIC(DefaultIC);
            try
            {
                // If reading the token throws, the empty catch keeps the default chip; an unknown
                // name returns null and also keeps it.
                DigitalIC newIc = MakeIC(st.nextToken());
                if (newIc != null)
                    _ic = newIc;
            }
            catch { }
            SetupPins();
            SetLabels();
        }

        protected DigitalIC MakeIC(string name)
        {
            Type t;
            if (ICTypes.TryGetValue(name, out t))
            {
                // Each call builds a fresh instance, so chip state such as counters starts from
                // its initial values.
                return (DigitalIC)Activator.CreateInstance(t);
            }
            return null;
        }

        public override string dump()
        {
            // The chip name is appended after the base fields for the constructor to read back,
            // with ? standing for no chip.
            return base.dump() + " " + DV(_ic == null ? "?" : _ic.Name);
        }

        public override IEnumerable<string> Links
        {
            get
            {
                if (_ic != null && !string.IsNullOrEmpty(_ic.DataSheet))
                {
                    yield return _ic.DataSheet;
                }
                yield return WikipediaUrl;
            }
        }

        protected override bool needsBits() { return false; }

        public override void reset()
        {
            base.reset();
            if (_ic != null) _ic.Reset();
        }

        protected override void CreatePins()
        { 
            _numVoltSources = 0;
            sizeX = 3;
            if (_ic != null)
            {
                // Pins are split over two sides: 14 pins give sizeY 7, and an odd count rounds up,
                // so 15 gives 8.
                sizeY = (_ic.NumPins + 1) / 2;
                pins = new Pin[_ic.NumPins];
                _postCount = pins.Length;
                _ic.SetupPins(pins);
                int index = 0;
                foreach (Pin pin in pins)
                {
                    // Stops at the first pin SetupPins left unset, leaving that pin and all later
                    // ones unplaced and uncounted.
                    if (pin == null)
                        return;
                    pin.Element = this;
                    // The first half runs down the west side and the rest come back up the east
                    // side in reverse. With 14 pins, index 7 gets pos 6 and index 13 gets pos 0.
                    if (index < sizeY)
                    {
                        pin.side = SIDE_W;
                        pin.pos = index;
                    }
                    else
                    {
                        pin.side = SIDE_E;
                        pin.pos = pins.Length - 1 - index;
                    }
                    if (pin.output || pin.ConnectedTo >= 0)
                    {
                        _numVoltSources++;
                    }
                    index++;
                }
            }
            else
            {
                sizeY = 2;
                pins = new Pin[0];
                _postCount = 0;
            }
        }

        protected override double GroundVoltage
        {
            get { return _ic == null ? 0 : _ic.GroundVoltage; }
        }

        protected override double MinTrueDifferentialVoltage
        {
            get { return _ic == null ? 2.5 : _ic.MinTrueDifferentialVoltage; }
        }

        public override void doStep()
        {
            int i;
            // Input pins copy their node voltage and turn it into a logic value through
            // VoltageIsTrue.
            int inputCount = _postCount;
            for (i = 0; i != inputCount; i++)
            {
                Pin p = pins[i];
                if (p != null && !p.output)
                {
                    p.Voltage = volts[i];
                    p.value = VoltageIsTrue(p.Voltage);
                }
            }
            execute();
            // After a pin changes role the sources are renumbered by the next analysis; until
            // then a new output's voltSource is stale, so nothing is driven this step.
            if (_ic != null && _ic.NeedsAnalysis)
                return;
            // An output drives ground plus the chip's high differential when true and ground when
            // false. For example, a CMOS chip with a 24 V supply drives 18.
            double ov = _ic == null ? 5 : _ic.HighOutputDifferentialVoltage;
            for (i = 0; i < pins.Length && i != getPostCount(); i++)
            {
                Pin p = pins[i];
                if (p != null && p.output)
                {
                    Circuit.updateVoltageSource(0, nodes[i], p.voltSource,
                            _ic.GroundVoltage + (!p.value ? 0 : ov));
                }
            }
        }

        protected override void execute() 
        {
            if (_ic != null)
            {
                // Cleared before Execute so the flag reflects only changes made in this step.
                _ic.NeedsAnalysis = false;
                _ic.Execute(pins);
                if (_ic.NeedsAnalysis)
                {
                    // Uses the same counting rule as CreatePins, except that null pins are skipped
                    // instead of ending the count.
                    int newNumVoltageSources = 0;
                    foreach (Pin pin in pins)
                    {
                        if (pin == null)
                        {
                            continue;
                        }
                        if (pin.output || pin.ConnectedTo >= 0)
                        {
                            newNumVoltageSources++;
                        }
                    }
                    _numVoltSources = newNumVoltageSources;
                    // Requests a new analysis so the changed source count takes effect.
                    Circuit.SetNeedsAnalysis();
                }
            }
        }

        public override int getVoltageSourceCount() { return _numVoltSources; }

        public override int getPostCount()
        {
            return _postCount;
        }

        protected override string ChipLabel
        {
            get { return _chipLabel; }
        }

        protected override void OnNameChanged()
        {
            base.OnNameChanged();
            SetLabels();
        }

        private void SetLabels()
        {
            string icLabel = _ic == null ? "?" : _ic.Name;
            // The label is the chip name alone, or for example "U1 (4011)" when the element has a
            // name.
            if (string.IsNullOrEmpty(Name))
            {
                _chipLabel = icLabel;
            }
            else 
            {
                _chipLabel = Name + " (" + icLabel + ")";
            }
        }

        private static string ICEditName(Type t)
        {
            // Builds a throwaway instance only to read Name and Description, giving text like
            // "4001 Quad 2-input NOR gate".
            DigitalIC d = (DigitalIC)Activator.CreateInstance(t);           
            return d.Name + " " + d.Description;
        }

        public override EditInfo getEditInfo(int n)
        {
            if (n == 2)
            {
                EditInfo ei = new EditInfo("IC");
                ei.Choice = new Choice();
                foreach (KeyValuePair<string, Type> kv in ICTypes)
                {
                    ei.Choice.Add(ICEditName(kv.Value));
                }
                // Sorting fixes the list order regardless of dictionary order. The current chip is
                // then selected by the same text.
                ei.Choice.Sort();
                if (_ic != null)
                {
                    ei.Choice.SelectedItem = ICEditName(_ic.GetType());
                }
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
                // The first word of the choice is the chip Name, which is looked up as the ICTypes
                // key. A new instance replaces the old chip, so its state restarts.
                _ic = MakeIC(ei.Choice.SelectedItem.Split(' ')[0]);
                SetLabels();
                // Pins are rebuilt for the new chip before their positions are recomputed.
                SetupPins();
                UpdatePoints();
            }
            else
            {
                base.setEditValue(n, ei);
            }
        }
    }
}
