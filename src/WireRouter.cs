/*
 * Collects routing inputs from a circuit and a list of elements to avoid. Wire elements are kept
 * in their own array, every other element adds its bounding box, and the posts of all of them go
 * into a lookup; repeated points collapse into one key. Run returns a two-point path from start
 * straight to goal.
 */
using System.Collections.Generic;
using System.Drawing;

namespace Circuit
{
	public class WireRouter
	{
		private int _initialDir;
		private int _finalDir;
		private Dictionary<CircuitPoint, bool> _avoidPosts;
		private Rectangle[] _avoidBoxes;
		private CircuitElm[] _wires;
		private Rectangle _circuitBounds;

		public WireRouter(
			CirSim circuit,
			IEnumerable<CircuitElm> avoidList,
			int initialDir,
			int finalDir)
		{
			_initialDir = initialDir;
			_finalDir = finalDir;

			_circuitBounds = circuit.PointBoundary;

			var boxes = new List<Rectangle> ();

			_avoidPosts = new Dictionary<CircuitPoint, bool> ();

			var wires = new List<CircuitElm>();
			foreach (var old in avoidList) {
				var wire = old as Circuit.Elements.WireElm;
				if (wire != null) {
					wires.Add (wire);
				} else {
					boxes.Add (old.boundingBox);
				}
				for (var p = 0; p < old.getPostCount (); p++) {
					_avoidPosts [old.getPost (p)] = true;
				}
			}

			_avoidBoxes = boxes.ToArray ();
			_wires = wires.ToArray ();
		}

		public List<CircuitPoint> Run(
			CircuitPoint startValue,
			CircuitPoint goalValue,
			out double penalty)
		{
			// The penalty is always zero, and the path always holds exactly the start and goal
			// points in that order.
			penalty = 0;

			return new List<CircuitPoint> {
				startValue,
				goalValue,
			};
		}
	}
}
