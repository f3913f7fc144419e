using System;
using System.Collections.Generic;
using System.Linq;
using CrossGraphics;

namespace Circuit.Elements
{
    /// <summary>
    /// A saved circuit placed as one element. Its posts are the inner circuit's ports, in pin
    /// order; the simulation expands the inner elements in its place.
    /// </summary>
    public class SubcircuitElm : CircuitElm
    {
        string _path;
        string _loadedDump;
        List<CircuitElm> _elements = new List<CircuitElm>();
        List<PortElm> _ports = new List<PortElm>();
        CircuitPoint[] _posts = new CircuitPoint[0];
        bool _cyclic;

        // Paths whose Load is running on this thread. A circuit that holds itself, directly or
        // through others, gets an empty copy there instead of endless nesting.
        [ThreadStatic] static HashSet<string> _loading;

        public SubcircuitElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st)
            : base(sim, xa, ya, xb, yb, f)
        {
            _path = Uri.UnescapeDataString(st.NextToken(""));
            Load();
        }

        public override string DescriptionText { get { return "A saved circuit used as a part, joined through its ports."; } }
        public override string WikipediaUrl { get { return "http://en.wikipedia.org/wiki/Subcircuit"; } }

        public override int GetTypeId()
        {
            return 290;
        }

        public override string dump()
        {
            return base.dump() + " " + Uri.EscapeDataString(_path ?? "");
        }

        /// <summary>
        /// The saved circuit's path, which is also its name in the subcircuit repository.
        /// </summary>
        public string CircuitPath { get { return _path; } }

        public string SubcircuitRepositoryAppId { get { return _path; } }

        public IEnumerable<CircuitElm> Elements
        {
            get
            {
                Load();
                return _elements;
            }
        }

        public PortElm GetPostPort(int post)
        {
            return _ports[post];
        }

        /// <summary>
        /// Reads the inner circuit again when its saved dump changed.
        /// </summary>
        void Load()
        {
            if (_loading == null)
            {
                _loading = new HashSet<string>();
            }
            if (!string.IsNullOrEmpty(_path) && _loading.Contains(_path))
            {
                _cyclic = true;
            }
            var d = _cyclic || string.IsNullOrEmpty(_path) ? null : new SubcircuitRepo().Find(_path);
            var dump = d != null ? d.Dump : null;
            if (dump == _loadedDump)
            {
                return;
            }
            _loadedDump = dump;
            foreach (var e in _elements)
            {
                e.delete();
            }
            _elements = new List<CircuitElm>();
            if (dump != null)
            {
                _loading.Add(_path);
                var lines = dump.Replace("\r", "").Split('\n');
                for (int i = 0; i < lines.Length; i++)
                {
                    var line = lines[i];
                    if (line.StartsWith("$", StringComparison.Ordinal))
                    {
                        // The settings line is followed by the scope line.
                        i++;
                        continue;
                    }
                    if (string.IsNullOrWhiteSpace(line))
                    {
                        continue;
                    }
                    try
                    {
                        var e = ElementFactory.Create(Circuit, line);
                        if (e != null)
                        {
                            e.UpdatePoints();
                            e.allocNodes();
                            _elements.Add(e);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                    }
                }
                _loading.Remove(_path);
            }
            _ports = _elements.OfType<PortElm>().OrderBy(p => p.PinNumber).ToList();
            allocNodes();
            UpdatePoints();
        }

        /// <summary>
        /// The inner elements are not in the circuit's own list, so they are reset and deleted
        /// here.
        /// </summary>
        public override void reset()
        {
            base.reset();
            foreach (var e in _elements)
            {
                e.reset();
            }
        }

        public override void delete()
        {
            foreach (var e in _elements)
            {
                e.delete();
            }
            base.delete();
        }

        public override int getPostCount()
        {
            return _ports.Count;
        }

        public override CircuitPoint getPost(int n)
        {
            return n < _posts.Length ? _posts[n] : point1;
        }

        /// <summary>
        /// A box below point1; the ports sit along its left side, then its right side, one grid
        /// apart.
        /// </summary>
        public override void UpdatePoints()
        {
            base.UpdatePoints();
            int gs = GridSize;
            int n = _ports.Count;
            int perSide = (n + 1) / 2;
            int h = Math.Max(2, perSide + 1) * gs;
            _posts = new CircuitPoint[n];
            for (int i = 0; i < n; i++)
            {
                bool left = i < perSide;
                int row = left ? i : i - perSide;
                _posts[i] = new CircuitPoint(x + (left ? -gs : gs), y + (row + 1) * gs);
            }
            // The label is drawn centred 8 above the box, in the 12-high value font.
            setBbox(x - gs, y - 14, x + gs, y + h);
        }

        public override bool getConnection(int n1, int n2)
        {
            return false;
        }

        protected override void draw(IGraphics g)
        {
            var r = boundingBox;
            int gs = Circuit.GridSize;
            SetElementFillColor(g);
            g.FillRect(x - gs / 2, y, gs, r.Bottom - y);
            SetElementColor(g);
            g.DrawRoundedRect(x - gs / 2, y, gs, r.Bottom - y, 2, 2);
            for (int i = 0; i < _posts.Length; i++)
            {
                var p = _posts[i];
                int inner = p.X < x ? p.X + gs / 2 : p.X - gs / 2;
                drawThickLine(g, p, new CircuitPoint(inner, p.Y));
            }
            var label = string.IsNullOrEmpty(_path) ? "Sub" : System.IO.Path.GetFileNameWithoutExtension(_path);
            drawCenteredText(g, label, x, y - 8, true, false);
            drawPosts(g);
        }

        public override void getInfo(string[] arr)
        {
            arr[0] = "Subcircuit";
            arr[1] = string.IsNullOrEmpty(_path) ? "(no circuit)" : _path;
        }

        public override EditInfo getEditInfo(int n)
        {
            if (n == 0)
            {
                var ei = new EditInfo("Circuit");
                ei.FilePicker = new FilePicker(_path, ".cir");
                return ei;
            }
            return null;
        }

        public override void setEditValue(int n, EditInfo ei)
        {
            if (n == 0 && ei.FilePicker != null)
            {
                _path = ei.FilePicker.FilePath ?? "";
                _loadedDump = null;
                _cyclic = false;
                Load();
                ei.NeedsNewDialog = true;
            }
        }
    }
}
