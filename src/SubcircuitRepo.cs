/*
 * Keeps a process-wide dictionary of subcircuit dumps keyed by name, shared by every instance
 * through a static field guarded by one static lock. The dictionary is filled lazily on first use
 * from LoadSubcircuits, and subclasses override that method along with OnSave and OnRemove to
 * persist changes. Because the field is static, whichever instance loads first decides the
 * contents. Find first rereads a matching file under RootFolder and saves it, so disk edits
 * replace the cached dump before the lookup.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Circuit
{
	public class SubcircuitRepo
	{
		static readonly object subsLock = new object ();

		static Dictionary<string,CircuitDump> subcircuits = null;

		public SubcircuitRepo ()
		{
		}

		/// <summary>
		/// The folder circuit files are saved below, set by the app; null reads no files. A name
		/// that is a file's path relative to it is read from that file, so edits show up.
		/// </summary>
		public static string RootFolder { get; set; }

		public IEnumerable<CircuitDump> Subcircuits {
			get {
				lock (subsLock) {
					EnsureLoaded ();
					// Returns a copied list, so callers can enumerate it without holding the lock.
					return subcircuits.Values.ToList ();
				}
			}
		}

		public CircuitDump Find (string name)
		{
			if (string.IsNullOrEmpty (name)) return null;
			var file = ReadFile (name);
			if (file != null) {
				Save (name, file);
			}
			lock (subsLock) {
				EnsureLoaded ();
				CircuitDump d;
				if (subcircuits.TryGetValue (name, out d)) {
					return d;
				}
			}
			return null;
		}

		public void Save (string name, string dump)
		{
			if (string.IsNullOrEmpty (name) || string.IsNullOrEmpty (dump))
				return;
			lock (subsLock) {
				EnsureLoaded ();
				CircuitDump d;
				// Saving an unchanged dump returns before OnSave. An existing entry is updated in
				// place; otherwise a new entry is created with the name as its RepositoryAppId.
				if (subcircuits.TryGetValue (name, out d)) {
					if (d.Dump == dump) return;
					d.Dump = dump;
				}
				if (d == null) {
					d = new CircuitDump {
						RepositoryAppId = name,
						Dump = dump,
					};
				}
				OnSave (d);
				subcircuits[name] = d;
			}
		}

		public void Remove (string name)
		{
			if (string.IsNullOrEmpty (name)) return;
			lock (subsLock) {
				EnsureLoaded ();
				if (subcircuits.ContainsKey (name)) {
					subcircuits.Remove (name);
					OnRemove (name);
				}
			}
		}

		static string ReadFile (string name)
		{
			var root = RootFolder;
			if (string.IsNullOrEmpty (root)) return null;
			var path = Path.Combine (root, name);
			if (!File.Exists (path)) return null;
			try {
				return File.ReadAllText (path, Encoding.UTF8);
			} catch (System.Exception ex) {
				Log.Error (ex);
				return null;
			}
		}

		void EnsureLoaded ()
		{
			//
			// Check if loaded
			//
			if (subcircuits != null) return;
			// ToDictionary throws if the loader yields two dumps with the same RepositoryAppId.
			subcircuits = LoadSubcircuits ().ToDictionary (x => x.RepositoryAppId);
		}

		protected virtual IEnumerable<CircuitDump> LoadSubcircuits ()
		{
			yield break;
		}

		protected virtual void OnSave (CircuitDump dump)
		{
		}

		protected virtual void OnRemove (string name)
		{
		}
	}
}
