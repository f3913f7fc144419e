/*
 * Pairs a circuit element with its library category. Its type name and an invariant-culture
 * uppercase copy are captured once at construction. Only KeyEquivalent can be set afterwards.
 */
using System;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.App;
using Android.Support.V7.Widget;
using Java.Lang;
using Android.Graphics;

namespace Circuit
{
	public class LibraryElement
	{
		public LibraryElement (CircuitElm elm, LibraryCategory category)
		{
			Element = elm;
			Category = category;
			Name = elm.ElementTypeName;
			// Computed once, so a later change to the element's type name is not reflected here.
			UpperName = Name.ToUpperInvariant ();
		}

		public CircuitElm Element { get; private set; }
		public LibraryCategory Category { get; private set; }
		public string Name { get; private set; }
		public string UpperName { get; private set; }

		public string KeyEquivalent { get; set; }
	}
}
