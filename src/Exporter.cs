using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using CrossGraphics;

namespace Circuit
{
	public abstract class Exporter
	{
		#region Properties
		/// <summary>
		/// Gets or sets the name of the display.
		/// </summary>
		/// <value>The name of the display.</value>
		public string DisplayName { get; set; }

		/// <summary>
		/// Gets or sets the file extension.
		/// </summary>
		/// <value>The file extension.</value>
		public string FileExtension { get; set; }
		#endregion


		/// <summary>
		/// Exports elements from the specified circuit to the specified stream.
		/// </summary>
		/// <returns>The async.</returns>
		/// <param name="circuit">Circuit to export.</param>
		/// <param name="stream">Stream.</param>
		public Task ExportAsync(CirSim circuit, Stream stream){
			return ExportAsync (circuit, circuit.GetAllElements(), stream);
		}

		/// <summary>
		/// Exports the specified elements to the specified stream in the inheritor's format (ex: Html, Svg, Png).
		/// </summary>
		/// <returns>Task containing the active operation.</returns>
		/// <param name="circuit">Circuit.</param>
		/// <param name="elms">Elms.</param>
		/// <param name="stream">Stream.</param>
		public abstract Task ExportAsync(CirSim circuit, IEnumerable<CircuitElm> elms, Stream stream);

		/// <summary>
		/// Draws the circuit.
		/// </summary>
		/// <param name="circuit">Circuit.</param>
		/// <param name="elms">Elms.</param>
		/// <param name="g">The Graphics context.</param>
		protected void DrawCircuit(CirSim circuit, IEnumerable<CircuitElm> elms, IGraphics g) {
			// The background is cleared to the theme colour first, so exported pictures match the
			// on-screen theme.
			g.Clear (circuit.Theme.BackgroundColor);

			foreach (var elm in elms)
				elm.Draw(g, 0, false, false, false);
		}

		/// <summary>
		/// Gets all of the exporters.
		/// </summary>
		/// <returns>The all.</returns>
		public static IEnumerable<Exporter> GetAll(){
			// PngExporter is not listed here, so users are offered only HTML and SVG.
			yield return new HtmlExporter();
			yield return new SvgExporter();
		}
	}

	class PngExporter : Exporter {
		public PngExporter(){
			DisplayName = "PNG";
			FileExtension = ".png";
		}

		public override async Task ExportAsync(CirSim circuit, IEnumerable<CircuitElm> elms, Stream stream){
			var bounds = elms.GetBoundingBox();

			// Scaling (1 to fit 320x128)
			int w = 320, h = 128;
			// With 320 and 128 this factor is 2.5; the sizes worked out from it are unused before
			// the throw.
			float scale = (float) w / h;
			var outW = (int) (bounds.Width * scale + 0.5f);
			var outH = (int) (bounds.Height * scale + 0.5f);

			throw new NotSupportedException ();
		}
	}
}
