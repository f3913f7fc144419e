/*
 * Connects an Arduino-style C program, run by an interpreter, to the pins of a simulated chip.
 * Reset registers the Arduino constants and pin, timing and analog callbacks with the interpreter.
 * Each step, Execute stores that step's pin array so the callbacks can read and drive it while the
 * interpreter runs. A callback that flips a pin's direction sets a flag that Execute returns. With
 * no interpreter, Reset adds nothing and Execute reports no change.
 */
namespace Circuit.Elements
{
    public class ArduinoChipController : GenericChipController
    {
        private ChipElm.Pin[] _pins;
        private bool _pinsChanged; // pin mode change requires voltage source changes and need analysis
        private ICInterpreter _interpreter = null;

        private double LowVoltage = 0;
        private double HighVoltage = 5;
        private double AnalogReferenceVoltage = 5;

        public ArduinoChipController(string modelName)
        {
            ModelName = modelName;

            HighVoltage = 5;
            // This is the midpoint of the supply range, 2.5 V here, and the chip reads any input
            // above it as logic high.
            LogicTrueVoltage = (LowVoltage + HighVoltage) / 2;

            AnalogReferenceVoltage = HighVoltage;
        }

        public string ModelName { get; private set; }

        public override void SetSource(string source)
        {
            Reset();
        }

        public override void Reset()
        {
            if (_interpreter != null)
            {
                AddGlobals();
            }
        }

        public override bool Execute(double timeStep, ChipElm.Pin[] pins)
        {
            // The callbacks reach the pins only through this field, so it must hold the current
            // step's array before the interpreter runs.
            _pins = pins;
            // The flag is cleared first so that the return value reports only direction changes
            // made during this call.
            _pinsChanged = false;

            if (_interpreter != null)
            {
                _interpreter.Execute(timeStep);
            }

            return _pinsChanged;
        }

        /// <summary>
        /// The defines match PinMode, which treats mode 0 as output, so OUTPUT is 0 and INPUT is 1.
        /// </summary>
        private void AddGlobals()
        {
            _interpreter.AddCode("#define HIGH 1");
            _interpreter.AddCode("#define LOW 0");
            _interpreter.AddCode("#define INPUT 1");
            _interpreter.AddCode("#define OUTPUT 0");

            _interpreter.AddGlobalProcedure("void pinMode(int pin, int mode);", PinMode);
            _interpreter.AddGlobalProcedure("void digitalWrite(int pin, int value);", DigitalWrite);

            _interpreter.AddGlobalFunction("int digitalRead(int pin);", DigitalRead);
            _interpreter.AddGlobalFunction("int analogRead(int pin);", AnalogRead);

            _interpreter.AddGlobalFunction("unsigned long millis();", Millis);

            _interpreter.AddGlobalProcedure("void delay(unsigned long ms);", Delay);
        }

        private ChipElm.Pin GetPin(int digitalPinNumber)
        {
            // Pin numbers are 1-based: pin n maps to index n-1. Zero, negative or too-large
            // numbers, or a call before the first Execute, give null, and the callers then ignore
            // the call.
            var i = digitalPinNumber - 1;
            if (_pins != null && i >= 0 && i < _pins.Length)
            {
                return _pins[i];
            }

            return null;
        }

        private ChipElm.Pin GetAnalogPin(int analogPinNumber)
        {
            var i = analogPinNumber - 1;
            if (_pins != null && i >= 0 && i < _pins.Length)
            {
                return _pins[i];
            }

            return null;
        }

        private void PinMode(object[] args, int sp)
        {
            // Arguments sit on a stack that ends at sp, so the last argument is at sp-1 and the
            // first at sp-2.
            var pin = GetPin((int)args[sp - 2]);
            if (pin != null)
            {
                var mode = (int)args[sp - 1];

                var isOutput = mode == 0;
                // The flag is set only on an actual direction change, so repeating the same mode
                // causes no reanalysis.
                if (pin.output != isOutput)
                {
                    pin.output = isOutput;
                    _pinsChanged = true;
                }
            }
        }

        private object DigitalRead(object[] args, int sp)
        {
            var pin = GetPin((int)args[sp - 1]);
            if (pin != null)
            {
                return pin.value ? 1 : 0;
            }

            return 0;
        }

        private void DigitalWrite(object[] args, int sp)
        {
            var pin = GetPin((int)args[sp - 2]);
            // Writes only to output pins: any positive value drives HighVoltage, and anything else
            // drives LowVoltage.
            if (pin != null && pin.output)
            {
                var value = (int)args[sp - 1] > 0;
                pin.Voltage = value ? HighVoltage : LowVoltage;
            }
        }

        private object AnalogRead(object[] args, int sp)
        {
            _interpreter.Sleep(.0001); // analog requires a little bit more processing time

            var pin = GetAnalogPin((int)args[sp - 1]);
            if (pin != null && !pin.output)
            {
                // The voltage is scaled to a 10-bit reading with rounding. For example, 2.5 V
                // against a 5 V reference gives 0.5*1023+0.5, which truncates to 512.
                var volt = pin.Voltage / AnalogReferenceVoltage;
                if (volt <= 0)
                {
                    return 0;
                }

                return (int)(volt * 1023 + .5);
            }

            return 0;
        }

        private object Millis(object[] args, int sp)
        {
            return _interpreter.Millis;
        }

        private void Delay(object[] args, int sp)
        {
            var ms = (uint)args[sp - 1];
            // Converts milliseconds to the interpreter's units; for example, 250 becomes 0.25.
            _interpreter.Sleep(ms / 1000.0);
        }
    }
}
