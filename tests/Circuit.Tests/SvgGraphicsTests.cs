/*
 * Checks that SvgGraphics turns a sequence of drawing calls into well-formed SVG with filled
 * shapes, an arc path, a merged polyline, escaped text, nested clipping and colours with opacity.
 * The drawing runs under a comma-decimal culture, and the output is then parsed with XDocument and
 * inspected element by element in the SVG namespace.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using CrossGraphics;
using Xunit;
using Color = CrossGraphics.Color;

namespace Circuit.Tests
{
    public class SvgGraphicsTests
    {
        static readonly XNamespace Svg = "http://www.w3.org/2000/svg";

        [Fact]
        public void DrawingIsValidSvgWithShapesTextAndColours()
        {
            // numbers stay invariant under a comma-decimal culture
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            var w = new StringWriter();
            // A zero-size bounds rectangle at -10, -20 still yields a viewBox with width and
            // height 1, as the later assertion expects.
            var g = new SvgGraphics(w, new RectangleF(-10, -20, 0, 0)) { IncludeXmlAndDoctype = true };
            g.BeginDrawing();
            g.Clear(Colors.White);
            g.BeginEntity(1);
            g.SetColor(new Color(10, 20, 30, 51));
            g.FillRect(1, 2, 3, 4);
            g.FillOval(0, 0, 10, 10);
            g.SetColor(Colors.Red);
            g.FillArc(5, 5, 5, 0, (float)System.Math.PI / 2);
            g.SaveState();
            g.SetClippingRect(0, 0, 50, 50);
            g.BeginLines(false);
            g.DrawLine(0, 0, 1, 1, 2);
            g.DrawLine(1, 1, 2, 0, 2);
            g.EndLines();
            g.BeginEntity(2);
            g.SetFont(Font.BoldUserFixedPitchFontOfSize(10));
            g.DrawString("a<b & \"c\"", 3, 4);
            g.SaveState();
            g.SetClippingRect(1, 1, 5, 5);
            g.DrawString("boxed", 0, 0, 20, 12, LineBreakMode.Clip);
            g.EndDrawing();
            System.Globalization.CultureInfo.CurrentCulture = culture;
            // Writing after EndDrawing shows that the writer stays open, and the final assertion
            // expects this text right after the closing tag and a newline.
            w.Write("<!-- more -->");

            var text = w.ToString();
            Assert.StartsWith("<?xml", text);
            var root = XDocument.Parse(text).Root;
            Assert.Equal("-10 -20 1 1", (string)root.Attribute("viewBox"));

            // The parent check leaves out any rect inside a clipPath, since a clip rectangle can
            // also start at x 1.
            var rect = root.Descendants(Svg + "rect").Single(e => (string)e.Attribute("x") == "1" && e.Parent.Name != Svg + "clipPath");
            Assert.Equal("rgb(10,20,30)", (string)rect.Attribute("fill"));
            // Alpha 51 out of 255 becomes a fill-opacity of 0.2, written with a dot even under the
            // German culture.
            Assert.Equal("0.2", (string)rect.Attribute("fill-opacity"));
            Assert.Single(root.Descendants(Svg + "ellipse"));
            // The arc starts at the centre, draws a line to angle 0 at (5+5, 5), and ends at angle
            // π/2 at (5, 5−5), so y decreases as the angle grows.
            Assert.StartsWith("M 5,5 L 10,5 A 5,5 0 0,0 5,0 Z", (string)root.Descendants(Svg + "path").Single().Attribute("d"));
            // The two DrawLine calls inside one BeginLines block share the point 1,1 and come out
            // as a single polyline.
            Assert.Equal("0,0 1,1 2,0", (string)root.Descendants(Svg + "polyline").Single().Attribute("points"));

            var t = root.Descendants(Svg + "text").First();
            Assert.Equal("a<b & \"c\"", t.Value);
            Assert.Equal("monospace", (string)t.Attribute("font-family"));
            Assert.Equal("bold", (string)t.Attribute("font-weight"));
            Assert.Equal("rgb(255,0,0)", (string)t.Attribute("fill"));
            // top-left 4 plus the ascent of a 10 px font
            Assert.Equal("12", (string)t.Attribute("y"));

            // every clip-path reference names a clipPath that exists
            var ids = root.Descendants(Svg + "clipPath").Select(e => "url(#" + (string)e.Attribute("id") + ")").ToList();
            var refs = root.Descendants().Where(e => e.Attribute("clip-path") != null).ToList();
            Assert.Equal(3, refs.Count);
            Assert.All(refs, e => Assert.Contains((string)e.Attribute("clip-path"), ids));
            Assert.EndsWith("</svg>" + w.NewLine + "<!-- more -->", text);
        }
    }
}
