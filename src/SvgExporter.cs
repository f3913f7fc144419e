/*
 * Renders circuit elements as SVG sized to their bounding box; ExportAsync writes a full document
 * with an XML header to a stream, and HtmlExporter reuses ExportSvg without the header.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using CrossGraphics;

namespace Circuit
{
	class SvgExporter : Exporter {
		public SvgExporter(){
			DisplayName = "SVG";
			FileExtension = ".svg";
		}

		public override Task ExportAsync(CirSim circuit, IEnumerable<CircuitElm> elms, Stream stream){
			return Task.Factory.StartNew (() => {
				var writer = new StreamWriter(stream, Encoding.UTF8);
				ExportSvg(circuit, elms, writer, true);
				// Flushing pushes buffered text to the stream.
				writer.Flush();
			});
		}

		public void ExportSvg(CirSim circuit, IEnumerable<CircuitElm> elms, TextWriter writer, bool includeXmlAndDoctype){
			var graphics = new SvgGraphics(writer, elms.GetBoundingBox().ToRectangleF());
			graphics.IncludeXmlAndDoctype = includeXmlAndDoctype;
			// Drawing must sit between BeginDrawing and EndDrawing.
			graphics.BeginDrawing();
			DrawCircuit (circuit, elms, graphics);
			graphics.EndDrawing();
		}
	}
}
