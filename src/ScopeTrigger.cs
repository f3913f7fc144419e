/*
 * Edge detector: each Sample compares the value with Level and remembers whether it was below. A
 * rising edge fires when the previous sample was below and this one is not, and a falling edge the
 * reverse. The first sample after Reset never fires, because there is no previous side to compare.
 */
using System.Diagnostics;

namespace Circuit
{
	public class ScopeTrigger
	{
		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		double _level;
		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		ScopeTriggerEvent _event;
		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		bool _triggered;

		int _numSamples;
		bool _below;

		public ScopeTrigger ()
		{
			Reset ();
		}

		public double Level {
			get { return _level; }
			set { _level = value; }
		}
		public ScopeTriggerEvent Event {
			get { return _event; }
			set { _event = value; }
		}

		public bool IsTriggered {
			get { return _triggered; }
			private set { _triggered = value; }
		}

		/// <summary>
		/// IsTriggered is left as is here; the next Sample overwrites it with false.
		/// </summary>
		public void Reset ()
		{
			_numSamples = 0;
			_below = false;
		}

		public void Sample (double val)
		{
			_numSamples++;
			var below = val < Level;
			if (_numSamples > 1) {
				switch (Event) {
				case ScopeTriggerEvent.RisingEdge:
					IsTriggered = !below && _below;
					break;
				case ScopeTriggerEvent.FallingEdge:
					IsTriggered = below && !_below;
					break;
				default:
					IsTriggered = false;
					break;
				}
			}
			else {
				IsTriggered = false;
			}
			_below = below;
		}
	}
}
