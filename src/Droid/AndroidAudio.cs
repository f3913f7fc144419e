using System;
using Android.Media;

namespace Circuit.Droid
{
	/// <summary>
	/// Plays the circuit's samples on the device's audio track. The simulation's samples are
	/// resampled to the device rate and written out in blocks as 16-bit PCM.
	/// </summary>
	public class AndroidAudioPlayer : AudioPlayer
	{
		public const int DeviceRate = 44100;
		const int BlockSize = 1024;

		readonly AudioTrack _track;
		readonly short[] _block = new short[BlockSize];
		int _count;
		double _phase;

		public AndroidAudioPlayer (int simFrequency)
			: base (simFrequency)
		{
			var size = Math.Max (AudioTrack.GetMinBufferSize (DeviceRate, ChannelOut.Mono, Encoding.Pcm16bit), 4 * BlockSize);
			_track = new AudioTrack (Stream.Music, DeviceRate, ChannelOut.Mono, Encoding.Pcm16bit, size, AudioTrackMode.Stream);
			_track.Play ();
		}

		/// <summary>
		/// Each simulation sample stands for DeviceRate / SimFrequency device samples (a fraction
		/// carried over), so any simulation rate plays at the right pitch.
		/// </summary>
		public override void EmitSample (CirSim circuit, double volts)
		{
			var s = GetSampleValueFromVoltage (volts);
			_phase += (double)DeviceRate / Math.Max (1, SimFrequency);
			while (_phase >= 1) {
				_phase -= 1;
				_block[_count++] = s;
				if (_count == BlockSize) {
					Flush ();
				}
			}
		}

		void Flush ()
		{
			if (_count > 0) {
				_track.Write (_block, 0, _count);
				_count = 0;
			}
		}

		public override void Stop ()
		{
			Flush ();
			_track.Stop ();
			_track.Release ();
		}
	}

	/// <summary>
	/// Records from the device's microphone at the simulation's rate, one sample per step, as a
	/// value from -1 to 1.
	/// </summary>
	public class AndroidAudioRecorder : IAudioRecorder
	{
		readonly AudioRecord _record;
		readonly short[] _buffer = new short[1];

		public AndroidAudioRecorder (int simFrequency)
		{
			SimFrequency = simFrequency;
			var size = AudioRecord.GetMinBufferSize (simFrequency, ChannelIn.Mono, Encoding.Pcm16bit);
			_record = new AudioRecord (AudioSource.Mic, simFrequency, ChannelIn.Mono, Encoding.Pcm16bit, size);
			_record.StartRecording ();
		}

		public int SimFrequency { get; private set; }

		public double NextSample (CirSim circuit)
		{
			_record.Read (_buffer, 0, 1);
			return _buffer[0] / (double)short.MaxValue;
		}

		public void Stop ()
		{
			_record.Stop ();
			_record.Release ();
		}
	}
}
