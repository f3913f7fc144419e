/*
 * Holds one connection to be re-laid by the router: the existing path, its endpoints and preferred
 * directions, and the wire display settings to carry over to the replacement wires. EnumerableEx
 * adds a shuffle helper.
 */
using System;
using System.Collections.Generic;
using Circuit.Elements;

namespace Circuit
{
    public class AutoRoute
    {
        public ConnectionPath Path;
        public CircuitPoint FromPoint;
        public CircuitPoint ToPoint;
        public int InitialDir;
        public int FinalDir;
        public bool PreserveShowsCurrent;
        public bool PreserveShowsVoltage;
        public bool PreservePolarityReversed;
        public List<ScopeTrack> PreserveScopeRefs = null;
        public string PreserveName=null;
        
        /// <summary>
        /// Scans every wire on the path. The name and polarity come from the last wire with a
        /// non-empty name, and the shows-current and shows-voltage flags are set if any wire has
        /// them.
        /// </summary>
        public AutoRoute(ConnectionPath path, CircuitPoint fromPoint, CircuitPoint toPoint)
		{
			Path = path;
			FromPoint = fromPoint;
			ToPoint = toPoint;
            foreach(var x in Path.Nodes)
            {
                if(x.Element is WireElm)
                {
                    var wire = (WireElm)x.Element;
                    if(wire.Name.Length >0)
                    {
                        PreserveName = wire.Name;
                        PreservePolarityReversed = wire.IsPolarityReversed;
                    }
                    PreserveShowsCurrent = PreserveShowsCurrent || wire.ShowsCurrent;
                    PreserveShowsVoltage = PreserveShowsVoltage || wire.ShowsVoltage;
                }
            }
		}

		/// <summary>
		/// Targets the far end of the path, which for a trailing wire is its other post.
		/// </summary>
		public AutoRoute(ConnectionPath path, CircuitPoint fromPoint) : this(path, fromPoint, path.LastPoint) 
        {
            
        }
		/// <summary>
		/// Changes the FromPoint object in place, so anything else holding the same point sees the
		/// move.
		/// </summary>
		public void MoveFromPoint(int dx, int dy)
		{
			FromPoint.X += dx;
			FromPoint.Y += dy;
		}
		/// <summary>
		/// Straight-line distance between the endpoints, not the length along the path.
		/// </summary>
		public double Length { get { return FromPoint.DistanceTo(ToPoint); } }
		
    }
    public static class EnumerableEx
    {
        /// <summary>
        /// Returns a shuffled copy and leaves the source as it is. Each position is swapped with an
        /// index drawn from the whole list; an empty input gives an empty list.
        /// </summary>
        public static List<T> Randomized<T>(this IEnumerable<T> e)
        {
            var xs = new List<T>(e);

            Random rnd = new Random();
            var n = xs.Count;
            for (var i = 0; i < n; i++)
            {
                var k = rnd.Next() % n;


                var temp = xs[i];
                xs[i] = xs[k];
                xs[k] = temp;
            }

            return xs;
        }
    }   
}
