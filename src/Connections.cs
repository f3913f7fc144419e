/*
 * Data types for tracing connectivity from a post. PostRef names one post of an element,
 * ConnectionPath is a chain of posts starting from one post, and Connections groups the paths
 * leading out of a start post. Their properties classify paths as pure wire runs and find the
 * endpoints a route should join.
 */
using System.Collections.Generic;
using Circuit.Elements;

namespace Circuit
{
    public class Connections
    {
        public readonly PostRef Start;
        public readonly List<ConnectionPath> Paths;

        public Connections(PostRef start)
        {
            Start = start;
            Paths = new List<ConnectionPath>();
        }

        /// <summary>
        /// True only when the start element is a wire and every path consists solely of wires. With
        /// no paths, only the start element decides.
        /// </summary>
        public bool IsWireNode
        {
            get
            {
                foreach(var p in Paths)
                {
                    if (!p.IsWirePath) return false;
                }
                return Start.Element is WireElm;
            }
        }
    }

    public class PostRef
    {
        public readonly CircuitElm Element;
        public readonly int Post;
        public readonly CircuitPoint Point;
        public readonly int Direction;

        /// <summary>
        /// Point and Direction are read once here, so later moves of the element are not reflected.
        /// A null element leaves both at their defaults.
        /// </summary>
        public PostRef(CircuitElm elm, int post)
        {
            Element = elm;
            Post = post;
            if (elm != null)
            {
                Point = elm.getPost(post);
                Direction = elm.GetPostDirection(post);
            }
        }

        /// <summary>
        /// Identity is the element and the post index only; Point and Direction are ignored. The
        /// hash sums the same two parts, so equal refs hash alike.
        /// </summary>
        public override bool Equals(object obj)
        {
            var x = obj as PostRef;
            return x != null && x.Element == Element && x.Post == Post;
        }

        public override int GetHashCode()
        {
            return (Element != null ? Element.GetHashCode() : 0) + Post.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("[{0}:{1}]", Element, Post);
        }
    }

    public class ConnectionPath
    {
        public readonly List<PostRef> Nodes;

        public PostRef Stop;

        /// <summary>
        /// A path is created with its first post, so Nodes is never empty and First, Last and
        /// FirstPoint are always valid.
        /// </summary>
        public ConnectionPath(PostRef n)
        {
            Nodes = new List<PostRef>();
            Nodes.Add(n);
        }

        public PostRef First { get { return Nodes[0]; } }
        public PostRef Last { get { return Nodes[Nodes.Count-1]; } }

        public bool IsWirePath
        {
            get
            {
                foreach (var postRef in Nodes)
                {
                    if (!(postRef.Element is WireElm)) return false;
                }
                
                return true;
            }
        }

		public CircuitPoint FirstPoint { get { return Nodes[0].Point; } }
		/// <summary>
		/// With a single node that is a wire, returns the wire's opposite post, so a one-wire path
		/// still has a second point. A single non-wire node returns its own post.
		/// </summary>
		public CircuitPoint SecondPoint 
		{
			get
			{
				if(Nodes.Count > 1)
				{
					return Nodes[1].Point;
				}
				else
				{
					var wire = Nodes[0].Element as WireElm;
					if (wire != null) return wire.getPost(Nodes[0].Post == 0 ? 1 : 0);
					return Nodes[0].Point;
				}
			}    
		}
		/// <summary>
		/// When the path ends on a wire, the endpoint is the far post of that wire, not the post
		/// through which the path entered it.
		/// </summary>
		public CircuitPoint LastPoint 
		{
			get
			{
				var last = Last.Element;
				if(last is WireElm)
				{
					var i = Last.Post;
					return last.getPost(i == 0 ? 1 : 0);
				}
				else
				{
					return Nodes[Nodes.Count - 1].Point;
				}
				
			}
		
		}
    }
    /// <summary>
    /// Plain record of one post-to-post link at a point, with no behaviour.
    /// </summary>
    class SimpleConnection
    {
		
		public CircuitElm Element;
		public int Post;
		public CircuitElm OtherElement;
		public int OtherPost;
		public CircuitPoint Point;
        public SimpleConnection() { }
    }
}
