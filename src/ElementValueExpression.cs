/*
 * Reads one indexed measurement from a circuit element at evaluation time, ignoring the time
 * argument. A display title such as R1.V is built from the element name and the label part of the
 * element's info line. ToString rebuilds that title lazily whenever the element's name has
 * changed.
 */
using System.Collections.Generic;

namespace Circuit
{
	public class ElementValueExpression : Expression
	{
		public readonly CircuitElm Element;
		public readonly int ValueIndex;
		
		string _titleName;
		string _title;
		
		public ElementValueExpression (CircuitElm elm, int index)
		{
			Element = elm;
			ValueIndex = index;
			UpdateTitle();
		}
		
		void UpdateTitle()
		{
			_titleName = Element.Name;
			_title = _titleName;
			try {
				if (_title.Length > 0) {
					_title += ".";
				}
				var info = new string[100];
				Element.getInfo (info);
				if (string.IsNullOrEmpty(info[ValueIndex])) {
					_title += "???";
				} else { 
					// Keeps only the label before '='; for example, an info line 'I = 2 mA'
					// contributes 'I'.
					_title += info[ValueIndex].Split ('=')[0].Trim ();
				}
			}
			catch (System.Exception ex) {
				Log.Error (ex);
			}
		}
		
		protected override string InternalDump (System.IFormatProvider provider, List<ScopeTrack> tracks, List<CircuitElm> elms)
		{
			var i = elms.IndexOf (Element);
			if (i < 0) {
				Log.WriteLine ("ELEMENT NO LONGER IN LIST " + Element);
			}
			// The element's position in the supplied list gives the serialized form, e.g. E3.1; an
			// element missing from the list yields E-1.
			return "E" + i + "." + ValueIndex;
		}

		public override bool UsesElement (CircuitElm elm)
		{
			return Element == elm;
		}

		public override IEnumerable<CircuitElm> Elements {
			get { 
				yield return Element;
			}
		}
		
		public override double Eval (double time)
		{
			return Element.getScopeValue (ValueIndex);
		}
		
		public override string ToString ()
		{
			if (Element.Name != _titleName) {
				UpdateTitle();
			}
			return _title;
		}

		public override bool Equals (object obj)
		{
			var v = obj as ElementValueExpression;
			return v != null && v.Element == Element && v.ValueIndex == ValueIndex;
		}
		public override int GetHashCode ()
		{
			return Element.GetHashCode () + ValueIndex.GetHashCode ();
		}
	}
}
