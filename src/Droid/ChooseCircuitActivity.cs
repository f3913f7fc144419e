/*
 * Android screen that lists the circuit files and folders in one folder under the app's Circuits
 * storage, or the bundled example assets, and lets the user open, create, rename, duplicate,
 * delete and inspect them. Opening a folder starts another instance of this activity with a
 * RelativePath extra. A child that finishes with Ok and an AbsolutePath extra makes its parent
 * open that circuit. RefreshList runs on every resume and resets _canManageFiles and _fullPath,
 * which the new-file button, the menus and NewFile all read. The side drawer is only set up on the
 * root screen. CircuitFolderReference turns a folder's absolute path into the path from the
 * Circuits segment down.
 */
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Java.IO;
using Android.Support.V4.Widget;
using Uri = Android.Net.Uri;

namespace Circuit.Droid
{
	/// <summary>
	/// MainLauncher makes this the entry screen. SingleTop delivers a launch intent to the existing
	/// copy when that copy is already on top of the task, instead of stacking a new one.
	/// </summary>
	[Activity(Label = "iCircuit", MainLauncher = true, LaunchMode = Android.Content.PM.LaunchMode.SingleTop, Theme="@style/AccentedTheme")]
	public class ChooseCircuitActivity : BaseActivity
	{
		/// <summary>
		/// Created in OnCreate and refilled by each RefreshList. Click and context-menu positions
		/// index into it, so they always refer to the list as last loaded.
		/// </summary>
		private FilesAdapter ListAdapter;

		/// <summary>
		/// False only while the bundled examples are listed. In that state the new-file button, the
		/// New Folder menu item and the context menus are hidden. It stays true until the first
		/// RefreshList.
		/// </summary>
		private bool _canManageFiles = true;
		/// <summary>
		/// Absolute folder that NewFile and CreateFolder write into. It is empty for the examples
		/// listing.
		/// </summary>
		private string _fullPath = "";

		protected override int LayoutResource {
			get {
				return Resource.Layout.ChooseCircuit;
			}
		}

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			SupportActionBar.SetDisplayHomeAsUpEnabled (true);
			SupportActionBar.SetHomeButtonEnabled (true); 

			// Only the first instance to be created sets this type-level value; later instances
			// leave it as it is.
			if (CircuitFileReference.Assets == null) {
				CircuitFileReference.Assets = Assets;
			}

			// A missing extra means the launcher started this screen, so it shows the root
			// Circuits folder. Subfolder screens get the extra from the item click handler below.
			var relPath = Intent.GetStringExtra ("RelativePath") ?? "Circuits";
			var isRoot = relPath == "Circuits";

			// The examples are copied only while their folder is missing, so edits to them survive
			// a launch; the drawer's "Restore Examples" copies them again.
			if (isRoot && !ExamplesFolderExists()) {
				RestoreExamples ();
			}

			// The drawer is looked up on every screen, but its list, adapter and toggle are built
			// only at the root. Elsewhere it is locked closed so it can't be swiped open.
			drawer = FindViewById<DrawerLayout>(Resource.Id.drawer_layout);
			if (isRoot) {
				drawerList = FindViewById<ListView>(Resource.Id.left_drawer);
				// If binding the drawer items throws, the error is logged and the screen works
				// without them. The action passed in copies the examples again, reloads the list
				// so they show, and then closes the drawer.
				try {
					HomeActivity.BindAdapter(this, drawerList, () => {
						RestoreExamples();
						RefreshList();
						if (drawer != null) {
							drawer.CloseDrawer(drawerList);
						}
					});
				} catch (Exception ex) {
					Log.Error (ex);
				}
				drawerToggle = new MyActionBarDrawerToggle(this, drawer, Toolbar, Resource.String.drawer_open, Resource.String.drawer_close);
				// Invalidating the options menu makes OnCreateOptionsMenu run again each time the
				// drawer opens or closes.
				drawerToggle.DrawerOpened += (a, b) => {
					InvalidateOptionsMenu(); //on drawer open	
				};
				drawerToggle.DrawerClosed += (a, b) => {
					InvalidateOptionsMenu();
				};
				drawer.SetDrawerListener (drawerToggle);

			} else {
				drawer.SetDrawerLockMode (DrawerLayout.LockModeLockedClosed);
			}

			var button = FindViewById<Button> (Resource.Id.button1);
			button.Click += (sender, e) => {
				NewFile ();
			};

			var list = FindViewById<GridView> (Resource.Id.listView1);
			list.TextFilterEnabled = true;
			// A folder opens a new instance of this screen for its RelativePath and waits for a
			// result. A file opens in the editor. Any other entry starts a new file.
			list.ItemClick += (sender, e) => {
				var item = ListAdapter[e.Position];
				if (item is CircuitFolderReference) {
					var folder = (CircuitFolderReference)item;
					var i = new Intent (this, typeof (ChooseCircuitActivity));
					i.PutExtra ("RelativePath", folder.RelativePath);
					StartActivityForResult (i, FolderRequestCode);
				} else if (item is CircuitFileReference) {
					var file = (CircuitFileReference)item;
					OpenCircuit (file);
				} else {
					NewFile ();
				}
			};

			// No items are loaded here. Android calls OnResume after OnCreate, and OnResume fills
			// the adapter through RefreshList.
			ListAdapter = new FilesAdapter (this);
			list.Adapter = ListAdapter;

			// Registering the list makes a long press on an item call OnCreateContextMenu.
			RegisterForContextMenu (list);
		}

		protected override void OnPostCreate (Bundle savedInstanceState)
		{
			base.OnPostCreate (savedInstanceState);
			// The toggle is null off the root screen. At the root, SyncState makes the toolbar
			// icon match the drawer state restored with the activity.
			if (drawerToggle != null) drawerToggle.SyncState();
		}
		public override void OnConfigurationChanged (Android.Content.Res.Configuration newConfig)
		{
			base.OnConfigurationChanged (newConfig);
			if (drawerToggle != null) drawerToggle.OnConfigurationChanged(newConfig);
		}

		/// <summary>
		/// A file entry that only carries a display name; ToString returns that name.
		/// </summary>
		class NewCircuitRef : IFileReference
		{
			public string Name { get; set; }
			public override string ToString ()
			{
				return Name;
			}
		}

		MyActionBarDrawerToggle drawerToggle = null;
		DrawerLayout drawer = null;
		ListView drawerList = null;

		protected override void OnResume () {
			base.OnResume ();
			// Reloading on every resume picks up files changed while another screen was on top.
			RefreshList ();
		}

		/// <summary>
		/// Tags folder-screen launches. Its value only has to match between StartActivityForResult
		/// and the check in OnActivityResult.
		/// </summary>
		const int FolderRequestCode = 242;

		protected override void OnActivityResult (int requestCode, Result resultCode, Intent data)
		{
			// Cancelled results and other request codes do nothing.
			if (resultCode == Result.Ok && requestCode == FolderRequestCode) {
				var absPath = data.GetStringExtra ("AbsolutePath");
				OpenCircuit (FileManager.GetCachedFileReference (absPath));
			}
		}

		/// <summary>
		/// The cached thumbnail is cleared first, so the next list draw does not reuse the old one.
		/// Then the editor gets only the file's absolute path.
		/// </summary>
		void OpenCircuit (CircuitFileReference f) {
			FilesAdapter.Thumbs.InvalidateThumbnail(f);
			var i = new Intent (this, typeof (EditCircuitActivity));
			i.PutExtra ("AbsolutePath", f.AbsolutePath);
			StartActivity (i);
		}

		/// <summary>
		/// Any exception while resolving or checking the path counts as "missing", which makes
		/// OnCreate restore the examples.
		/// </summary>
		bool ExamplesFolderExists () {
			try {
				var examplesPath = System.IO.Path.Combine ("Circuits", "Examples");
				return System.IO.Directory.Exists (FileManager.GetAbsolutePath (examplesPath, this));
			}
			catch (System.Exception ex) {
				Log.Error (ex);
				return false;
			}
		}

		/// <summary>
		/// Copies every Examples asset into Circuits/Examples. FileMode.Create overwrites a file of
		/// the same name, and other files in the folder are left alone. A failure on one file is
		/// logged and the loop goes on. A failure listing the assets or creating the folder is
		/// logged, and nothing is copied.
		/// </summary>
		void RestoreExamples () {
			try {
				// A null list becomes empty, in which case only the folder is created.
				var assetList = Assets.List ("Examples") ?? new string[0];
				var examplesPath = System.IO.Path.Combine ("Circuits", "Examples");
				var absExamplesPath = FileManager.GetAbsolutePath(examplesPath, this);
				if (!System.IO.Directory.Exists (absExamplesPath)) {
					System.IO.Directory.CreateDirectory (absExamplesPath);
				}
				var thumbService = FilesAdapter.Thumbs;
				foreach (var f in assetList) {
					try {
						var destPath = System.IO.Path.Combine (absExamplesPath, f);
						// Asset paths are joined with '/' by hand rather than through
						// Path.Combine.
						using (var src = Assets.Open ("Examples/" + f)) {
							using (var dest = new System.IO.FileStream (destPath, FileMode.Create)) {
								src.CopyTo (dest);
							}
						}
						// When no thumbnail service exists, the copy still happens and only the
						// invalidation is skipped.
						if (thumbService != null) {
							thumbService.InvalidateThumbnail (FileManager.GetCachedFileReference (destPath));
						}
						System.Console.WriteLine (destPath);
					}
					catch (Exception ex) {
						Log.Error (ex);
						//no need to do anything
					}
				}
			}
			catch (Exception ex) {
				Log.Error (ex);
				//no need to do anything
			}
		}

		void RefreshList() {			
			// The RelativePath extra is read again here, so the list always shows the folder this
			// screen was launched for.
			var relPath = Intent.GetStringExtra ("RelativePath") ?? "Circuits";

			var files = new List<IFileReference>();
			var title = "";

			// The examples listing reads names straight from the bundled assets, sorted by name.
			// Assets can't be written, so file management is turned off.
			if (relPath == "Examples") {

				title = GetString(Resource.String.circuit_title_examples);
				_canManageFiles = false;
				_fullPath = "";
				var assetList = Assets.List ("Examples") ?? new string[0];
				var examples = from f in assetList orderby f select (IFileReference)FileManager.GetCachedFileReference(System.IO.Path.Combine("Examples", f));
				files = examples.ToList ();
			} else {
				// GetFileName takes the last segment as the title, for example
				// "Circuits/Projects" gives "Projects".
				var folder = System.IO.Path.GetFileName(relPath);
				title = folder;
				_canManageFiles = true;
				_fullPath = FileManager.GetAbsolutePath (relPath, this);
				files = FileManager.ListFiles(_fullPath);
			}

			// An empty folder name, such as from a path ending in a separator, falls back to the
			// app name.
			Title = !String.IsNullOrEmpty(title) ? title : "iCircuit";

			var button = FindViewById<Button> (Resource.Id.button1);
			// Invisible, unlike Gone, keeps the button's space in the layout.
			button.Visibility = !_canManageFiles ? ViewStates.Invisible : ViewStates.Visible;
			ListAdapter.SetItems (files);
		}

		#region Menu

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			MenuInflater.Inflate (Resource.Menu.choose, menu);
			// Runs again after each InvalidateOptionsMenu, so the New Folder item follows the
			// current _canManageFiles.
			if (!_canManageFiles) {
				menu.RemoveItem (Resource.Id.menu_new_folder);
			}
			return true;
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			// At the root the drawer toggle claims the Home item first. Elsewhere Home finishes
			// this screen and returns to whatever started it.
			if (drawerToggle != null && drawerToggle.OnOptionsItemSelected (item)) {
				return true;
			}
			switch (item.ItemId) {
			case Android.Resource.Id.Home:
				Finish ();
				return true;
			case Resource.Id.menu_new_folder:
				CreateFolder ();
				return true;
			default:
				return base.OnOptionsItemSelected (item);
			}
		}

		public override bool OnContextItemSelected(IMenuItem item)
		{
			// Holds the long-pressed position, which is available because the list was registered
			// for context menus in OnCreate.
			var info = (AdapterView.AdapterContextMenuInfo)item.MenuInfo;
			var entry = ListAdapter[info.Position];

			// Rename and delete work on files and folders, while duplicate and the dump view work
			// only on files. For any other entry these items are still reported as handled.
			switch (item.ItemId) {
			case Resource.Id.menu_rename:
				if (entry is CircuitFileReference) RenameFile ((CircuitFileReference)entry);
				else if (entry is CircuitFolderReference) RenameFolder ((CircuitFolderReference)entry);
				return true;
			case Resource.Id.menu_delete:
				if (entry is CircuitFileReference) DeleteFile ((CircuitFileReference)entry);
				else if (entry is CircuitFolderReference) DeleteFolder ((CircuitFolderReference)entry);
				return true;
			case Resource.Id.menu_duplicate:
				if (entry is CircuitFileReference) DuplicateFile ((CircuitFileReference)entry);
				return true;
			case Resource.Id.menu_view_dump:
				if (entry is CircuitFileReference) InspectFile ((CircuitFileReference)entry);
				return true;
			default:
				return base.OnContextItemSelected(item);
			}
		}

		public override void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
		{
			base.OnCreateContextMenu (menu, v, menuInfo);
			// No context menu is shown for examples or for entries that are neither files nor
			// folders.
			if (_canManageFiles) {
				var info = (AdapterView.AdapterContextMenuInfo)menuInfo;
				var entry = ListAdapter [info.Position];
				if (entry is CircuitFileReference) {
					MenuInflater.Inflate (Resource.Menu.choose_context, menu);
				} else if (entry is CircuitFolderReference) {
					MenuInflater.Inflate (Resource.Menu.choose_context_folder, menu);
				}
			}
		}

		#endregion

		#region Actions

		/// <summary>
		/// Creates the new file reference in the current folder and opens it in the editor at once.
		/// </summary>
		void NewFile () {
			var f = FileManager.NewFile (_fullPath);
			OpenCircuit (f);
		}

		void CreateFolder () {
			var view = LayoutInflater.Inflate (Resource.Layout.CreateFolder, null);

			var alert = new AlertDialog.Builder (this);

			alert.SetPositiveButton (Resource.String.dialog_createfolder, (s, e) => {
				var promptDialog = (Dialog)s;
				var txtName = (EditText)promptDialog.FindViewById(Resource.Id.txtFolderName);
				var newName = txtName.Text;
				// A blank name, or one containing '.', '/' or '*', closes the dialog with nothing
				// created. If a folder of that name already exists, nothing is created either.
				if (String.IsNullOrWhiteSpace (newName) || newName.Contains ('.') || newName.Contains('/') || newName.Contains('*')) {
					return;
				}
				var destFolderPath = System.IO.Path.Combine (_fullPath, newName);
				var folder = new Java.IO.File (destFolderPath);
				if (!folder.Exists ()) {
					try
					{
						System.IO.Directory.CreateDirectory(destFolderPath);
						RefreshList();
					} catch (Exception) {
						
					}
				}
			});

			alert.SetNegativeButton (Resource.String.dialog_cancel, (s, e) => {
				(s as AlertDialog).Cancel ();
			});

			alert.SetCancelable (true);
			alert.SetView (view);

			var dialog = alert.Create ();
			dialog.Show ();
		}

		/// <summary>
		/// The old name is shown only as a hint, so the box starts empty. For example, renaming
		/// ".../Circuits/Old" to "New" passes ".../Circuits/New" to GetUniquePath, which gives the
		/// path used for the move.
		/// </summary>
		void RenameFolder (CircuitFolderReference folder) {

			var view = LayoutInflater.Inflate (Resource.Layout.PromptForName, null);
			var oldName = System.IO.Path.GetFileName(folder.AbsolutePath);
			var txtName = (EditText)view.FindViewById (Resource.Id.txtName);
			txtName.Hint = oldName;

			var alert = new AlertDialog.Builder (this);

			alert.SetPositiveButton (Resource.String.dialog_renamefolder, (s, e) => {
				var promptDialog = (Dialog)s;
				var newName = ((EditText)promptDialog.FindViewById(Resource.Id.txtName)).Text.Trim();
				// Besides the folder-name rules, a name equal to the old one is ignored.
				if (String.IsNullOrWhiteSpace (newName) || newName == oldName || newName.Contains ('.') || newName.Contains('/') || newName.Contains('*')) {
					return;
				}
				var parent = System.IO.Path.GetDirectoryName(folder.AbsolutePath);
				var newFolderPath = FileRepository.GetUniquePath (System.IO.Path.Combine (parent, newName));
				try {
					System.IO.Directory.Move(folder.AbsolutePath, newFolderPath);
					RefreshList ();
				} catch (Exception ex) {
					Log.Error (ex);
				}
			});

			alert.SetNegativeButton (Resource.String.dialog_cancel, (s, e) => {
				(s as AlertDialog).Cancel ();
			});

			alert.SetCancelable (true);
			alert.SetView (view);

			var dialog = alert.Create ();
			dialog.Show ();
		}

		/// <summary>
		/// For example, "Amp.icircuit" renamed to "Filter" gives ".../Filter.icircuit" as the path
		/// handed to GetUniquePath.
		/// </summary>
		void RenameFile (CircuitFileReference file) {
			
			var view = LayoutInflater.Inflate (Resource.Layout.PromptForName, null);
			var oldName = System.IO.Path.GetFileNameWithoutExtension(file.AbsolutePath);
			var txtName = (EditText)view.FindViewById (Resource.Id.txtName);
			txtName.Hint = oldName;

			var alert = new AlertDialog.Builder (this);

			alert.SetPositiveButton (Resource.String.dialog_rename, (s, e) => {
				var promptDialog = (Dialog)s;
				var newName = ((EditText)promptDialog.FindViewById(Resource.Id.txtName)).Text.Trim();
				if (String.IsNullOrWhiteSpace (newName) || newName == oldName || newName.Contains ('.') || newName.Contains('/') || newName.Contains('*')) {
					return;
				}
				var parent = System.IO.Path.GetDirectoryName(file.AbsolutePath);
				var newFilePath = FileRepository.GetUniquePath (System.IO.Path.Combine (parent, newName + ".icircuit"));
				try {
					// The dump text is written to the new path before the old file is deleted. If
					// the write throws, the delete is skipped and the original stays in place.
					System.IO.File.WriteAllText (newFilePath, file.GetDump ());
					System.IO.File.Delete (file.AbsolutePath);
					RefreshList ();
				} catch (Exception ex) {
					Log.Error (ex);
				}
			});

			alert.SetNegativeButton (Resource.String.dialog_cancel, (s, e) => {
				(s as AlertDialog).Cancel ();
			});

			alert.SetCancelable (true);
			alert.SetView (view);

			var dialog = alert.Create ();
			dialog.Show ();
		}

		void DeleteFolder (CircuitFolderReference folder) {

			var alert = new AlertDialog.Builder (this);

			alert.SetPositiveButton (Resource.String.dialog_delete, (a, b) => {
				try {
					// The recursive flag removes the folder's files and subfolders along with it.
					// This runs only after the user confirms.
					System.IO.Directory.Delete (folder.AbsolutePath, true);
					RefreshList ();
				} catch (Exception ex) {
					Log.Error (ex);
				}
			});

			alert.SetNegativeButton (Resource.String.dialog_cancel, (s, e) => {
				(s as AlertDialog).Cancel ();
			});

			alert.SetMessage ("Are you sure you wish to delete the folder '" + folder.Name + "'?\n\nThis cannot be undone.");

			var dialog = alert.Create ();
			dialog.Show ();
		}
		void DeleteFile (CircuitFileReference file) {

			var alert = new AlertDialog.Builder (this);

			alert.SetPositiveButton (Resource.String.dialog_delete, (a, b) => {
				try {
					System.IO.File.Delete (file.AbsolutePath);
					RefreshList ();
				} catch (Exception ex) {
					Log.Error (ex);
				}
			});

			alert.SetNegativeButton (Resource.String.dialog_cancel, (s, e) => {
				(s as AlertDialog).Cancel ();
			});

			alert.SetMessage ("Are you sure you wish to delete '" + file.Name + "'?\n\nThis cannot be undone.");

			var dialog = alert.Create ();
			dialog.Show ();
		}
		/// <summary>
		/// Writes the file's dump text to a new path in the same folder. For example, "Amp.cir"
		/// gives "Amp Copy.cir" as the name passed to GetUniquePath.
		/// </summary>
		void DuplicateFile (CircuitFileReference file) {
			var folder = System.IO.Path.GetDirectoryName (file.AbsolutePath);
			var basename = System.IO.Path.GetFileNameWithoutExtension (file.AbsolutePath);
			var path = FileRepository.GetUniquePath(System.IO.Path.Combine (folder, basename + " Copy.cir"));
			try {
				System.IO.File.WriteAllText (path, file.GetDump ());
				RefreshList ();
			} catch (Exception ex) {
				Log.Error (ex);
			}
		}

		/// <summary>
		/// Parses the file's dump into a new CirSim and stores the sim in
		/// InspectActivity.ItemsToInspect. Only the returned id travels in the intent. Any read or
		/// parse failure is logged and no screen opens.
		/// </summary>
		void InspectFile (CircuitFileReference file) {
			try {
				var text = file.GetDump ();
				var repo = new AndroidFileRepository (file.AbsolutePath, text);
				var sim = new CirSim (repo);
				sim.ReadDump (text, false, false);
				var i = new Intent (this, typeof(InspectActivity));
				i.PutExtra ("ItemId", InspectActivity.ItemsToInspect.Store (sim));
				StartActivity (i);
			}
			catch (Exception ex) {
				Log.Error (ex);
			}
		}

		#endregion

	}

	/// <summary>
	/// Folder entry named by its absolute path. Name is the last segment of that path.
	/// </summary>
	public class CircuitFolderReference : IFileReference
	{
		/// <summary>
		/// RootFolderName is a const, so using it here doesn't depend on the order of declarations.
		/// </summary>
		public static readonly string RootFolderPath = System.IO.Path.Combine (Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, "Android", "data", "com.lorradexsystems.circuitdroid", RootFolderName);

		public const string RootFolderName = "Circuits";

		public string AbsolutePath { get; private set; }

		public CircuitFolderReference (string absolutePath)
		{
			this.AbsolutePath = absolutePath;
		}

		public string Name {
			get {
				return System.IO.Path.GetFileName (this.AbsolutePath);
			}
		}

		/// <summary>
		/// Walks up from AbsolutePath, adding each segment to the front, and stops right after
		/// adding a segment named Circuits. For example, ".../Circuits/Projects" gives "Projects"
		/// and then "Circuits/Projects". Without a Circuits segment the walk goes on to the top of
		/// the path.
		/// </summary>
		public string RelativePath {
			get {
				var relative = "";
				var abs = AbsolutePath;
				while (!String.IsNullOrEmpty (abs)) {
					// Each segment keeps its whole name, so a folder whose name has a dot (made
					// outside the app; the folder dialogs reject '.') keeps it in the result.
					var name = System.IO.Path.GetFileName (abs);
					relative = System.IO.Path.Combine (name, relative);
					abs = System.IO.Path.GetDirectoryName (abs);
					if (name == RootFolderName) {
						break;
					}
				}
				return relative;
			}
		}
	}
}
