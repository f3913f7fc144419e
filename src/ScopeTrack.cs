/*
 * Represents one scope channel. Each Sample call evaluates the Expression at time t and may append
 * the value to the TrackValues history. It updates min, max, RMS and average over a window,
 * estimates frequency from upward crossings of that average, and feeds the optional user trigger.
 * DrawTrack then plots the history, with TimeGraph mapping history offsets to x positions and
 * value indexes and ValueGraph mapping values to y; the constructor leaves TimeGraph unset, so it
 * must be assigned before drawing. Colors come from a shared static palette, and Dump and ReadDump
 * save and restore the color index and trigger as an '&'-separated string.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using CrossGraphics;

namespace Circuit
{
	public class ScopeTrack
	{
		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		TrackValues values;

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		Expression expr;

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		ValueGraph vg;

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		TimeGraph tg;

		/// <summary>
		/// -1 means no upward crossing has been seen yet; Sample only turns a crossing interval
		/// into a frequency when this is positive.
		/// </summary>
		double _lastFreqTriggerTime = -1;
		double _freqTriggerValue = 0;
		bool _belowFreqTrigger = false;

		/// <summary>
		/// _numSamples counts the values in the current stats window and is reset when the window
		/// is rebuilt; _numRecords counts every recorded value and is only compared against
		/// _lastMinMaxR.
		/// </summary>
		int _numSamples = 0;
		int _numRecords = 0;
		double _rmsSum = 0;
		double _avgSum = 0;
		double _avg = 0;

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		ScopeTrigger _userTrigger;

		public DateTime DeactivationTime;

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		double _value;

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		double _minValue;

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		double _maxValue;

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		double _freq;

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		Color _color;

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		ScopeTrackRetentionPolicy _retentionPolicy;

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		bool _hidden;

		private int _thisColor = 0;

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		Scope _scope;

		public ScopeTrack (Scope scope, Expression expr, ScopeTrackRetentionPolicy retpol)
		{
			Scope = scope;
			ValueGraph = new ValueGraph ();
			// _nextColor is static, so colors rotate across all tracks: with five palette entries,
			// the sixth track created reuses the first color.
			Color = _colors[_nextColor];
			_thisColor = _nextColor;
			_nextColor = ((_nextColor + 1) % NumScopeColors);
			Values = new TrackValues ();
			Expression = expr;
			RetentionPolicy = retpol;
		}

		public TrackValues Values {
			get { return values; }			
			private set { values = value; }
		}

		public Expression Expression {
			get { return expr; }
			set { expr = value; }
		}

		public ValueGraph ValueGraph {
			get { return vg; }
			private set { vg = value; }
		}

		public TimeGraph TimeGraph {
			get { return tg; }
			set { tg = value; }
		}

		public ScopeTrigger UserTrigger {
			get { return _userTrigger; }
			set { _userTrigger = value; }
		}

		public double Value {
			get { return _value; }
			private set { _value = value; }
		}
		public double MinValue {
			get { return _minValue; }
			private set { _minValue = value; }
		}
		public double MaxValue {
			get { return _maxValue; }
			private set { _maxValue = value; }
		}

		/// <summary>
		/// Example: window values 3 and 4 give sqrt((9 + 16) / 2) ≈ 3.54; an empty window gives 0
		/// rather than NaN.
		/// </summary>
		public double Rms {
			get {
				if (_numSamples <= 0) return 0;
				return Math.Sqrt (_rmsSum / _numSamples);
			}
		}

		public double Average {
			get {
				return _avg;
			}
		}

		public double Frequency {
			get { return _freq; }
			private set { _freq = value; }
		}

		public Color Color {
			get { return _color; }
			set { _color = value; }
		}

		public ScopeTrackRetentionPolicy RetentionPolicy {
			get {
				return _retentionPolicy;
			}
			set {
				_retentionPolicy = value;
			}
		}

		public bool Hidden {
			get { return _hidden; }
			set { _hidden = value; }
		}

		private static Color[] _colors = new [] {
			new Color (253, 217, 79),
			new Color (81, 252, 78),
			new Color (78, 148, 252),
			new Color (252, 101, 78),
			new Color (148, 78, 252),
		};
		private static int _nextColor = 0;

		public static int NumScopeColors {
			get { return _colors.Length; }
		}

		/// <summary>
		/// Gives -1 for a color that is not in the palette.
		/// </summary>
		public static int GetColorIndex (Color c)
		{
			return Array.IndexOf (_colors, c);
		}

		public Scope Scope {
			get { return _scope; }
			private set { _scope = value; }
		}

		/// <summary>
		/// Output looks like 2&amp;TriggerLevel=0.5&amp;TriggerEvent=0, with the event written as
		/// its integer value; the culture sets the decimal separator, so ReadDump must be given the
		/// same culture.
		/// </summary>
		public string Dump (CultureInfo cult)
		{
			var s = ColorIndex.ToString ();
			var t = UserTrigger;
			if (t != null) {
				s += string.Format (cult, "&TriggerLevel={0}&TriggerEvent={1}", t.Level, (int)t.Event);
			}
			return s;
		}

		public void ReadDump (string dump, CultureInfo cult)
		{
			if (string.IsNullOrWhiteSpace (dump)) return;
			// The first part is the color index and later parts are key=value pairs. Unknown keys
			// are skipped, and either trigger key creates a trigger, so the other setting keeps
			// its default.
			var parts = dump.Split (new[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length > 0) {
				ColorIndex = int.Parse (parts[0], cult);
			}
			for (var i = 1; i < parts.Length; i++) {
				var lr = parts[i].Split (new[] { '=' });
				var k = lr[0];
				switch (k) {
				case "TriggerLevel":
					if (UserTrigger == null) {
						UserTrigger = new ScopeTrigger ();
					}
					UserTrigger.Level = double.Parse (lr[1], cult);
					break;
				case "TriggerEvent":
					if (UserTrigger == null) {
						UserTrigger = new ScopeTrigger ();
					}
					UserTrigger.Event = (ScopeTriggerEvent)int.Parse (lr[1], cult);
					break;
				}
			}
		}

		public int ColorIndex {
			get { return _thisColor; }
			set {
				// An out-of-range index is ignored and the current color stays.
				if (0 <= value && value < _colors.Length) {
					_thisColor = value;
					Color = _colors[_thisColor];
				}
			}
		}

		/// <summary>
		/// Holds the value of _numRecords at the last full stats rebuild.
		/// </summary>
		int _lastMinMaxR = 0;

		/// <summary>
		/// Returns true only when the user trigger fires on this value. Stats, frequency and the
		/// trigger see every call, recorded or not; only recorded values reach the history.
		/// </summary>
		public bool Sample (double t, int syncdNowIndex, int numDisplaySamples, bool record)
		{
			//
			// Sample
			//
			var v = 0.0;
			if (Expression != null) {
				v = Expression.Eval (t);
			}
			Value = v;
			if (record) {
				Values.NowIndex = syncdNowIndex;
				Values.Add (v);
				_numRecords++;
			}
			//
			// Update stats
			//
			if (_numRecords - _lastMinMaxR > numDisplaySamples) {
				_rmsSum = 0;
				_avgSum = 0;
				_numSamples = 0;
				_avg = 0;
				for (var i = 0; i < numDisplaySamples; i++) {
					var vh = Values.Hist (i);
					if (i == 0) {
						MinValue = vh;
						MaxValue = vh;
					}
					else {
						MinValue = Math.Min (MinValue, vh);
						MaxValue = Math.Max (MaxValue, vh);
					}
					_rmsSum += vh * vh;
					_avgSum += vh;
					_numSamples++;
				}
				if (_numSamples > 0) {
					_avg = _avgSum / _numSamples;
				}
				else {
					_avg = 0;
				}

				_lastMinMaxR = _numRecords;
			}
			else {
				MinValue = Math.Min (MinValue, v);
				MaxValue = Math.Max (MaxValue, v);

				_rmsSum += v * v;
				_avgSum += v;
				_numSamples++;

				if (_numSamples > 0) {
					_avg = _avgSum / _numSamples;
				}
				else {
					_avg = 0;
				}
			}
			//
			// Update frequency
			//
			_freqTriggerValue = _avg;
			var below = v < _freqTriggerValue;
			var crossedUp = false;
			// No crossing counts while the window holds two samples or fewer.
			if (_numSamples > 2) {
				if (_belowFreqTrigger && !below) {
					crossedUp = true;
				}
			}
			_belowFreqTrigger = below;
			if (crossedUp) {
				var dt = t - _lastFreqTriggerTime;
				// The first crossing only stores its time. Crossings at t = 0.010 and 0.030 give
				// dt = 0.02, which is 50 Hz; without a new crossing, Frequency keeps its last
				// value.
				if (dt > 0 && _lastFreqTriggerTime > 0) {
					Frequency = 1 / dt;
				}
				_lastFreqTriggerTime = t;
			}
			//
			// User trigger
			//
			var trigd = false;
			var trigger = UserTrigger;
			if (trigger != null) {
				trigger.Sample (v);
				trigd = trigger.IsTriggered;
				// Reset clears the trigger's remembered side, so the sample right after a firing
				// can never fire.
				if (trigd) {
					trigger.Reset ();
				}
			}
			//
			// Done
			//
			return trigd;
		}

		public void DrawTrack (IGraphics g, float thickness, bool drawGraph)
		{
			//
			// Grab the graph
			//
			var vg = ValueGraph;
			var tg = TimeGraph;
			//
			// Bail if empty
			//
			if (vg.Frame.Height < 1) return;
			//
			// Draw the graph
			//
			if (drawGraph) {
				vg.Draw (g, TimeGraph);
			}
			//
			// Draw the values
			//
			g.BeginEntity (this);

			// History tracks are drawn in light gray rather than their palette color.
			if (RetentionPolicy == ScopeTrackRetentionPolicy.History) {
				g.SetColor (Colors.LightGray);
			}
			else {
				g.SetColor (Color);
			}

			// The clip is set between SaveState and RestoreState, so it does not stay on the
			// graphics after this track.
			g.SaveState ();

			//
			// Scope
			//
			{
				var r = vg.Frame;
				g.SetClippingRect (r.Left, r.Top, r.Width, r.Height);
			}

			g.BeginLines (false);

			// With NumOffsetSamples 0 and NumDisplaySamples 100, history points 1 through 101 are
			// joined, which is one more point than display samples.
			var startHist = tg.NumOffsetSamples + 1;
			var endHist = startHist + tg.NumDisplaySamples + 1;

			//
			// Circulate a little
			//
			var startCircIndex = startHist <= 1 ? startHist : startHist - 1;

			var prevX = (float)tg.X (startCircIndex);
			var prevY = (float)vg.Y (Values[tg.Index (startCircIndex)]);

			for (var i = startHist; i < endHist; i++) {
				var currX = (float)tg.X (i);
				var currY = (float)vg.Y (Values[tg.Index (i)]);

				g.DrawLine (prevX, prevY, currX, currY, thickness);

				prevX = currX;
				prevY = currY;
			}

			g.EndLines ();

			g.RestoreState ();
		}

		/// <summary>
		/// Kept between calls, and rebuilt along with a matching Dsp setup only when the transform
		/// size changes.
		/// </summary>
		ComplexData fftData;
		object fftSetup;

		/// <summary>
		/// Plots the power spectrum of the recorded history between hbegin and hend. The scan keeps
		/// only the run of samples whose times step back by the same interval as the first step
		/// (within 1e-9), stopping at the first gap; two or fewer usable steps draw nothing.
		/// </summary>
		private void DrawFft (IGraphics g, float thickness, int hbegin, int hend)
		{
			//
			// Setup FFT
			//
			var tg = TimeGraph;
			var dt = tg.Time (hbegin) - tg.Time (hbegin + 1);
			var pt = tg.Time (hbegin);
			var fe = 0;
			var end = hend - 1;
			for (var i = hbegin + 1; i < hend; i++) {
				var t = tg.Time (i);
				var e = pt - t;
				if (e < 0 || Math.Abs (e - dt) > 1e-9) {
					end = i - 1;
					break;
				}
				pt = t;
				fe++;
			}
			if (fe <= 2) return;

			var n = Dsp.GetNLog2 (fe);
			var nSamples = 1 << n;

			if (fftData == null || fftData.Length != nSamples) {
				fftData = new ComplexData (nSamples);
				fftSetup = Dsp.SetupFft (n);
			}
			// Oldest first: history index end down to hbegin + 1.
			for (int i = 0, j = end; i < fe; i++, j--) {
				var v = Values[tg.Index (j)];
				fftData.Reals[i] = (float)v;
				fftData.Imags[i] = 0;
			}
			// Slots past the copied samples are padded with the last copied value, the newest in
			// the run.
			var last = fftData.Reals[fe - 1];
			for (int i = fe; i < nSamples; i++) {
				fftData.Reals[i] = last;
				fftData.Imags[i] = 0;
			}
			Dsp.Fft (fftData, fftSetup, true);

			//
			// Scaling
			//
			var minMag2 = fftData.GetMagnitudeSquared (0);
			var maxMag2 = minMag2;

			//
			// Distribute
			//
			for (int i = 0; i < nSamples / 2; i++) {
				var r = fftData.Reals[i];
				var im = fftData.Imags[i];
				var m2 = r * r + im * im;
				fftData.Reals[i] = m2;
				minMag2 = Math.Min (minMag2, m2);
				if (m2 > maxMag2) {
					maxMag2 = m2;
				}
			}

			//
			// Scale
			//
			var r2 = this.ValueGraph.Frame;
			// Leaves a 10-unit margin on each side. The smallest squared magnitude maps to the
			// bottom and the largest to the top, and the bins share the width equally.
			r2.Inflate (-10, -10);
			var yscale = r2.Height / (maxMag2 - minMag2);
			var xscale = r2.Width / ((float)nSamples / 2);
			var left = r2.X;
			var py = r2.Bottom - (fftData.Reals[0] - minMag2) * yscale;

			g.BeginLines (false);

			for (int i = 0; i < nSamples / 2; i++) {
				var right = left + xscale;
				var y = r2.Bottom - (fftData.Reals[i] - minMag2) * yscale;
				g.DrawLine (left, py, right, y, thickness);
				left = right;
				py = y;
			}

			g.EndLines ();
		}

		/// <summary>
		/// Cycles off, rising edge at level, falling edge, off; level only applies when a new
		/// trigger is created.
		/// </summary>
		public void ToggleTrigger (double level)
		{
			if (UserTrigger == null) {
				var t = new ScopeTrigger ();
				t.Event = ScopeTriggerEvent.RisingEdge;
				t.Level = level;
				UserTrigger = t;
			}
			else if (UserTrigger.Event == ScopeTriggerEvent.RisingEdge) {
				UserTrigger.Event = ScopeTriggerEvent.FallingEdge;
			}
			else {
				UserTrigger = null;
			}
		}
	}
}
