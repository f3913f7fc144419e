/*
 * Manages circuit files on Android storage: it creates new circuit files, lists a folder's
 * circuits and subfolders, and hands out file references. References come from a static cache
 * keyed by absolute path, so NewFile and ListFiles return the same object for the same path. New
 * files are filled from a template in the root folder, which is written from a built-in dump when
 * it is missing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Circuit.Droid
{
    public static class FileManager
    {
		public const string NewCircuitTemplateFileName = "Template.icircuit";

		static readonly Dictionary<string, CircuitFileReference> _fileReferenceCache = new Dictionary<string, CircuitFileReference> ();

        public static CircuitFileReference NewFile(string absPath)
		{
            // GetUniquePath adds a numeric suffix, so if "Circuit.cir" exists the new file becomes
            // "Circuit 1.cir".
            var path = FileRepository.GetUniquePath(Path.Combine(absPath, "Circuit.cir"));
			try {
                var dump = GetDefaultCircuitDump();
				File.WriteAllText (path, dump);
			} catch (Exception ex) {
				// A failed write is only logged, and a reference to the path is still returned.
				Log.Error (ex);
			}
			return GetCachedFileReference (path);
		}

        public static string GetAbsolutePath(string relPath, Android.App.Activity context)
        {
            return Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, "Android", "data", context.PackageName, relPath);
        }

		public static List<IFileReference> ListFiles(string absPath)
		{
			var dir = new Java.IO.File (absPath);
			dir.Mkdirs ();

			// List can return null, which is treated as an empty folder.
			var names = dir.List () ?? new string [0];
			var files = names
				.Select(f => new { f, p = Path.Combine(absPath, f) })
				.Select(x => new { info = new Java.IO.File(x.p), f = x })
				.Select(x => new { x.info, x.f, ordering = x.info.IsDirectory ? 0 : 1 })
				.Where(x => x.info.IsDirectory || x.f.f.EndsWith(".cir", StringComparison.Ordinal) || x.f.f.EndsWith(".icircuit", StringComparison.Ordinal))
				.OrderBy(x => x.ordering)
				.ThenBy(x => x.f.f)
				.Select(x => x.info.IsDirectory ? (IFileReference)new CircuitFolderReference(x.f.p) : (IFileReference)GetCachedFileReference(x.f.p))
				;
			return files.ToList ();
		}

		public static CircuitFileReference GetCachedFileReference(string absPath)
		{
			CircuitFileReference file;
			// The key is the exact path string, so two different spellings of the same file's path
			// get separate references.
			if (!_fileReferenceCache.TryGetValue (absPath, out file)) {
				file = new CircuitFileReference (absPath);
				_fileReferenceCache.Add (absPath, file);
			}
			return file;
		}

        static string GetDefaultCircuitDump() {
            try {
                var rootPath = CircuitFolderReference.RootFolderPath;
                var path = Path.Combine(rootPath, NewCircuitTemplateFileName);
                if (File.Exists(path)) {
                    return File.ReadAllText(path);
                }
                else {
                    var dir = new Java.IO.File(rootPath);
                    dir.Mkdirs();
                    var dump =
                    "$ 1 32 0.00390625 0 5 50 White 1024 1024 false\n" +
                    "\n" +
                    "v 448 320 448 256 0 0 1 5 0 0 0.5 \n" +
                    "r 576 256 576 320 0 1000\n" +
                    "w 576 320 576 352 0\n" +
                    "w 576 352 448 352 0\n" +
                    "w 448 352 448 320 0\n" +
                    "w 576 256 576 224 0\n" +
                    "w 576 224 448 224 0\n" +
                    "w 448 224 448 256 0\n" +
                    "g 448 352 448 416 0\n";
                    File.WriteAllText(path, dump);
                    return dump;
                }
            }
            catch (Exception) {
                // If reading or creating the template throws, the dump of a fresh CirSim is used
                // instead.
                var cs = new CirSim(new NoCircuitRepo());
                return cs.DumpCircuit();
            }
        }

    }
}
