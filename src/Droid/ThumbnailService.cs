/*
 * Produces square bitmap thumbnails of circuit files and single elements. File thumbnails are
 * cached as PNGs named by the file's Key under a Thumbnails folder. GetThumbnailAsync runs on a
 * background task: it reads the cache and deletes images that fail to decode or have the wrong
 * size. Otherwise it renders the circuit in a fresh simulator and writes the result back.
 * InvalidateThumbnail drops both copies so the next request regenerates.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Java.Util;
using CrossGraphics;
using Path = System.IO.Path;
using Rectangle = System.Drawing.Rectangle;

namespace Circuit.Droid {
	public class ThumbnailService {
		string _dir;
		int _displayDpi;
		int _mediumDpiSize;
		
		public ThumbnailService (string cacheDir, int mediumDpiSize, int displayDpi) {
			_mediumDpiSize = mediumDpiSize;
			_displayDpi = displayDpi;
			_dir = Path.Combine (cacheDir, "Thumbnails");
			new Java.IO.File (_dir).Mkdirs ();
		}
		
		public void Start () {
		}

		public Bitmap GetPlaceholder ()
		{
			return CreateBitmap ();
		}
		
		bool ExternalStorageAvailable {
			get {
				var state = Android.OS.Environment.ExternalStorageState;
				return state == "mounted";
			}
		}

		public void InvalidateThumbnail (CircuitFileReference file)
		{
			file.Thumbnail = null;
			
			var name = file.Key + ".png";
			var thumbPath = Path.Combine (_dir, name);
			try {
				if (File.Exists (thumbPath)) {
					File.Delete (thumbPath);
				}
			} catch (Exception) {
			}
		}
		
		public Task<Bitmap> GetThumbnailAsync (CircuitFileReference file) {
			
			Bitmap thumb = null;
			
			return Task.Factory.StartNew (() => {
				
				var size = ThumbnailSize;
				var name = file.Key + ".png";
				var thumbPath = Path.Combine (_dir, name);
				
				//
				// Check if it exists in cache
				//
				if (ExternalStorageAvailable) {
					if (File.Exists (thumbPath)) {					
						try {
							thumb = BitmapFactory.DecodeFile (thumbPath);
							// A cached image of a different size, such as one made at another
							// screen density, is treated as bad and deleted below.
							if (thumb != null && (thumb.Width != size || thumb.Height != size)) {
								thumb = null;
							}
						} catch (Exception ex) {
							Log.Error (ex);
							thumb = null;
						}
						if (thumb == null) {
							try {
								Log.Error ("DELETE BAD BMP " + thumbPath);
								File.Delete (thumbPath);
							} catch (Exception ex) {
								Log.Error ("FAIL DELETE BAD BMP " + ex);
							}
						}
					}
				}
				
				//
				// Generate
				//
				if (thumb == null) {
					thumb = GenerateThumbnail (file);
					if (ExternalStorageAvailable) {
						try {
							using (var stream = File.OpenWrite (thumbPath)) {
								thumb.Compress (Bitmap.CompressFormat.Png, 100, stream);
							}							
						}
						catch (Exception ex) {
							// Write failures are only logged, and the freshly generated bitmap is
							// still returned.
							Log.Error (ex);
							// Ignore
						}
					}
				}

				return thumb;
		 	});
		}
		
		int ThumbnailSize {
			// Scales the medium-density size by display dpi over 160 with integer division; for
			// 100 at 240 dpi this gives 24000 / 160 = 150 pixels.
			get { return _displayDpi * _mediumDpiSize / 160; }
		}
		
		Bitmap GenerateThumbnail (CircuitFileReference file)
		{
			return GenerateThumbnailForFile (file, ThumbnailSize);
		}
		
		static void FitBoundingBox (Canvas canvas, int size, Rectangle b)
		{	
			// A zero-width box, as with no elements, falls back to 32 by 32 at the origin so the
			// scale never divides by zero.
			if (b.Width < 1) {
				b = new Rectangle (0, 0, 32, 32);
			}
			
			var sx = (float)size / (float)b.Width;
			var sy = (float)size / (float)b.Height;
			// The smaller ratio keeps the aspect and fits both sides; for size 150 and a 300 by
			// 100 box, scale is 0.5 and the content is offset 0 across and 50 down.
			var scale = Math.Min (sx, sy);
			
			canvas.Translate ((size - scale * b.Width) / 2, (size - scale * b.Height) / 2);
			canvas.Scale (scale, scale);
			// Applied last, this shift acts first on drawing coordinates, moving the box's corner
			// to the origin before scaling and centering.
			canvas.Translate (-b.X, -b.Y);
		}
		
		public static Bitmap GenerateThumbnailForElement (CircuitElm elm, int size, int padding = 8) {
			var sim = elm.Circuit;
			sim.ShowDots = false;
			
			var bmp = Bitmap.CreateBitmap (size, size, Bitmap.Config.Argb8888);
			using (var canvas = new Canvas (bmp))
			{
				var g = new AndroidGraphics (canvas);
				g.SetColor (sim.Theme.BackgroundColor);
				g.FillRect (0, 0, size, size);
				
				var b = elm.boundingBox;
				// b is a copy of the struct, so padding grows it on every side without touching
				// the element's box.
				b.Inflate (padding, padding);
				FitBoundingBox (canvas, size, b);
				
				elm.Draw (g, 0, true, true, true);
			}
			return bmp;
		}
		
		static Bitmap GenerateThumbnailForFile (CircuitFileReference file, int size, int padding = 64)
		{
			var dump = file.GetDump ();
			var repo = new AndroidFileRepository (file.AbsolutePath, dump);
			
			var sim = new CirSim (repo);
			sim.ReadDump (dump, quiet: true);

			sim.ShowGrid = false;
			sim.ShowDots = false;
			
			sim.Update (true);
			
			var bmp = Bitmap.CreateBitmap (size, size, Bitmap.Config.Argb8888);
			using (var canvas = new Canvas (bmp)) {
				var g = new AndroidGraphics (canvas);
				
				g.SetColor (sim.Theme.BackgroundColor);
				g.FillRect (0, 0, size, size);
				
				var bb = new Rectangle (0, 0, 0, 0);
				foreach (var elm in sim.GetAllElements ()) {
					var b = elm.boundingBox;
					b.Inflate (padding, padding);
					// The first box seeds the union, since a union with the empty starting
					// rectangle would pull in the origin.
					if (bb.Width < 1) {
						bb = b;
					} else {
						bb = Rectangle.Union (bb, b);
					}
				}	
				
				FitBoundingBox (canvas, size, bb);
				
				sim.Draw (g);
			}
			
			return bmp;
		}
		
		Bitmap CreateBitmap () {
			var size = ThumbnailSize;
			return Bitmap.CreateBitmap (size, size, Bitmap.Config.Argb8888);
		}
	}
}
