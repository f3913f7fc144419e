using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using Circuit.Elements;

namespace Circuit
{
    /// <summary>
    /// Editing: selection, clipboard, hit testing, snapping, moving, and wiring with routes found
    /// on the grid. Callers wrap changes in BeginEdit/EndEdit to make them undoable.
    /// </summary>
    public partial class CirSim
    {
        /// <summary>
        /// What a touch landed on. Element is null when nothing was hit.
        /// </summary>
        public class Hit
        {
            public CircuitElm Element { get; set; }

            /// <summary>
            /// The resize handle hit, as GetPoint numbers them.
            /// </summary>
            public int? Point { get; set; }

            public int? Post { get; set; }

            /// <summary>
            /// Where the post or handle hit is now; null for a hit on an element's body.
            /// </summary>
            public CircuitPoint CurrentCircuitPoint {
                get {
                    if (Element == null) {
                        return null;
                    }
                    if (Post != null) {
                        return new CircuitPoint (Element.getPost (Post.Value));
                    }
                    if (Point != null) {
                        return new CircuitPoint (Element.GetPoint (Point.Value));
                    }
                    return null;
                }
            }
        }

        #region Selection

        public List<CircuitElm> GetSelectedElements ()
        {
            lock (_lock) {
                return _elements.Where (e => e.Selected).ToList ();
            }
        }

        public int NumSelectedElements {
            get {
                lock (_lock) {
                    return _elements.Count (e => e.Selected);
                }
            }
        }

        public void ClearSelection ()
        {
            lock (_lock) {
                foreach (var e in _elements) {
                    e.Selected = false;
                }
            }
        }

        public void SelectAll ()
        {
            lock (_lock) {
                foreach (var e in _elements) {
                    e.Selected = true;
                }
            }
        }

        /// <summary>
        /// Adds every element that shares a post with a selected one; each call grows the
        /// selection by one step.
        /// </summary>
        public void ExpandSelection ()
        {
            lock (_lock) {
                var points = new HashSet<CircuitPoint> ();
                foreach (var e in _elements.Where (e => e.Selected)) {
                    for (int i = 0; i < e.getPostCount (); i++) {
                        points.Add (new CircuitPoint (e.getPost (i)));
                    }
                }
                foreach (var e in _elements) {
                    for (int i = 0; i < e.getPostCount () && !e.Selected; i++) {
                        e.Selected = points.Contains (e.getPost (i));
                    }
                }
            }
        }

        /// <summary>
        /// Selects the elements whose centre, or all of whose posts, lie inside the lasso.
        /// </summary>
        public void SelectArea (List<PointF> lasso)
        {
            lock (_lock) {
                foreach (var e in _elements) {
                    var bb = e.boundingBox;
                    var c = new PointF (bb.X + bb.Width / 2f, bb.Y + bb.Height / 2f);
                    int n = e.getPostCount ();
                    bool allPosts = n > 0;
                    for (int i = 0; i < n && allPosts; i++) {
                        var p = e.getPost (i);
                        allPosts = IsInside (lasso, new PointF (p.X, p.Y));
                    }
                    e.Selected = IsInside (lasso, c) || allPosts;
                }
            }
        }

        static bool IsInside (List<PointF> poly, PointF p)
        {
            bool inside = false;
            for (int i = 0, j = poly.Count - 1; i < poly.Count; j = i++) {
                var a = poly[i];
                var b = poly[j];
                if ((a.Y > p.Y) != (b.Y > p.Y) && p.X < (b.X - a.X) * (p.Y - a.Y) / (b.Y - a.Y) + a.X) {
                    inside = !inside;
                }
            }
            return inside;
        }

        #endregion

        #region Clipboard

        /// <summary>
        /// Shared by every circuit, so parts copied in one can be pasted in another.
        /// </summary>
        static string _clipboard;

        public bool CanPaste { get { return !string.IsNullOrEmpty (_clipboard); } }

        string DumpSelection ()
        {
            var sb = new StringBuilder ();
            foreach (var e in GetSelectedElements ()) {
                sb.Append (e.dump ()).Append ('\n');
            }
            return sb.ToString ();
        }

        public void CopySelection ()
        {
            var dump = DumpSelection ();
            if (dump.Length > 0) {
                _clipboard = dump;
            }
        }

        public void CutSelection ()
        {
            CopySelection ();
            DeleteSelection ();
        }

        /// <summary>
        /// Inserts the clipboard's elements at the point; they become the selection.
        /// </summary>
        public void Paste (CircuitPoint at)
        {
            if (CanPaste) {
                InsertDump (_clipboard, at);
            }
        }

        /// <summary>
        /// Inserts copies of the selection just below it; the copies become the selection.
        /// </summary>
        public void DuplicateSelection ()
        {
            var sel = GetSelectedElements ();
            if (sel.Count == 0) {
                return;
            }
            int gs = GridSize;
            int dy = (sel.GetBoundingBox ().Height + gs - 1) / gs * gs;
            var p = sel[0].GetPoint (0);
            InsertDump (DumpSelection (), new CircuitPoint (p.X, p.Y + dy));
        }

        public void DeleteSelection ()
        {
            lock (_lock) {
                foreach (var e in GetSelectedElements ()) {
                    RemoveElement (e);
                }
            }
        }

        /// <summary>
        /// Adds the elements of the dump's lines (settings and scope lines skipped), moved so that
        /// the first element's first point lands on the grid at at. They become the selection.
        /// </summary>
        public void InsertDump (string dump, CircuitPoint at)
        {
            var added = new List<CircuitElm> ();
            var lines = (dump ?? "").Replace ("\r", "").Split ('\n');
            for (int li = 0; li < lines.Length; li++) {
                var line = lines[li];
                if (line.StartsWith ("$", StringComparison.Ordinal)) {
                    li++;
                    continue;
                }
                if (string.IsNullOrWhiteSpace (line)) {
                    continue;
                }
                try {
                    var e = ElementFactory.Create (this, line);
                    if (e != null) {
                        added.Add (e);
                    } else {
                        ReportBadLine ("Unknown element type: " + line, false);
                    }
                } catch (Exception ex) {
                    ReportBadLine ("Bad element line: " + line + ": " + ex.Message, false);
                }
            }
            if (added.Count == 0) {
                return;
            }
            int dx = 0, dy = 0;
            if (at != null) {
                var first = added[0].GetPoint (0);
                dx = SnapGrid (at.X) - first.X;
                dy = SnapGrid (at.Y) - first.Y;
            }
            lock (_lock) {
                ClearSelection ();
                foreach (var e in added) {
                    e.Move (dx, dy);
                    AddElement (e);
                    e.Selected = true;
                }
            }
        }

        #endregion

        #region Hit testing and snapping

        /// <summary>
        /// The nearest post or resize handle within radius; failing that, the element whose body
        /// is within half the radius (a wire by its line, others by their box). Equal post hits go
        /// to a selected element, then to the topmost; equal body hits to the smallest box. Never
        /// null.
        /// </summary>
        public Hit HitTest (PointF p, float radius)
        {
            var hit = new Hit ();
            var elms = GetAllElements ();
            double best = double.MaxValue;
            for (int k = elms.Count - 1; k >= 0; k--) {
                var e = elms[k];
                int n = e.getPostCount ();
                for (int i = 0; i < n + 2; i++) {
                    if (i >= n && !e.IsResizable) {
                        break;
                    }
                    var q = i < n ? e.getPost (i) : e.GetPoint (i - n);
                    double d = Distance (p, q);
                    if (d > radius || d > best || (d == best && (!e.Selected || hit.Element.Selected))) {
                        continue;
                    }
                    best = d;
                    hit.Element = e;
                    hit.Post = null;
                    hit.Point = null;
                    for (int j = 0; j < n; j++) {
                        if (e.getPost (j).Equals (q)) {
                            hit.Post = j;
                            break;
                        }
                    }
                    for (int j = 0; j < 2 && e.IsResizable; j++) {
                        if (e.GetPoint (j).Equals (q)) {
                            hit.Point = j;
                            break;
                        }
                    }
                }
            }
            if (hit.Element != null) {
                return hit;
            }
            double bestArea = double.MaxValue;
            foreach (var e in Enumerable.Reverse (elms)) {
                var bb = e.boundingBox;
                double d = e is WireElm ? DistanceToSegment (p, e.point1, e.point2) :
                    Math.Sqrt (Sq (Math.Max (0, Math.Max (bb.Left - p.X, p.X - bb.Right))) + Sq (Math.Max (0, Math.Max (bb.Top - p.Y, p.Y - bb.Bottom))));
                double area = (double)bb.Width * bb.Height;
                if (d <= radius / 2 && (d < best || (d == best && area < bestArea))) {
                    best = d;
                    bestArea = area;
                    hit.Element = e;
                }
            }
            return hit;
        }

        static double Sq (double x)
        {
            return x * x;
        }

        static double Distance (PointF p, CircuitPoint q)
        {
            return Math.Sqrt (Sq (p.X - q.X) + Sq (p.Y - q.Y));
        }

        static double DistanceToSegment (PointF p, CircuitPoint a, CircuitPoint b)
        {
            double vx = b.X - a.X, vy = b.Y - a.Y;
            double len2 = vx * vx + vy * vy;
            double t = len2 == 0 ? 0 : Math.Max (0, Math.Min (1, ((p.X - a.X) * vx + (p.Y - a.Y) * vy) / len2));
            return Math.Sqrt (Sq (p.X - a.X - t * vx) + Sq (p.Y - a.Y - t * vy));
        }

        /// <summary>
        /// The value rounded to the nearest multiple of the grid size.
        /// </summary>
        public int SnapGrid (float v)
        {
            return (int)Math.Round (v / GridSize, MidpointRounding.AwayFromZero) * GridSize;
        }

        public CircuitPoint Snap (PointF p)
        {
            return new CircuitPoint (SnapGrid (p.X), SnapGrid (p.Y));
        }

        #endregion

        #region Moving

        public void MoveSelected (int dx, int dy)
        {
            if (dx == 0 && dy == 0) {
                return;
            }
            lock (_lock) {
                var sel = GetSelectedElements ();
                MoveKeepingConnected (sel, () => {
                    foreach (var e in sel) {
                        e.Move (dx, dy);
                    }
                });
            }
        }

        /// <summary>
        /// Starts dragging handle pointIndex of e: moves it to (x, y) unless that would give the
        /// element no length.
        /// </summary>
        public void MovePointTo (CircuitElm e, int pointIndex, int x, int y)
        {
            ContinueMovePointTo (e, pointIndex, x, y);
        }

        /// <summary>
        /// Carries on a drag begun by MovePointTo.
        /// </summary>
        public void ContinueMovePointTo (CircuitElm e, int pointIndex, int x, int y)
        {
            var other = e.GetPoint (1 - pointIndex);
            var cur = e.GetPoint (pointIndex);
            if ((other.X == x && other.Y == y) || (cur.X == x && cur.Y == y)) {
                return;
            }
            lock (_lock) {
                MoveKeepingConnected (new List<CircuitElm> { e }, () => e.MovePoint (pointIndex, x, y));
            }
        }

        /// <summary>
        /// Runs the move. With ShouldKeepConnected, the wires leading from each moved post are
        /// routed again from its new place to where they led, and a post that touched another
        /// element's post gets a wire back to it.
        /// </summary>
        void MoveKeepingConnected (List<CircuitElm> moving, Action move)
        {
            if (!ShouldKeepConnected) {
                move ();
                SetNeedsAnalysis ();
                return;
            }
            var routes = new List<Tuple<PostRef, AutoRoute, CircuitPoint>> ();
            var used = new HashSet<CircuitElm> (moving);
            foreach (var e in moving) {
                for (int i = 0; i < e.getPostCount (); i++) {
                    var from = new PostRef (e, i);
                    foreach (var o in _elements.ToList ()) {
                        for (int j = 0; j < o.getPostCount () && !used.Contains (o); j++) {
                            if (!o.getPost (j).Equals (from.Point)) {
                                continue;
                            }
                            var path = o is WireElm ? FollowWires (new PostRef (o, j), used) : new ConnectionPath (new PostRef (o, j)) { Stop = new PostRef (o, j) };
                            var route = new AutoRoute (path, from.Point, path.Stop != null ? path.Stop.Point : path.LastPoint);
                            routes.Add (Tuple.Create (from, route, new CircuitPoint (from.Point)));
                        }
                    }
                }
            }
            move ();
            foreach (var t in routes) {
                var from = t.Item1.Element.getPost (t.Item1.Post);
                var r = t.Item2;
                var stop = r.Path.Stop;
                var to = stop != null ? stop.Element.getPost (stop.Post) : r.ToPoint;
                if (from.Equals (t.Item3) && to.Equals (r.ToPoint)) {
                    continue;
                }
                foreach (var n in r.Path.Nodes.Where (n => n.Element is WireElm)) {
                    RemoveElement (n.Element);
                }
                r.FromPoint = new CircuitPoint (from);
                r.ToPoint = new CircuitPoint (to);
                r.InitialDir = t.Item1.Element.GetPostDirection (t.Item1.Post);
                r.FinalDir = stop != null ? Opposite (stop.Element.GetPostDirection (stop.Post)) : CircuitPoint.DirectionNone;
                var wires = Route (r.FromPoint, r.ToPoint, r.InitialDir, r.FinalDir);
                foreach (var w in wires) {
                    w.ShowsCurrent = r.PreserveShowsCurrent;
                    w.ShowsVoltage = r.PreserveShowsVoltage;
                    w.IsPolarityReversed = r.PreservePolarityReversed;
                }
                if (r.PreserveName != null && wires.Count > 0) {
                    wires[0].Name = r.PreserveName;
                }
            }
            SetNeedsAnalysis ();
        }

        /// <summary>
        /// The chain of wires from start, through points where just two wire ends meet, to the
        /// first point where something else is. Stop is the one element post there, if one.
        /// </summary>
        ConnectionPath FollowWires (PostRef start, HashSet<CircuitElm> used)
        {
            var path = new ConnectionPath (start);
            used.Add (start.Element);
            while (true) {
                var q = path.LastPoint;
                var there = PostsAt (q).Where (r => r.Element != path.Last.Element).ToList ();
                if (there.Count == 1 && there[0].Element is WireElm && !used.Contains (there[0].Element)) {
                    path.Nodes.Add (there[0]);
                    used.Add (there[0].Element);
                    continue;
                }
                if (there.Count == 1) {
                    path.Stop = there[0];
                }
                return path;
            }
        }

        List<PostRef> PostsAt (CircuitPoint q)
        {
            var list = new List<PostRef> ();
            foreach (var e in _elements) {
                for (int i = 0; i < e.getPostCount (); i++) {
                    if (e.getPost (i).Equals (q)) {
                        list.Add (new PostRef (e, i));
                    }
                }
            }
            return list;
        }

        static int Opposite (int dir)
        {
            return dir == CircuitPoint.DirectionNone ? dir : (dir + 1) % 4 + 1;
        }

        /// <summary>
        /// Toggles a switch that has no touch handling of its own.
        /// </summary>
        public void DoSwitchDown (SwitchElm s)
        {
            lock (_lock) {
                s.toggle (_elements.ToList ());
                SetNeedsAnalysis ();
            }
        }

        #endregion

        #region Wiring

        public WireElm ConstructWire (int x1, int y1, int x2, int y2)
        {
            return new WireElm (this, x1, y1, x2, y2, 0, new StringTokenizer (""));
        }

        List<WireElm> _autoRouted = new List<WireElm> ();
        bool _autoRoutedCommitted;

        /// <summary>
        /// Joins each point of path to the next with wires routed around elements. A preview
        /// (commit false) is taken back by the next AutoRoutePath or DeleteAutoRouted(true);
        /// keepPrevious leaves an earlier preview in place.
        /// </summary>
        public void AutoRoutePath (List<CircuitPoint> path, bool commit, bool keepPrevious = false)
        {
            lock (_lock) {
                if (!keepPrevious) {
                    DeleteAutoRouted (true);
                } else if (_autoRoutedCommitted) {
                    _autoRouted.Clear ();
                }
                for (int i = 0; i + 1 < path.Count; i++) {
                    var a = path[i];
                    var b = path[i + 1];
                    _autoRouted.AddRange (Route (a, b, DirectionAt (a), Opposite (DirectionAt (b))));
                }
                _autoRoutedCommitted = commit;
            }
        }

        /// <summary>
        /// Removes the wires of the last route when it was a preview, or with previewOnly false
        /// whatever it was.
        /// </summary>
        public void DeleteAutoRouted (bool previewOnly)
        {
            lock (_lock) {
                if (!previewOnly || !_autoRoutedCommitted) {
                    foreach (var w in _autoRouted) {
                        RemoveElement (w);
                    }
                }
                _autoRouted.Clear ();
            }
        }

        /// <summary>
        /// The direction a wire should leave q: away from the post there, an element's before a
        /// wire's; none when no post is there.
        /// </summary>
        int DirectionAt (CircuitPoint q)
        {
            var posts = PostsAt (q);
            var p = posts.FirstOrDefault (r => !(r.Element is WireElm)) ?? posts.FirstOrDefault ();
            return p != null ? p.Direction : CircuitPoint.DirectionNone;
        }

        /// <summary>
        /// Adds wires along the grid route from a to b that the A* search finds around elements,
        /// or one straight wire when it finds none.
        /// </summary>
        List<WireElm> Route (CircuitPoint a, CircuitPoint b, int initialDir, int finalDir)
        {
            var wires = new List<WireElm> ();
            if (a.Equals (b)) {
                return wires;
            }
            double penalty;
            var astar = new Astar (this, _elements.ToList (), initialDir, finalDir);
            var pts = astar.Run (new CircuitPoint (a), new CircuitPoint (b), out penalty);
            if (pts == null || pts.Count < 2) {
                pts = new List<CircuitPoint> { b, a };
            }
            for (int i = pts.Count - 1; i > 0; i--) {
                var w = ConstructWire (pts[i].X, pts[i].Y, pts[i - 1].X, pts[i - 1].Y);
                AddElement (w);
                wires.Add (w);
            }
            return wires;
        }

        /// <summary>
        /// Cuts in two every wire that p lies inside of (not at an end), so something can join
        /// there.
        /// </summary>
        public void SplitWiresContainingPoint (CircuitPoint p)
        {
            lock (_lock) {
                SplitWiresAt (p, null);
            }
        }

        List<WireElm> SplitWiresAt (CircuitPoint p, CircuitElm except)
        {
            var pieces = new List<WireElm> ();
            foreach (var w in _elements.OfType<WireElm> ().ToList ()) {
                if (w != except && (_autoRoutedCommitted || !_autoRouted.Contains (w))) {
                    SplitWire (w, p, pieces);
                }
            }
            return pieces;
        }

        /// <summary>
        /// Cuts w at p when p lies inside it, adding both pieces to pieces.
        /// </summary>
        bool SplitWire (WireElm w, CircuitPoint p, List<WireElm> pieces)
        {
            if (p.Equals (w.point1) || p.Equals (w.point2) || !p.IsInLineSegment (w.point1, w.point2)) {
                return false;
            }
            var end = new CircuitPoint (w.point2);
            w.MovePoint (1, p.X, p.Y);
            var nw = ConstructWire (p.X, p.Y, end.X, end.Y);
            nw.ShowsCurrent = w.ShowsCurrent;
            nw.ShowsVoltage = w.ShowsVoltage;
            AddElement (nw);
            pieces.Add (w);
            pieces.Add (nw);
            return true;
        }

        /// <summary>
        /// Joins a moved element to the wires its posts now lie on. A two-post element dropped
        /// along a wire takes the place of the stretch between its posts.
        /// </summary>
        public void MergeElementIntoWires (CircuitElm e)
        {
            lock (_lock) {
                var pieces = new List<WireElm> ();
                for (int i = 0; i < e.getPostCount (); i++) {
                    pieces.AddRange (SplitWiresAt (e.getPost (i), e));
                }
                if (!(e is WireElm) && e.getPostCount () == 2) {
                    foreach (var w in pieces.Distinct ().Where (w => SameEnds (w, e.getPost (0), e.getPost (1)))) {
                        RemoveElement (w);
                    }
                }
            }
        }

        static bool SameEnds (CircuitElm w, CircuitPoint a, CircuitPoint b)
        {
            return (w.point1.Equals (a) && w.point2.Equals (b)) || (w.point1.Equals (b) && w.point2.Equals (a));
        }

        /// <summary>
        /// Tidies the wires: drops zero-length and doubled ones, cuts wires running along each
        /// other where the other ends, and joins two wires that meet in a straight line where
        /// nothing else is.
        /// </summary>
        public void CleanupWiring ()
        {
            lock (_lock) {
                while (CleanupStep ()) {
                }
            }
        }

        bool CleanupStep ()
        {
            var wires = _elements.OfType<WireElm> ().Where (w => _autoRoutedCommitted || !_autoRouted.Contains (w)).ToList ();
            foreach (var w in wires) {
                if (w.point1.Equals (w.point2)) {
                    RemoveElement (w);
                    return true;
                }
            }
            for (int i = 0; i < wires.Count; i++) {
                for (int j = i + 1; j < wires.Count; j++) {
                    var a = wires[i];
                    var b = wires[j];
                    if (SameEnds (a, b.point1, b.point2)) {
                        RemoveElement (b.Name.Length > 0 && a.Name.Length == 0 ? a : b);
                        return true;
                    }
                    if (LineSegment.SegmentsOverlap (a.point1, a.point2, b.point1, b.point2)) {
                        var pieces = new List<WireElm> ();
                        if (SplitWire (a, new CircuitPoint (b.point1), pieces) || SplitWire (a, new CircuitPoint (b.point2), pieces) ||
                            SplitWire (b, new CircuitPoint (a.point1), pieces) || SplitWire (b, new CircuitPoint (a.point2), pieces)) {
                            return true;
                        }
                    }
                }
            }
            foreach (var a in wires) {
                for (int k = 0; k < 2; k++) {
                    var q = a.getPost (k);
                    var there = PostsAt (q);
                    if (there.Count != 2) {
                        continue;
                    }
                    var b = there.Select (r => r.Element).FirstOrDefault (e => e != a) as WireElm;
                    if (b == null || b.Name.Length > 0 || b.ShowsCurrent != a.ShowsCurrent || b.ShowsVoltage != a.ShowsVoltage) {
                        continue;
                    }
                    var far = b.point1.Equals (q) ? b.point2 : b.point1;
                    var near = a.getPost (1 - k);
                    if (q.IsInLineSegment (near, far) && !q.Equals (far) && !q.Equals (near)) {
                        RemoveElement (b);
                        a.MovePoint (k, far.X, far.Y);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// True when the segment from a to b runs through the body of an element with posts (its
        /// box less its edge), other than at one of its posts.
        /// </summary>
        public bool LineSegmentOverlapsElement (CircuitPoint a, CircuitPoint b)
        {
            var elms = GetAllElements ().Where (e => !(e is WireElm) && e.getPostCount () > 0).ToList ();
            int n = Math.Max (1, (int)Math.Ceiling (a.DistanceTo (b) * 4 / GridSize));
            for (int k = 1; k <= n; k++) {
                var q = new CircuitPoint (a.X + (b.X - a.X) * (double)k / n, a.Y + (b.Y - a.Y) * (double)k / n);
                foreach (var e in elms) {
                    var r = e.boundingBox;
                    r.Inflate (-1, -1);
                    if (r.Contains (q.X, q.Y) && !Enumerable.Range (0, e.getPostCount ()).Any (i => e.getPost (i).Equals (q))) {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// True when the two posts are at one point or joined by wires alone.
        /// </summary>
        public bool WirePathBetweenPostsExists (CircuitElm a, int postA, CircuitElm b, int postB)
        {
            var start = new CircuitPoint (a.getPost (postA));
            var goal = b.getPost (postB);
            var wires = GetAllElements ().OfType<WireElm> ().ToList ();
            var seen = new HashSet<CircuitPoint> { start };
            var queue = new List<CircuitPoint> { start };
            for (int qi = 0; qi < queue.Count; qi++) {
                var p = queue[qi];
                if (p.Equals (goal)) {
                    return true;
                }
                foreach (var w in wires) {
                    var next = w.point1.Equals (p) ? w.point2 : w.point2.Equals (p) ? w.point1 : null;
                    if (next != null && seen.Add (new CircuitPoint (next))) {
                        queue.Add (next);
                    }
                }
            }
            return false;
        }

        #endregion
    }
}
