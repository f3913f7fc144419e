/*
 * Declares a canvas that holds replaceable CanvasContent, flag enums for modifier keys and font
 * options, and enums for text alignment and line breaking.
 */
using System;

namespace CrossGraphics
{
	public interface ICanvas
	{
		CanvasContent Content { get; set; }
	}

	[Flags]
	public enum CanvasKeys
	{
		None = 0,
		Command = 1,
		Shift = 2
	}

	[Flags]
	public enum FontOptions
	{
		None = 0,
		Bold = 1
	}

	public enum TextAlignment
	{
		Left = 0,
		Center,
		Right,
		Justified
	}

	public enum LineBreakMode
	{
		None = 0,
		Clip,
		WordWrap
	}
}
