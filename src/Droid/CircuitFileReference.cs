/*
 * Wraps a circuit file path for the Android app. From that path it derives a display name, a
 * modification time, a flat cache key and a path relative to the nearest Circuits folder. It reads
 * the file's text either from bundled assets or from the file system.
 */
using System;
using System.Text;
using CrossGraphics;

using System.IO;
using Android.Graphics;
using Android.Content.Res;
using Path = System.IO.Path;


namespace Circuit.Droid {
	public class CircuitFileReference : IFileReference {
				
		/// <summary>
		/// Must be set before GetDump is called on an Examples path, since those reads go through
		/// it.
		/// </summary>
		public static AssetManager Assets;
		
		public CircuitFileReference (string absolutePath)
		{
			AbsolutePath = absolutePath;
		}
		
		public string AbsolutePath { get; private set; }
		
		public Bitmap Thumbnail { get; set; }
		
		public string Name {
			get {
				return FileRepository.DecodeName (Path.GetFileNameWithoutExtension (AbsolutePath));
			}
		}
		
		public DateTime ModifiedTime {
			get {
				try {
					var info = new FileInfo (AbsolutePath);
					return info.LastWriteTimeUtc;
				} catch (Exception ex) {
					Log.Error (ex);
					// A failure reads as the earliest possible time instead of throwing.
					return DateTime.MinValue;
				}
			}
		}

		public string Key {
			get {
				//
				// Go up until reaching Circuits or a null
				//
				var name = "";
				var path = AbsolutePath;
				// Joins names with underscores from the file upward until a Circuits folder; for
				// .../Circuits/Foo/bar.txt this gives bar, then Foo_bar. Extensions are stripped
				// from every component.
				while (!string.IsNullOrEmpty (path)) {
					var parentName = Path.GetFileNameWithoutExtension (path);
					if (string.IsNullOrEmpty (parentName) || parentName == "Circuits") {
						break;
					}
					name = parentName + (name.Length <= 0 ? "" : "_") + name;
					path = Path.GetDirectoryName (path);
				}
				return name;
			}
		}

		public string RelativePath {
			get {
				var reldisp = "";
				var path = AbsolutePath;
				while (!string.IsNullOrEmpty (path)) {
					var fileName = Path.GetFileName (path);
					if (fileName == "Circuits") {
						break;
					}
					reldisp = Path.Combine (fileName, reldisp);
					path = Path.GetDirectoryName (path);
				}
				return reldisp;
			}
		}

		public string GetDump ()
		{
			try {
				var dir = Path.GetDirectoryName (AbsolutePath);
				// Only a path whose directory part is exactly Examples is read from the assets;
				// errors from either source are logged and yield an empty string.
				if (dir == "Examples") {
					using (var stream = Assets.Open (AbsolutePath, Access.Streaming)) {
						using (var reader = new StreamReader (stream, Encoding.UTF8)) {
							return reader.ReadToEnd ();
						}
					}
				}
				return File.ReadAllText (AbsolutePath, Encoding.UTF8);			
			}
			catch (Exception ex) {
				Log.Error (ex);
				return "";
			}
		}
	}
}
