/*
 * Audio sample source that reports SimFrequency, returns the next sample for a given simulator,
 * and can be stopped.
 */
using Android.Media;

namespace Circuit
{
	public interface IAudioRecorder
	{
		int SimFrequency { get; }

		double NextSample(CirSim circuit);
		void Stop();
	}
}
