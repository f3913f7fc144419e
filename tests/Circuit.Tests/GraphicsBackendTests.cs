using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Android.App;
using Android.Views;
using Circuit.Droid;
using CrossGraphics;
using CrossGraphics.Android;
using CrossGraphics.OpenGL;
using Xunit;

namespace Circuit.Tests
{
    [Collection("Host")]
    public class GraphicsBackendTests
    {
        const string Dump = SimulatorTests.Template + "x 100 100 200 100 0 24 hello\n";

        class CircuitContent : CanvasContent
        {
            public readonly CirSim Sim = SimulatorTests.Run(Dump);
            public readonly List<string> Log = new List<string>();
            public readonly List<CanvasTouch> Touches = new List<CanvasTouch>();
            public override void Draw(IGraphics g) => Sim.Draw(g);
            public override void TouchesBegan(CanvasTouch[] ts, CanvasKeys k) { Touches.AddRange(ts); Log.Add("began " + ts[0].TapCount); }
            public override bool TouchesMoved(CanvasTouch[] ts) { Log.Add("moved " + string.Join(",", ts.Select(t => Touches.IndexOf(t)))); return true; }
            public override void TouchesEnded(CanvasTouch[] ts) => Log.Add("ended " + Touches.IndexOf(ts[0]));
        }

        class Probe : AndroidGraphicsCanvas
        {
            public int Invalidations;
            public Probe() : base(Host.Current, null) { }
            public override void Invalidate() => Invalidations++;
        }

        class TouchView : View
        {
            public readonly AndroidCanvasTouchManager Touches = new AndroidCanvasTouchManager(6) { LocationFromViewLocationFunc = p => new PointF(p.X / 2, p.Y / 2) };
            public CanvasContent Content;
            public TouchView() : base(Host.Current) { }
            public override bool OnTouchEvent(MotionEvent e) => Touches.OnTouchEvent(e, Content);
        }

        static void Launch()
        {
            Host.Launch(typeof(HomeActivity));
        }

        static T Show<T>(T v) where T : View
        {
            v.Id = 4242;
            ((ViewGroup)Host.Current.Window.DecorView).AddView(v, new ViewGroup.LayoutParams(200, 100));
            Host.Wait(0);
            return v;
        }

        [Fact]
        public void CanvasDrawsItsContentSizesItAndRedrawsOnRequestOnlyWhenStarted()
        {
            Launch();
            var content = new CircuitContent();
            var canvas = Show(new Probe { Content = content });

            Assert.Equal(new RectangleF(0, 0, 200, 100), content.Frame);
            Assert.Contains("4242 Probe draws \"5V\" \"1kΩ\" \"hello\"", Host.Screen());

            var n = canvas.Invalidations;
            content.SetNeedsDisplay();
            Assert.Equal(n, canvas.Invalidations);
            canvas.Start();
            content.SetNeedsDisplay();
            Assert.Equal(n + 2, canvas.Invalidations);
            canvas.Stop();
            content.SetNeedsDisplay();
            Assert.Equal(n + 2, canvas.Invalidations);
        }

        [Fact]
        public void TouchesAreOnePerFingerWithDoubleTapsAndLongPresses()
        {
            Launch();
            var content = new CircuitContent();
            var view = Show(new TouchView { Content = content });
            var longClicks = 0;
            view.Touches.LongClick += (s, e) => longClicks++;

            Host.Touch(4242, MotionEventActions.Down, 100, 100);
            Host.Touch(4242, MotionEventActions.Down, 200, 200, 1);
            Host.Touch(4242, MotionEventActions.Move, 203, 200, 1);
            Host.Touch(4242, MotionEventActions.Move, 230, 200, 1);
            Host.Touch(4242, MotionEventActions.Up, 230, 200, 1);
            Host.Touch(4242, MotionEventActions.Up, 100, 100);
            var pinch = content.Touches[1];
            Assert.Equal(new PointF(200, 200), pinch.SuperCanvasPreviousLocation);
            Assert.Equal(new PointF(115, 100), pinch.CanvasLocation);
            Assert.NotEqual(content.Touches[0].Handle, pinch.Handle);
            Assert.DoesNotContain(content.Touches, t => t.Handle == System.IntPtr.Zero);

            Host.Touch(4242, MotionEventActions.Down, 50, 50);
            Host.Touch(4242, MotionEventActions.Up, 50, 50);
            Host.Touch(4242, MotionEventActions.Down, 55, 50);
            Host.Touch(4242, MotionEventActions.Up, 55, 50);
            Assert.Equal(new[] { "began 1", "began 1", "moved 1", "ended 1", "ended 0", "began 1", "ended 2", "began 2", "ended 3" }, content.Log);
            Assert.Equal(0, longClicks);

            Host.LongPress(4242);
            Assert.Equal(1, longClicks);
        }

        class Provider : IOpenGLRenderProvider
        {
            public IFontMetrics GetFontMetrics(Font font) => AndroidGraphics.GetFontMetrics(font);
            public IImage ImageFromFile(string path) => null;
        }

        [Fact]
        public void OpenGLDrawsACircuitAndItsStoreKeepsTheTexts()
        {
            var store = new AndroidShapeStore(Host.PackageName, "Test");
            var g = new OpenGLGraphics(store, new Provider());
            g.BeginDrawing(2);
            g.Clear(Colors.White);
            new CircuitContent().Draw(g);
            g.EndDrawing();
            store.Save();

            var file = Path.Combine(Host.StorageRoot, "Android", "data", Host.PackageName, "cache", "Test.shapes");
            Assert.Contains("hello", File.ReadAllText(file));
        }
    }
}
