/*
 * Extension helpers on IApp: Bounce waits off the foreground and then runs an action back on it,
 * and each Is* check compares UserInterfaceIdiom with one idiom.
 */
using System;
using System.Threading;

namespace Circuit
{
    public static class AppEx
    {
        public static void Bounce(this IApp app, TimeSpan sleep, Action action)
        {
            // Thread.Sleep blocks only the background worker, and action then runs through
            // BeginForeground.
            app.BeginBackground (() => {
                Thread.Sleep (sleep);
                app.BeginForeground (() => action ());
            });
        }

        public static bool IsPhone(this IApp app)
        {
            return app.UserInterfaceIdiom == UserInterfaceIdiom.Phone;
        }
        public static bool IsPad(this IApp app)
        {
            return app.UserInterfaceIdiom == UserInterfaceIdiom.Pad;
        }
        public static bool IsDesktop(this IApp app)
        {
            return app.UserInterfaceIdiom == UserInterfaceIdiom.Desktop;
        }
    }
}
