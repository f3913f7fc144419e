/*
 * Abstracts font measurement and loading an image from a file path for OpenGL rendering.
 */
namespace CrossGraphics.OpenGL
{
	public interface IOpenGLRenderProvider
	{
		IFontMetrics GetFontMetrics(Font font);
		IImage ImageFromFile(string path);
	}
}
