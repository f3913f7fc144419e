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
			set { _now = ((value % Capacity) + Capacity) % Capacity; }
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
			return _values[(((_now - ageIndex) % Capacity) + Capacity) % Capacity];
		}

		public double this[int i] {
			get { return _values[((i % Capacity) + Capacity) % Capacity]; }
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

		public int NowIndex { get { return _now; } }

		/// <summary>
		/// Records a sample time and returns its index in the ring.
		/// </summary>
		public int Record (double t)
		{
			_now = (_now + 1) % TrackValues.Capacity;
			_times[_now] = t;
			return _now;
		}

		/// <summary>
		/// The ring index of the sample histIndex before the newest.
		/// </summary>
		public int Index (int histIndex)
		{
			return (((_now - histIndex) % TrackValues.Capacity) + TrackValues.Capacity) % TrackValues.Capacity;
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

		public double Y (double value)
		{
			var range = MaxValue - MinValue;
			if (range <= 0) {
				range = 1;
			}
			return Frame.Bottom - (value - MinValue) / range * Frame.Height;
		}

		public void Draw (IGraphics g, TimeGraph tg)
		{
			g.SetColor (Colors.DarkGray);
			var zero = (float)Y (0);
			if (zero >= Frame.Top && zero <= Frame.Bottom) {
				g.DrawLine (Frame.Left, zero, Frame.Right, zero, 1);
			}
			g.DrawLine (Frame.Left, Frame.Top, Frame.Left, Frame.Bottom, 1);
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
			if (Circuit == null) {
				Circuit = e.Circuit;
			}
			AddTrack (new ElementValueExpression (e, index), policy);
		}

		public void AddTrack (Expression e, ScopeTrackRetentionPolicy policy)
		{
			if (e == null) {
				return;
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

		public override void Draw (IGraphics g)
		{
			var f = Frame;
			if (DrawBackground) {
				g.SetColor (Colors.Black);
				g.FillRect (f.X, f.Y, f.Width, f.Height);
			}
			var tracks = Tracks.Where (t => !t.Hidden).ToList ();
			_timeGraph.Frame = f;
			for (int i = 0; i < tracks.Count; i++) {
				var t = tracks[i];
				var h = f.Height / tracks.Count;
				var vg = t.ValueGraph;
				vg.Frame = new RectangleF (f.X, f.Y + i * h, f.Width, h);
				var min = Math.Min (t.MinValue, 0);
				var max = Math.Max (t.MaxValue, 0);
				if (max - min < 1e-9) {
					max = min + 1;
				}
				vg.MinValue = min;
				vg.MaxValue = max;
				t.DrawTrack (g, 2, true);
			}
		}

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
		/// One "shown" check box per track.
		/// </summary>
		public IEnumerable<EditInfo> EditValues {
			get {
				var tracks = Tracks;
				for (int i = 0; i < tracks.Count; i++) {
					yield return GetEditValue (this, i);
				}
			}
		}

		public EditInfo GetEditValue (object element, int index)
		{
			var tracks = Tracks;
			if (element != this || index < 0 || index >= tracks.Count) {
				return null;
			}
			var name = tracks[index].Expression.Title;
			var ei = new EditInfo (string.IsNullOrEmpty (name) ? "Track " + (index + 1) : name, !tracks[index].Hidden);
			ei.ValueIndex = index;
			ei.Circuit = this;
			return ei;
		}

		public void SetEditValue (EditInfo ei)
		{
			var tracks = Tracks;
			if (ei.ValueIndex >= 0 && ei.ValueIndex < tracks.Count && ei.checkbox != null) {
				tracks[ei.ValueIndex].Hidden = !ei.checkbox.Checked;
				SetNeedsDisplay ();
			}
		}

		#endregion
	}
}
