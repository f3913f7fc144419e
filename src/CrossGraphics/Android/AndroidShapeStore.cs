using System.IO;
using CrossGraphics.OpenGL;
using ABitmap = Android.Graphics.Bitmap;
using ACanvas = Android.Graphics.Canvas;
using AEnvironment = Android.OS.Environment;
using All = OpenTK.Graphics.ES11.All;
using GLUtils = Android.Opengl.GLUtils;

namespace CrossGraphics.Android
{
	/// <summary>
	/// Renders text textures with the Android canvas; its list of texts lives in the app's cache
	/// folder on external storage as &lt;name&gt;.shapes.
	/// </summary>
	public class AndroidShapeStore : OpenGLShapeStore
	{
		public AndroidShapeStore(string packageName, string name)
			: base(Path.Combine(AEnvironment.ExternalStorageDirectory.AbsolutePath, "Android", "data", packageName, "cache", name + ".shapes"))
		{
		}

		protected override bool Upload(OpenGLTexture t)
		{
			using (var bmp = ABitmap.CreateBitmap(t.Width, t.Height, ABitmap.Config.Argb8888)) {
				using (var canvas = new ACanvas(bmp)) {
					canvas.Scale(t.Scale, t.Scale);
					var g = new AndroidGraphics(canvas);
					g.SetFont(t.Font);
					g.SetColor(Colors.White);
					g.DrawString(t.Text, 0, 0);
				}
				GLUtils.TexImage2D((int)All.Texture2D, 0, bmp, 0);
			}
			return true;
		}

		protected override IFontMetrics MetricsFor(Font font)
		{
			return AndroidGraphics.GetFontMetrics(font);
		}
	}
}
