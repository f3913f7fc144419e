/*
 * Simulates a chip whose pins come from a definition and whose behaviour comes from the controller
 * chosen by it. Pins marked as outputs become voltage sources, so their count is recomputed
 * whenever pins are built or the controller changes a pin's direction. Each step reads input node
 * voltages into the pins, runs the controller, then pushes output pin voltages into their sources.
 */
namespace Circuit.Elements
{
    public class GenericChipElm : ChipElm
    {
        private GenericChipDef _def;
        private GenericChipController _controller;
        private int _voltageSourceCount = 0;

        public GenericChipElm(CirSim sim, int xa, int ya, int xb, int yb, int f,
            StringTokenizer st) : base(sim, xa, ya, xb, yb, f, st)
        {
            // The chip starts from an empty definition, so it has no pins and an inert base
            // controller.
            _def = new GenericChipDef();
            OnDefChanged();
        }

        private void OnDefChanged()
        {
            _controller = GenericChipControllers.Activate(_def.ControllerName, _def.ModelName);
            SetupPins();
        }

        public override int GetTypeId()
        {
            return 242;
        }

        public override string getChipName()
        {
            return _def.Name;
        }

        protected override bool needsBits()
        {
            return false;
        }

        public override int getVoltageSourceCount()
        {
            return _voltageSourceCount;
        }

        public override int getPostCount()
        {
            return _def == null ? 0 : _def.Pins.Count;
        }

        protected override void CreatePins()
        {
            if (_def == null)
            {
                pins = new ChipElm.Pin[]{ };
            }
            else
            {
                pins = new ChipElm.Pin[_def.Pins.Count];
                if (_def.Geometry == GenericChipGeometry.SingleColumnAscending)
                {
                    var c = _def.Pins.Count;
                    // The chip is two columns wide and two rows taller than the pin count; for
                    // example, 3 pins give a 2x5 chip with pins at west-side positions 1 to 3.
                    sizeX = 2;
                    sizeY = c + 2;

                    for (var j = 0; j != c; j++)
                    {
                        pins[j] = new ChipElm.Pin(1+j, SIDE_W, _def.Pins[j].Name);
                        pins[j].output = _def.Pins[j].IsOutput;
                    }
                }
            }

            // No reanalysis is requested here, because the pins are only being built.
            OnPinsChanged(false);
        }

        protected override void execute()
        {
            if (_def != null && _controller != null)
            {
                var pinsChanged = _controller.Execute(Circuit.SimTimeStep, pins);
                // A true result means a pin changed direction, so the source count and the circuit
                // analysis must be redone.
                if (pinsChanged)
                {
                    OnPinsChanged(true);
                }
            }
        }

        private void OnPinsChanged(bool signal)
        {
            int outputCount = 0;

            foreach (var pin in pins)
            {
                if (pin.output)
                {
                    outputCount++;
                }
            }

            _voltageSourceCount = outputCount;

            if (signal)
            {
                Circuit.SetNeedsAnalysis();
            }
        }

        public override void doStep()
        {
            var pinCount = pins.Length;
            // The 2.5 V fallback for a missing controller matches the Arduino controller's
            // midpoint.
            double logicTrueVoltage = _controller == null ? 2.5 : _controller.LogicTrueVoltage;

            // Inputs are copied in before the controller runs so that it sees this step's
            // voltages.
            for (int i = 0; i != pinCount; i++)
            {
                var pin = pins[i];
                if (pin != null && !pin.output)
                {
                    pin.Voltage = volts[i];
                    pin.value = volts[i] > logicTrueVoltage;
                }
            }

            execute();

            // Outputs are written after the controller runs so that its writes reach the circuit
            // in the same step.
            for (int i = 0; i != pinCount; i++)
            {
                var pin = pins[i];
                if (pin != null && pin.output)
                {
                    Circuit.updateVoltageSource(0, nodes[i], pin.voltSource, pin.Voltage);
                }
            }
        }
    }
}
