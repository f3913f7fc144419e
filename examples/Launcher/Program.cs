// The start: runs the app on the Android host stand-in. Sets up the device's storage folder (first argument,
// default a folder under the system temp directory), launches the activity marked MainLauncher, then reads
// one command per line from standard input and prints the screen after each.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Views;

static class Program
{
	const string Help = "commands: click <id> | item <id> <pos> | longpress <id> [<pos>] | menu <itemId> | text <id>|<id>[<pos>] <text> | ok | cancel | choose <n>"
		+ " | back | up | touch <id> down|move|up <x> <y> [<finger>] | tilt <x> <y> <z> | mic <hz> <amplitude> <ms> | wait <ms> | quit";

	static int Main(string[] args)
	{
		Host.StorageRoot = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "circuit-device");
		var main = Assembly.Load("Circuit").GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
		if (main == null) {
			Console.Error.WriteLine("The build holds no activity marked MainLauncher.");
			return 1;
		}
		Console.WriteLine("storage: " + Host.StorageRoot);
		Console.WriteLine(Help);
		Host.Launch(main);
		Console.WriteLine(Host.Screen());
		string line;
		while (Host.Current != null && (line = Console.ReadLine()) != null) {
			var w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (w.Length == 0) continue;
			if (w[0] == "quit") break;
			try {
				Run(w, line.TrimStart().Split(' ', 3));
			} catch (Exception e) when (!(e is OutOfMemoryException)) {
				Console.WriteLine("! " + (e is TargetInvocationException ? e.InnerException : e).Message);
			}
			Console.WriteLine(Host.Screen());
		}
		// Like a device ending the app's process: simulation threads still running end with it.
		Environment.Exit(0);
		return 0;
	}

	/// <summary>w: the line's words; text: the first two words and the rest of the line as typed.</summary>
	static void Run(string[] w, string[] text)
	{
		string Arg(int i) => i < w.Length ? w[i] : throw new ArgumentException(Help);
		float F(int i) => float.Parse(Arg(i), CultureInfo.InvariantCulture);
		switch (w[0]) {
		case "click": Host.Click(Host.IdOf(Arg(1))); break;
		case "item": Host.Item(Host.IdOf(Arg(1)), int.Parse(Arg(2))); break;
		case "longpress": Host.LongPress(Host.IdOf(Arg(1)), w.Length > 2 ? int.Parse(w[2]) : -1); break;
		case "menu": Host.Menu(Host.IdOf(Arg(1))); break;
		case "text":
			var at = Arg(1).Split('[', ']');
			Host.Text(Host.IdOf(at[0]), text.Length > 2 ? text[2] : "", at.Length > 1 ? int.Parse(at[1]) : -1);
			break;
		case "ok": Host.Ok(); break;
		case "cancel": Host.Cancel(); break;
		case "choose": Host.Choose(int.Parse(Arg(1))); break;
		case "back": Host.Back(); break;
		case "up": Host.Up(); break;
		case "touch":
			var action = Arg(2) == "down" ? MotionEventActions.Down : w[2] == "move" ? MotionEventActions.Move : w[2] == "up" ? MotionEventActions.Up : throw new ArgumentException(Help);
			Host.Touch(Host.IdOf(Arg(1)), action, F(3), F(4), w.Length > 5 ? int.Parse(w[5]) : 0);
			break;
		case "tilt": Host.Tilt(F(1), F(2), F(3)); break;
		case "mic": Host.Sound(F(1), F(2), int.Parse(Arg(3))); break;
		case "wait": Host.Wait(int.Parse(Arg(1))); break;
		default: throw new ArgumentException(Help);
		}
	}
}
