/*
 * Builds the node table for circuit analysis by matching element posts on their grid coordinates,
 * so posts at the same point share one CircuitNode and each element gets that node's index through
 * SetNode. Ground sits at index 0 through SetGround, internal nodes are appended with no location,
 * and every node keeps links back to the posts attached to it. Subcircuits are expanded inline:
 * their inner elements go into a separate list whose nodes are offset, unlocated and then merged
 * into the outer nodes at the subcircuit's ports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Circuit.Elements;

namespace Circuit
{
    /// <summary>
    /// Ties a node to one element post; Post can also be an internal node index, counted on from
    /// the element's post count.
    /// </summary>
    public class CircuitNodeLink
    {
        public readonly int Post;
        public readonly CircuitElm elm;

        public CircuitNodeLink (int postIndex, CircuitElm elm)
        {
            Post = postIndex;
            this.elm = elm;
        }

        public override string ToString()
        {
            return String.Format("{0}: {1}", elm, Post);
        }
    }
    public class CircuitNode
    {
        int _x, _y;
        public readonly List<CircuitNodeLink> links;
        public readonly bool IsInternal;

        public CircuitNode (int x, int y)
        {
            _x = x;
            _y = y;
            IsInternal = false;
            links = new List<CircuitNodeLink>();
        }

        public CircuitNode ()
        {
            _x = _y = -1;
            IsInternal = true;
            links = new List<CircuitNodeLink>();
        }

        public override string ToString()
        {
            return String.Format("({0}, {1}), {2} links", _x, _y, links.Count);
        }

        public bool LocatedAt(CircuitPoint pt)
        {
            return (pt.X == _x && pt.Y == _y);
        }
        /// <summary>
        /// Used on a subcircuit's inner nodes so their old coordinates stop matching outer posts;
        /// IsInternal is left as it was.
        /// </summary>
        public void Unlocate () {
            _x = _y = -1;
        }

        /// <summary>
        /// Only the first link to elm is removed, so if elm has several posts on this node the
        /// other links stay.
        /// </summary>
        public void RemoveLinkToElement(CircuitElm elm)
        {
            for (int i = 0; i < links.Count; i++) {
                if (links[i].elm == elm) {
                    links.RemoveAt(i);
                    break;
                }
            }
        }
    }

    public class CircuitNodeList
    {
        private readonly List<CircuitNode> _nodes = new List<CircuitNode>();
        private readonly List<CircuitElm> _elements = new List<CircuitElm>();

        public CircuitNodeList () {
        }

        public IEnumerable<CircuitElm> Elements {
            get {
                return _elements;
            }
        }

        /// <summary>
        /// Summed over _elements, which holds the inner elements of subcircuits but not the
        /// SubcircuitElm objects themselves.
        /// </summary>
        public int VoltageSourceCount {
            get {
                return _elements.Sum (e => e.getVoltageSourceCount());
            }
        }

        public int Count {
            get {
                return _nodes.Count;
            }
        }

        public CircuitNode this[int index] {
            get {
                return _nodes [index];
            }
        }

        public CircuitNode[] ToArray()
        {
            return _nodes.ToArray ();
        }

        /// <summary>
        /// Call it before AddElements so ground takes index 0; a later call overwrites whatever
        /// node held index 0, along with that node's links.
        /// </summary>
        public void SetGround(CircuitNode node)
        {
            if (_nodes.Count == 0) {
                _nodes.Add (node);
            }
            else {
                _nodes [0] = node;
            }
        }

        int FindNode(CircuitPoint pt)
        {
            for (int i = 0; i != _nodes.Count; i++) {
                CircuitNode cn = _nodes [i];
                if (cn.LocatedAt (pt)) {
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// Merges node a into node b: b takes a's links, a is removed, and element posts are
        /// renumbered. With a = 7 and b = 2, a post on 7 moves to 2, a post on 8 moves to 7 and a
        /// post on 5 stays. Only elements in _elements are renumbered.
        /// </summary>
        void ReplaceNode(int a, int b)
        {
            _nodes [b].links.AddRange (_nodes [a].links);
            _nodes.RemoveAt (a);
            foreach (CircuitElm elm in _elements) {
                int pc = elm.getPostCount ();
                for (int j = 0; j < pc; j++) {
                    int n = elm.GetNode (j);
                    if (n < a) {
                        continue;
                    }
                    if (n == a) {
                        elm.SetNode (j, b);
                    }
                    else {
                        elm.SetNode (j, n - 1);
                    }
                }
            }
        }
        void AddSubcircuitNodes(SubcircuitElm sub)
        {
            // The subcircuit's own posts are placed first, so its outer nodes exist before the
            // inner nodes are appended. Elements is read first: a changed saved circuit reloads
            // there and may change the posts.
            var inner = sub.Elements;
            AddElementNodes (sub);
            CircuitNodeList list = new CircuitNodeList ();
            list.AddElements (inner, sub.SubcircuitRepositoryAppId);

            // Inner indices start at 0 in the separate list, so they are shifted past the outer
            // nodes: with 5 outer nodes, inner nodes 0 to 3 become 5 to 8.
            int nodeOffset = _nodes.Count;
            foreach (CircuitElm elm in list._elements) {
                int pc2 = elm.getPostCount ();
                for (int k = 0; k < pc2; k++) {
                    elm.SetNode (k, elm.GetNode (k) + nodeOffset);
                }
            }

            // With no location left, outer posts added later at the same coordinates don't join
            // these inner nodes.
            foreach (CircuitNode node in list._nodes) {
                node.Unlocate ();
            }

            foreach (CircuitElm elm in list._elements) {
                elm.Circuit = sub.Circuit;
            }

            _nodes.AddRange (list._nodes);
            _elements.AddRange (list._elements);

            // Each port's inner node is merged into the outer node at that post. The port's
            // GetNode(0) is read again on every pass because each ReplaceNode shifts the inner
            // indices above it down by one; the outer index lies below nodeOffset and does not
            // move.
            for (int l = 0; l < sub.getPostCount (); l++) {
                int snodeIndex = sub.GetNode (l);
                _nodes [snodeIndex].RemoveLinkToElement (sub);
                ReplaceNode (sub.GetPostPort (l).GetNode(0), snodeIndex);
            }
        }

        void AddElementNodes(CircuitElm elm)
        {
            int pc = elm.getPostCount ();
            for (int i = 0; i < pc; i++) {
                CircuitPoint pt = elm.getPost (i);
                int j = FindNode (pt);
                if (j < 0) {
                    CircuitNode cn = new CircuitNode (pt.X, pt.Y);
                    CircuitNodeLink cnl = new CircuitNodeLink (i, elm);
                    cn.links.Add (cnl);
                    elm.SetNode (i, _nodes.Count);
                    _nodes.Add(cn);
                }
                else {
                    CircuitNodeLink cnl2 = new CircuitNodeLink (i, elm);
                    _nodes [j].links.Add (cnl2);
                    elm.SetNode (i, j);
                    // Index 0 is where SetGround puts its node, so a post that joins index 0 has
                    // its voltage set to 0.
                    if (j == 0) {
                        elm.setNodeVoltage (i, 0.0);
                    }
                }
            }
            int icount = elm.getInternalNodeCount ();
            for (int k = 0; k != icount; k++) {
                CircuitNode inode = new CircuitNode ();
                CircuitNodeLink cnl3 = new CircuitNodeLink (k + pc, elm);
                inode.links.Add (cnl3);
                elm.SetNode (cnl3.Post, _nodes.Count);
                _nodes.Add (inode);
            }
        }

        /// <summary>
        /// dependentContext is set on every element, the subcircuit included, while a subcircuit's
        /// inner elements get its SubcircuitRepositoryAppId. Subcircuits are expanded and not
        /// stored; the other elements keep their order in _elements.
        /// </summary>
        public void AddElements(IEnumerable<CircuitElm> elements, string dependentContext)
        {
            foreach (CircuitElm elm in elements) {
                elm.DependentContext = dependentContext;
                SubcircuitElm sub = elm as SubcircuitElm;
                if (sub != null) {
                    AddSubcircuitNodes (sub);
                }
                else {
                    AddElementNodes (elm);
                    _elements.Add (elm);
                }
            }
        }
    }
}
