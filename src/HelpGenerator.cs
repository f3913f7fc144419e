/*
 * Produces a single HTML reference page describing every element of the view model's template
 * circuit. For each element it writes a table row holding an inline SVG picture, the title, the
 * description and an optional Wikipedia link, the names of its meter readings, and a table of its
 * editable parameters. The page header is written directly as markup. When the HtmlWriter is
 * disposed, it closes the body and html tags and disposes the underlying writer.
 */
using System;
using System.IO;
using System.Linq;

namespace Circuit
{
	public class HelpGenerator
	{
		AddElementViewModel _viewModel;
		string path;
		public HelpGenerator(string path, bool supportsAccelerometer)
		{
			// supportsAccelerometer is passed as the third argument; the other flags are fixed.
			_viewModel = new AddElementViewModel (new WhiteTheme (), true,
				supportsAccelerometer, false, true, true);
			this.path = path;
		}
		
		public HelpGenerator (AddElementViewModel viewModel)
		{
			_viewModel = viewModel;
		}
		
		string ElementUrl (CircuitElm elm)
		{
			return elm.Title.Replace (" ", "").Replace ("/", "").Replace ("(", "").Replace (")", "").Replace ("-", "");
		}
		
		public void Generate ()
		{
			// Generate(TextWriter) disposes this StreamWriter through its HtmlWriter before the
			// using block ends.
			using (var writer = new StreamWriter (System.IO.Path.Combine (path, "Elements.html"))) {
				Generate (writer);
			}
		}
		
		public void Generate (TextWriter textWriter)
		{
			var svgExporter = new SvgExporter ();
			using (var w = new HtmlWriter (textWriter)) {
				w.Write ("<!DOCTYPE html>\n"
							+ "<html>\n"
							+ "\t<head>\n"
							+ "\t\t<title>\n"
							+ "\t\t\tElements\n"
							+ "\t\t</title>\n"
							+ "\t\t<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" />\n"
							+ "\t\t<meta name=\"KEYWORDS\" content=\"element, part, piece, component, subcircuit, source, drain, chip, resistor, capavitor, inductor\" />\n"
							+ "\t\t<meta name=\"DESCRIPTION\" content=\"Elements reference sheet.\" />\n"
							+ "\t\t<link href=\"../sty/task.css\" rel=\"stylesheet\" type=\"text/css\" media=\"all\" />\n"
							+ "\t</head>\n"
							+ "\t<body id=\"apple-pd\">\n"
							+ "\t\t<div id=\"headerbox\">\n"
							+ "\t\t\t<div id=\"iconbox\">\n"
							+ "\t\t\t\t<img id=\"iconimg\" src=\"../iCircuit.png\" alt=\"iCircuit Icon\" height=\"32\" width=\"32\" />\n"
							+ "\t\t\t</div>\n"
							+ "\t\t\t<div id=\"pagetitle\">\n"
							+ "\t\t\t\t<h1>\n"
							+ "\t\t\t\t\tElements\n"
							+ "\t\t\t\t</h1>\n"
							+ "\t\t\t</div>\n"
							+ "\t\t</div>");
				
				w.Write ("<table cellspacing='0' cellpadding='5px'>");
				w.Begin ("tbody");
				
				// The template circuit's theme is switched to a white theme for the SVG export and
				// restored after the loop.
				var oldTheme = _viewModel.TemplateCircuit.Theme;
				_viewModel.TemplateCircuit.Theme = new WhiteTheme ();
				
				foreach (var elm in _viewModel.TemplateCircuit.GetAllElements ())
				{
					var title = elm.Title;
					var url = ElementUrl (elm);
					w.Begin ("tr");
					w.Write ("<td style='vertical-align:top;border-top:solid 1px #999;'>");
					
					w.Write ("<div style='max-width:4em;max-height:4em;margin-top:1em;padding-right:2em;'>");
					// The SVG goes straight to textWriter, bypassing w; since w wraps the same
					// writer, it lands in order between the surrounding div tags.
					svgExporter.ExportSvg (_viewModel.TemplateCircuit, new CircuitElm[]{elm}, textWriter, false);
					w.Write ("</div>");
					
					w.Write ("</td>");
					w.Write ("<td style='vertical-align:top;border-top:solid 1px #999;'>");
					w.Text ("h3", elm.Title);
					w.Text ("span", elm.DescriptionText);
					if (!string.IsNullOrEmpty (elm.WikipediaUrl)) {
						w.Write (" ");
						w.Link ("Wikipedia", elm.WikipediaUrl);
					}
					
					var infos = elm.Infos.ToList ();
					// The section is written only when Infos is non-empty, but its entries come
					// from getInfo.
					if (infos.Count > 0) {
						
						w.Begin ("p");
						w.Text ("b", "Meter Information:");
						var x = new string[100];
						elm.getInfo (x);
						var sep = "";
						// Scans info lines up to the first empty slot and skips lines without '='.
						// For each remaining line it lists the name GetInfoName extracts, adding
						// '(scope)' when CanScope accepts that line's index.
						for (var i = 0; i < 100; i++) {
							var s = x[i];
							if (string.IsNullOrEmpty (s)) {
								break;
							}
							if (!s.Contains ("=")) {
								continue;
							}
							w.Write (sep);
							if (elm.CanScope (i)) {
								w.Text ("span", CircuitElm.GetInfoName(s) + " (scope)");
							}
							else {
								w.Text ("span", CircuitElm.GetInfoName(s));
							}
							sep = ", ";
						}
						
						w.End ();
					}
					
					var eis = elm.GetEditValues ().ToList ();
					if (eis.Count > 0) {
						w.Write ("<p><table cellpadding='0' cellspacing='0'>"
							+ "<thead>\n"
							+ "<tr><th style='padding-right:1em'>Edit Parameter</th>"
							+ "<th style='padding-right:1em'>Default Value</th>"
							+ "<th style='padding-right:1em'>Valid Values</th></tr>"
							+ "</thead><tbody>");
						
						foreach (var ei in eis) {
							// The Name parameter is left out of the table.
							if (ei.Name == "Name") continue;
							w.Begin ("tr");
							w.Write ("<td style='padding-right:1em'>");
							w.Text ("span", ei.Name);
							w.Write ("</td>");
							w.Text ("td", ei.ValueText);
							w.Text ("td", ei.ValidValuesText);
							w.End ();
						}
						w.Write ("</tbody></table></p>");
					}
					
					w.Write ("</td>");
					w.End ();
				}
				
				_viewModel.TemplateCircuit.Theme = oldTheme;
				
				w.End ();
				w.Write ("</table>");
				
				// Flushes the caller's writer before w is disposed, which appends the closing body
				// and html tags.
				textWriter.Flush ();
			}
		}
	}
}
