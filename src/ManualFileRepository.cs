/*
 * Undo repository whose commits are kept in memory and written to disk only when SaveToFile is
 * called; NeedsSave tracks unsaved commits.
 */
using System;
using System.IO;
using System.Diagnostics;

namespace Circuit
{
    public class ManualFileRepository : MemoryUndoRepository
	{
        string path;
        string dump;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
        bool needsSave;

        public ManualFileRepository(string path, string dump) : base(dump)
		{
            this.path = path;
            this.dump = dump;
            NeedsSave = false;
		}

        public bool NeedsSave {
            get { return needsSave; }
            set { needsSave = value; }
        }

        public bool HasFilePath {
            get {
                return !string.IsNullOrEmpty(path);
            }
        }

        public override string Name {
            get {
                // Without a path the name is "Untitled"; assignments to Name are ignored.
                return HasFilePath ? Path.GetFileNameWithoutExtension(FilePath) : "Untitled";
            }
            set {
            }
        }

        public string FilePath {
            get {
                return path;
            }
            set {
                // AppId and Folder follow the path only when it actually changes; Folder becomes
                // the name of the containing directory.
                if (path != value) {
                    path = value;
                    AppId = path;
                    Folder = Path.GetFileName(Path.GetDirectoryName(path));
                }
            }
        }

        protected override void Commit(string dump)
        {
            base.Commit(dump);
            this.dump = dump;
            // Each commit marks the repository dirty until the next successful save.
            NeedsSave = true;
        }

        public void SaveToFile()
        {
            // Throws when no path is set; NeedsSave is cleared only after the write succeeds.
            if (!HasFilePath) throw new InvalidOperationException("No FilePath set");
            File.WriteAllText(path, dump);
            NeedsSave = false;
        }
	}
}
