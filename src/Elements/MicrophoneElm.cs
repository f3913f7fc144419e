/*
 * Models a microphone as a voltage source whose value comes from an audio recorder obtained from
 * the circuit. Each time step, startIteration makes sure a recorder exists at the rate matching
 * the step and keeps one sample scaled by the peak amplitude, or zero when inactive or without a
 * recorder. doStep then writes that stored value into the source on every solver iteration. After
 * a failed recorder creation no further attempt is made, while reset and delete stop and drop the
 * current recorder. UpdatePoints computes the drawing points that draw uses.
 */
using System;
using CrossGraphics;

namespace Circuit.Elements
{
	public class MicrophoneElm : CircuitElm
	{
		private double _peakAmplitude;

		private IAudioRecorder _recorder = null;
		private bool _recorderFailed = false;
		private double _lastSample = 0.0;
		private bool _active = false;

		private CircuitPoint _recvrTop;
		private CircuitPoint _recvrBottom;
		private CircuitPoint _activePoint;
		private CircuitPoint _standTop;
		private CircuitPoint _standBotLeft;
		private CircuitPoint _standBotCenter;
		private CircuitPoint _standBotRight;

		public MicrophoneElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : base(sim, xa, ya, xb, yb, f)
		{
			// Reads the peak amplitude and then the active flag, the same order dump writes them
			// in.
			_peakAmplitude = st.NextDouble(2.192);
			_active = st.NextInt(1) > 0;
		}

		public override string DescriptionText
		{
			get { return "Acoustic-to-electric transducer that converts sound into an electrical signal."; }
		}

		public override string WikipediaUrl
		{
			get { return "http://en.wikipedia.org/wiki/Microphone"; }
		}

		public override string dump()
		{
			return base.dump() + " " + DV(_peakAmplitude) + " " + DV(_active ? 1 : 0);
		}

		public override int GetTypeId()
		{
			return 269;
		}
		#region " Simulation Methods"

		public override double MinSimBandwidth
		{
			get { return MinAudioSimBandwidth; }
		}

		public override bool NeedsAudioSimBandwidth
		{
			get { return true; }
		}

		public override void stamp()
		{
			// Only the connection is stamped here; doStep supplies the voltage.
			Circuit.stampVoltageSource(nodes[1], nodes[0], voltSource);
		}

		/// <summary>
		/// Takes one sample a time step; doStep, called on every solver iteration, only outputs it.
		/// </summary>
		public override void startIteration()
		{
			// Rounds the step's reciprocal to the nearest whole rate, e.g. a step of 1/44100 s
			// gives 44100.0…, plus 0.5, truncated to 44100.
			var reqFrequency = (int)((1.0 / Circuit.SimTimeStep) + 0.5);

			// A recorder for another rate is dropped, so it is made again below for the new step.
			if (_recorder != null && _recorder.SimFrequency != reqFrequency)
			{
				KillRecorder();
			}

			// A new recorder is requested only when none is held, no earlier attempt failed and
			// the circuit offers a factory.
			if (_recorder == null && !_recorderFailed && Circuit.NewAudioRecorder != null)
			{
				try
				{
					_recorder = Circuit.NewAudioRecorder(reqFrequency);
				}
				catch (Exception e)
				{
					Log.Error(e);
					// Keeps later steps from retrying and logging the same failure again.
					_recorderFailed = true;
				}
			}

			if (_recorder != null && _active)
			{
				// For example, a sample of 0.5 with a peak amplitude of 2 gives 1 V for the whole
				// step.
				_lastSample = _peakAmplitude * _recorder.NextSample(Circuit);
			}
			else
			{
				_lastSample = 0.0;
			}
		}

		public override void doStep()
		{
			// Every iteration within a step sees the same sample, since it changes only in
			// startIteration.
			Circuit.updateVoltageSource(nodes[1], nodes[0], voltSource, GetVoltage());
		}

		private double GetVoltage()
		{
			return _lastSample;
		}

		public override void delete()
		{
			base.delete();
			KillRecorder();
		}

		public override void reset()
		{
			base.reset();
			// Dropping the recorder lets the next startIteration create a fresh one, unless
			// creation failed before.
			KillRecorder();
		}

		private void KillRecorder()
		{
			// Does nothing when no recorder is held, so delete and reset may both call it.
			if (_recorder != null)
			{
				_recorder.Stop();
				_recorder = null;
			}
		}

		#endregion

		#region " UI Methods"

		public override void UpdatePoints()
		{
			base.UpdatePoints();
			calcLeads(Circuit.GridSize * 4 / 3);

			var wid = 16;
			var leadDist = 0.25;
			var backTop = 0.7;
			var backBot = 0.9;

			_recvrTop = new CircuitPoint();
			_recvrBottom = new CircuitPoint();
			// The receiver capsule runs from 0.25 to 0.45 of the way along the leads.
			interpPoint(lead1, lead2, _recvrTop, leadDist);
			interpPoint(lead1, lead2, _recvrBottom, leadDist + 0.2);
			// The active marker sits at 0.1 along the leads, offset sideways by 16.
			_activePoint = interpPoint(lead1, lead2, 0.1, -wid);

			_standTop = interpPoint(lead1, lead2, backTop);
			_standBotCenter = interpPoint(lead1, lead2, backBot);
			_standBotLeft = new CircuitPoint();
			_standBotRight = new CircuitPoint();
			// Sets the stand's two base points at 0.9 along the leads, offset by wid / 2 = 8.
			interpPoint2(lead1, lead2, _standBotLeft, _standBotRight, backBot, wid / 2);

			setBbox(point1, point2, wid * 1.3f);
		}

		protected override void draw(IGraphics g)
		{
			draw2Leads(g);

			// The receiver is coloured by the first node's voltage and the stand by the second's.
			setVoltageColor(g, volts[0]);

			var wid = 8f;
			g.FillOval(_recvrTop.X - wid, _recvrTop.Y - wid, 2 * wid, 2 * wid);
			g.FillOval(_recvrBottom.X - wid, _recvrBottom.Y - wid, 2 * wid, 2 * wid);
			g.DrawLine(_recvrTop.X, _recvrTop.Y, _recvrBottom.X, _recvrBottom.Y, 2 * wid);

			if (_active)
			{
				g.SetColor(Colors.Red);
				g.FillOval(_activePoint.X, _activePoint.Y, wid, wid);
			}

			setVoltageColor(g, volts[1]);

			drawThickLine(g, _standBotLeft, _standBotRight);
			drawThickLine(g, _standTop, _standBotCenter);

			if (Circuit.ShowValues)
				drawValues(g, "", 10);

			doDots(g);
			drawPosts(g);
		}

		public override int getVoltageSourceCount()
		{
			return 1;
		}

		public override double getPower()
		{
			// Power is the voltage across the element times the source current.
			return getVoltageDiff() * voltSourceCurrent;
		}

		public override double getVoltageDiff()
		{
			return volts[0] - volts[1];
		}

		public override bool IsPolarityReversible
		{
			get { return true; }
		}

		public override void getInfo(string[] arr)
		{
			arr[0] = "Microphone";
			arr[1] = "I = " + getCurrentDText(getCurrent());
			arr[2] = "Vd = " + getVoltageDText(getVoltageDiff());
		}

		public override bool CanScope(int x)
		{
			// Scope value 1 is the current and 2 the voltage difference; all others are
			// unavailable.
			switch (x)
			{
				case 1:
				case 2:
					return true;
				default:
					return false;
			}
		}

		public override double getScopeValue(int x)
		{
			switch (x)
			{
				case 1:
					return getCurrentD();
				case 2:
					return getVoltageDiffD();
				default:
					return 0;
			}
		}

		protected override int GetDefaultEditInfoIndex()
		{
			return 0;
		}

		public override EditInfo getEditInfo(int n)
		{
			if (n == 0)
			{
				return new EditInfo("Peak Amplitude (V)", _peakAmplitude);
			}
			else if (n == 1)
			{
				return new EditInfo("Active", _active);
			}

			return base.getEditInfo(n);
		}

		public override void setEditValue(int n, EditInfo ei)
		{
			if (n == 0)
			{
				var newpeak = ei.Value;
				// Entries below 0.001, including zero or negative, are stored as 0.001.
				if (newpeak < .001)
					newpeak = .001;
				_peakAmplitude = newpeak;
			}
			else if (n == 1)
			{
				_active = ei.checkbox.Checked;
			}
			else
			{
				base.setEditValue(n, ei);
			}
		}
		#endregion
	}
}
