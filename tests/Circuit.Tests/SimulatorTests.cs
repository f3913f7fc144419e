/*
 * Provides the helpers the other test classes use to build and run circuits from dump text, plus
 * tests of the core simulator. Those tests cover solving simple circuits, formulas in dependent
 * sources and in Expression.Parse, switches, error reporting, the log server, and whether every
 * palette part dumps back the same line. A dump is a settings line, a scope line (empty in
 * Header), and one line per element. Run reads it into a fresh simulator with no circuit storage,
 * steps it, and fails on any simulator error.
 */
using System;
using System.Linq;
using Circuit;
using Circuit.Elements;
using Xunit;

namespace Circuit.Tests
{
    public class SimulatorTests
    {
        /// <summary>
        /// A 5 V source and a 1k resistor wired in a loop and grounded; the test below compares
        /// DumpCircuit with this exact text, so its spacing, including the trailing space on the
        /// source line, must match what the simulator writes.
        /// </summary>
        public const string Template =
            "$ 1 32 0.00390625 0 5 50 White 1024 1024 false\n" +
            "\n" +
            "v 448 320 448 256 0 0 1 5 0 0 0.5 \n" +
            "r 576 256 576 320 0 1000\n" +
            "w 576 320 576 352 0\n" +
            "w 576 352 448 352 0\n" +
            "w 448 352 448 320 0\n" +
            "w 576 256 576 224 0\n" +
            "w 576 224 448 224 0\n" +
            "w 448 224 448 256 0\n" +
            "g 448 352 448 416 0\n";

        /// <summary>The settings line, at the given time step, and the empty scope line that start a dump.</summary>
        public static string Header(double timeStep) => "$ 1 32 " + CircuitElm.DV(timeStep) + " 0 5 50 White 1024 1024 false\n\n";

        /// <summary>
        /// Steps once by default; a step count of 0 only reads the dump and checks for errors.
        /// </summary>
        public static CirSim Run(string dump, int steps = 1)
        {
            var sim = new CirSim(new NoCircuitRepo());
            sim.ReadDump(dump);
            Step(sim, steps);
            return sim;
        }

        /// <summary>Runs the given number of steps, which must leave no error.</summary>
        public static void Step(CirSim sim, int steps)
        {
            for (int i = 0; i < steps; i++) {
                sim.Update(true);
            }
            // Checked only after the last step, so a passing error message is missed if a later
            // step clears it.
            Assert.False(sim.HasError, sim.ErrorMessage);
        }

        public static T Elm<T>(CirSim sim, int i = 0) where T : CircuitElm
        {
            // The i-th element of type T in dump order; ElementAt throws if there are fewer.
            return sim.GetAllElements().OfType<T>().ElementAt(i);
        }

        [Fact]
        public void TemplateCircuitDrivesFiveMilliampsAndDumpsItselfBack()
        {
            var sim = Run(Template);
            // 5 V / 1000 ohms = 5 mA.
            Assert.Equal(0.005, Elm<ResistorElm>(sim).getCurrent(), 9);
            Assert.Equal(5, Elm<VoltageElm>(sim).getVoltageDiff(), 9);
            Assert.Equal(Template, sim.DumpCircuit());
        }

        [Fact]
        public void DividerGivesItsMidVoltage()
        {
            var sim = Run(Header(0.001) +
                "R 0 0 0 -64 0 0 1 10 0 0 0.5 \n" +
                "r 0 0 0 64 0 1000\n" +
                "r 0 64 0 128 0 3000\n" +
                "g 0 128 0 192 0\n");
            // 10 V across 1k + 3k gives 2.5 mA, which drops 2.5 V across the 1k.
            Assert.Equal(2.5, Elm<ResistorElm>(sim).getVoltageDiff(), 9);
            Assert.Equal(2.5e-3, Elm<ResistorElm>(sim, 1).getCurrent(), 9);
        }

        [Fact]
        public void AcSourceFollowsItsSine()
        {
            var sim = Run(Header(0.001) +
                "v 0 64 0 0 0 1 50 2 0 0 0.5 \n" +
                "r 0 0 64 0 0 100\n" +
                "w 64 0 64 64 0\n" +
                "w 64 64 0 64 0\n" +
                "g 0 64 0 128 0\n", 5);
            // After five steps of 1 ms the resistor follows the 2 V, 50 Hz sine at the current
            // time.
            double t = sim.SimTime;
            Assert.Equal(2 * Math.Sin(2 * Math.PI * 50 * t), Elm<ResistorElm>(sim).getVoltageDiff(), 6);
        }

        [Fact]
        public void DependentSourceFollowsItsFormula()
        {
            // The formula is escaped so that it stays one field of the space-separated line;
            // eleven steps of 0.01 s put t near 0.11.
            var sim = Run(Header(0.01) +
                "v 0 64 0 0 0 6 1 5 0 0 0.5 " + Uri.EscapeDataString("2*t+1") + "\n" +
                "r 0 0 64 0 0 100\n" +
                "w 64 0 64 64 0\n" +
                "w 64 64 0 64 0\n" +
                "g 0 64 0 128 0\n", 11);
            Assert.Equal(2 * sim.SimTime + 1, Elm<ResistorElm>(sim).getVoltageDiff(), 6);
            // A minus after an element reference is subtraction; after a number's exponent it is
            // the exponent's sign.
            var r = Elm<ResistorElm>(sim);
            r.Name = "R1";
            var elms = new System.Collections.Generic.List<CircuitElm> { r };
            var inv = System.Globalization.CultureInfo.InvariantCulture;
            Assert.Equal(r.getVoltageDiff() - 1, Expression.Parse("R1.vd-1", elms, inv).Eval(0), 9);
            // With r as the only element in the list, E0.2 reads the same voltage difference as
            // R1.vd.
            Assert.Equal(r.getVoltageDiff() - 1, Expression.Parse("E0.2-1", elms, inv).Eval(0), 9);
            Assert.Equal(1.5e-3, Expression.Parse("1.5e-3", elms, inv).Eval(0), 12);
        }

        [Fact]
        public void FormulaWithAnUnknownNameFails()
        {
            var inv = System.Globalization.CultureInfo.InvariantCulture;
            Assert.Null(Expression.Parse("-foo", null, inv));
            // An unknown name fails the parse even inside a function's arguments.
            Assert.Null(Expression.Parse("max(foo,5)", null, inv));
        }

        [Fact]
        public void FormulaWithTokensLeftOverFails()
        {
            var inv = System.Globalization.CultureInfo.InvariantCulture;
            // A second ^ or a trailing minus leaves tokens unparsed, which gives null; with
            // parentheses, (2^3)^2 = 64.
            Assert.Null(Expression.Parse("2^3^2", null, inv));
            Assert.Null(Expression.Parse("5-", null, inv));
            Assert.Equal(64, Expression.Parse("(2^3)^2", null, inv).Eval(0));
        }

        [Fact]
        public void SwitchOpensAndClosesItsBranch()
        {
            var sim = Run(Header(0.01) +
                "R 0 0 0 -64 0 0 1 10 0 0 0.5 \n" +
                "s 0 0 0 64 0 0 false\n" +
                "r 0 64 0 128 0 100\n" +
                "g 0 128 0 192 0\n");
            // The switch starts closed, so 10 V / 100 ohms = 0.1 A.
            Assert.Equal(0.1, Elm<ResistorElm>(sim).getCurrent(), 9);
            var sw = Elm<SwitchElm>(sim);
            sw.toggle(new CircuitElm[] { sw });
            // SetNeedsAnalysis makes the next update use the opened switch.
            sim.SetNeedsAnalysis();
            sim.Update(true);
            Assert.False(sim.HasError);
            Assert.Equal(0, Elm<ResistorElm>(sim).getCurrent(), 9);
        }

        [Fact]
        public void ErrorsAreReported()
        {
            string message = null;
            var sim = new CirSim(new NoCircuitRepo());
            sim.Error += (s, e) => message = e.Message;
            // With no ground element, the Error event carries "No ground!".
            sim.ReadDump(Header(0.01) + "v 0 64 0 0 0 0 1 5 0 0 0.5 \nr 0 0 0 64 0 100\n");
            sim.Update(true);
            Assert.True(sim.HasError);
            Assert.Equal("No ground!", message);

            // A wire straight across the source's terminals makes it the element named by
            // ErrorElement.
            sim.ReadDump(Header(0.01) + "v 0 64 0 0 0 0 1 5 0 0 0.5 \nw 0 0 0 64 0\ng 0 64 0 128 0\n");
            sim.Update(true);
            Assert.True(sim.HasError);
            Assert.IsType<VoltageElm>(sim.ErrorElement);

            // Parallel wires and a second ground on a grounded node are no loop.
            Run(Header(0.01) + "v 0 64 0 0 0 0 1 5 0 0 0.5 \nr 0 0 64 0 0 100\n" +
                "w 64 0 64 64 0\nw 64 0 64 64 0\nw 64 64 0 64 0\ng 0 64 0 128 0\ng 64 64 64 128 0\n");
            // An LED straight across a source is badly scaled, not singular.
            Run(Header(0.00390625) + "v 256 352 256 256 0 0 40 5 0 0 0.5\n162 256 256 256 352 0 2.1\ng 256 352 256 416 0\n", 20);
        }

        [Fact]
        public void LogServerServesAFileStillBeingWrittenAndAnswersABadIdWithNotFound()
        {
            // Port 0 asks the system for a free port, and the listener is stopped so LogServer can
            // bind to that port.
            var free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            free.Start();
            var port = ((System.Net.IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            var server = new LogServer();
            server.Start(port);
            // Skipping the proxy sends the localhost requests straight to the server.
            using var http = new System.Net.Http.HttpClient(new System.Net.Http.HttpClientHandler { UseProxy = false }) { Timeout = TimeSpan.FromSeconds(10) };
            using var log = server.LogFile("run.txt");
            log.Write(new byte[] { 65, 66 });
            log.Flush();
            // The first log file has id 0; flushing makes "AB" readable while the file is still
            // open.
            Assert.Equal("AB", http.GetStringAsync("http://localhost:" + port + "/files/0/run.txt").Result);
            // An id that is not a number gets 404.
            Assert.Equal(System.Net.HttpStatusCode.NotFound, http.GetAsync("http://localhost:" + port + "/files/x/run.txt").Result.StatusCode);
        }

        [Fact]
        public void EveryPaletteChipAndFactoryPartDumpsAndReloadsTheSame()
        {
            var sim = new CirSim(new NoCircuitRepo());
            // The dump line of every palette part at its default settings.
            var parts = new AddElementViewModel().Elements.Select(e => e.Element.dump()).ToList();
            // Each chip a chip part offers: the name before the first space of its "IC" choice.
            foreach (var chip in new[] { "274 0 0 0 64 0", "275 0 0 0 64 0", "278 0 0 0 64 0" }) {
                // Edit info 2 of each chip part holds a choice list, and the first word of each
                // item is appended to the chip's line.
                parts.AddRange(ElementFactory.Create(sim, chip).getEditInfo(2).Choice.Items.Select(c => chip + " " + c.Split(' ')[0]));
            }
            parts.AddRange(new[] { "w 0 0 64 0 0", "228 0 0 128 0 1 15 0 100000", "242 0 0 0 64 0 " + Uri.EscapeDataString("void setup()\n{\n}") });
            foreach (var line in parts) {
                var e = ElementFactory.Create(sim, line);
                // Each line must read and dump back to exactly the same text.
                Assert.Equal(line, e.dump());
                sim.AddElement(e);
            }
            // Draws every added part once, through graphics that produce no output.
            sim.Draw(new CrossGraphics.NullGraphics());
            // An unknown chip name falls back to the default chip.
            Assert.Equal("274 0 0 0 64 0 7400", ElementFactory.Create(sim, "274 0 0 0 64 0 ?").dump());
            // Names survive a dump and read, as expressions refer to them.
            var named = new CirSim(new NoCircuitRepo());
            named.ReadDump(Template);
            // A name with a space must survive the dump and read.
            named.GetAllElements()[1].Name = "R 1";
            var text = named.DumpCircuit();
            named.ReadDump(text);
            Assert.Equal("R 1", named.GetAllElements()[1].Name);
            Assert.Equal(text, named.DumpCircuit());
        }
    }
}
