/*
 * Base for audio output that turns simulated voltages into signed 16-bit samples; subclasses
 * implement EmitSample and Stop and can use GetSampleValueFromVoltage for the conversion.
 */
namespace Circuit
{
    public abstract class AudioPlayer
    {
        private const double ToSample = short.MaxValue;
        private const double ToRaw = 1d / ToSample;

        public abstract void EmitSample(CirSim circuit, double volts);
        public abstract void Stop();

        public AudioPlayer(int simFrequency) { SimFrequency = simFrequency; }

        public virtual int SimFrequency { get; private set; }

        /// <summary>
        /// One volt maps to full scale. For example, 0.5 V gives 16383 after truncation, while 2 V
        /// gives 65534 and is clamped to 32767. The lower clamp is -32767, so -32768 is never
        /// produced.
        /// </summary>
        protected static short GetSampleValueFromVoltage(double volts)
        {
            int value = (int)(volts * ToSample);

            if (value > short.MaxValue) value = short.MaxValue;
            else if (value < -short.MaxValue) value = -short.MaxValue;

            return (short)value;
        }
    }
}
