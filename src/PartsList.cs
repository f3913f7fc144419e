using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Circuit.Elements;

namespace Circuit
{
	/// <summary>
	/// An HTML table of a circuit's parts: one row per kind of part and set of physical values,
	/// with the quantity and the parts' names. Wires are left out.
	/// </summary>
	public class PartsList
	{
		readonly List<CircuitElm> _elms;

		public PartsList (IEnumerable<CircuitElm> elms)
		{
			_elms = elms.Where (e => !(e is WireElm)).ToList ();
		}

		public string Html {
			get {
				var sb = new StringBuilder ();
				sb.AppendLine ("<table>");
				sb.AppendLine ("<tr><th>Part</th><th>Value</th><th>Quantity</th><th>Names</th></tr>");
				var groups = _elms.GroupBy (e => new { Type = e.ElementTypeName, Value = ValueText (e) })
					.OrderBy (g => g.Key.Type).ThenBy (g => g.Key.Value);
				foreach (var g in groups) {
					var names = string.Join (", ", g.Select (e => e.Name).Where (n => !string.IsNullOrEmpty (n)));
					sb.Append ("<tr><td>").Append (WebUtility.HtmlEncode (g.Key.Type))
						.Append ("</td><td>").Append (WebUtility.HtmlEncode (g.Key.Value))
						.Append ("</td><td>").Append (g.Count ())
						.Append ("</td><td>").Append (WebUtility.HtmlEncode (names))
						.AppendLine ("</td></tr>");
				}
				sb.Append ("</table>");
				return sb.ToString ();
			}
		}

		/// <summary>
		/// The part's physical edit values, e.g. "Resistance (Ω) = 1k".
		/// </summary>
		static string ValueText (CircuitElm e)
		{
			return string.Join (", ", e.GetEditValues ().Where (ei => ei.IsPhysical).Select (ei => ei.Name + " = " + ei.ValueText));
		}
	}
}
