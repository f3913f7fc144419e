/*
 * Drives the circuit chooser screen through Host and checks what it shows and what it leaves on
 * disk. Each test first calls Launch, which empties the storage folder, can write one circuit file
 * from SimulatorTests.Template under the circuits root, and opens ChooseCircuitActivity. The test
 * then presses rows, menus, dialog buttons and drawer rows, and compares the title, the list
 * labels read off the rendered screen, and the files under root. Launch must run before anything
 * else in a test, because it fills the root field that every path is built from. The "Host"
 * collection keeps xUnit from running these tests in parallel with others in that collection,
 * which share the same static Host state.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Android.App;
using Android.Content;
using Circuit.Droid;
using Xunit;

namespace Circuit.Tests
{
    // The stand-in's storage folder, set once before the app reads it (its circuits root is fixed from then on).
    static class Storage
    {
        /// <summary>
        /// xUnit never calls this; it runs once when the test module loads, ahead of any test,
        /// which is what puts the path in place before the app's first read.
        /// </summary>
        [ModuleInitializer]
        internal static void Set() => Host.StorageRoot = Path.Combine(AppContext.BaseDirectory, "device");

        /// <summary>Empties the storage folder, so that a test sees only its own files.</summary>
        public static void Clear() { if (Directory.Exists(Host.StorageRoot)) Directory.Delete(Host.StorageRoot, true); }
    }

    // The file browser and its drawer, driven on the host stand-in, each test on an emptied storage folder.
    [Collection("Host")]
    public class FileScreenTests
    {
        /// <summary>
        /// Circuits root read by Launch after the folder is cleared; every expected file path in
        /// these tests is combined from it.
        /// </summary>
        string root;

        void Launch(string file = null)
        {
            // Clearing first means no file from an earlier test shows up in the list.
            Storage.Clear();
            root = CircuitFolderReference.RootFolderPath;
            if (file != null) {
                // Creates any folders in the relative path, so "Projects/Sub/Amp.cir" makes
                // root/Projects/Sub before the file is written.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(root, file)));
                File.WriteAllText(Path.Combine(root, file), SimulatorTests.Template);
            }
            Host.Launch(typeof(ChooseCircuitActivity));
        }

        /// <summary>
        /// Collects the quoted text of every "label TextView" entry in the screen text and joins
        /// them with commas in screen order, so a root holding only the Examples and Projects
        /// folders gives "Examples,Projects", and an empty list gives "".
        /// </summary>
        static string Grid() => string.Join(",", Regex.Matches(Host.Screen(), "label TextView \"([^\"]*)\"").Select(m => m.Groups[1].Value));

        /// <summary>
        /// Null once no activity is open, as after Back from the root list.
        /// </summary>
        static string Title => Host.Current?.Title;

        /// <summary>
        /// Long-presses the given row of the list, counted from 0 as shown, then picks the item
        /// from the menu that opens.
        /// </summary>
        static void Context(int row, int item) { Host.LongPress(Resource.Id.listView1, row); Host.Menu(item); }

        [Fact]
        public void BrowsesIntoSubfoldersAndOutWithUpAndBack()
        {
            Launch(file: "Projects/Sub/Amp.cir");
            // The launch itself puts an Examples folder in the root, so Projects is row 1.
            Assert.Equal(("Circuits", "Examples,Projects"), (Title, Grid()));
            Host.Item(Resource.Id.listView1, 1);
            Assert.Equal(("Projects", "Sub"), (Title, Grid()));
            Host.Item(Resource.Id.listView1, 0);
            // Each folder opens as its own activity, so the root, Projects and Sub make three.
            Assert.Equal(("Sub", "Amp", 3), (Title, Grid(), Host.Activities.Count));
            Host.Up();
            Assert.Equal("Projects", Title);
            Host.Back();
            Assert.Equal("Circuits", Title);
            Host.Back();
            // Back from the root list closes the last activity.
            Assert.Null(Host.Current);
        }

        [Fact]
        public void DrawerRestoresTheExamplesThatALaunchLeavesAlone()
        {
            Launch();
            var edited = Path.Combine(root, "Examples", "Switch.cir");
            File.WriteAllText(edited, "mine");
            // A second launch finds the edited example and keeps its content.
            Host.Launch(typeof(ChooseCircuitActivity));
            Assert.Equal("mine", File.ReadAllText(edited));

            // Row 0 is the Examples folder; confirming the delete leaves the list empty.
            Context(0, Resource.Id.menu_delete);
            Host.Ok();
            Assert.Equal("", Grid());
            Host.Up();
            // Drawer row 2 brings Examples back, closes the drawer, and rewrites Switch.cir to
            // match the copy in the assets folder.
            Host.Item(Resource.Id.left_drawer, 2);
            Assert.DoesNotContain("drawer open", Host.Screen());
            Assert.Equal("Examples", Grid());
            Assert.Equal(File.ReadAllText(Path.Combine(Host.AssetsFolder, "Examples", "Switch.cir")), File.ReadAllText(edited));
        }

        [Fact]
        public void NewButtonCreatesACircuitAndOpensIt()
        {
            Launch();
            Host.Click(Resource.Id.button1);
            Assert.IsType<EditCircuitActivity>(Host.Current);
            Assert.Equal("Circuit", Title);
            // The new file holds a settings line starting with "$ ", and the editor is titled with
            // the file's name.
            Assert.StartsWith("$ ", File.ReadAllText(Path.Combine(root, "Circuit.cir")));
            Host.Back();
            Assert.Contains("Circuit", Grid().Split(','));
        }

        [Fact]
        public void CreatesRenamesAndDeletesFoldersAndIgnoresBadNames()
        {
            Launch();
            // An empty name, one with a dot, and one with a star each close the dialog on OK
            // without making a folder; the count of two folders below confirms that.
            foreach (var bad in new[] { "", "a.b", "a*" }) {
                Host.Menu(Resource.Id.menu_new_folder);
                Host.Text(Resource.Id.txtFolderName, bad);
                Host.Ok();
                Assert.Null(Host.Dialog);
            }
            Host.Menu(Resource.Id.menu_new_folder);
            Host.Text(Resource.Id.txtFolderName, "Projects");
            Host.Ok();
            Assert.Equal("Examples,Projects", Grid());
            Assert.Equal(2, Directory.GetDirectories(root).Length);

            Context(1, Resource.Id.menu_rename);
            // OK with the name unchanged keeps the folder as it was.
            Host.Ok();
            Assert.Equal("Examples,Projects", Grid());
            Context(1, Resource.Id.menu_rename);
            // Renaming to a name already taken appends " 1".
            Host.Text(Resource.Id.txtName, "Examples");
            Host.Ok();
            Assert.Equal("Examples,Examples 1", Grid());
            Context(1, Resource.Id.menu_rename);
            // Spaces around the typed name are dropped.
            Host.Text(Resource.Id.txtName, " Work ");
            Host.Ok();
            Assert.Equal("Examples,Work", Grid());
            // A file inside makes the later delete remove a folder that is not empty.
            File.WriteAllText(Path.Combine(root, "Work", "a.cir"), "");

            Context(1, Resource.Id.menu_delete);
            Assert.Contains("dialog \"Are you sure you wish to delete the folder 'Work'?", Host.Screen());
            Host.Cancel();
            Assert.True(Directory.Exists(Path.Combine(root, "Work")));
            Context(1, Resource.Id.menu_delete);
            Host.Ok();
            Assert.Equal("Examples", Grid());
            Assert.False(Directory.Exists(Path.Combine(root, "Work")));
        }

        [Fact]
        public void RenamesDuplicatesAndDeletesACircuitAfterConfirming()
        {
            Launch(file: "Amp.cir");
            var dump = File.ReadAllText(Path.Combine(root, "Amp.cir"));
            // Row 1 is Amp, since Examples is row 0; the copy gets " Copy" added to the name and
            // the same content.
            Context(1, Resource.Id.menu_duplicate);
            Assert.Equal(dump, File.ReadAllText(Path.Combine(root, "Amp Copy.cir")));
            // The rename leaves Amp Copy in place and removes Amp.cir, so row 2 here is the
            // original Amp; its content goes to Bias.icircuit, not Bias.cir.
            Context(2, Resource.Id.menu_rename);
            Host.Text(Resource.Id.txtName, "Bias");
            Host.Ok();
            Assert.Equal("Examples,Amp Copy,Bias", Grid());
            Assert.Equal(dump, File.ReadAllText(Path.Combine(root, "Bias.icircuit")));
            Assert.False(File.Exists(Path.Combine(root, "Amp.cir")));

            Context(1, Resource.Id.menu_delete);
            Assert.Contains("dialog \"Are you sure you wish to delete 'Amp Copy'?", Host.Screen());
            Host.Cancel();
            Assert.Equal("Examples,Amp Copy,Bias", Grid());
            Context(1, Resource.Id.menu_delete);
            Host.Ok();
            Assert.Equal("Examples,Bias", Grid());
        }

        [Fact]
        public void ViewDumpInspectsTheFileAndSavesItsEdits()
        {
            Launch(file: "Amp.cir");
            Context(1, Resource.Id.menu_view_dump);
            Assert.Equal(("InspectActivity", "Amp"), (Host.Current.GetType().Name, Title));
            Assert.Contains("\"Voltage Range (V)\"  EditText \"5\"", Host.Screen());
            // Index 3 of the inspect list is the voltage range shown as 5; Back saves the edit, so
            // the 5 in the template's settings line becomes 12.
            Host.Text(Resource.Id.InspectListView, "12", 3);
            Host.Back();
            Assert.Equal("Circuits", Title);
            Assert.StartsWith("$ 1 32 0.00390625 0 12 ", File.ReadAllText(Path.Combine(root, "Amp.cir")));
        }

        [Fact]
        public void DrawerOpenCircuitRowReopensTheLastCircuit()
        {
            Launch(file: "Amp.cir");
            Host.Up();
            // With the drawer open, row 1 opens Amp, the only circuit in the root, in the editor.
            Host.Item(Resource.Id.left_drawer, 1);
            Assert.Equal(("EditCircuitActivity", "Amp"), (Host.Current.GetType().Name, Title));
            Host.Back();
        }

        [Fact]
        public void DrawerRowsSendTheManualAndSupportUrls()
        {
            // The e-mail branch of the drawer's handler has no row, so it cannot be reached.
            Launch();
            Host.Up();
            Assert.Contains("drawer open", Host.Screen());
            // Row 0 is the drawer's header and cannot be pressed.
            Assert.Throws<InvalidOperationException>(() => Host.Item(Resource.Id.left_drawer, 0)); // the header
            // Rows 3 and 4 each send a view intent, which Host records in Sent.
            Host.Item(Resource.Id.left_drawer, 3);
            Assert.Equal((Intent.ActionView, "http://manual.example/usermanual"), (Host.Sent.Last().Action, Host.Sent.Last().Data.ToString()));
            Host.Item(Resource.Id.left_drawer, 4);
            Assert.Equal("http://support.example", Host.Sent.Last().Data.ToString());
            // A second Up closes the drawer.
            Host.Up();
            Assert.DoesNotContain("drawer open", Host.Screen());
        }
    }
}
