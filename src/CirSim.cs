using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using Circuit.Elements;
using CrossGraphics;

namespace Circuit
{
    /// <summary>
    /// The circuit document and its simulator. Analysis numbers the nodes, hands out voltage
    /// sources and stamps the modified nodal analysis matrix; each time step solves it by LU
    /// decomposition, iterating while nonlinear elements have not converged.
    /// </summary>
    public partial class CirSim : IEditable
    {
        readonly ICircuitRepository _repo;
        readonly List<CircuitElm> _elements = new List<CircuitElm> ();
        readonly object _lock = new object ();

        public CirSim (ICircuitRepository repo)
        {
            _repo = repo;
            _theme = new WhiteTheme ();
            GridSize = 32;
            TimeStepSetting = 1.0 / 256;
            VoltageRange = 5;
            Speed = 50;
            CanvasSizeInPixels = new SizeF (1024, 1024);
            ShowDots = true;
            ShowErrors = true;
            ShowGrid = true;
            ShowValues = true;
            ShowVoltage = true;
            _needsAnalysis = true;
        }

        public ICircuitRepository Repository { get { return _repo; } }

        #region Settings

        public bool ShowDots { get; set; }
        public bool ShowErrors { get; set; }
        public bool ShowGrid { get; set; }
        public bool ShowValues { get; set; }
        public bool ShowVoltage { get; set; }

        /// <summary>
        /// Wires follow the elements they join when those move.
        /// </summary>
        public bool ShouldKeepConnected { get; set; }

        public int GridSize { get; private set; }

        /// <summary>
        /// The time step the user chose, in seconds; SimTimeStep may be shorter.
        /// </summary>
        public double TimeStepSetting {
            get { return _timeStepSetting; }
            set {
                _timeStepSetting = value;
                _simTimeStep = 0;
                SetNeedsAnalysis ();
            }
        }

        double _timeStepSetting;

        /// <summary>
        /// Voltages at this level or beyond get the fullest colours.
        /// </summary>
        public double VoltageRange { get; set; }

        /// <summary>
        /// Simulation speed: 50 runs in real time, 100 twice as fast, 25 at half speed.
        /// </summary>
        public int Speed { get; set; }

        /// <summary>
        /// How fast current dots move; 0 is the normal speed, each step up or down doubles or
        /// halves it.
        /// </summary>
        public int CurrentSpeedSetting { get; set; }

        public double CurrentDotSpeed { get { return 20 * Math.Pow (2, CurrentSpeedSetting); } }

        public SizeF CanvasSizeInPixels { get; set; }

        Theme _theme;

        public Theme Theme {
            get { return _theme; }
            set {
                if (value != null && value != _theme) {
                    _theme = value;
                    var h = ThemeChanged;
                    if (h != null) {
                        h ();
                    }
                }
            }
        }

        public string ThemeName { get { return Theme.Name; } }

        public event Action ThemeChanged;

        public static Theme ThemeFromName (string name)
        {
            switch (name) {
            case "Black":
                return new BlackTheme ();
            case "Paper":
                return new PaperTheme ();
            default:
                return new WhiteTheme ();
            }
        }

        public string Name { get { return _repo != null ? _repo.Name ?? "" : ""; } }

        #endregion

        #region Elements

        public List<CircuitElm> GetAllElements ()
        {
            lock (_lock) {
                return new List<CircuitElm> (_elements);
            }
        }

        /// <summary>
        /// Adds the element with its geometry computed.
        /// </summary>
        public void AddElement (CircuitElm e)
        {
            lock (_lock) {
                e.Circuit = this;
                e.UpdatePoints ();
                e.allocNodes ();
                _elements.Add (e);
                SetNeedsAnalysis ();
            }
        }

        public void RemoveElement (CircuitElm e)
        {
            lock (_lock) {
                if (_elements.Remove (e)) {
                    e.delete ();
                    SetNeedsAnalysis ();
                }
            }
        }

        /// <summary>
        /// Every element the simulation runs, subcircuits' inner elements included.
        /// </summary>
        public IEnumerable<CircuitElm> NamedElements {
            get {
                lock (_lock) {
                    return _nodeList != null ? _nodeList.Elements.ToList () : new List<CircuitElm> (_elements);
                }
            }
        }

        public Rectangle CircuitBoundingBox {
            get { return GetAllElements ().GetBoundingBox (); }
        }

        /// <summary>
        /// The area wires may be routed in: the canvas, grown to hold every element.
        /// </summary>
        public Rectangle PointBoundary {
            get {
                var r = new Rectangle (0, 0, (int)CanvasSizeInPixels.Width, (int)CanvasSizeInPixels.Height);
                var bb = CircuitBoundingBox;
                if (bb.Width > 0 || bb.Height > 0) {
                    r = Rectangle.Union (r, bb);
                }
                r.Inflate (4 * GridSize, 4 * GridSize);
                return r;
            }
        }

        #endregion

        #region Host hooks

        /// <summary>
        /// Makes an audio player for a sample rate; null when the host plays no sound.
        /// </summary>
        public Func<int, AudioPlayer> NewAudioPlayer { get; set; }

        /// <summary>
        /// Makes an audio recorder for a sample rate; null when the host records nothing.
        /// </summary>
        public Func<int, IAudioRecorder> NewAudioRecorder { get; set; }

        /// <summary>
        /// Fills x, y and z acceleration in g; null when the host has no accelerometer.
        /// </summary>
        public Action<double[]> GetCurrentAccel { get; set; }

        #endregion

        #region Errors and events

        public event EventHandler<ErrorEventArgs> Error;
        public event EventHandler Analyzed;

        public bool HasError { get; private set; }
        public string ErrorMessage { get; private set; }
        public CircuitElm ErrorElement { get; private set; }

        void Stop (string message, CircuitElm elm)
        {
            HasError = true;
            ErrorMessage = message;
            ErrorElement = elm;
            var h = Error;
            if (h != null) {
                h (this, new ErrorEventArgs (message, elm));
            }
        }

        #endregion

        #region Analysis

        bool _needsAnalysis;
        CircuitNodeList _nodeList;
        List<CircuitElm> _simElements = new List<CircuitElm> ();
        CircuitElm[] _vsOwners = new CircuitElm[0];
        int[] _vsIndex = new int[0];
        int _nodeCount;
        int _matrixSize;
        double[,] _origMatrix, _matrix;
        double[] _origRightSide, _rightSide, _solution;
        int[] _permute;
        bool _nonLinear;
        bool _inDoStep;
        bool _matrixStampedInStep;
        bool _factored;

        /// <summary>
        /// The topology or a source count changed: analyse again before the next step.
        /// </summary>
        public void SetNeedsAnalysis ()
        {
            _needsAnalysis = true;
        }

        void Analyze ()
        {
            _needsAnalysis = false;
            HasError = false;
            ErrorMessage = null;
            ErrorElement = null;
            _factored = false;

            foreach (var e in _elements) {
                e.Circuit = this;
                e.allocNodes ();
            }

            // Node 0 is ground. It has no location: grounds and rails reach it through their
            // own sources.
            var list = new CircuitNodeList ();
            list.SetGround (new CircuitNode ());
            list.AddElements (_elements, null);
            _nodeList = list;
            _simElements = list.Elements.ToList ();
            foreach (var e in _simElements) {
                e.allocNodes ();
            }
            _nodeCount = list.Count;
            UpdateTimeStep ();

            // Wires and grounds joining nodes that are already joined add nothing; a loop of
            // them would leave the matrix singular.
            var uf = new int[_nodeCount];
            for (int i = 0; i < uf.Length; i++) {
                uf[i] = i;
            }
            Func<int, int> find = null;
            find = n => uf[n] == n ? n : (uf[n] = find (uf[n]));
            foreach (var e in _simElements) {
                var w = e as WireElm;
                var gnd = e as GroundElm;
                if (w == null && gnd == null) {
                    continue;
                }
                int a = gnd != null ? 0 : e.GetNode (0);
                int b = gnd != null ? e.GetNode (0) : e.GetNode (1);
                int ra = find (a), rb = find (b);
                bool redundant = ra == rb;
                if (!redundant) {
                    uf[ra] = rb;
                }
                if (w != null) {
                    w.IsRedundant = redundant;
                } else {
                    gnd.IsRedundant = redundant;
                }
            }

            bool hasGround = false;
            foreach (var e in _simElements) {
                if (e is GroundElm) {
                    hasGround = true;
                }
                for (int i = 0; i < e.getPostCount () && !hasGround; i++) {
                    hasGround = e.hasGroundConnection (i);
                }
            }
            if (!hasGround && _nodeCount > 1) {
                Stop ("No ground!", null);
                RaiseAnalyzed ();
                return;
            }

            // Any other two-terminal source closing a loop of sources and wires shorts itself.
            foreach (var e in _simElements) {
                if (e is WireElm || e is GroundElm || e.getPostCount () != 2 || e.getVoltageSourceCount () != 1 || !e.getConnection (0, 1)) {
                    continue;
                }
                int ra = find (e.GetNode (0)), rb = find (e.GetNode (1));
                if (ra == rb) {
                    Stop ("Voltage source/wire loop with no resistance!", e);
                    RaiseAnalyzed ();
                    return;
                }
                uf[ra] = rb;
            }

            var owners = new List<CircuitElm> ();
            var index = new List<int> ();
            foreach (var e in _simElements) {
                int n = e.getVoltageSourceCount ();
                for (int j = 0; j < n; j++) {
                    e.setVoltageSource (j, owners.Count);
                    owners.Add (e);
                    index.Add (j);
                }
            }
            _vsOwners = owners.ToArray ();
            _vsIndex = index.ToArray ();

            _matrixSize = _nodeCount - 1 + _vsOwners.Length;
            _origMatrix = new double[_matrixSize, _matrixSize];
            _matrix = new double[_matrixSize, _matrixSize];
            _origRightSide = new double[_matrixSize];
            _rightSide = new double[_matrixSize];
            _solution = new double[_matrixSize];
            _permute = new int[_matrixSize];
            _nonLinear = false;

            _stamping = true;
            foreach (var e in _simElements) {
                e.stamp ();
            }
            StampClosure ();
            _stamping = false;

            if (_matrixSize > 0 && !_nonLinear) {
                Array.Copy (_origMatrix, _matrix, _origMatrix.Length);
                if (!LuFactor (_matrix, _matrixSize, _permute)) {
                    Stop ("Singular matrix!", null);
                    RaiseAnalyzed ();
                    return;
                }
                _factored = true;
            }
            RaiseAnalyzed ();
        }

        void RaiseAnalyzed ()
        {
            var h = Analyzed;
            if (h != null) {
                h (this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Nodes that no conducting path joins to ground (an unconnected chip input, a part
        /// between two open switches) get a very large resistor to ground, so the matrix stays
        /// solvable.
        /// </summary>
        void StampClosure ()
        {
            if (_nodeCount < 2) {
                return;
            }
            var reached = new bool[_nodeCount];
            reached[0] = true;
            bool changed = true;
            while (changed) {
                changed = false;
                foreach (var e in _simElements) {
                    int pc = e.getPostCount ();
                    int total = pc + e.getInternalNodeCount ();
                    for (int i = 0; i < total; i++) {
                        int ni = e.GetNode (i);
                        if (!reached[ni] && i < pc && e.hasGroundConnection (i)) {
                            reached[ni] = changed = true;
                        }
                        for (int j = 0; j < total; j++) {
                            if (i == j) {
                                continue;
                            }
                            int nj = e.GetNode (j);
                            if (reached[ni] && !reached[nj] && (i >= pc || j >= pc || e.getConnection (i, j))) {
                                reached[nj] = changed = true;
                            }
                        }
                    }
                }
            }
            for (int n = 1; n < _nodeCount; n++) {
                if (!reached[n]) {
                    stampResistor (0, n, 1e8);
                }
            }
        }

        #endregion

        #region Stamping

        bool _stamping;

        double[,] StampTarget { get { return _stamping ? _origMatrix : _matrix; } }
        double[] RightSideTarget { get { return _stamping ? _origRightSide : _rightSide; } }

        /// <summary>
        /// Adds x at row i, column j; both are node numbers counting ground as 0, or
        /// the node count + a voltage source's number. Ground rows and columns are dropped.
        /// </summary>
        public void stampMatrix (int i, int j, double x)
        {
            if (i <= 0 || j <= 0) {
                return;
            }
            if (_inDoStep && !_nonLinear) {
                // A matrix change during a step makes the circuit nonlinear from now on.
                _matrixStampedInStep = true;
                return;
            }
            StampTarget[i - 1, j - 1] += x;
        }

        /// <summary>
        /// Adds x to the right side at row i.
        /// </summary>
        public void stampRightSide (int i, double x)
        {
            if (i <= 0) {
                return;
            }
            RightSideTarget[i - 1] += x;
        }

        /// <summary>
        /// Marks row i as one whose right side changes every step. Each step starts from the
        /// stamped right side, so nothing more is needed.
        /// </summary>
        public void stampRightSide (int i)
        {
        }

        /// <summary>
        /// Marks row i as nonlinear: the matrix is rebuilt and solved again each iteration.
        /// </summary>
        public void stampNonLinear (int i)
        {
            _nonLinear = true;
        }

        int VoltageSourceRow (int vs)
        {
            return _nodeCount + vs;
        }

        /// <summary>
        /// A fixed source of v volts: V(n2) - V(n1) = v. Its current flows from n1 through the
        /// source to n2.
        /// </summary>
        public void stampVoltageSource (int n1, int n2, int vs, double v)
        {
            stampVoltageSource (n1, n2, vs);
            stampRightSide (VoltageSourceRow (vs), v);
        }

        /// <summary>
        /// A source whose voltage doStep sets with updateVoltageSource.
        /// </summary>
        public void stampVoltageSource (int n1, int n2, int vs)
        {
            int vn = VoltageSourceRow (vs);
            stampMatrix (vn, n1, -1);
            stampMatrix (vn, n2, 1);
            stampMatrix (n1, vn, 1);
            stampMatrix (n2, vn, -1);
        }

        public void updateVoltageSource (int n1, int n2, int vs, double v)
        {
            int vn = VoltageSourceRow (vs);
            RightSideTarget[vn - 1] = v;
        }

        public void stampResistor (int n1, int n2, double r)
        {
            stampConductance (n1, n2, 1 / r);
        }

        public void stampConductance (int n1, int n2, double g)
        {
            stampMatrix (n1, n1, g);
            stampMatrix (n2, n2, g);
            stampMatrix (n1, n2, -g);
            stampMatrix (n2, n1, -g);
        }

        /// <summary>
        /// A current i flowing from n1 through the element to n2.
        /// </summary>
        public void stampCurrentSource (int n1, int n2, double i)
        {
            stampRightSide (n1, -i);
            stampRightSide (n2, i);
        }

        /// <summary>
        /// A current g * (V(vn1) - V(vn2)) flowing from cn1 through the element to cn2.
        /// </summary>
        public void stampVCCurrentSource (int cn1, int cn2, int vn1, int vn2, double g)
        {
            stampMatrix (cn1, vn1, g);
            stampMatrix (cn2, vn2, g);
            stampMatrix (cn1, vn2, -g);
            stampMatrix (cn2, vn1, -g);
        }

        /// <summary>
        /// Makes source vs a voltage-controlled one: its voltage gains coef * V(n1) - coef * V(n2)
        /// on top of its right side.
        /// </summary>
        public void stampVCVS (int n1, int n2, double coef, int vs)
        {
            int vn = VoltageSourceRow (vs);
            stampMatrix (vn, n1, -coef);
            stampMatrix (vn, n2, coef);
        }

        /// <summary>
        /// Cleared by a nonlinear element whose operating point moved too much this iteration.
        /// </summary>
        public bool Converged { get; set; }

        #endregion

        #region Solving

        /// <summary>
        /// LU decomposition in place with partial pivoting; false when singular.
        /// </summary>
        static bool LuFactor (double[,] a, int n, int[] perm)
        {
            for (int i = 0; i < n; i++) {
                perm[i] = i;
            }
            for (int k = 0; k < n; k++) {
                int p = k;
                double max = Math.Abs (a[k, k]);
                for (int i = k + 1; i < n; i++) {
                    double v = Math.Abs (a[i, k]);
                    if (v > max) {
                        max = v;
                        p = i;
                    }
                }
                if (max == 0 || double.IsNaN (max)) {
                    return false;
                }
                if (p != k) {
                    for (int j = 0; j < n; j++) {
                        double t = a[k, j];
                        a[k, j] = a[p, j];
                        a[p, j] = t;
                    }
                    int tp = perm[k];
                    perm[k] = perm[p];
                    perm[p] = tp;
                }
                double pivot = a[k, k];
                for (int i = k + 1; i < n; i++) {
                    double f = a[i, k] / pivot;
                    if (f == 0) {
                        continue;
                    }
                    a[i, k] = f;
                    for (int j = k + 1; j < n; j++) {
                        a[i, j] -= f * a[k, j];
                    }
                }
            }
            return true;
        }

        static void LuSolve (double[,] a, int n, int[] perm, double[] b, double[] x)
        {
            for (int i = 0; i < n; i++) {
                double s = b[perm[i]];
                for (int j = 0; j < i; j++) {
                    s -= a[i, j] * x[j];
                }
                x[i] = s;
            }
            for (int i = n - 1; i >= 0; i--) {
                double s = x[i];
                for (int j = i + 1; j < n; j++) {
                    s -= a[i, j] * x[j];
                }
                x[i] = s / a[i, i];
            }
        }

        const int MaxSubIterations = 200;

        /// <summary>
        /// One time step: every element starts it, then doStep and the solve repeat until the
        /// nonlinear elements converge.
        /// </summary>
        void RunStep ()
        {
            // The step solves for the end of the step, so the sources take their values there.
            SimTime += SimTimeStep;
            foreach (var e in _simElements) {
                e.startIteration ();
            }
            int iter;
            for (iter = 0; iter < MaxSubIterations; iter++) {
                Converged = true;
                Array.Copy (_origRightSide, _rightSide, _rightSide.Length);
                if (_nonLinear) {
                    Array.Copy (_origMatrix, _matrix, _origMatrix.Length);
                }
                _inDoStep = true;
                _matrixStampedInStep = false;
                try {
                    foreach (var e in _simElements) {
                        e.doStep ();
                    }
                } finally {
                    _inDoStep = false;
                }
                if (HasError) {
                    return;
                }
                if (_matrixStampedInStep) {
                    // The circuit turned out to be nonlinear: redo this iteration that way.
                    _nonLinear = true;
                    iter--;
                    continue;
                }
                if (_nonLinear) {
                    if (Converged && iter > 0) {
                        break;
                    }
                    if (!LuFactor (_matrix, _matrixSize, _permute)) {
                        Stop ("Singular matrix!", null);
                        return;
                    }
                } else if (!_factored) {
                    return;
                }
                LuSolve (_matrix, _matrixSize, _permute, _rightSide, _solution);
                for (int i = 0; i < _matrixSize; i++) {
                    if (double.IsNaN (_solution[i]) || double.IsInfinity (_solution[i])) {
                        Stop ("NaN/Infinite value in the solution!", null);
                        return;
                    }
                }
                ApplySolution ();
                if (!_nonLinear) {
                    break;
                }
            }
            if (iter >= MaxSubIterations) {
                Stop ("Convergence failed!", null);
                return;
            }
            OnStepped ();
        }

        void ApplySolution ()
        {
            for (int n = 1; n < _nodeCount; n++) {
                double v = _solution[n - 1];
                foreach (var link in _nodeList[n].links) {
                    link.elm.setNodeVoltage (link.Post, v);
                }
            }
            for (int vs = 0; vs < _vsOwners.Length; vs++) {
                _vsOwners[vs].setCurrent (_vsIndex[vs], _solution[_nodeCount - 1 + vs]);
            }
            foreach (var e in _simElements) {
                e.calculateCurrent ();
            }
        }

        partial void OnStepped ();

        #endregion

        #region Running

        public double SimTime { get; private set; }

        /// <summary>
        /// The step in seconds: the chosen one, shortened for the element that needs the highest
        /// sample rate.
        /// </summary>
        public double SimTimeStep {
            get { return _simTimeStep > 0 ? _simTimeStep : TimeStepSetting; }
        }

        double _simTimeStep;
        // True when an element plays or records sound, so the circuit runs in real time.
        bool _realTime;

        void UpdateTimeStep ()
        {
            double step = TimeStepSetting;
            foreach (var e in _simElements) {
                double bw = e.MinSimBandwidth;
                if (bw > 0 && 1 / bw < step) {
                    step = 1 / bw;
                }
            }
            _simTimeStep = step;
            _realTime = _simElements.Any (e => e.NeedsAudioSimBandwidth);
        }

        /// <summary>
        /// How much of the wanted simulated time the last update achieved: 1 when it keeps up.
        /// </summary>
        public double SimSpeed { get; private set; }

        readonly Stopwatch _clock = Stopwatch.StartNew ();
        double _lastUpdate = -1;
        double _stepDebt;
        bool _finalStopped;

        /// <summary>
        /// Advances the simulation by the real time passed since the last call, at the speed the
        /// circuit asks for. With force, analyses if needed and runs exactly one step.
        /// </summary>
        public void Update (bool force)
        {
            lock (_lock) {
                if (_finalStopped) {
                    return;
                }
                if (_needsAnalysis) {
                    Analyze ();
                }
                double now = _clock.Elapsed.TotalSeconds;
                double real = _lastUpdate < 0 ? 0 : Math.Min (now - _lastUpdate, 0.1);
                _lastUpdate = now;
                if (HasError || _matrixSize == 0) {
                    SimSpeed = 1;
                    return;
                }
                if (force) {
                    RunStep ();
                    return;
                }
                double rate = _realTime ? 1 : Speed / 50.0;
                double step = SimTimeStep;
                _stepDebt += real * rate / step;
                int wanted = (int)_stepDebt;
                _stepDebt -= wanted;
                int done = 0;
                double budgetEnd = now + 0.05;
                while (done < wanted && !HasError && !_needsAnalysis) {
                    RunStep ();
                    done++;
                    if ((done & 15) == 0 && _clock.Elapsed.TotalSeconds > budgetEnd) {
                        break;
                    }
                }
                SimSpeed = wanted == 0 ? 1 : (double)done / wanted;
                foreach (var e in _simElements) {
                    e.UpdateDots (real);
                }
            }
        }

        /// <summary>
        /// Stops the circuit for good, silencing every element.
        /// </summary>
        public void FinalStop ()
        {
            lock (_lock) {
                _finalStopped = true;
                foreach (var e in _elements) {
                    e.reset ();
                }
            }
        }

        /// <summary>
        /// Starts again from time 0 with every element reset.
        /// </summary>
        public void Reset ()
        {
            lock (_lock) {
                foreach (var e in _simElements.Union (_elements)) {
                    e.reset ();
                }
                SimTime = 0;
                _needsAnalysis = true;
            }
        }

        #endregion

        #region Dump

        /// <summary>
        /// Writes the settings line, the scope line and one line per element, each named element
        /// followed by "% name":
        /// "$ flags gridSize timeStep currentSpeed voltageRange speed theme width height keepConnected".
        /// </summary>
        public string DumpCircuit ()
        {
            lock (_lock) {
                var sb = new StringBuilder ();
                int f = ShowDots ? 1 : 0;
                sb.Append ("$ ").Append (f).Append (' ').Append (GridSize).Append (' ')
                    .Append (CircuitElm.DV (TimeStepSetting)).Append (' ').Append (CurrentSpeedSetting).Append (' ')
                    .Append (CircuitElm.DV (VoltageRange)).Append (' ').Append (Speed).Append (' ')
                    .Append (ThemeName).Append (' ')
                    .Append ((int)CanvasSizeInPixels.Width).Append (' ').Append ((int)CanvasSizeInPixels.Height).Append (' ')
                    .Append (ShouldKeepConnected ? "true" : "false").Append ('\n');
                string scopes = "";
                DumpScopes (ref scopes);
                sb.Append (scopes).Append ('\n');
                foreach (var e in _elements) {
                    sb.Append (e.dump ()).Append ('\n');
                    if (!string.IsNullOrEmpty (e.Name)) {
                        // A named element is followed by its name line.
                        sb.Append ("% ").Append (Uri.EscapeDataString (e.Name)).Append ('\n');
                    }
                }
                return sb.ToString ();
            }
        }

        partial void DumpScopes (ref string line);
        partial void ReadScopes (string line);

        /// <summary>
        /// Loads a dump. retain keeps the elements already here and the settings; otherwise the
        /// circuit is replaced. quiet logs bad lines instead of raising Error.
        /// </summary>
        public void ReadDump (string dump, bool retain = false, bool quiet = false)
        {
            lock (_lock) {
                if (!retain) {
                    foreach (var e in _elements) {
                        e.delete ();
                    }
                    _elements.Clear ();
                    SimTime = 0;
                }
                string scopeLine = null;
                CircuitElm last = null;
                var lines = (dump ?? "").Replace ("\r", "").Split ('\n');
                for (int li = 0; li < lines.Length; li++) {
                    var line = lines[li];
                    if (line.Length > 0 && line[0] == '$') {
                        if (!retain) {
                            ReadSettings (new StringTokenizer (line.Substring (1)));
                        }
                        if (li + 1 < lines.Length) {
                            scopeLine = lines[li + 1];
                            li++;
                        }
                        continue;
                    }
                    if (string.IsNullOrWhiteSpace (line)) {
                        continue;
                    }
                    if (line.StartsWith ("% ", StringComparison.Ordinal)) {
                        if (last != null) {
                            last.Name = Uri.UnescapeDataString (line.Substring (2).Trim ());
                        }
                        continue;
                    }
                    try {
                        var e = ElementFactory.Create (this, line);
                        last = e;
                        if (e != null) {
                            AddElement (e);
                        } else {
                            ReportBadLine ("Unknown element type: " + line, quiet);
                        }
                    } catch (Exception ex) {
                        last = null;
                        ReportBadLine ("Bad element line: " + line + ": " + ex.Message, quiet);
                    }
                }
                if (!retain) {
                    ReadScopes (scopeLine ?? "");
                }
                _needsAnalysis = true;
            }
        }

        void ReportBadLine (string message, bool quiet)
        {
            Log.Error (message);
            if (!quiet) {
                var h = Error;
                if (h != null) {
                    h (this, new ErrorEventArgs (message, null));
                }
            }
        }

        void ReadSettings (StringTokenizer st)
        {
            int f = st.NextInt (1);
            ShowDots = (f & 1) != 0;
            GridSize = Math.Max (4, st.NextInt (32));
            TimeStepSetting = st.NextDouble (1.0 / 256);
            if (TimeStepSetting <= 0) {
                TimeStepSetting = 1.0 / 256;
            }
            CurrentSpeedSetting = st.NextInt (0);
            VoltageRange = st.NextDouble (5);
            Speed = st.NextInt (50);
            Theme = ThemeFromName (st.NextToken ("White"));
            var w = st.NextInt (1024);
            var h = st.NextInt (1024);
            CanvasSizeInPixels = new SizeF (w, h);
            ShouldKeepConnected = st.NextToken ("false") == "true";
        }

        #endregion

        #region Drawing

        public void DrawBackground (IGraphics g, bool fillBackground, bool grid)
        {
            var size = CanvasSizeInPixels;
            var bb = CircuitBoundingBox;
            var area = RectangleF.Union (new RectangleF (0, 0, size.Width, size.Height), new RectangleF (bb.X, bb.Y, bb.Width, bb.Height));
            if (fillBackground) {
                g.SetColor (Theme.BackgroundColor);
                g.FillRect (area.X, area.Y, area.Width, area.Height);
            }
            if (grid && ShowGrid && GridSize > 0) {
                int gs = GridSize;
                int x0 = (int)Math.Floor (area.Left / gs) * gs;
                int y0 = (int)Math.Floor (area.Top / gs) * gs;
                for (int gx = x0; gx <= area.Right; gx += gs) {
                    g.SetColor ((gx / gs) % 4 == 0 ? Theme.GridDarkLineColor : Theme.GridLightLineColor);
                    g.DrawLine (gx, area.Top, gx, area.Bottom, 1);
                }
                for (int gy = y0; gy <= area.Bottom; gy += gs) {
                    g.SetColor ((gy / gs) % 4 == 0 ? Theme.GridDarkLineColor : Theme.GridLightLineColor);
                    g.DrawLine (area.Left, gy, area.Right, gy, 1);
                }
            }
        }

        /// <summary>
        /// Draws every element, and the element at fault when there is an error.
        /// </summary>
        public void Draw (IGraphics g)
        {
            CircuitElm[] elms;
            lock (_lock) {
                elms = _elements.ToArray ();
            }
            foreach (var e in elms) {
                e.Draw (g, 0, ShowVoltage, ShowValues, ShowDots);
            }
            var err = ErrorElement;
            if (HasError && ShowErrors && err != null) {
                var r = err.boundingBox;
                g.SetColor (Theme.ErrorColor);
                g.DrawRoundedRect (r.X - 4, r.Y - 4, r.Width + 8, r.Height + 8, 4, 3);
            }
        }

        #endregion

        #region Settings as edit values

        public IEnumerable<EditInfo> EditValues {
            get {
                var list = new List<EditInfo> ();
                for (int i = 0; ; i++) {
                    var ei = GetEditValue (this, i);
                    if (ei == null) {
                        break;
                    }
                    list.Add (ei);
                }
                return list;
            }
        }

        /// <summary>
        /// For an element, its edit value n; for the circuit itself, its setting n.
        /// </summary>
        public EditInfo GetEditValue (object element, int index)
        {
            var elm = element as CircuitElm;
            if (elm != null) {
                return elm.GetEditValues ().ElementAtOrDefault (index);
            }
            if (element != this) {
                return null;
            }
            EditInfo ei = null;
            switch (index) {
            case 0:
                ei = new EditInfo ("Time Step (s)", TimeStepSetting);
                ei.IsPositive = true;
                break;
            case 1:
                ei = new EditInfo ("Simulation Speed", Speed, 1, 100, 1);
                ei.IsIntegral = true;
                break;
            case 2:
                ei = new EditInfo ("Theme");
                ei.Choice = new Choice ("White", "Black", "Paper");
                ei.Choice.SelectedItem = ThemeName;
                break;
            case 3:
                ei = new EditInfo ("Voltage Range (V)", VoltageRange);
                ei.IsPositive = true;
                break;
            case 4:
                ei = new EditInfo ("Show Current", ShowDots);
                break;
            case 5:
                ei = new EditInfo ("Keep Wires Connected", ShouldKeepConnected);
                break;
            default:
                return null;
            }
            ei.ValueIndex = index;
            ei.Circuit = this;
            return ei;
        }

        /// <summary>
        /// Applies an edit: an element's value through the element, else a circuit setting.
        /// </summary>
        public void SetEditValue (EditInfo ei)
        {
            lock (_lock) {
                if (ei.Element != null) {
                    if (ei.ValueIndex == CircuitElm.NameValueIndex) {
                        ei.Element.Name = ei.ValueText;
                    } else {
                        ei.Element.setEditValue (ei.ValueIndex, ei);
                    }
                    ei.Element.UpdatePoints ();
                    SetNeedsAnalysis ();
                    return;
                }
                switch (ei.ValueIndex) {
                case 0:
                    if (ei.Value > 0) {
                        TimeStepSetting = ei.Value;
                    }
                    break;
                case 1:
                    Speed = Math.Max (1, ei.IntegralValue);
                    break;
                case 2:
                    Theme = ThemeFromName (ei.Choice.SelectedItem);
                    break;
                case 3:
                    if (ei.Value > 0) {
                        VoltageRange = ei.Value;
                    }
                    break;
                case 4:
                    ShowDots = ei.checkbox.Checked;
                    break;
                case 5:
                    ShouldKeepConnected = ei.checkbox.Checked;
                    break;
                }
                SetNeedsAnalysis ();
            }
        }

        #endregion
    }
}
