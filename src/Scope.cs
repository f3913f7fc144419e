using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using CrossGraphics;

namespace Circuit
{
	/// <summary>
	/// A ring buffer of one track's samples, indexed like the scope's time history.
	/// </summary>
	public class TrackValues
	{
		public const int Capacity = 4096;
		readonly double[] _values = new double[Capacity];
		int _now;

		/// <summary>
		/// Where the next Add goes.
		/// </summary>
		public int NowIndex {
			set { _now = Wrap (value); }
		}

		/// <summary>
		/// Any index, negative ones too, taken round the ring into 0 to Capacity - 1.
		/// </summary>
		public static int Wrap (int i)
		{
			return ((i % Capacity) + Capacity) % Capacity;
		}

		public void Add (double v)
		{
			_values[_now] = v;
		}

		/// <summary>
		/// The value ageIndex samples before the newest.
		/// </summary>
		public double Hist (int ageIndex)
		{
			return _values[Wrap (_now - ageIndex)];
		}

		public double this[int i] {
			get { return _values[Wrap (i)]; }
		}
	}

	/// <summary>
	/// The scope's time axis: sample times newest first, and their x positions.
	/// </summary>
	public class TimeGraph
	{
		readonly double[] _times = new double[TrackValues.Capacity];
		int _now = -1;

		public RectangleF Frame;
		public int NumOffsetSamples;
		public int NumDisplaySamples = 256;

		/// <summary>
		/// Vertical grid divisions across the frame.
		/// </summary>
		public int Divisions = 8;
		int _count;

		public int NowIndex { get { return _now; } }

		/// <summary>
		/// Records a sample time and returns its index in the ring.
		/// </summary>
		public int Record (double t)
		{
			_now = (_now + 1) % TrackValues.Capacity;
			_times[_now] = t;
			_count++;
			return _now;
		}

		/// <summary>
		/// The time one grid division spans, from the last two sample times; 0 before two samples.
		/// </summary>
		public double TimePerDivision {
			get {
				return _count < 2 ? 0 : (Time (0) - Time (1)) * NumDisplaySamples / Divisions;
			}
		}

		/// <summary>
		/// The ring index of the sample histIndex before the newest.
		/// </summary>
		public int Index (int histIndex)
		{
			return TrackValues.Wrap (_now - histIndex);
		}

		public double Time (int histIndex)
		{
			return _times[Index (histIndex)];
		}

		/// <summary>
		/// The newest shown sample is at the right edge; older ones run to the left.
		/// </summary>
		public double X (int histIndex)
		{
			var n = Math.Max (1, NumDisplaySamples);
			return Frame.Right - (histIndex - NumOffsetSamples) * (double)Frame.Width / n;
		}
	}

	/// <summary>
	/// A track's value axis, scaled to the values shown.
	/// </summary>
	public class ValueGraph
	{
		public RectangleF Frame;
		public double MinValue = -1;
		public double MaxValue = 1;
		public double ValuePerDivision = 0.5;
		public int Divisions = 4;
		public string Units = "";

		static readonly Font LabelFont = Font.SystemFontOfSize (10);

		public double Y (double value)
		{
			var range = MaxValue - MinValue;
			if (range <= 0) {
				range = 1;
			}
			return Frame.Bottom - (value - MinValue) / range * Frame.Height;
		}

		/// <summary>
		/// Picks a round value per division (1, 2, 2.5 or 5 times a power of ten) so that the
		/// divisions cover min to max.
		/// </summary>
		public void SetRange (double min, double max)
		{
			if (max - min < 1e-12) {
				max = min + 1;
			}
			var step = Math.Pow (10, Math.Floor (Math.Log10 ((max - min) / Divisions)));
			foreach (var m in new[] { 1, 2, 2.5, 5, 10, 20 }) {
				ValuePerDivision = step * m;
				MinValue = Math.Floor (min / ValuePerDivision) * ValuePerDivision;
				if (MinValue + Divisions * ValuePerDivision >= max) {
					break;
				}
			}
			MaxValue = MinValue + Divisions * ValuePerDivision;
		}

		/// <summary>
		/// The grid (value and time divisions, the zero line brighter) and the value scale.
		/// </summary>
		public void Draw (IGraphics g, TimeGraph tg)
		{
			var f = Frame;
			g.SetColor (Colors.DarkGray);
			for (int i = 0; i <= Divisions; i++) {
				var y = f.Top + i * f.Height / Divisions;
				g.DrawLine (f.Left, y, f.Right, y, 1);
			}
			var nt = tg != null ? Math.Max (1, tg.Divisions) : 1;
			for (int i = 0; i <= nt; i++) {
				var x = f.Left + i * f.Width / nt;
				g.DrawLine (x, f.Top, x, f.Bottom, 1);
			}
			var zero = (float)Y (0);
			if (zero >= f.Top && zero <= f.Bottom) {
				g.SetColor (Colors.LightGray);
				g.DrawLine (f.Left, zero, f.Right, zero, 1);
			}
			g.SetFont (LabelFont);
			g.SetColor (Colors.LightGray);
			var fm = g.GetFontMetrics ();
			g.DrawString (CircuitElm.getShortUnitText (MaxValue, Units), f.Left + 2, f.Top + 2);
			g.DrawString (CircuitElm.getShortUnitText (MinValue, Units), f.Left + 2, f.Bottom - fm.Height - 2);
			var div = CircuitElm.getShortUnitText (ValuePerDivision, Units) + "/div";
			g.DrawString (div, f.Right - fm.StringWidth (div) - 2, f.Top + 2);
		}
	}

	/// <summary>
	/// Plots tracks of circuit values over time. Each track follows an expression; the circuit
	/// samples every active scope once per time step.
	/// </summary>
	public class Scope : CanvasContent, IEditable
	{
		readonly List<ScopeTrack> _tracks = new List<ScopeTrack> ();
		readonly TimeGraph _timeGraph = new TimeGraph ();

		public Scope ()
		{
			DrawBackground = false;
		}

		public CirSim Circuit { get; internal set; }

		public bool DrawBackground { get; set; }

		public TimeGraph TimeGraph { get { return _timeGraph; } }

		public IList<ScopeTrack> Tracks {
			get {
				lock (_tracks) {
					return _tracks.ToList ();
				}
			}
		}

		public void AddTrack (CircuitElm e, int index, ScopeTrackRetentionPolicy policy, object x)
		{
			AddTrack (new ElementValueExpression (e, index), policy);
		}

		public ScopeTrack AddTrack (Expression e, ScopeTrackRetentionPolicy policy)
		{
			if (e == null) {
				return null;
			}
			if (Circuit == null) {
				Circuit = e.Circuit;
			}
			var t = new ScopeTrack (this, e, policy) { TimeGraph = _timeGraph };
			lock (_tracks) {
				_tracks.Add (t);
			}
			OnPropertyChanged ("Tracks");
			SetNeedsDisplay ();
			return t;
		}

		/// <summary>
		/// Drops every track, as when the circuit's elements are replaced.
		/// </summary>
		internal void ClearTracks ()
		{
			lock (_tracks) {
				_tracks.Clear ();
			}
			OnPropertyChanged ("Tracks");
			SetNeedsDisplay ();
		}

		public ScopeTrack GetTrack (CircuitElm e, int index)
		{
			lock (_tracks) {
				return _tracks.FirstOrDefault (t => {
					var ev = t.Expression as ElementValueExpression;
					return ev != null && ev.Element == e && ev.ValueIndex == index;
				});
			}
		}

		/// <summary>
		/// Hides a shown track and shows a hidden one.
		/// </summary>
		public void ToggleActive (ScopeTrack t)
		{
			t.Hidden = !t.Hidden;
			if (!t.Hidden && t.RetentionPolicy == ScopeTrackRetentionPolicy.Deactivated) {
				t.RetentionPolicy = ScopeTrackRetentionPolicy.Permanent;
			}
			SetNeedsDisplay ();
		}

		/// <summary>
		/// Shows the selected element's current and voltage: its tracks are added as AutoAdded,
		/// replacing the tracks added for the element selected before.
		/// </summary>
		public void SetSelectedElementTracks (CircuitElm e)
		{
			lock (_tracks) {
				foreach (var t in _tracks.Where (t => t.RetentionPolicy == ScopeTrackRetentionPolicy.AutoAdded).ToList ()) {
					if (e == null || !t.Expression.UsesElement (e)) {
						t.RetentionPolicy = ScopeTrackRetentionPolicy.Deactivated;
						t.DeactivationTime = DateTime.UtcNow;
						_tracks.Remove (t);
					}
				}
			}
			OnPropertyChanged ("Tracks");
			SetNeedsDisplay ();
			if (e == null) {
				return;
			}
			for (int i = 1; i <= CircuitElm.SCOPE_VOLTAGE_DIFF; i++) {
				if (e.CanScope (i) && GetTrack (e, i) == null) {
					AddTrack (e, i, ScopeTrackRetentionPolicy.AutoAdded, null);
				}
			}
		}

		/// <summary>
		/// Takes one sample of every track at time t.
		/// </summary>
		public void Sample (double t)
		{
			int now = _timeGraph.Record (t);
			foreach (var tr in Tracks) {
				tr.Sample (t, now, _timeGraph.NumDisplaySamples, true);
			}
		}

		/// <summary>
		/// Stacks the shown tracks, each in its own band with its grid, scale, trace, and name
		/// with the latest value; the time per division goes at the bottom right.
		/// </summary>
		public override void Draw (IGraphics g)
		{
			var f = Frame;
			if (DrawBackground) {
				g.SetColor (Colors.Black);
				g.FillRect (f.X, f.Y, f.Width, f.Height);
			}
			var tracks = Tracks.Where (t => !t.Hidden).ToList ();
			_timeGraph.Frame = f;
			g.SetFont (LabelFont);
			var fm = g.GetFontMetrics ();
			for (int i = 0; i < tracks.Count; i++) {
				var t = tracks[i];
				var h = f.Height / tracks.Count;
				var vg = t.ValueGraph;
				vg.Frame = new RectangleF (f.X, f.Y + i * h, f.Width, h);
				var ev = t.Expression as ElementValueExpression;
				vg.Units = ev != null ? ev.Element.getScopeUnits (ev.ValueIndex) : "";
				vg.SetRange (Math.Min (t.MinValue, 0), Math.Max (t.MaxValue, 0));
				t.DrawTrack (g, 2, true);
				g.SetFont (LabelFont);
				g.SetColor (t.Color);
				var label = t.Expression.Title + " = " + CircuitElm.getUnitText (t.Value, vg.Units);
				g.DrawString (label, vg.Frame.Left + 2, vg.Frame.Top + 4 + fm.Height);
			}
			var tpd = _timeGraph.TimePerDivision;
			if (tpd > 0) {
				var s = CircuitElm.getUnitText (tpd, "s") + "/div";
				g.SetColor (Colors.LightGray);
				g.DrawString (s, f.Right - fm.StringWidth (s) - 2, f.Bottom - fm.Height - 2);
			}
		}

		static readonly Font LabelFont = Font.SystemFontOfSize (10);

		#region IEditable

		public string Name { get { return "Scope"; } }

		string _editTitle;

		public void BeginEdit (string name)
		{
			_editTitle = name;
			if (Circuit != null) {
				Circuit.BeginEdit (name);
			}
		}

		public void EndEdit ()
		{
			if (Circuit != null) {
				Circuit.EndEdit ();
			}
		}

		/// <summary>
		/// The number of samples shown across the screen, then one "shown" check box per track.
		/// </summary>
		public IEnumerable<EditInfo> EditValues {
			get {
				var n = Tracks.Count;
				for (int i = 0; i <= n; i++) {
					yield return GetEditValue (this, i);
				}
			}
		}

		public EditInfo GetEditValue (object element, int index)
		{
			var tracks = Tracks;
			if (element != this || index < 0 || index > tracks.Count) {
				return null;
			}
			EditInfo ei;
			if (index == 0) {
				ei = new EditInfo ("Samples Shown", _timeGraph.NumDisplaySamples, MinDisplaySamples, MaxDisplaySamples, 1);
				ei.IsIntegral = true;
			} else {
				var name = tracks[index - 1].Expression.Title;
				ei = new EditInfo (string.IsNullOrEmpty (name) ? "Track " + index : name, !tracks[index - 1].Hidden);
			}
			ei.ValueIndex = index;
			ei.Circuit = this;
			return ei;
		}

		public const int MinDisplaySamples = 8;
		public const int MaxDisplaySamples = TrackValues.Capacity - 2;

		public void SetEditValue (EditInfo ei)
		{
			var tracks = Tracks;
			if (ei.ValueIndex == 0) {
				_timeGraph.NumDisplaySamples = Math.Max (MinDisplaySamples, Math.Min (MaxDisplaySamples, ei.IntegralValue));
			} else if (ei.ValueIndex > 0 && ei.ValueIndex <= tracks.Count && ei.checkbox != null) {
				tracks[ei.ValueIndex - 1].Hidden = !ei.checkbox.Checked;
			}
			SetNeedsDisplay ();
		}

		#endregion
	}
}
