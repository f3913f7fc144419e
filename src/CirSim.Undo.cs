/*
 * Groups circuit changes into undoable revisions. BeginEdit snapshots the circuit dump only at the
 * outermost call, and nested calls just count depth. The matching outermost EndEdit takes a fresh
 * dump and hands both to the repository. CancelEdit reloads the snapshot, and Undo and Redo load
 * whatever dump the repository returns. Every BeginEdit needs one EndEdit or CancelEdit.
 */
namespace Circuit
{
    /// <summary>
    /// Edits: each outermost BeginEdit/EndEdit pair saves one revision through the repository.
    /// </summary>
    public partial class CirSim
    {
        int _editDepth;
        string _editTitle;
        string _editBefore;

        public void BeginEdit (string title)
        {
            lock (_lock) {
                if (_editDepth == 0) {
                    _editTitle = title;
                    _editBefore = DumpCircuit ();
                }
                _editDepth++;
            }
        }

        public void EndEdit ()
        {
            string before, after, title;
            lock (_lock) {
                // An EndEdit with no open edit is ignored, so the depth never goes negative.
                if (_editDepth == 0) {
                    return;
                }
                _editDepth--;
                if (_editDepth > 0) {
                    return;
                }
                before = _editBefore;
                title = _editTitle;
                after = DumpCircuit ();
                _editBefore = null;
            }
            // The dumps are compared by string value, so an edit that left the circuit unchanged
            // saves nothing. The repository is called only after the lock is released.
            if (after != before && _repo != null) {
                _repo.Save (title, before, after);
            }
        }

        /// <summary>
        /// Abandons the open edit, putting the circuit back as it was at BeginEdit.
        /// </summary>
        public void CancelEdit ()
        {
            lock (_lock) {
                if (_editDepth == 0) {
                    return;
                }
                // All nesting levels end at once, so any inner EndEdit still pending finds depth 0
                // and returns.
                _editDepth = 0;
                var before = _editBefore;
                _editBefore = null;
                if (before != DumpCircuit ()) {
                    ReadDump (before, false, true);
                }
            }
        }

        public bool CanUndo { get { return _repo != null && _repo.CanUndo; } }

        public bool CanRedo { get { return _repo != null && _repo.CanRedo; } }

        public void Undo ()
        {
            if (CanUndo) {
                ReadDump (_repo.Undo (), false, true);
            }
        }

        public void Redo ()
        {
            if (CanRedo) {
                ReadDump (_repo.Redo (), false, true);
            }
        }
    }
}
