using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using AHandler = Android.OS.Handler;
using MotionEvent = Android.Views.MotionEvent;
using MotionEventActions = Android.Views.MotionEventActions;

namespace CrossGraphics.Android
{
	/// <summary>
	/// Turns Android motion events into CanvasTouches for a CanvasContent: one touch object per
	/// finger, kept and updated in place until the finger lifts. A finger counts as moving only
	/// once it has gone moveResolution pixels from where it came down. A quick second tap near
	/// the first has TapCount 2; a finger held still raises LongClick.
	/// </summary>
	public class AndroidCanvasTouchManager
	{
		public const int LongPressMillis = 500, DoubleTapMillis = 300;

		readonly float _moveResolution;
		readonly Dictionary<int, Finger> _fingers = new Dictionary<int, Finger>();
		long _nextHandle = 1;
		AHandler _handler;

		// The last finished tap (if the last touch was one): where, when, and its tap count.
		bool _lastWasTap;
		PointF _lastTapLocation;
		long _lastTapTime;
		int _lastTapCount;

		class Finger
		{
			public CanvasTouch Touch;
			public PointF Down;
			public bool Moving;
			// Held for a long press, or joined by another finger: not a tap.
			public bool NoTap;
		}

		public AndroidCanvasTouchManager(float moveResolution)
		{
			_moveResolution = moveResolution;
		}

		/// <summary>
		/// Content coordinates of a point in view pixels; view pixels when not set.
		/// </summary>
		public Func<PointF, PointF> LocationFromViewLocationFunc { get; set; }

		public event EventHandler LongClick;

		void MoveTo(CanvasTouch t, PointF view)
		{
			t.SuperCanvasPreviousLocation = t.SuperCanvasLocation;
			t.CanvasPreviousLocation = t.CanvasLocation;
			t.SuperCanvasLocation = view;
			var f = LocationFromViewLocationFunc;
			t.CanvasLocation = f != null ? f(view) : view;
		}

		public bool OnTouchEvent(MotionEvent e, CanvasContent content)
		{
			var action = e.ActionMasked;
			if (action == MotionEventActions.Down || action == MotionEventActions.PointerDown) {
				var i = e.ActionIndex;
				var p = new PointF(e.GetX(i), e.GetY(i));
				var t = new CanvasTouch { Handle = new IntPtr(_nextHandle++), TapCount = 1 };
				MoveTo(t, p);
				MoveTo(t, p);
				var finger = new Finger { Touch = t, Down = p };
				if (action == MotionEventActions.Down) {
					_fingers.Clear();
					if (_lastWasTap && e.EventTime - _lastTapTime <= DoubleTapMillis && PointEx.DistanceTo(p, _lastTapLocation) <= 8 * _moveResolution) {
						t.TapCount = _lastTapCount + 1;
					}
					if (_handler == null) {
						_handler = new AHandler();
					}
					_handler.PostDelayed(() => CheckLongPress(finger), LongPressMillis);
				} else {
					foreach (var other in _fingers.Values) {
						other.NoTap = true;
					}
				}
				_fingers[e.GetPointerId(i)] = finger;
				content.TouchesBegan(new[] { t }, CanvasKeys.None);
			} else if (action == MotionEventActions.Move) {
				var moved = new List<CanvasTouch>();
				for (var i = 0; i < e.PointerCount; i++) {
					Finger f;
					if (!_fingers.TryGetValue(e.GetPointerId(i), out f)) {
						continue;
					}
					var p = new PointF(e.GetX(i), e.GetY(i));
					if (!f.Moving && PointEx.DistanceTo(p, f.Down) < _moveResolution) {
						// Still a tap: the previous location catches up so a pinch sees no stale step.
						MoveTo(f.Touch, f.Touch.SuperCanvasLocation);
						continue;
					}
					f.Moving = true;
					MoveTo(f.Touch, p);
					moved.Add(f.Touch);
				}
				if (moved.Count > 0) {
					content.TouchesMoved(moved.ToArray());
				}
			} else if (action == MotionEventActions.Up || action == MotionEventActions.PointerUp) {
				var i = e.ActionIndex;
				var id = e.GetPointerId(i);
				Finger f;
				if (!_fingers.TryGetValue(id, out f)) {
					return true;
				}
				_fingers.Remove(id);
				var p = new PointF(e.GetX(i), e.GetY(i));
				if (f.Moving && p != f.Touch.SuperCanvasLocation) {
					MoveTo(f.Touch, p);
				}
				if (action == MotionEventActions.Up) {
					_lastWasTap = !f.Moving && !f.NoTap;
					_lastTapTime = e.EventTime;
					_lastTapLocation = f.Down;
					_lastTapCount = f.Touch.TapCount;
				}
				content.TouchesEnded(new[] { f.Touch });
			} else if (action == MotionEventActions.Cancel) {
				var all = _fingers.Values.Select(f => f.Touch).ToArray();
				_fingers.Clear();
				_lastWasTap = false;
				if (all.Length > 0) {
					content.TouchesCancelled(all);
				}
			}
			return true;
		}

		void CheckLongPress(Finger finger)
		{
			// Only a lone first finger still down where it landed makes a long press.
			if (_fingers.Count != 1 || !_fingers.ContainsValue(finger) || finger.Moving) {
				return;
			}
			finger.NoTap = true;
			var h = LongClick;
			if (h != null) {
				h(this, EventArgs.Empty);
			}
		}
	}
}
