/*
 * Handles touch editing of a circuit: a touch on an element selects it, drags it or one of its end
 * points, or hands the gesture to the element itself, and a touch on empty canvas draws a lasso
 * polygon that selects an area. TouchesBegan records the hit, the touch handle and the offset from
 * post 0, and TouchesMoved uses them to move points or the selection, opening one undo step on the
 * first real move. TouchesEnded or TouchesCancelled closes that step and resets the gesture state.
 * Tapping a post of a selected element remembers it as a wire start, and a later tap on another
 * element's post auto-routes a wire from it, which Draw marks with a ring until then.
 */
using System;
using CrossGraphics;
using System.Drawing;
using System.Linq;
using System.Collections.Generic;

namespace Circuit
{
    public class EditingMode : InteractionMode
    {
        private const float HitTestSize = 20f;

        private CircuitElm _selElm = null;
        /// <summary>
        /// Handle of the touch that began on an element; TouchesMoved and TouchesEnded find that
        /// touch again by it, and IntPtr.Zero means none.
        /// </summary>
        private IntPtr _selElmTouchHandle = IntPtr.Zero;
        /// <summary>
        /// Vector from post 0 of the touched element to the touch point, kept so a dragged element
        /// stays at the same spot under the finger.
        /// </summary>
        private PointF _selElmOffsetFromPost0;
        /// <summary>
        /// Set once a drag has opened an undo step with BeginEdit; whichever handler ends the
        /// gesture calls EndEdit and clears it.
        /// </summary>
        private bool _performedMove = false;
        /// <summary>
        /// Selected element count when the touch began; dragging a single end point is allowed only
        /// while it is below 2.
        /// </summary>
        private int _numSel = 0;
        /// <summary>
        /// The touched element was already selected and handles user interaction itself, so later
        /// touch events are forwarded to it.
        /// </summary>
        private bool _selCaptured = false;

        /// <summary>
        /// Handle of the touch that began on empty canvas and draws the selection lasso.
        /// </summary>
        private IntPtr _selAreaTouchHandle = IntPtr.Zero;
        private Polygon _selAreaPoints = new Polygon();

        /// <summary>
        /// Post remembered as the start of a wire; a later tap on a post of another element routes
        /// a wire from it.
        /// </summary>
        private CirSim.Hit _wireStartHit;
        /// <summary>
        /// True when the current tap has just set a first wire start, which suppresses the
        /// selection callbacks in TouchesEnded.
        /// </summary>
        private bool _wireStartHitChanged;
        private CirSim.Hit _hit;
        /// <summary>
        /// Grid point reached so far while dragging an end point; each step's delta is measured
        /// from it.
        /// </summary>
        private CircuitPoint _lastGridPoint;
        /// <summary>
        /// Translucent select colour, built on first use in Draw.
        /// </summary>
        private CrossGraphics.Color _selectColorLight = null;

        public event Action<List<CircuitElm>> SelectionChanged;
        public bool MoveInRealTime { get; set; }

        /// <summary>
        /// MovePointTo has started for the hit point, so later steps use ContinueMovePointTo.
        /// </summary>
        bool _movedPoint = false;
        /// <summary>
        /// The selection changed on this touch, which decides between hiding and showing the edit
        /// menu when the tap ends.
        /// </summary>
        bool _selChanged = false;

        public EditingMode(ICircuitView view)
            : base (view)
        {
            MoveInRealTime = false;
        }

        /// <summary>
        /// Offers a WiringMode when the touch lands on a post of an unselected element, so dragging
        /// from a post draws a wire; null keeps this mode.
        /// </summary>
        public override InteractionMode GetAlternateBeginMode(ICircuitView canvas, CanvasTouch[] touches)
        {
            // we're not in a state where an alternate mode is desired
            if (_wireStartHit != null) return null;

            var t = touches[0];
            PointF p = t.CanvasLocation;

            var circuit = canvas.Circuit;

            var hit = circuit.HitTest(p, HitTestSize);
            if (hit.Element != null && !hit.Element.Selected && hit.Post != null)
            {
                // find out how many times the touched post appears in the circuit
                var post = hit.Element.getPost(hit.Post.Value);
                // Counts every post in the circuit at that location, the hit element's own post
                // included, so a count of 1 means nothing else is connected there.
                var postCount = 0;
                var elms = circuit.GetAllElements();
                foreach(var elm in elms)
                {
                    for(var i = 0;i<elm.getPostCount();i++)
                    {
                        var p2 = elm.getPost(i);
                        if (p2.Equals(post))
                        {
                            postCount++;
                        }
                    }
                }

                // start wiring from the post, unless it is the free end of a wire
                // while in auto keep connected mode
                if (!(circuit.ShouldKeepConnected && hit.Element is Elements.WireElm && postCount == 1))
                {
                    // With keep-connected on, the lone free end of a wire gets null here instead
                    // of a new wire.
                    return new WiringMode(canvas)
                        {
                            ContinueAfterTouchEnded = false
                        };
                }

            }

            return null;
        }

        /// <summary>
        /// Reports whether the touch lands on an element within HitTestSize.
        /// </summary>
        public override bool TouchesShouldBegin(CirSim circuit, CanvasTouch[] touches)
        {
            var t = touches[0];
            PointF p = t.CanvasLocation;

            var hit = circuit.HitTest(p, HitTestSize);
            return hit.Element != null;
        }

        /// <summary>
        /// A double tap toggles a switch, opens a subcircuit or shows the element editor; a single
        /// touch on an element updates the selection and records what the later moves need; a touch
        /// on empty canvas only claims the lasso handle.
        /// </summary>
        public override void TouchesBegan(CirSim circuit, CanvasTouch[] touches, CanvasKeys keys)
        {
            var t = touches[0];
            PointF pt = t.CanvasLocation;

            _lastGridPoint = circuit.Snap(pt);

            _hit = circuit.HitTest(pt, HitTestSize);

            _selCaptured = false;

            if (t.TapCount == 2)
            {
                if (_hit.Element is Elements.SwitchElm)
                {
                    // Only switches without their own touch handling are toggled here, each toggle
                    // in its own undo step.
                    if(!_hit.Element.UserInteractionEnabled)
                    {
                        circuit.BeginEdit("Toggle Switch");
                        circuit.DoSwitchDown ((Circuit.Elements.SwitchElm) _hit.Element);
                        circuit.EndEdit();
                    }
                }
                else if (_hit.Element is Elements.SubcircuitElm)
                {
                    // When the subcircuit cannot be opened, its element editor is shown instead.
                    if (!View.OpenSubcircuit(((Elements.SubcircuitElm) _hit.Element).CircuitPath))
                    {
                        View.ShowElementEditor(_hit.Element);
                    }
                }
                else if (_hit.Element != null)
                {
                    View.ShowElementEditor(_hit.Element);
                }
            }
            else
            {
                if (_hit.Element != null)
                {
                    _selElm = _hit.Element;
                    _selChanged = false;
                    // Without the Command key the touched element becomes selected, clearing
                    // others if it was not selected yet; with Command its selection is toggled and
                    // the rest kept.
                    if ((keys & CanvasKeys.Command) == 0)
                    {
                        // An interactive selected element takes the touch itself; otherwise a tap
                        // on one of its posts toggles the wire start, and tapping the same point
                        // again clears it.
                        if (_selElm.Selected)
                        {
                            if (_selElm.UserInteractionEnabled)
                            {
                                _selElm.TouchesBegan(touches);
                                _selCaptured = true;
                            }
                            else if (_hit.Post != null)
                            {

                                if (_wireStartHit != null && _wireStartHit.CurrentCircuitPoint.Equals(_hit.CurrentCircuitPoint))
                                {
                                    _wireStartHitChanged = false;
                                    _wireStartHit = null;
                                }
                                else
                                {
                                    // Only a first start counts as a change, so replacing one
                                    // start post by another still runs the selection callbacks at
                                    // tap end.
                                    _wireStartHitChanged = _wireStartHit == null;
                                    _wireStartHit = _hit;
                                }
                            }
                        }
                        else
                        {
                            // if nothing is selected, we gotta clear those things out
                            circuit.ClearSelection();
                            _selChanged = true;
                        }
                        _selElm.Selected = true;
                    }
                    else
                    {
                        _selElm.Selected = !_selElm.Selected;
                        _selChanged = true;
                    }

                    _numSel = circuit.NumSelectedElements;
                    _performedMove = false;
                    _selElmTouchHandle = t.Handle;
                    var elmPt = t.CanvasLocation;
                    // Example: a touch at (105, 52) with post 0 at (100, 48) stores the offset (5,
                    // 4).
                    _selElmOffsetFromPost0.X = elmPt.X - _selElm.getPost(0).X;
                    _selElmOffsetFromPost0.Y = elmPt.Y - _selElm.getPost(0).Y;

                    if (_selChanged)
                    {
                        OnSelectionChanged(circuit.GetSelectedElements());
                        View.RedrawCircuit();
                    }

                    if (_selCaptured)
                    {
                        // Reset clears all gesture state, so the captured element and flag are
                        // restored after it; the element then owns the gesture until it ends.
                        var elm = _selElm;
                        Reset();
                        _selElm = elm;
                        _selCaptured = true;
                    }
                }
                else
                {
                    // Only the first touch on empty canvas draws the lasso; later ones are ignored
                    // while it is active.
                    if (_selAreaTouchHandle == IntPtr.Zero)
                    {
                        _selAreaTouchHandle = t.Handle;
                    }
                }
            }
        }

        /// <summary>
        /// True when the drag moves one end point of a resizable element rather than the whole
        /// selection; Draw also uses it to show the crosshair.
        /// </summary>
        bool IsMovingPoint
        {
            get
            {
                return
                    _hit != null &&
                    _hit.Point != null &&
                    _numSel < 2 &&
                    _hit.Element.IsResizable;
            }
        }

        /// <summary>
        /// Unsnapped canvas position of the last drag, the crosshair centre in Draw; null when no
        /// drag is shown.
        /// </summary>
        CircuitPoint _lastDragPoint;

        /// <summary>
        /// Preview of the selection while dragging without MoveInRealTime; the selection itself
        /// moves only once, when the touch ends.
        /// </summary>
        private ElementsContainer _moveContainer;

        /// <summary>
        /// Forwards the move to a capturing element, else drags a point or the selection, else
        /// extends the lasso.
        /// </summary>
        public override void TouchesMoved(CirSim circuit, CanvasTouch[] touches, CanvasKeys keys)
        {
            var selTouch = touches.FirstOrDefault(t => t.Handle == _selElmTouchHandle);
            var selAreaTouch = touches.FirstOrDefault(t => t.Handle == _selAreaTouchHandle);

            if (_selCaptured && _selElm != null)
            {
                _selElm.TouchesMoved(touches);
            }
            else if (selTouch != null && _hit != null)
            {
                var pt = selTouch.CanvasLocation;

                int x = 0;
                int y = 0;
                var gridPt = circuit.Snap(pt);
                _lastDragPoint = new CircuitPoint(pt.X, pt.Y);
                View.RedrawInter();

                if (IsMovingPoint)
                {
                    // Point drags move in grid steps: with the last grid point at (40, 60) and the
                    // touch snapping to (50, 60), the delta is (10, 0) and (50, 60) becomes the
                    // new reference.
                    x = gridPt.X - _lastGridPoint.X;
                    y = gridPt.Y - _lastGridPoint.Y;
                    _lastGridPoint = gridPt;
                }
                else
                {
                    // Subtracting the stored offset makes post 0 follow the finger; the delta is
                    // then from post 0's current position to that snapped point, so in real-time
                    // mode it drops back to zero once the selection has moved.
                    var p = new PointF(pt.X - _selElmOffsetFromPost0.X, pt.Y - _selElmOffsetFromPost0.Y);
                    var gridP = circuit.Snap(p);
                    x = gridP.X - _selElm.getPost(0).X;
                    y = gridP.Y - _selElm.getPost(0).Y;

                    // Without real-time moving, the first drag step builds the preview container
                    // from the current selection and announces it through ShowContainer.
                    if (_moveContainer == null && !MoveInRealTime)
                    {
                        _moveContainer = new ElementsContainer(circuit.GetSelectedElements());
                        ShowContainer?.Invoke(_moveContainer);
                    }

                    if (_moveContainer != null && !MoveInRealTime)
                    {
                        // The preview translation is unsnapped, from post 0 to the
                        // offset-corrected touch; TouchesEnded snaps it to the grid before
                        // applying it.
                        _moveContainer.Translation = new PointF(p.X - _selElm.getPost(0).X, p.Y - _selElm.getPost(0).Y);
                        ContainerMoved?.Invoke(_moveContainer);
                    }
                }
                // Nothing moves until the snapped delta is non-zero, so small moves inside one
                // grid cell leave the circuit and the wire start untouched.
                if (x != 0 || y != 0)
                {
                    _wireStartHit = null;

                    // The first real move opens one undo step for the whole drag, named after the
                    // element when exactly one is selected.
                    if (!_performedMove)
                    {
                        var selectedElements = circuit.GetSelectedElements();

                        if (selectedElements.Count == 1)
                        {
                            circuit.BeginEdit("Move " + selectedElements[0].Title);
                        }
                        else
                        {
                            circuit.BeginEdit("Move Selected");
                        }

                        _performedMove = true;
                    }

                    // When the dragged end point of a wire lies on an end point of another
                    // resizable element that is not a wire, the drag is retargeted to that
                    // element's point so the element end moves instead; the search stops after the
                    // first element with a matching point.
                    if (!_movedPoint && _hit.Point != null && 
                        _numSel < 2 && _hit.Element is Elements.WireElm)
                    {
                        var p = _hit.CurrentCircuitPoint;
                        var found = false;
                        foreach(var e in circuit.GetAllElements())
                        {
                            if (found)
                            {
                                break;
                            }

                            if (e == _hit.Element)
                            {
                                continue;
                            }

                            if (!e.IsResizable)
                            {
                                continue;
                            }

                            // skip other wires for now..
                            if (e is Elements.WireElm)
                            {
                                continue;
                            }

                            for(var i = 0;i<2;i++)
                            {
                                var p1 = e.GetPoint(i);
                                if (p1.Equals(p))
                                {
                                    _hit.Element = e;
                                    _hit.Point = i;
                                    _hit.Post = null;
                                    found = true;
                                }
                            }
                        }
                    }

                    // Once MovePointTo has started, later steps use ContinueMovePointTo; a hit
                    // without a point stops point moving.
                    if (_movedPoint)
                    {
                        if (_hit.Point != null)
                        {
                            circuit.ContinueMovePointTo(_hit.Element, _hit.Point.Value, 
                                                        gridPt.X, gridPt.Y);
                        }
                        else
                        {
                            _movedPoint = false;
                        }
                    }
                    else if (_hit.Point != null && 
                             _numSel < 2 && 
                             _hit.Element.IsResizable)
                    {
                        circuit.MovePointTo(_hit.Element, _hit.Point.Value, gridPt.X, gridPt.Y);
                        _movedPoint = true;
                    }
                    else
                    {
                        // Otherwise the selection moves by the delta at once in real-time mode, or
                        // only through the preview container until the touch ends.
                        if (MoveInRealTime)
                        {
                            circuit.MoveSelected(x, y);
                        }
                    }

                    View.RedrawCircuit();
                }
            }
            else if (selAreaTouch != null)
            {
                // The lasso starts on the first move, and a vertex is added only when the touch is
                // more than half a grid cell from the last one; with a grid of 8, moves of 4 or
                // less add nothing.
                if (_selAreaPoints.Count == 0)
                {
                    var initialPoint = selAreaTouch.CanvasLocation;
                    _selAreaPoints.AddPoint(initialPoint);
               }

                var newCenter = selAreaTouch.CanvasLocation;
                var lastPoint = _selAreaPoints.Points[_selAreaPoints.Count - 1];
                if (PointEx.DistanceTo(lastPoint, newCenter) > circuit.GridSize / 2)
                {
                    _selAreaPoints.AddPoint(newCenter);
                }

                View.RedrawInter();
                return;
            }
        }

        /// <summary>
        /// Ends a capture, a drag, a tap or a lasso, then drops a wire start whose element is no
        /// longer selected; returns true in every case.
        /// </summary>
        public override bool TouchesEnded(CirSim circuit, CanvasTouch[] touches)
        {
            var selTouch = touches.FirstOrDefault(t => t.Handle == _selElmTouchHandle);
            var selAreaTouch = touches.FirstOrDefault(t => t.Handle == _selAreaTouchHandle);

            // The preview is hidden first, whatever kind of gesture is ending.
            CloseMoveContainer();

            if (_selCaptured && _selElm != null)
            {
                _selElm.TouchesEnded(touches);
                Reset();
            }
            else if (selTouch != null)
            {
                if (_performedMove)
                {
                    // Without real-time moving, the selection moves only here, by the preview
                    // translation snapped with SnapGrid.
                    if (_moveContainer != null && !MoveInRealTime)
                    {
                        circuit.MoveSelected(
                            circuit.SnapGrid(_moveContainer.Translation.X),
                            circuit.SnapGrid(_moveContainer.Translation.Y));
                        _moveContainer = null;
                    }

                    // merge any wires with selected elements
                    var elms = circuit.GetSelectedElements();
                    foreach (var elm in elms)
                    {
                        circuit.MergeElementIntoWires(elm);
                    }

                    // cleanup any wires we've created from being near each other
                    // from the (un)merge wire changes...
                    circuit.CleanupWiring();
                    // EndEdit comes after merging and cleanup so those wiring changes join the
                    // move's undo step.
                    circuit.EndEdit();

                    _performedMove = false;
                }
                else
                {
                    var t = touches[0];

                    var thit = circuit.HitTest(t.CanvasLocation, HitTestSize);
                    if (thit != null)
                    {
                        if (thit.Element != null)
                        {
                            // if the element was found, and it has a post that we are going to end
                            // our drag at, then see if it makes sense to start wiring there
                            if (thit.Post != null)
                            {
                                var p2 = thit.CurrentCircuitPoint;

                                // A wire is routed only from a start at a different point on
                                // another element, and only when no wire path joins the two posts
                                // yet; it gets its own undo step and clears the start.
                                if (_wireStartHit != null &&
                                    !_wireStartHit.CurrentCircuitPoint.Equals(p2) && 
                                    _wireStartHit.Element != thit.Element &&
                                    !circuit.WirePathBetweenPostsExists(_wireStartHit.Element, _wireStartHit.Post.Value,
                                                                        thit.Element, thit.Post.Value))
                                {
                                    circuit.BeginEdit("Wire");
                                    circuit.AutoRoutePath(new List<CircuitPoint>
                                                          {
                                            _wireStartHit.CurrentCircuitPoint,
                                            p2
                                        }, true);
                                    circuit.EndEdit();
                                    _wireStartHit = null;
                                }
                            }
                        }
                    }


                    // just a tap, so do selection stuff unless a wire start was just picked
                    if (!_wireStartHitChanged)
                    {
                        // The selection is reported; a tap that changed it hides the edit menu,
                        // while a tap on an already selected element shows the menu at the touch.
                        OnSelectionChanged(circuit.GetSelectedElements());
                        if (_selChanged)
                        {
                            // hide edit menu since selection changed
                            View.HideSelectionEditMenu();
                        }
                        else
                        {
                            View.ShowSelectionEditMenu(t, true);
                        }
                    }

                }

                // The element touch is finished, so drag state is cleared while the selection
                // stays.
                _movedPoint = false;
                _moveContainer = null;

                _selElmTouchHandle = IntPtr.Zero;
                _hit = null;
            }
            else if (selAreaTouch != null)
            {
                // A lasso with no vertices was a plain tap on empty canvas: it clears any
                // selection, or shows the edit menu there when nothing was selected.
                if (_selAreaPoints.Count == 0)
                {
                    // if we didn't select anything else, maybe we selected something early ...
                    var numSelected = circuit.NumSelectedElements;

                    if (numSelected > 0)
                    {
                        circuit.ClearSelection();
                        View.HideSelectionEditMenu();
                        OnSelectionChanged(circuit.GetSelectedElements());
                    }
                    else
                    {
                        View.ShowSelectionEditMenu(touches[0], false);
                    }
                }
                else
                {
                    // SelectArea picks elements by the lasso polygon; clearing the points
                    // afterwards stops Draw from drawing it.
                    circuit.SelectArea(_selAreaPoints.Points);
                    _selAreaPoints.Clear();
                    OnSelectionChanged(circuit.GetSelectedElements());
                    View.RedrawInter();
                    View.RedrawCircuit();
                }
                _selAreaTouchHandle = IntPtr.Zero;
            }

            // A wire start survives only while its element stays selected.
            if (_wireStartHit != null && !_wireStartHit.Element.Selected)
            {
                _wireStartHit = null;
            }
            _wireStartHitChanged = false;
            _lastDragPoint = null;
            View.RedrawInter();

            return true;
        }

        /// <summary>
        /// Returns gesture state to idle; it leaves _performedMove, _movedPoint, _hit and _numSel
        /// alone, so a caller that opened an undo step closes it separately.
        /// </summary>
        private void Reset()
        {
            _selElmTouchHandle = IntPtr.Zero;
            _selAreaTouchHandle = IntPtr.Zero;
            _lastDragPoint = null;
            _moveContainer = null;
            _selAreaPoints.Clear();
            _selElm = null;
            _selCaptured = false;
            _wireStartHit = null;
            _wireStartHitChanged = false;
        }

        public override void TouchesCancelled(CirSim circuit, CanvasTouch[] touches)
        {
            base.TouchesCancelled(circuit, touches);
            if (_selCaptured && _selElm != null)
            {
                _selElm.TouchesCancelled(touches);
            }
            CloseMoveContainer();
            // The undo step a drag opened is closed with what has moved so far.
            if (_performedMove)
            {
                circuit.EndEdit();
                _performedMove = false;
            }
            _movedPoint = false;

            Reset();
            View.RedrawInter();
        }

        /// <summary>
        /// Only raises HideContainer; callers clear the container field themselves.
        /// </summary>
        void CloseMoveContainer()
        {
            if (_moveContainer != null)
            {
                HideContainer?.Invoke(_moveContainer);
            }
        }


        void OnSelectionChanged(List<CircuitElm> selElements)
        {
            SelectionChanged?.Invoke(selElements);
        }

        /// <summary>
        /// Draws overlays: a ring of radius 12 around the wire start, a translucent crosshair
        /// through the drag point while an end point is dragged, and the lasso filled translucent
        /// and outlined.
        /// </summary>
        public override void Draw(CirSim circuit, IGraphics g, float pointsPerInch)
        {
            if (_wireStartHit != null)
            {
                // A wire start whose element was deleted is dropped here instead of drawn.
                if (_wireStartHit.Element.IsDeleted)
                {
                    _wireStartHit = null;
                }
                else
                {
                    var t = 4;
                    g.SetColor(circuit.Theme.WiringLineColor);
                    var r = 12;
                    var p1 = _wireStartHit.CurrentCircuitPoint;
                    g.DrawOval(p1.X - r, p1.Y - r, 2 * r, 2 * r, t);
                }
            }

            if (_lastDragPoint != null && IsMovingPoint)
            {
                if (_selectColorLight == null)
                {
                    _selectColorLight = circuit.Theme.SelectColor.WithAlpha(64);
                }
                g.SetColor(_selectColorLight);
                // Lines reach 10000 units each way from the drag point so the crosshair spans a
                // large area.
                var crossSize = 10000;
                g.DrawLine(_lastDragPoint.X - crossSize, _lastDragPoint.Y, _lastDragPoint.X + crossSize, _lastDragPoint.Y, 10);
                g.DrawLine(_lastDragPoint.X, _lastDragPoint.Y - crossSize, _lastDragPoint.X, _lastDragPoint.Y + crossSize, 10);
            }

            if (_selAreaPoints.Count > 0)
            {
                g.SetColor(circuit.Theme.SelectColor.WithAlpha(64));
                var p = _selAreaPoints;
                g.FillPolygon(p);
                g.SetColor(circuit.Theme.SelectColor);
                g.DrawPolygon(p, 2);
            }
        }

        public event Action<ElementsContainer> ShowContainer;
        public event Action<ElementsContainer> ContainerMoved;
        public event Action<ElementsContainer> HideContainer;

        /// <summary>
        /// Carries a new list of the selected elements and the preview translation to the view
        /// through the container events.
        /// </summary>
        public class ElementsContainer
        {
            public ElementsContainer(IEnumerable<CircuitElm> elms)
            {
                Elements = new List<CircuitElm>(elms);
            }

            public PointF Translation { get; set; }

            public List<CircuitElm> Elements { get; set; }
        }

    }
}
