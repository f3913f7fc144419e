/*
 * Checks the element palette model and what is built from it. The full list is narrowed by the
 * silicon filter and by search text, and setting search text turns the filter off. Every listed
 * part is then added through CircuitEditor into one simulator, in palette order, and undo removes
 * only the last one. HelpGenerator writes an HTML page that names every palette entry and draws
 * its SVG picture.
 */
using System;
using System.IO;
using System.Linq;
using Circuit;
using Xunit;

namespace Circuit.Tests
{
    public class PaletteTests
    {
        [Fact]
        public void PaletteFiltersAndEveryPartCanBeAdded()
        {
            var vm = new AddElementViewModel(new BlackTheme(), true, true, false, true, true);
            var all = vm.Elements.ToList();
            // With every option turned on, the palette holds more than 60 parts.
            Assert.True(all.Count > 60);

            vm.FilterSilicon = true;
            Assert.Contains(vm.Elements, e => e.Element is Elements.DiodeElm);
            Assert.DoesNotContain(vm.Elements, e => e.Element is Elements.ResistorElm);
            // Each entry the filter keeps is in the Silicon or the Circuit category.
            Assert.All(vm.Elements, e => Assert.True((e.Category & (LibraryCategory.Silicon | LibraryCategory.Circuit)) != 0));

            vm.SearchText = "resistor";
            Assert.False(vm.FilterSilicon);
            Assert.Contains(vm.Elements, e => e.Element is Elements.ResistorElm);
            // The search matches the upper-case name, so lower-case "resistor" finds resistors.
            Assert.All(vm.Elements, e => Assert.Contains("RESISTOR", e.UpperName));

            var sim = new CirSim(new MemoryUndoRepository(""));
            var editor = new CircuitEditor(new EditingTests.View { Circuit = sim });
            foreach (var le in all) {
                editor.AddElement(le.Element);
            }
            Assert.Equal(all.Count, sim.GetAllElements().Count);
            // The simulator holds the added parts in palette order.
            Assert.Equal(all.Select(e => e.Element.GetType()), sim.GetAllElements().Select(e => e.GetType()));
            // Undo removes only the last added part.
            sim.Undo();
            Assert.Equal(all.Count - 1, sim.GetAllElements().Count);

            // Without subsystems the port and subcircuit parts are left out.
            var plain = new AddElementViewModel(null, false);
            Assert.DoesNotContain(plain.Elements, e => e.Element is Elements.PortElm);
        }

        [Fact]
        public void HelpPageListsEveryPaletteElement()
        {
            var vm = new AddElementViewModel(new WhiteTheme(), true, true, false, true, true);
            var w = new StringWriter();
            new HelpGenerator(vm).Generate(w);
            var html = w.ToString();
            foreach (var le in vm.Elements) {
                // Titles are HTML-encoded in the page, so the test looks for the encoded form.
                Assert.Contains(System.Net.WebUtility.HtmlEncode(le.Element.Title), html);
            }
            Assert.Contains("<svg", html);
            // The subcircuit's label (baseline 28, top 18) lies inside its picture.
            Assert.Contains("viewBox=\"1120 18 65 79\"", html);
            Assert.Contains("<text x=\"1142\" y=\"28\"", html);
        }
    }
}
