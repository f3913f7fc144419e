/*
 * Two contracts. A revision store for circuit dumps offers save, undo, redo, jumping to a
 * revision, history listing, sharing and naming, folder and app id. A circuit view exposes its
 * simulator and lets callers redraw, open subcircuits, show an element editor, and show or hide
 * the selection edit menu.
 */
using System.Collections.Generic;

using Refractored.Xam.Settings;
using Refractored.Xam.Settings.Abstractions;

namespace Circuit
{
	public interface ICircuitRepository
	{
		string CurrentRevisionDump { get; }

		void Save(string editTitle, string previousState, string currentState);

		bool CanShare { get; }

		bool CanUndo { get; }

		bool CanRedo { get; }

		string Undo();
		string Redo();
		string SetCurrentRevision(RevisionHistoryItem item);

		IEnumerable<RevisionHistoryItem> GetUndoHistory(int maxItems);

		string AppId { get; }
		string Name { get; set; }
		string Folder { get; set; }
		IEnumerable<string> Folders { get; }
	}

	public interface ICircuitView
	{
		CirSim Circuit { get; }
		void RedrawCircuit();
		void RedrawInter();
		bool OpenSubcircuit(string path);
		void ShowElementEditor(CircuitElm circuitElm);
		void ShowSelectionEditMenu(CrossGraphics.CanvasTouch selAreaTouch, bool touchingElement);
		void HideSelectionEditMenu();
	}


}
