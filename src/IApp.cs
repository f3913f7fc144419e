/*
 * Describes the host application: its full name, URL, interface idiom, and methods that start work
 * in the background or foreground.
 */
using System;

namespace Circuit
{
	public interface IApp
	{
		string FullName { get; }

		string Url { get; }

		UserInterfaceIdiom UserInterfaceIdiom { get; }

		void BeginBackground(Action action);
		void BeginForeground(Action action);
	}
}
