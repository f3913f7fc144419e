/*
 * Plain value structs for OpenGL ES 1.1 drawing: an RGBA color with one byte per channel, and a
 * recorded draw-array call with its texture.
 */
namespace CrossGraphics.OpenGL
{
	using OpenTK.Graphics.ES11;
	using System.Drawing;
	using OpenTK;
	using CrossGraphics.OpenGL;

	struct OpenGLColor
	{
		public byte R;
		public byte G;
		public byte B;
		public byte A;
	}

	struct OpenGLDrawArrayCall
	{
		public OpenTK.Graphics.ES11.All Operation;
		public ushort Offset;
		public byte BufferIndex;
		public byte NumVertices;
		public OpenGLTexture Texture;
	}
}
