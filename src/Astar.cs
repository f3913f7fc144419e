/*
 * Finds a route for a new wire on the circuit grid with an A* search. The constructor records what
 * to route around: wire segments, bounding boxes of the other elements, and the posts of every
 * listed element. Run expands nodes one grid step at a time. It creates them lazily through
 * GetNeighborNodes and a per-run cache, prices each step with distance_between, and hands the goal
 * node to ReconstructPath, which turns the chain of CameFrom links into corner points. Step costs
 * are squared lengths plus large penalties for turns and wire crossings, so the search favours
 * routes with few bends.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Circuit.Elements;

namespace Circuit
{
    public class Astar
    {
        /// <summary>
        /// Search state for one grid point. Nodes are shared through the cache, so their flags and
        /// scores carry over between expansions within one Run.
        /// </summary>
        private class AstarNode
        {
            public CircuitPoint Value;
            public double GScore;
            public double HScore;
            public double FScore;
            public AstarNode CameFrom;
            /// <summary>
            /// These flags stand in for set lookups: a node is in the open list while IsOpen is
            /// set, and once IsClosed is set it is never considered again.
            /// </summary>
            public bool IsClosed, IsOpen, IsGoal;

            /// <summary>
            /// Equality and hashing use only the grid point, so two nodes for the same point are
            /// equal whatever their scores.
            /// </summary>
            public override bool Equals(object obj)
            {
                var node = obj as Astar.AstarNode;
                return node != null && node.Value.Equals(Value);
            }
            public override int GetHashCode()
            {
                return Value.GetHashCode();
            }
        }
        /// <summary>
        /// Unsorted open list: adding is constant time, and PopMinimum scans every entry.
        /// </summary>
        private class Openset
        {
            List<AstarNode> _nodes = new List<AstarNode>();
            public void Add(AstarNode node)
            {
                node.IsOpen = true;
                _nodes.Add(node);
               
            }
            public int Count { get { return _nodes.Count; } }
            /// <summary>
            /// Removes and returns the node with the lowest FScore. Only a strictly smaller score
            /// replaces the current minimum, so ties go to the earliest added node. Callers must
            /// ensure Count is above zero.
            /// </summary>
            public AstarNode PopMinimum()
            {
                
                var C = _nodes.Count;
                AstarNode min = null;
                int minIndex = 0;
                double minScore = 0;
                for(var i=0; i<C; i++)
                {
                    var n = _nodes[i];
                    var nScore = n.FScore;
                    if (min == null || nScore < minScore)
                    {
                        min = n;
                        minScore = nScore;
                        minIndex = i;
                    }
                }
                _nodes.RemoveAt(minIndex);
                return min;
            }
          
        }

        /// <summary>
        /// Compass directions the route should leave the start with and arrive at the goal with;
        /// turning away from them is charged in distance_between.
        /// </summary>
        int _initialDir;
        int _finalDir;

        /// <summary>
        /// Posts of the avoided elements, used as a set in which only the keys matter.
        /// </summary>
        Dictionary<CircuitPoint, bool> _avoidPosts;
        Rectangle[] _avoidBoxes;
        CircuitElm[] _wires;
        Rectangle _circuitBounds;

        int _gridSize = 32;
         

        /// <summary>
        /// Wires are kept as segments that are charged for when crossed, and other elements become
        /// blocked rectangles. The posts of all of them, wires included, become blocked points.
        /// </summary>
        public Astar(CirSim circuit, IEnumerable<CircuitElm> avoidList, int initialDir, int finalDir)
        {
            _gridSize = circuit.GridSize;
            _initialDir = initialDir;
            _finalDir = finalDir;
            // The turn penalty scales with the squared grid size, as step costs do. With a grid of
            // 16, one step costs 256 and a turn adds 5120, so one turn outweighs twenty straight
            // steps.
            _changeInDirectionPenalty = _gridSize*_gridSize*20;

            _circuitBounds = circuit.PointBoundary;
            var avoidBoxes = new List<Rectangle>();
            _avoidPosts = new Dictionary<CircuitPoint, bool>();
            var wires = new List<CircuitElm>();
            var padding = 0;
            foreach(var elm in avoidList)
            {
                if(elm is WireElm)
                {
                    wires.Add(elm);
                }
                else
				{
					var box = elm.boundingBox;
					box.Inflate(padding, padding);
					avoidBoxes.Add(box);
				}
                
                for(var i=0; i<elm.getPostCount(); i++)
                {
                    _avoidPosts[elm.getPost(i)] = true;
                }
            }
            _avoidBoxes = avoidBoxes.ToArray();
            _wires = wires.ToArray();
            
        }

        /// <summary>
        /// Squared straight-line distance to the goal, in the same unit as the step costs.
        /// </summary>
        static double heuristic_estimate_of_distance(CircuitPoint start, CircuitPoint goal)
        {
            return start.DistanceSquaredTo(goal);
        }

        readonly double _changeInDirectionPenalty;
        /// <summary>
        /// Cost of stepping from nx to ny: the squared length plus penalties. It returns 1e9, which
        /// in effect forbids the move, when the step runs along or across an avoided wire or over
        /// any segment of the path already built back through CameFrom.
        /// </summary>
        double distance_between(AstarNode nx, AstarNode ny)
        {
            var x = nx.Value;
            var y = ny.Value;
            var d = x.DistanceSquaredTo(y);

            var crossesWire = false;
            var wireCount = _wires.Length;
            for(var i=0; i<wireCount; i++)
            {
                var w = _wires[i];
				if (LineSegment.SegmentsOverlap(nx.Value, ny.Value, w.point1, w.point2))
				{
					crossesWire = true;
					break;
				}
            }
            if(!crossesWire)
            {
                
                var node = nx;
                var prev = node.CameFrom;
                
                while (prev != null)
                {
                    
                    if (LineSegment.SegmentsOverlap(nx.Value, ny.Value, prev.Value, node.Value))
                    {
                        crossesWire = true;
                        break;
                    }
                    node = prev;
                    prev = node.CameFrom;
                }
            }
            if(crossesWire)
            {
                return 1000000000;
            }
            
            //Check if endpoint is in middle of wire
            for (var i=0; i<wireCount; i++)
            {
                var w = _wires[i];
                // Landing on an avoided wire costs two turn penalties rather than being forbidden.
                // It is charged once even if several wires contain the point.
                if(y.IsInLineSegment(w.point1, w.point2))
                {
                    d += _changeInDirectionPenalty * 2;
                    break;
                }
            }
            var dir = nx.Value.DirectionTo(ny.Value);
            
            //Check for change of direction
            var prevDirection = dir;
            // The step into the goal is compared against _finalDir, and the first step out of the
            // start against _initialDir, each with a tripled penalty. Other steps are compared
            // with the direction of the step that reached nx. For example, with a penalty of 5120,
            // a first step that differs from _initialDir adds 15360.
            var penalty = _changeInDirectionPenalty;
            if (ny.IsGoal)
            {
                prevDirection = _finalDir;
                penalty *= 3;
            }
            else if (nx.CameFrom != null)
            {
                prevDirection = nx.CameFrom.Value.DirectionTo(x);
            }
            else
			{
				prevDirection = _initialDir;
                penalty *= 3;

            }
            if (prevDirection != dir) d += penalty;

            return d;
        }

        
        
        /// <summary>
        /// Fills neighbors with up to four orthogonal nodes one grid step away inside
        /// _circuitBounds and returns how many were written. Points seen before come from the cache
        /// without a new PointIsFree check, which lets the goal (seeded in the cache by Run) be
        /// reached even when it sits on a post. New nodes are created only for free points.
        /// </summary>
        int GetNeighborNodes(CircuitPoint point, AstarNode[] neighbors)
        {
            int x = point.X;
            int y = point.Y;

            var candidates = new CircuitPoint[4] { new CircuitPoint(x + _gridSize, y), new CircuitPoint(x, y - _gridSize), new CircuitPoint(x - _gridSize, y), new CircuitPoint(x, y + _gridSize) };
			int neighborCount = 0;
            for (var i = 0; i < candidates.Length; i++)
            {
                var cpt = candidates[i];
                if (!_circuitBounds.Contains(cpt.X, cpt.Y)) continue;

                AstarNode n = null;
                if(!_nodeCache.TryGetValue(cpt, out n))
                {
                    if(!PointIsFree(cpt))
                        continue;
                    var newnode = new AstarNode();
                    newnode.Value = cpt;
                    n = newnode;
                    _nodeCache[cpt] = n;
                    neighbors[neighborCount++] = n;
                }
                else
                {
                    neighbors[neighborCount++] = n;
                }
                
                
            }
            return neighborCount;
        }

        /// <summary>
        /// A point is blocked when it is a recorded post or lies inside any avoided element's box.
        /// </summary>
        bool PointIsFree(CircuitPoint pt)
        {
            if (_avoidPosts.ContainsKey(pt)) return false;
            
            var boxCount = _avoidBoxes.Length;
            for(var i = 0; i<boxCount; i++)
            {
                if (_avoidBoxes[i].Contains(pt.X, pt.Y)) return false;
            }
            return true;
        }

		private Dictionary<CircuitPoint, AstarNode> _nodeCache;
        

        /// <summary>
        /// Walks from the goal back to the start and keeps only the points where the direction
        /// changes, so the list runs goal first. A step in the same direction adds no entry;
        /// instead it overwrites the coordinates of the point object in pos, which is already the
        /// last list entry, so that corner slides to the current node. This writes into the node's
        /// own point object, not a copy. For example, goal G then A and B in a straight line, then
        /// a turn to start C, yields G, a point at B's coordinates, and C.
        /// </summary>
        List<CircuitPoint> ReconstructPath(AstarNode current_node)
        {
            var list = new List<CircuitPoint>();
            var pos = current_node.Value;
            
            CircuitPoint prev = null;
            // 999 matches no direction, so the first step always counts as a change.
            var prevDir = 999;
			CircuitPoint prevPrevPos = null;
            // Keeps a corner from being added twice when it is already the last entry.
            System.Func<CircuitPoint, bool> doneLast = (pt) => list.Count > 0 && list[list.Count - 1].Equals(pt);
            for (var curNode = current_node; curNode != null; curNode = curNode.CameFrom)
            {
                if(prevPrevPos != null)
                {
                    var dir = prevPrevPos.DirectionTo(curNode.Value);
                    if(dir == prevDir)
                    {
                        pos.X = curNode.Value.X;
                        pos.Y = curNode.Value.Y;
                    }
                    else
                    {
                        prev = pos;
                        pos = curNode.Value;
                        if(prev != null && !doneLast(prev)) 
                        {   
                            list.Add(prev);
                        }
                        if(!doneLast(pos))
                        {
                            
                                list.Add(pos);
                        }
                        
                        prevDir = dir;
                    }
                }
                prevPrevPos = curNode.Value;
                
            }
            
            return list;
		}


        /// <summary>
        /// Runs one search. The node cache is rebuilt here so every call starts fresh, and the goal
        /// is seeded with an effectively infinite GScore, so the first real path to it replaces
        /// that value. On success, penalty is the goal's FScore, which equals its accumulated cost
        /// because its heuristic is zero. With no path, it returns null and a penalty of 1e9.
        /// </summary>
        public List<CircuitPoint> Run(CircuitPoint startValue, CircuitPoint goalValue, out double penalty)
        {
            
            _nodeCache = new Dictionary<CircuitPoint, AstarNode>();
            // Larger than the four neighbours GetNeighborNodes can produce.
            var neighbors = new AstarNode[8];
            var goal = _nodeCache[goalValue] = new AstarNode { Value = goalValue, GScore = 1000000000, HScore = 0, FScore = 1000000000, IsGoal=true};
            // The start node is not put in the cache, so a later neighbour lookup at the start
            // point creates a separate node if that point is free.
            var start = new AstarNode { Value = startValue, GScore = 0, HScore = heuristic_estimate_of_distance(startValue, goalValue) };
            start.FScore = start.GScore + start.HScore;
            var openset = new Openset();
            openset.Add(start);
            
            while (openset.Count > 0)
            {
                var x = openset.PopMinimum();
                if(x.Value.Equals(goalValue))
                {
                    penalty = x.FScore;
                    return ReconstructPath(x);
                }

                
                
                x.IsClosed = true;
                x.IsOpen = false;
                
                var neighborCount = GetNeighborNodes(x.Value, neighbors);
                for(var i=0; i<neighborCount; i++)
                {
                    var y = neighbors[i];
                    
                    // Closed nodes are never reopened, even if a cheaper route to them turns up
                    // later.
                    if (y.IsClosed) continue;

                    double tentative_g_score = x.GScore + distance_between(x, y);
                    
                    bool tentative_is_better = false;
                    // A node reached for the first time is always accepted. Otherwise only a
                    // strictly lower cost replaces its parent and scores.
                    if(!y.IsOpen)
                    {
                        tentative_is_better = true;
                        openset.Add(y);
                    }
                    else if(tentative_g_score < y.GScore)
                    {
                        tentative_is_better = true;
                    }
                    else
					{
						tentative_is_better = false;
					}
                    if(tentative_is_better)
                    {
                        y.CameFrom = x;
                        y.GScore = tentative_g_score;
                        y.HScore = heuristic_estimate_of_distance(y.Value, goalValue);
						y.FScore = y.GScore + y.HScore;
					}
                }
                
            }

            penalty = 1000000000;
            return null;
        }

        /// <summary>
        /// Orders nodes by ascending FScore.
        /// </summary>
        class NodeComparer : IComparer<AstarNode>
        {
            
            public int Compare(AstarNode x, AstarNode y)
            {
				var XF = x.FScore;
				var YF = y.FScore;
				if (XF == YF) return 0;
				if (XF > YF) return 1;
				return -1;
            }
        }
    }
}
