/*
 * Hosts the circuit editor. OnCreate wires the OpenGL circuit view, the dial and the mini scope,
 * then picks a circuit file and binds it. BindCircuit builds a CirSim from that file, hooks its
 * events and starts a CircuitUpdater, and UnbindCircuit undoes all of this before every rebind and
 * on exit. Simulator callbacks are posted to the UI thread, and the accelerometer is registered
 * only when the simulator first asks for a reading. Inspector, scope and add-element screens are
 * started as separate activities, and their data goes through intent extras or static handoff
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Hardware;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Circuit.Droid.Helpers;
using CrossGraphics.Android;
using OpenTK.Graphics.ES11;

namespace Circuit.Droid
{
	/// <summary>
	/// The activity keeps running through rotation because orientation and screen size changes are
	/// declared as handled, so the bound circuit and its update loop are not rebuilt when the device
	/// turns.
	/// </summary>
	[Activity(Label = "iCircuit", Theme = "@style/Theme", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
	public class EditCircuitActivity : BaseActivity, ISensorEventListener, View.IOnClickListener
	{
		#region Private

		/// <summary>
		/// Null before binding, after UnbindCircuit, or when opening failed, which is why handlers
		/// and menu code test it first.
		/// </summary>
		private CirSim _circuit;
		/// <summary>
		/// Created only after the circuit is fully set up, and stopped before the circuit's
		/// FinalStop.
		/// </summary>
		private CircuitUpdater _updater;

		private TextView _errorView;
		private CircuitOpenGLView _circuitView;
		private Dial _dial;
		private AndroidGraphicsCanvas _dialView;
		private MiniScope _miniScope;
		private AndroidGraphicsCanvas _miniScopeView;
		/// <summary>
		/// The mini scope always gets this theme, whatever theme the circuit uses.
		/// </summary>
		private Theme blackTheme = new BlackTheme();
		/// <summary>
		/// Static, so every instance of the activity shares it: the first OnCreate creates and
		/// opens it, and each OnDestroy saves it.
		/// </summary>
		private static CrossGraphics.OpenGL.OpenGLShapeStore _sharedShapeStore;
		/// <summary>
		/// Stays null until GetCurrentAccel first runs; once set, the listener is registered, which
		/// OnDestroy uses to decide whether to unregister.
		/// </summary>
		private Sensor _accel;
		/// <summary>
		/// Latest reading per axis, written by OnSensorChanged and copied out by GetCurrentAccel;
		/// all zeros until the first sensor event.
		/// </summary>
		private readonly double[] _accelValues = new double[3];
		private const double EarthToRaw = 0.10197161961595322;

		#endregion

		#region Activity

		protected override int LayoutResource
		{
			get
			{
				return Resource.Layout.CircuitLayout;
			}
		}

		/// <summary>
		/// The order matters: the subcircuit root is set before any circuit is read, the shape
		/// store is opened before the view is initialized, and the dial and mini scope exist before
		/// BindCircuit, which sets their scope and theme.
		/// </summary>
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			SubcircuitRepo.RootFolder = CircuitFolderReference.RootFolderPath;

			// If opening fails, the error is only logged and the store is still handed to the
			// view.
			if (_sharedShapeStore == null)
			{
				_sharedShapeStore = new CrossGraphics.Android.AndroidShapeStore(PackageName, "CircuitView");

				try
				{
					_sharedShapeStore.Open();
				}
				catch (Exception ex)
				{
					Log.Error(ex);
				}
			}

			// The toolbar's navigation button is routed to OnClick, which unbinds the circuit and
			// finishes the activity.
			Toolbar.SetNavigationOnClickListener(this);

			_circuitView = FindViewById<CircuitOpenGLView>(Resource.Id.circuitView);
			_circuitView.Initialize(_sharedShapeStore);
			_circuitView.SelectionChanged += HandleSelectionChanged;
			_circuitView.NeedsToShowElementEditor += HandleNeedsToShowElementEditor;
			// A long press on the circuit view opens the menu built in OnCreateContextMenu.
			RegisterForContextMenu(_circuitView);

			_dial = new Dial();
			_dial.EditElementClicked += (a,b) => ShowInspector();
			_dial.PropertyChanged += (a,b) => RefreshDial();
			_dialView = FindViewById<AndroidGraphicsCanvas>(Resource.Id.dialView);
			_dialView.Content = _dial;

			_miniScope = new MiniScope();
			_miniScope.Tapped += (a, b) => ShowScope();
			_miniScope.PropertyChanged += RefreshMiniScope;
			_miniScopeView = FindViewById<AndroidGraphicsCanvas>(Resource.Id.miniScopeView);
			_miniScopeView.Content = _miniScope;

			_errorView = FindViewById<TextView>(Resource.Id.error);

			//
			// Open circuit
			//
			try
			{
				// Failures are only logged, so the activity can stay open with no bound circuit.
				var path = FindCircuit(bundle);
				BindCircuit(path);
			}
			catch (Exception ex)
			{
				Log.Error(ex);
			}
		}

		protected override void OnResume()
		{
			base.OnResume();
			// Keeps the dial in step with the current selection whenever the activity returns to
			// the foreground.
			RefreshDial();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			UnbindCircuit();

			// The listener was registered only if the simulator ever requested acceleration.
			if (_accel != null)
			{
				((SensorManager)GetSystemService(Context.SensorService)).UnregisterListener(this);
			}

			if (_sharedShapeStore != null)
			{
				try
				{
					// The store is saved but kept in the static field, so a later instance reuses
					// it without reopening it.
					_sharedShapeStore.Save();
				}
				catch (Exception ex)
				{
					Log.Error(ex);
				}
			}
		}

		#endregion

		#region Circuit

		/// <summary>
		/// The dump is read before UnbindCircuit, so if reading throws, the previous circuit stays
		/// bound and running. Factories, callbacks and event handlers are attached before ReadDump,
		/// and the update loop starts last.
		/// </summary>
		void BindCircuit(string absPath)
		{
			//
			// Read the circuit
			//
			var file = new CircuitFileReference(absPath);
			var dump = file.GetDump();

			UnbindCircuit();

			//
			// Create it
			//					
			var repo = new AndroidFileRepository(file.AbsolutePath, dump);
			_circuit = new CirSim(repo);
			_circuit.NewAudioPlayer = f => new AndroidAudioPlayer(f);
			_circuit.NewAudioRecorder = f => new AndroidAudioRecorder(f);
			// The simulator pulls acceleration through this callback, and the first call registers
			// the sensor.
			_circuit.GetCurrentAccel = GetCurrentAccel;
			_circuit.ThemeChanged += HandleThemeChanged;
			_circuit.Error += HandleCircuitError;
			_circuit.Analyzed += HandleCircuitAnalyzed;
			_circuit.ReadDump(dump, false, true);

			Title = file.Name;
			// Remembered so that FindCircuit can reopen this file when no path is passed in.
			Settings.LastAbsolutePath = absPath;

			//
			// Update UI
			//
			HandleThemeChanged();
			_circuitView.SetCircuit(_circuit);

			//
			// Scope
			//
			_miniScope.Scope = _circuit.ActiveScope;

			//
			// Start the update loop
			//
			_updater = new CircuitUpdater(_circuit);
			// Started only after the circuit has been read and handed to the view.
			_updater.Run();
		}

		/// <summary>
		/// Each step tests its field for null and then clears it, so calling this a second time, or
		/// before any bind, does nothing.
		/// </summary>
		void UnbindCircuit()
		{
			if (_updater != null)
			{
				_updater.Stop();
				_updater = null;
			}
			if (_circuit != null)
			{
				_circuit.FinalStop();
				_circuit.ThemeChanged -= HandleThemeChanged;
				_circuit.Error -= HandleCircuitError;
				_circuit.Analyzed -= HandleCircuitAnalyzed;
				_circuit = null;
			}
		}

		/// <summary>
		/// Accepts a path only if the file can be read and its first non-whitespace character is
		/// '$'. For example, "  $ 1 ..." passes, while an empty or whitespace-only file fails. A
		/// null or blank path, or a read error, gives false instead of throwing.
		/// </summary>
		static bool IsGoodCircuitFile(string path)
		{
			try
			{
				if (string.IsNullOrWhiteSpace(path))
					return false;
				var dump = System.IO.File.ReadAllText(path);

				var c = dump.TrimStart();
				return c.Length > 0 && c[0] == '$';
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Tries candidates in turn: the intent's "AbsolutePath" extra, then
		/// Settings.LastAbsolutePath, then the newest acceptable file in the Circuits folder, then
		/// a new file in that folder, and finally a temp file. Each step's exceptions are logged
		/// and the search moves on to the next step.
		/// </summary>
		private string FindCircuit (Bundle bundle) {
			
			var path = "";

			//
			// Are we opening an existing circuit?
			//
			try
			{
				path = Intent.GetStringExtra("AbsolutePath");
				if (IsGoodCircuitFile(path))
				{
					return path;
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex);
			}

			//
			// Try to restore the last one
			//
			try
			{
				path = Settings.LastAbsolutePath;
				if (IsGoodCircuitFile(path))
				{
					return path;
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex);
				path = "";
			}

			//
			// Just use any old good file
			//
			var folderName = "Circuits";
			try
			{
				var folder = FileManager.GetAbsolutePath(folderName, this);
				var files = FileManager.ListFiles(folder);
				// Sorted newest first, so FirstOrDefault below returns the most recently modified
				// acceptable circuit.
				var circuits = files.Where(x => x is CircuitFileReference).Cast<CircuitFileReference>().OrderByDescending(x=>x.ModifiedTime);
				// The new-circuit template is skipped by comparing names without their extension.
				var file = circuits.Where (x => x.Name != System.IO.Path.GetFileNameWithoutExtension (FileManager.NewCircuitTemplateFileName)).FirstOrDefault(x => IsGoodCircuitFile(x.AbsolutePath));
				if (file != null)
				{
					path = file.AbsolutePath;
					return path;
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex);
				path = "";
			}

			//
			// Just make up a new one
			//
			try
			{
				var folder = FileManager.GetAbsolutePath(folderName, this);
				// A newly made file is returned without the '$' check.
				var file = FileManager.NewFile(folder);
				path = file.AbsolutePath;
				return path;
			}
			catch (Exception ex)
			{
				Log.Error(ex);
			}

			//
			// Just give up and use a temp file
			//
			return System.IO.Path.GetTempFileName ();
		}

		#endregion

		#region Circuit Events

		/// <summary>
		/// Called directly by BindCircuit and again whenever the circuit raises ThemeChanged; the
		/// dial follows the circuit's theme.
		/// </summary>
		void HandleThemeChanged()
		{
			if (_circuit == null)
				return;
			if (_dial != null)
			{
				_dial.Theme = _circuit.Theme;
			}
			if (_miniScope != null)
			{
				_miniScope.Theme = blackTheme;
			}
		}

		void HandleCircuitAnalyzed (object sender, EventArgs e)
		{
			// _circuit is tested again inside the delegate because it may have been unbound by the
			// time the delegate runs.
			RunOnUiThread(delegate {
				try {
						if (_circuit == null)
							return;
						// Hides the error view once analysis reports no error, clearing a message
						// shown by HandleCircuitError.
						_errorView.Visibility = _circuit.HasError ? ViewStates.Visible : ViewStates.Gone;
						RefreshDial ();
				} catch (Exception ex) {
					Log.Error (ex);
				}
			});
		}

		void HandleCircuitError(object sender, ErrorEventArgs e)
		{
			RunOnUiThread(delegate{
				try
				{
					_errorView.Text = e.Message;
					_errorView.Visibility = ViewStates.Visible;
				}
				catch (Exception ex)
				{
					Log.Error(ex);
				}
			});
		}

		/// <summary>
		/// Copies the stored reading into the caller's array, which needs at least three elements;
		/// it holds zeros until the first sensor event arrives.
		/// </summary>
		void GetCurrentAccel(double[] accel)
		{
			if (_accel == null)
			{
				var m = (SensorManager) GetSystemService(Context.SensorService);
				_accel = m.GetDefaultSensor(SensorType.Accelerometer);
				m.RegisterListener(this, _accel, SensorDelay.Normal);
			}

			accel[0] = _accelValues[0];
			accel[1] = _accelValues[1];
			accel[2] = _accelValues[2];
		}

		#endregion

		#region Sensor Events

		public void OnAccuracyChanged(Sensor sensor, SensorStatus accuracy)
		{
		}

		public void OnSensorChanged(SensorEvent e)
		{
			// Each axis is multiplied by EarthToRaw before it is stored.
			_accelValues[0] = e.Values[0] * EarthToRaw;
			_accelValues[1] = e.Values[1] * EarthToRaw;
			_accelValues[2] = e.Values[2] * EarthToRaw;
		}

		#endregion

		#region UI Events

		void RefreshMiniScope(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			RunOnUiThread (delegate {
				// Only IsVisible changes matter: the canvas's drawing is started or stopped along
				// with its visibility.
				if (e.PropertyName == "IsVisible") {
					if (_miniScope.IsVisible) {
						_miniScopeView.Start ();
						_miniScopeView.Visibility = ViewStates.Visible;
					}
					else {
						_miniScopeView.Stop ();
						_miniScopeView.Visibility = ViewStates.Gone;
					}
				}
			});
		}

		void RefreshDial()
		{
			// With no circuit, an empty list is used, so the dial is hidden.
			var selection = _circuit == null ? new List<CircuitElm>() : _circuit.GetSelectedElements();
			// The dial appears only when exactly one element is selected and it has
			// DefaultEditInfo; selecting zero or two elements sets Info to null and hides the
			// dial.
			if (selection.Count == 1)
				_dial.Info = selection[0].DefaultEditInfo;
			else
				_dial.Info = null;
			if (_dial.Info != null)
				_dialView.Visibility = ViewStates.Visible;
			else
				_dialView.Visibility = ViewStates.Gone;
		}

		/// <summary>
		/// Needs a bound circuit. If there is no active scope, a new one is created and added, and
		/// the mini scope is always pointed at the result.
		/// </summary>
		Scope EnsureScope()
		{
			var scope = _circuit.ActiveScope;
			if (scope == null)
			{
				scope = new Scope();
				_circuit.AddScope(scope);
			}
			_miniScope.Scope = scope;
			return scope;
		}

		void HandleSelectionChanged(object sender, EventArgs e)
		{
			if (_circuit == null)
				return;
			var scope = EnsureScope();
			var selectedItems = _circuit.GetSelectedElements();
			// Tracks the first selected element, or null when nothing is selected.
			scope.SetSelectedElementTracks(selectedItems.FirstOrDefault());

			RefreshDial();
		}

		void HandleNeedsToShowElementEditor(object sender, EventArgs e)
		{
			ShowInspector(_circuitView.ElementToEdit);
		}

		#endregion

		#region Context Menu

		public override void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
		{
			base.OnCreateContextMenu(menu, v, menuInfo);

			// With no circuit bound, no menu is inflated, so none opens.
			if (_circuit == null)
				return;
			var items = _circuit.GetSelectedElements();

			// Any selection gets the element menu, with a header title only for a single element;
			// no selection gets the circuit menu, with paste removed when the circuit cannot
			// paste.
			if (items.Count > 0)
			{
				if (items.Count == 1)
				{
					menu.SetHeaderTitle(items[0].Title);
				}
				MenuInflater.Inflate(Resource.Menu.ElementContextMenu, menu);
			} else 
			{
				MenuInflater.Inflate(Resource.Menu.CircuitContextMenu, menu);
				if (!_circuit.CanPaste)
				{
					menu.RemoveItem(Resource.Id.pasteCircuitMenuButton);
				}
			}
		}

		public override bool OnContextItemSelected(IMenuItem item)
		{
			// Handled items return true; others get the base result.
			var r = true;
			switch (item.ItemId)
			{
			case Resource.Id.addElementMenuButton:
				AddElement();
				break;
			case Resource.Id.cutCircuitMenuButton:
				// Commands that change the circuit are bracketed by BeginEdit and EndEdit with a
				// label; copy, expand and select-all are not.
				_circuit.BeginEdit("Cut");
				_circuit.CutSelection();
				_circuit.EndEdit();
				break;
			case Resource.Id.copyCircuitMenuButton:
				_circuit.CopySelection();
				break;
			case Resource.Id.pasteCircuitMenuButton:
				_circuit.BeginEdit("Paste");
				// Pastes at the last circuit point recorded by the editor.
				_circuit.Paste(_circuitView.Editor.LastCircuitPoint);
				_circuit.EndEdit();
				break;
			case Resource.Id.duplicateCircuitMenuButton:
				_circuit.BeginEdit("Duplicate");
				_circuit.DuplicateSelection();
				_circuit.EndEdit();
				break;
			case Resource.Id.deleteCircuitMenuButton:
				_circuit.BeginEdit("Delete");
				_circuit.DeleteSelection();
				_circuit.EndEdit();
				break;
			case Resource.Id.expandSelectionCircuitMenuButton:
				_circuit.ExpandSelection();
				break;
			case Resource.Id.selectAllCircuitMenuButton:
				_circuit.SelectAll();
				break;
			case Resource.Id.inspectButton:
				ShowInspector();
				break;
			default:
				r = base.OnContextItemSelected(item);
				break;
			}
			// The selection may have changed, so the dial and the scope's tracks follow it.
			HandleSelectionChanged(this, EventArgs.Empty);
			return r;
		}

		#endregion

		#region Back button

		/// <summary>
		/// Toolbar navigation: the circuit is unbound and all three views are stopped before the
		/// activity finishes.
		/// </summary>
		public void OnClick(View v)
		{
			UnbindCircuit();
			_circuitView.Stop();
			_miniScopeView.Stop();
			_dialView.Stop();
			Finish();
		}

		public override void OnBackPressed()
		{
			base.OnBackPressed();
			UnbindCircuit();
			_circuitView.Stop();
			_miniScopeView.Stop();
			_dialView.Stop();
		}

		#endregion

		#region Options Menu

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			var inflater = MenuInflater;
			inflater.Inflate(Resource.Menu.CircuitActivityMenu, menu);
			return true;
		}

		public override bool OnPrepareOptionsMenu (IMenu menu)
		{
			if (_circuit == null)
				return true;
			// Undo is enabled from CanUndo each time the menu is prepared; with no circuit, the
			// menu is left as inflated.
			menu.FindItem(Resource.Id.undo).SetEnabled(_circuit.CanUndo);
			return true;
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			if (_circuit == null)
				return base.OnOptionsItemSelected(item);
			switch (item.ItemId)
			{
			case Resource.Id.undo:
				_circuit.Undo();
				return true;
			case Resource.Id.addElementMenuButton:
				AddElement();
				return true;
			case Resource.Id.inspectButton:
				ShowInspector();
				return true;
			case Resource.Id.selectionToolButton:
				_circuitView.Editor.SetWiringMode();
				return true;
			default:
				return base.OnOptionsItemSelected(item);
			}
		}

		/// <summary>
		/// Inspects the given element, or else the first selected one, or else the whole circuit.
		/// The object is stored in InspectActivity.ItemsToInspect, and only the key that Store
		/// returns travels in the intent.
		/// </summary>
		void ShowInspector(CircuitElm element = null)
		{
			var intent = new Intent (this, typeof(InspectActivity));
			var selection = element ?? _circuit.GetSelectedElements().FirstOrDefault();
			intent.PutExtra("ItemId", InspectActivity.ItemsToInspect.Store(selection != null ? selection : (object)_circuit));
			StartActivity (intent);
		}

		void ShowScope()
		{
			if (_circuit == null)
				return;
			var scope = EnsureScope();
			var intent = new Intent(this, typeof(ScopeActivity));
			// The scope is handed over through a static field rather than an intent extra.
			ScopeActivity.SharedScope = scope;
			StartActivity (intent);
		}

		/// <summary>
		/// These codes tell the results apart in OnActivityResult.
		/// </summary>
		const int AddElementRequestCode = 42;
		const int ChooseCircuitRequestCode = 142;

		void AddElement()
		{
			var intent = new Intent (this, typeof(AddElementActivity));
			intent.PutExtra ("Theme", _circuit.ThemeName);
			StartActivityForResult(intent, AddElementRequestCode);
		}

		/// <summary>
		/// Results that are not Ok, or that carry other codes, are ignored. A chosen circuit is
		/// checked with IsGoodCircuitFile first, so a bad path leaves the current circuit bound.
		/// </summary>
		protected override void OnActivityResult (int requestCode, Result resultCode, Intent data)
		{
			if (resultCode == Result.Ok && requestCode == AddElementRequestCode)
			{
				var name = data.GetStringExtra("TypeName");
				var dump = data.GetStringExtra("Dump");
				_circuitView.Editor.AddElement (name, dump);
			} else if (resultCode == Result.Ok && requestCode == ChooseCircuitRequestCode) {
				try
				{
					var path = data.GetStringExtra("AbsolutePath");
					if (IsGoodCircuitFile (path)) {
						BindCircuit (path);
					}
				}
				catch (Exception ex)
				{
					Log.Error(ex);
				}
			}
		}

		#endregion
	}
}
