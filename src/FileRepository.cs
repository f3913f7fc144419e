/*
 * Undo repository backed by one file: each committed state overwrites the file, and renaming moves
 * it to a new unique ".icircuit" path in the same folder.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

namespace Circuit
{
    public class FileRepository: MemoryUndoRepository
	{
		string _path;

        public FileRepository(string path, string dump) : base(dump)
		{
			_path = path;
			AppId = path;
			string folder = Path.GetDirectoryName (path);
			// Folder is the last segment of the file's directory, without any extension.
			Folder = Path.GetFileNameWithoutExtension (folder);
			_folders = new List<string> ();
		}

		public override string Name {
			get { 
				// Underscores in the file name show as spaces.
				return DecodeName (Path.GetFileNameWithoutExtension (_path));
			}
			set {
				string oldName = Name;
				string newName = (value ?? "").Trim ();
				// Blank names, the unchanged name, and names containing "/", "\", "*" or equal to
				// "." or ".." are ignored, and the file is not touched.
				if (newName != oldName && !IsIllegalName (newName)) {
					try {
						string newPath = GetUniquePath (Path.Combine (Path.GetDirectoryName (_path), newName + ".icircuit"));
						// Copy, delete, then update _path; an exception is logged and leaves _path
						// unchanged.
						File.Copy (_path, newPath);
						File.Delete (_path);
						_path = newPath;
					} catch (Exception ex) {
						Log.Error (ex);
					}
				}
			}
		}

		static bool IsIllegalName(string name)
		{
			return string.IsNullOrEmpty (name) || name == "." || name == ".." || name.Contains ('/') || name.Contains ('\\') || name.Contains ('*');
		}

        protected override void Commit(string state)
        {
			try {
				// CreateText truncates the file, so each commit replaces the whole content;
				// failures are logged, not thrown.
				using (var s = File.CreateText (_path)) {
					s.Write (state);
				}
			} catch (Exception ex) {
				Log.Error (ex);
			}
        }


		public static string DecodeName(string name)
		{
			return name.Replace ('_', ' ');
		}

		/// <summary>
		/// Adds " 1", " 2" and so on before the extension until no file or folder exists: "a.icircuit"
		/// becomes "a 1.icircuit". After 100000 tries it returns path unchanged.
		/// </summary>
		public static string GetUniquePath(string path)
		{
			var folder = Path.GetDirectoryName (path);
			var ext = Path.GetExtension (path);
			var name0 = Path.GetFileNameWithoutExtension (path);
			for (var i = 0; i < 100000; i++) {
				var name = name0 + (i <= 0 ? "" : " " + i) + ext;
				var p = Path.Combine (folder, name);
				if (!File.Exists (p) && !Directory.Exists (p))
					return p;
			}
			return path;
		}
	}
}
