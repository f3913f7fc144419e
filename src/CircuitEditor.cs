/*
 * Lets a canvas edit a circuit by passing touches to the current interaction mode, either a move
 * mode or a wiring mode. Each touch also snaps its first point to the grid and stores it in
 * LastCircuitPoint, which later sets where added and pasted elements go. Cut, duplicate, paste,
 * delete and add run inside BeginEdit and EndEdit on the view's circuit, with a label for each
 * edit. Any change to the selection raises SelectionChanged, and leaving wiring mode raises
 * WiringModeEnded.
 */
using System;
using CrossGraphics;
using System.Linq;
using System.Collections.Generic;

namespace Circuit
{
	public class CircuitEditor : CanvasContent
	{
		private ICircuitView _view;
		private InteractionMode _inter;

		private readonly object _interEnt = new object();
		private readonly object _bgEnt = new object();

		public CircuitEditor (ICircuitView view)
		{
			if (view == null)
				throw new ArgumentNullException ("view");
			_view = view;
			LastCircuitPoint = new CircuitPoint (0, 0);
			FillBackground = true;
			// Setting the first mode here also means _inter is non-null before any Draw or touch
			// handler reads it.
			SetMoveMode ();
		}

		public bool IsMoveMode {
			get {
				return _inter != null && _inter is MoveMode;
			}
		}

		public event EventHandler WiringModeEnded;

		public event EventHandler SelectionChanged;

		private InteractionMode Inter {
			get {
				return _inter;
			}
			set {
				if (_inter != value) {
					if (_inter != null ) {
                        // A new mode of the same type as the current one is dropped, so the
                        // current instance and its state stay in place. For example, SetMoveMode
                        // while already moving does nothing.
                        if (value != null && _inter.GetType() == value.GetType())
                            return;

						// Unhooking the old EditingMode keeps a replaced mode from raising this
						// editor's SelectionChanged.
						if (_inter is EditingMode) {
							((EditingMode)_inter).SelectionChanged -= HandleSelectionChanged;
						} else if (_inter is WiringMode) {
							var h = WiringModeEnded;
							if (h != null) {
								h (this, EventArgs.Empty);
							}
						}
					}
					_inter = value;
					if (_inter != null ) {
						if (_inter is EditingMode) {
							((EditingMode)_inter).SelectionChanged += HandleSelectionChanged;
						}
					}
				}
			}
		}

		private void HandleSelectionChanged (List<CircuitElm> sels)
		{
			OnSelectionChanged ();
		}

		private void OnSelectionChanged ()
		{
			var h = SelectionChanged;
			if (h != null) {
				h (this, EventArgs.Empty);
			}
		}

		public void SetMoveMode ()
		{
			Inter = new MoveMode (_view);
		}

		public void SetWiringMode ()
		{
			Inter = new WiringMode (_view);
		}

		public void AddElement (CircuitElm elm)
		{
			// The element object is not inserted itself. Its dump string is inserted at
			// LastCircuitPoint, which builds a new element from it.
			AddElement (elm.ElementTypeName, elm.dump ());
			OnSelectionChanged ();
		}

		public void AddElement (string typeName, string dump)
		{
			Circuit.BeginEdit ("Add " + typeName);
			Circuit.InsertDump (dump, LastCircuitPoint);
			Circuit.EndEdit ();
		}

		CirSim Circuit {
			get {
				return _view.Circuit;
			}
		}

		public bool FillBackground {
			get;
			set;
		}

		public override void Draw (IGraphics g)
		{
			base.Draw (g);
			var circuit = _view.Circuit;
			if (circuit == null)
				return;


			// Background and interaction drawing go under separate entity keys, so the graphics
			// backend can tell the two layers apart.
			g.BeginEntity (_bgEnt);
			circuit.DrawBackground (g, FillBackground, true);
			
			circuit.Draw (g);
			g.BeginEntity (_interEnt);
			_inter.Draw (circuit, g, 160);
		}

		public CircuitPoint LastCircuitPoint {
			get; set;
		}

		public override void TouchesBegan (CanvasTouch[] touches, CanvasKeys keys)
		{
			base.TouchesBegan (touches, keys);
			_inter.TouchesBegan (_view.Circuit, touches, keys);
			// Only the first touch sets LastCircuitPoint, snapped to the circuit grid.
			var ct = touches.First ();
			LastCircuitPoint = _view.Circuit.Snap (ct.CanvasLocation);
		}

		public override bool TouchesMoved (CanvasTouch[] touches)
		{
			base.TouchesMoved (touches);
			_inter.TouchesMoved (_view.Circuit, touches, CanvasKeys.None);
			var ct = touches.First ();
			LastCircuitPoint = _view.Circuit.Snap (ct.CanvasLocation);
			return true;
		}

		public override void TouchesEnded (CanvasTouch[] touches)
		{
			base.TouchesEnded (touches);
			var keepMode = _inter.TouchesEnded (_view.Circuit, touches);
			var ct = touches.First ();
			LastCircuitPoint = _view.Circuit.Snap (ct.CanvasLocation);
			// When wiring mode reports that it should not stay, the editor goes back to moving.
			// The Inter setter then raises WiringModeEnded.
			if (!keepMode && _inter is WiringMode) {
				SetMoveMode ();
			}
		}

		public override void TouchesCancelled (CanvasTouch[] touches)
		{
			base.TouchesCancelled (touches);
			// A cancelled touch leaves LastCircuitPoint where the last touch put it.
			_inter.TouchesCancelled (_view.Circuit, touches);
		}

		public void Cut ()
		{
			var count = Circuit.NumSelectedElements;
			// An empty selection returns before BeginEdit, so no empty edit is recorded. The label
			// is singular when the count is one.
			if (count == 0)
				return;
			Circuit.BeginEdit (count <= 1 ? "Cut Element" : "Cut Elements");
			Circuit.CutSelection ();
			Circuit.EndEdit ();
			OnSelectionChanged ();
		}

		public void Copy ()
		{
			Circuit.CopySelection ();
		}

		public void Duplicate ()
		{
			var count = Circuit.NumSelectedElements;
			if (count == 0)
				return;
			Circuit.BeginEdit (count <= 1 ? "Duplicate Element" : "Duplicate Elements");
			Circuit.DuplicateSelection ();
			Circuit.EndEdit ();
			OnSelectionChanged ();
		}

		public void Paste ()
		{
			Circuit.BeginEdit ("Paste");
			Circuit.Paste (LastCircuitPoint);
			Circuit.EndEdit ();
			OnSelectionChanged ();
		}

		public void Delete ()
		{
			var count = Circuit.NumSelectedElements;
			if (count == 0)
				return;
			Circuit.BeginEdit (count <= 1 ? "Delete Element" : "Delete Elements");
			Circuit.DeleteSelection ();
			Circuit.EndEdit ();
			OnSelectionChanged ();
		}

		public void Select ()
		{
			Circuit.ExpandSelection ();
			OnSelectionChanged ();
		}

		public void SelectAll ()
		{
			Circuit.SelectAll ();
			OnSelectionChanged ();
		}

		public void ClearSelection ()
		{
			Circuit.ClearSelection ();
			OnSelectionChanged ();
		}
	}
}
