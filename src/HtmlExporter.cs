/*
 * Writes a standalone HTML page for a circuit: a title and heading from its name, colours from its
 * theme, the drawing as inline SVG, and a parts list. ExportAsync runs this on a background task
 * against a UTF-8 stream, while GetHtml captures the same page in a string.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace Circuit
{
	class HtmlExporter : SvgExporter {
		public HtmlExporter(){
			DisplayName = "HTML";
			FileExtension = ".html";
		}

		public override Task ExportAsync(CirSim circuit, IEnumerable<CircuitElm> elms, Stream stream){
			return Task.Factory.StartNew (() => {
				var writer = new StreamWriter(stream, Encoding.UTF8);
				Export(circuit, elms, writer);
			});
		}

		void Export(CirSim circuit, IEnumerable<CircuitElm> elms, TextWriter writer){
			writer.WriteLine ("<html>");
			writer.WriteLine ("<head>");
			writer.WriteLine (@"<title>{0}</title>", HtmlEncode(circuit.Name));
			// Doubled braces are literal CSS braces in the format string.
			writer.WriteLine (@"<style>body{{font-family:sans-serif;background-color:rgb({0},{1},{2});color:rgb({3},{4},{5});}}</style>",
					circuit.Theme.BackgroundColor.Red, circuit.Theme.BackgroundColor.Green, circuit.Theme.BackgroundColor.Blue,
					circuit.Theme.TextColor.Red, circuit.Theme.TextColor.Green, circuit.Theme.TextColor.Blue);
			writer.WriteLine ("</head>");
			writer.WriteLine ("<body>");
			writer.WriteLine (@"<h1>{0}</h1>", HtmlEncode(circuit.Name));

			// circuit
			ExportSvg(circuit, elms, writer, false);

			// parts list
			writer.WriteLine (@"<h2>Parts List</h2>");
			// The parts list covers all circuit elements, not only the ones drawn.
			var partsList = new PartsList (circuit.GetAllElements ());
			writer.WriteLine (partsList.Html);

			writer.WriteLine ("</body></html>");
			writer.Flush ();
		}

		static string HtmlEncode(string s){
			// Ampersands are replaced first so the entities added afterwards are not escaped
			// again.
			return s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
		}

		public string GetHtml(CirSim circuit){
			var stringWriter = new StringWriter ();
			Export(circuit, circuit.GetAllElements(), stringWriter);
			return stringWriter.GetStringBuilder().ToString();
		}
	}
}
