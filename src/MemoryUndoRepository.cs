using System;
using System.Collections.Generic;
using System.Linq;

namespace Circuit
{
    /// <summary>
    /// A repository keeping every revision of the circuit in memory, for undo and redo. Each
    /// saved edit and each undo or redo is handed to Commit, which subclasses write out.
    /// </summary>
    public class MemoryUndoRepository : ICircuitRepository
    {
        class Revision : RevisionHistoryItem
        {
            public string Dump;
        }

        readonly List<Revision> _revisions = new List<Revision> ();
        int _current;
        string _name = "";

        protected List<string> _folders = new List<string> ();

        public MemoryUndoRepository (string initialDump)
        {
            _revisions.Add (new Revision { Title = "Open", Dump = initialDump ?? "", Time = DateTime.UtcNow, IsActive = true });
            AppId = Guid.NewGuid ().ToString ("N");
            Folder = "";
        }

        public string AppId { get; protected set; }

        public virtual string Name {
            get { return _name; }
            set { _name = value ?? ""; }
        }

        public string Folder { get; set; }

        public IEnumerable<string> Folders { get { return _folders; } }

        public virtual bool CanShare { get { return false; } }

        public string CurrentRevisionDump { get { return _revisions[_current].Dump; } }

        /// <summary>
        /// Records an edit after the current revision, dropping any redo history.
        /// </summary>
        public void Save (string editTitle, string previousState, string currentState)
        {
            if (currentState == CurrentRevisionDump) {
                return;
            }
            _revisions.RemoveRange (_current + 1, _revisions.Count - _current - 1);
            if (previousState != null && previousState != CurrentRevisionDump) {
                // The circuit changed outside an edit (it was loaded, say): keep that state so the
                // edit can be undone back to it.
                _revisions.Add (new Revision { Title = "", Dump = previousState, Time = DateTime.UtcNow });
            }
            _revisions.Add (new Revision { Title = editTitle ?? "", Dump = currentState, Time = DateTime.UtcNow });
            _current = _revisions.Count - 1;
            Commit (currentState);
        }

        /// <summary>
        /// The circuit is now dump.
        /// </summary>
        protected virtual void Commit (string dump)
        {
        }

        public bool CanUndo { get { return _current > 0; } }

        public bool CanRedo { get { return _current < _revisions.Count - 1; } }

        public string Undo ()
        {
            if (CanUndo) {
                _current--;
                Commit (CurrentRevisionDump);
            }
            return CurrentRevisionDump;
        }

        public string Redo ()
        {
            if (CanRedo) {
                _current++;
                Commit (CurrentRevisionDump);
            }
            return CurrentRevisionDump;
        }

        public string SetCurrentRevision (RevisionHistoryItem item)
        {
            var i = _revisions.IndexOf (item as Revision);
            if (i >= 0 && i != _current) {
                _current = i;
                Commit (CurrentRevisionDump);
            }
            return CurrentRevisionDump;
        }

        /// <summary>
        /// The newest maxItems revisions, oldest first; IsActive marks those not undone.
        /// </summary>
        public IEnumerable<RevisionHistoryItem> GetUndoHistory (int maxItems)
        {
            for (int i = 0; i < _revisions.Count; i++) {
                _revisions[i].IsActive = i <= _current;
            }
            return _revisions.Skip (Math.Max (0, _revisions.Count - maxItems)).Cast<RevisionHistoryItem> ().ToList ();
        }
    }

    /// <summary>
    /// The repository of a circuit that is not saved anywhere.
    /// </summary>
    public class NoCircuitRepo : MemoryUndoRepository
    {
        public NoCircuitRepo () : base ("")
        {
        }
    }

    /// <summary>
    /// A saved circuit's dump and the id of the repository it came from.
    /// </summary>
    public class CircuitDump
    {
        public string Dump { get; set; }
        public string RepositoryAppId { get; set; }
    }
}
