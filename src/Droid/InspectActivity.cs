/*
 * Shows the editable properties of one circuit element, or of another editable object, as a list
 * of rows, with a live multimeter above them when the object is a circuit element. OnCreate
 * fetches the object from a static store, keyed by the "ItemId" intent extra, and builds an
 * InspectAdapter over its edit values. The adapter makes one row view per value and picks a
 * switch, picker, link, text or numeric editor by which field of the EditInfo is set. Rows write
 * changes back through Commit, which can reload the whole list. OnStart and OnStop bracket an edit
 * session and start and stop a handler loop that redraws the meter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Refractored.Xam.Settings.Abstractions;
using Java.Interop;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Android.Views.InputMethods;

namespace Circuit.Droid
{
    [Activity(Label = "Inspect", Theme = "@style/DarkTheme")]
    public class InspectActivity : BaseActivity
    {
        /// <summary>
        /// Wraps the fetched object in a Java.Lang.Object; OnCreate stores it here and reads the
        /// item straight back.
        /// </summary>
        class ItemHolder : Java.Lang.Object
        {
            public object Item;
        }
        /// <summary>
        /// Shared by every instance of the activity; OnCreate fetches the object to inspect from
        /// it, using the "ItemId" intent extra as the key.
        /// </summary>
        public static readonly TempStore<object> ItemsToInspect = new TempStore<object>();

        /// <summary>
        /// Created only when the inspected item is a circuit element, so the meter loop runs only
        /// then; while it is null, OnStart posts nothing and UpdateMeter returns at once.
        /// </summary>
        Handler _handler;
        ItemHolder _itemHolder;
        /// <summary>
        /// The object that BeginEdit and EndEdit are called on; for a circuit element it is the
        /// element's circuit, not the element itself.
        /// </summary>
        IEditable _editable;
        /// <summary>
        /// Passed to BeginEdit and shown as the activity title.
        /// </summary>
        string _editName;
        InspectAdapter ListAdapter;
        ListView ListView;
        /// <summary>
        /// Meter redraws per second; each delay is 1000 / _fps in integer milliseconds, so 4 gives
        /// 250 ms. A value of zero would throw on that division.
        /// </summary>
        int _fps = 4 ;

        /// <summary>
        /// True from OnStart to OnStop; UpdateMeter stops posting itself once it is false.
        /// </summary>
        bool _running = false;

        public Multimeter Meter;
        public CrossGraphics.Android.AndroidGraphicsCanvas MeterCanvas;


        protected override int LayoutResource
        {
            get { return Resource.Layout.InspectView; }
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            Meter = new Multimeter (1);
            // ToggleScopeValue adds or toggles a scope track for the element, and PropertyChanged
            // resizes the meter canvas when the meter's DesiredHeight changes.
            Meter.ToggleScopeValue += Meter_ToggleScopeValue;
            Meter.PropertyChanged += Meter_PropertyChanged;

            Meter.BackColor = CrossGraphics.Colors.Black;
            Meter.RoundedBackground = false;
            Meter.DrawElementTitle = false;
            MeterCanvas = FindViewById<CrossGraphics.Android.AndroidGraphicsCanvas>(Resource.Id.Meter);
            MeterCanvas.Content = Meter;
            ListView = FindViewById<ListView>(Resource.Id.InspectListView);
            ListView.SetWillNotDraw(false);
            // A null divider removes the separator lines between rows.
            ListView.Divider = null;
            // Taps are forwarded to the tapped row's own OnClick.
            ListView.ItemClick += HandleItemClick;

            var itemId = Intent.GetStringExtra("ItemId");


            _itemHolder = new ItemHolder { Item = ItemsToInspect.Fetch(itemId) };
            var item = _itemHolder.Item;
            var elm = item as CircuitElm;
            // Element case: the edit session is on the element's circuit, the title is the
            // element's name or its type name when the name is empty, and a handler is created so
            // the meter loop can run.
            if (elm != null)
            {
                _editable = elm.Circuit;
                _editName = (!string.IsNullOrEmpty(elm.Name)) ? elm.Name : elm.ElementTypeName;
                ListAdapter = new InspectAdapter(elm, this);
                _handler = new Handler();
                Meter.Element = elm;
            }
            else
            {
                // If the item is neither a circuit element nor an IEditable, ListAdapter stays
                // null, the list is empty, the title is null and Refresh only resets the title.
                var es = item as IEditable;
                if (es != null)
                {
                    _editable = es;
                    _editName = _editable.Name;
                    ListAdapter = new InspectAdapter(_editable, this);
                    // A plain editable object has no element to measure, so the meter shows none.
                    Meter.Element = null;
                }
            }
            ListView.Adapter = ListAdapter;
            Title = _editName;
        }


        /// <summary>
        /// Reloads the edit values from the inspected item and tells the list to rebuild its rows.
        /// The title is derived again because a commit may have renamed the element.
        /// InfoView.Commit calls this when a value needs a new dialog.
        /// </summary>
        void Refresh()
        {
            var la = ListAdapter;
            if (la != null)
            {
                la.LoadData();
                la.NotifyDataSetChanged();
                var el = la.EditItem as CircuitElm;
                if (el != null)
                {
                    _editName = (!string.IsNullOrEmpty(el.Name)) ? el.Name : el.ElementTypeName;
                }
            }
            Title = _editName;
        }


        /// <summary>
        /// Only InfoView rows react: the checkbox row flips its switch, picker rows open a choice
        /// dialog, link rows open the link, and the base class does nothing.
        /// </summary>
        void HandleItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            var view = e.View as InfoView;
            if (view != null)
            {
                view.OnClick();
            }
        }

        /// <summary>
        /// Starts the edit session under _editName. The running flag is set before the first post
        /// so that the first UpdateMeter tick is not dropped.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
            if (_editable != null)
            {
                _editable.BeginEdit(_editName);
            }

            _running = true;

            if (_handler != null)
            {
                // The first tick comes one period after start, and each tick posts the next one.
                _handler.PostDelayed(this.UpdateMeter, 1000 / _fps);
            }
        }

        protected override void OnStop()
        {
            base.OnStop();
            if (_editable != null)
            {
                // Ends the session that OnStart began, so each start is paired with exactly one
                // end.
                _editable.EndEdit();
            }

            // Clearing the flag ends the timer loop, and removing the pending UpdateMeter keeps a
            // stop and start within one period from leaving two loops posting.
            _running = false;
            if (_handler != null)
            {
                _handler.RemoveCallbacks(this.UpdateMeter);
            }
        }

        void Meter_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "DesiredHeight")
            {
                SetMeterSize();
            }
        }

        /// <summary>
        /// Runs when the meter reports a new DesiredHeight. For example, a DesiredHeight of 50 at
        /// zoom 1.5 gives a 75-pixel canvas, and 50 at zoom 1.25 gives 62.
        /// </summary>
        void SetMeterSize()
        {
            if (Meter != null && MeterCanvas != null)
            {
                // The width matches the parent; the height is the meter's height scaled by the
                // canvas zoom, truncated to whole pixels.
                MeterCanvas.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, (int)(Meter.DesiredHeight * MeterCanvas.Zoom));
            }
        }

        /// <summary>
        /// Uses the circuit's active scope, and creates and adds a new one when there is none. If
        /// the scope already has a track for this element and value index, the track's active state
        /// is toggled; otherwise a new permanent track is added.
        /// </summary>
        void Meter_ToggleScopeValue(CircuitElm elm, int index)
        {
            var c = elm.Circuit;
            var scope = c.ActiveScope;
            if (scope == null)
            {
                scope = new Scope();
                c.AddScope(scope);
            }

            var track = scope.GetTrack(elm, index);
            if (track != null)
            {
                scope.ToggleActive(track);
            }
            else
            {
                scope.AddTrack(elm, index, ScopeTrackRetentionPolicy.Permanent, null);
            }
        }

        /// <summary>
        /// Each tick updates the meter, invalidates its canvas so it redraws, and posts the next
        /// tick. If the activity has stopped, has no handler or has no meter, it returns without
        /// posting, which ends the loop.
        /// </summary>
        void UpdateMeter()
        {
            if (!_running || _handler == null)
                return;
            var m = Meter;
            if (m != null)
            {
                m.Update();
                MeterCanvas.Invalidate();
                _handler.PostDelayed(this.UpdateMeter, 1000 / _fps);
            }
        }

        /// <summary>
        /// A touch whose point lies outside the decor view's hit rectangle closes the inspector.
        /// The event is still passed to the base dispatch either way.
        /// </summary>
        public override bool DispatchTouchEvent(MotionEvent ev)
        {
            var rect = new Rect();
            Window.DecorView.GetHitRect(rect);
            if (!rect.Contains((int)ev.GetX(), (int)ev.GetY()))
            {
                Finish();
            }
            return base.DispatchTouchEvent(ev);
        }

        #region Info Views

        /// <summary>
        /// The base row: a horizontal layout with a weighted name label on the left. Subclasses
        /// call base.OnInfoChanged first and then add their editor on the right through
        /// AddEditControl. Assigning Info rebuilds the row's children, which is how the adapter
        /// rebinds recycled views.
        /// </summary>
        abstract class InfoView : LinearLayout
        {
            /// <summary>
            /// Static, so every row shares the same typefaces.
            /// </summary>
            protected static Typeface NameTypeface = Typeface.Default;
            protected static Typeface EditTypeface = Typeface.Default;

            protected const float NameTextSizeDips = 16;
            protected const float EditTextSizeDips = 20;
            /// <summary>
            /// In dips; each view converts it to pixels with its own display density.
            /// </summary>
            public const int Margin = 16;

            EditInfo _info;

            public InfoView(Context context)
                : base(context)
            {
                Orientation = Orientation.Horizontal;
            }

            public virtual void OnClick()
            {

            }

            public EditInfo Info
            {
                get
                {
                    return _info;
                }
                set
                {
                    // Assigning the value the row already holds skips the rebuild, so the editor's
                    // state stays as it is.
                    if (_info != value)
                    {
                        _info = value;
                        OnInfoChanged();
                    }
                }
            }

            protected virtual Android.Graphics.Color GetLabelColor()
            {
                return Android.Graphics.Color.LightGray;
            }

            protected virtual float GetLabelSize()
            {
                return NameTextSizeDips;
            }

            protected virtual void OnInfoChanged()
            {
                // Clearing first keeps a recycled row from keeping the label and editor of the
                // value it showed before.
                RemoveAllViews();
                if (Info != null)
                {
                    var ctrl = new TextView(Context);
                    ctrl.Text = Info.Name;
                    ctrl.Typeface = NameTypeface;
                    ctrl.SetTextSize(ComplexUnitType.Dip, GetLabelSize());
                    ctrl.SetTextColor(GetLabelColor());
                    ctrl.Gravity = GravityFlags.CenterVertical | GravityFlags.Left;
                    // The label is 40 dips tall and takes half the layout weight, which leaves the
                    // rest of the width for the editor.
                    AddView(ctrl, new LayoutParams(LayoutParams.MatchParent, Helpers.ViewHelper.DipToPixels(this, 40), 0.5f) { Gravity = GravityFlags.CenterVertical | GravityFlags.Left, LeftMargin = Helpers.ViewHelper.DipToPixels(this, Margin), RightMargin = Helpers.ViewHelper.DipToPixels(this, Margin) });
                }
            }

            protected void AddEditControl(View control)
            {
                AddView(control, new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent) { Gravity = GravityFlags.CenterVertical | GravityFlags.Right, LeftMargin = Helpers.ViewHelper.DipToPixels(this, Margin), RightMargin = Helpers.ViewHelper.DipToPixels(this, Margin) });
            }

            /// <summary>
            /// Hands the edited Info back to the circuit's SetEditValue. When the value reports
            /// NeedsNewDialog, the activity reloads every row from fresh edit values. The Context
            /// is the activity because the adapter builds each row with it.
            /// </summary>
            protected void Commit()
            {
                Info.Circuit.SetEditValue(Info);
                if (Info.NeedsNewDialog)
                {
                    var i = Context as InspectActivity;
                    if (i != null)
                    {
                        i.Refresh();
                    }
                }
            }
        }

        class CheckboxInfoView : InfoView
        {
            Switch _button;

            public CheckboxInfoView(Context context)
                : base(context)
            {
            }

            /// <summary>
            /// Flipping the switch raises CheckedChange, so a row tap and a direct toggle both
            /// commit through HandleCheckedChange.
            /// </summary>
            public override void OnClick()
            {
                _button.Checked = !_button.Checked;
            }

            protected override void OnInfoChanged()
            {
                base.OnInfoChanged();
                if (Info != null)
                {
                    _button = new Switch(Context);
                    _button.Checked = Info.checkbox.Checked;
                    // A focusable child in a list row would take the row's clicks, so the switch
                    // is made non-focusable to keep ItemClick working.
                    _button.Focusable = false;
                    _button.CheckedChange += HandleCheckedChange;
                    AddEditControl(_button);
                }
            }

            void HandleCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
            {
                Info.checkbox.Checked = _button.Checked;
                Commit();
            }


        }

        /// <summary>
        /// Shows the current selection as white text. A tap opens a single-choice dialog over Items
        /// with SelectedIndex checked. Choosing an entry dismisses the dialog, passes the index to
        /// SelectItem and shows the chosen text.
        /// </summary>
        abstract class PickerInfoView : InfoView
        {
            TextView _label;

            public PickerInfoView(Context context)
                : base(context)
            {
            }

            protected abstract void SelectItem(int index, string[] items);
            protected abstract string[] Items { get; } 
            protected abstract int SelectedIndex { get; }
            protected abstract string SelectedItem { get; }


            public override void OnClick()
            {
                var builder = new AlertDialog.Builder(Context,AlertDialog.ThemeDeviceDefaultDark);
                builder.SetTitle("Select " + Info.Name);
                // Items is read once, so the dialog and the click handler index the same array;
                // the file picker rescans the disk each time Items is read.
                var items = Items;
                builder.SetSingleChoiceItems(items, SelectedIndex, (s, e) => HandleItemClick(s, e, items));
                var alert = builder.Create();
                alert.Show();
            }

            void HandleItemClick(object sender, DialogClickEventArgs e, string[] items)
            {
                var dlg = sender as AlertDialog;
                if (dlg != null)
                {
                    dlg.Dismiss();
                }
                var index = e.Which;
                SelectItem(index, items);
                // The label shows the chosen text even when SelectItem committed nothing because
                // the index did not change.
                _label.Text = items[index];
            }

            protected override void OnInfoChanged()
            {
                base.OnInfoChanged();
                if (Info != null)
                {
                    _label = new TextView(Context);
                    _label.Text = SelectedItem;
                    _label.Typeface = Typeface.Default;
                    _label.SetTextSize(ComplexUnitType.Dip, EditTextSizeDips);
                    _label.SetTextColor(Android.Graphics.Color.White);
                    AddEditControl(_label);
                }
            }
        }

        class ChoiceInfoView : PickerInfoView
        {
            public ChoiceInfoView(Context context)
                : base(context)
            {
            }
            protected override void SelectItem(int index, string[] items)
            {
                // Picking the entry that is already selected commits nothing.
                if (index != Info.Choice.SelectedIndex)
                {
                    Info.Choice.SelectedIndex = index;
                    Commit();
                }
            }
            protected override string[] Items
            {
                get { return Info.Choice.Items.ToArray(); }
            }
            protected override int SelectedIndex
            {
                get { return Info.Choice.SelectedIndex; }
            }
            protected override string SelectedItem
            {
                get { return Info.Choice.SelectedItem; }
            }
        }

        class FilePickerInfoView : PickerInfoView
        {
            public FilePickerInfoView(Context context)
                : base(context)
            {
            }
            /// <summary>
            /// Unlike a choice row, a file row commits on every pick, including a pick of the
            /// current file.
            /// </summary>
            protected override void SelectItem(int index, string[] items)
            {
                Info.FilePicker.FilePath = items[index];
                Commit();
            }
            protected override string[] Items
            {
                get
                {
                    // Scans the whole circuit folder tree on every read, so opening the dialog
                    // costs a full directory walk.
                    return GetAllFiles(CircuitFolderReference.RootFolderPath, ".cir");
                }
            }

            /// <summary>
            /// Walks a folder tree depth first. In each folder it lists the files that match the
            /// extension and keeps those whose dump contains ports, recording each one's relative
            /// path, then descends into the subfolders. The result is sorted with the default
            /// string comparison.
            /// </summary>
            static string[] GetAllFiles(string path, string ext)
            {
                var items = new System.Collections.Generic.List<string>();
                // Declared as null first so that the lambda can call itself for subfolders.
                System.Action<string> checkPath = null;
                checkPath = p =>
                {
                    try
                    {
                        var fils = System.IO.Directory.GetFiles(p, "*" + ext);
                        foreach (var fil in fils)
                        {
                            var rf = new CircuitFileReference(fil);
                            var dump = rf.GetDump();
                            if (CircuitRepositoryEx.DumpContainsPorts(dump))
                            {
                                items.Add(rf.RelativePath);
                            }
                        }
                        var dirs = System.IO.Directory.GetDirectories(p);
                        foreach (var dir in dirs)
                        {
                            checkPath(dir);
                        }
                    }
                    catch (Exception x)
                    {
                        // An exception ends the scan of that folder, including its remaining files
                        // and subfolders, but the caller's loop goes on with the folder's
                        // siblings.
                        Log.Error(x);
                    }
                };
                checkPath(path);
                items.Sort();
                return items.ToArray();
            }

            protected override int SelectedIndex
            {
                // With an index of -1, no entry is checked when the dialog opens.
                get { return -1 ; }
            }

            protected override string SelectedItem
            {
                get { return Info.FilePicker.FilePath; }
            }

        }

        /// <summary>
        /// Used only when the value has a non-empty Link. The label is drawn white and larger, and
        /// a tap opens the link with a view intent.
        /// </summary>
        class LinkInfoView : InfoView
        {
            string url;

            public LinkInfoView(Context context)
                : base(context)
            {
            }

            protected override Android.Graphics.Color GetLabelColor()
            {
                return Android.Graphics.Color.White;
            }

            protected override float GetLabelSize()
            {
                return EditTextSizeDips;
            }

            protected override void OnInfoChanged()
            {
                base.OnInfoChanged();
                if (Info != null)
                {
                    url = Info.Link;
                }
            }

            public override void OnClick()
            {
                var i = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url));
                Context.StartActivity(i);
            }
        }

        class TextInfoView : InfoView
        {
            EditText _edit;

            public TextInfoView(Context context)
                : base(context)
            {
            }

            void CommitValue()
            {
                Info.textf.Text = _edit.Text;
                Commit();
            }

            void StopEditing()
            {
                _edit.ClearFocus();
                var inputManager = (InputMethodManager)Context.GetSystemService(Context.InputMethodService);
                inputManager.HideSoftInputFromWindow(_edit.WindowToken, HideSoftInputFlags.NotAlways);
            }

            /// <summary>
            /// Android key listeners run for both key down and key up, so the text is committed on
            /// each event, and the commit on key up includes the key's effect. Enter is consumed
            /// after the field drops focus and hides the keyboard, so it inserts no newline; other
            /// keys are left for normal handling.
            /// </summary>
            void HandleKeyPress(object sender, View.KeyEventArgs e)
            {
                CommitValue();
                if (e.KeyCode == Keycode.Enter)
                {
                    StopEditing();
                    e.Handled = true;
                }
                else
                {
                    e.Handled = false;
                }
            }

            protected override void OnInfoChanged()
            {
                base.OnInfoChanged();
                if (Info != null)
                {
                    _edit = new EditText(Context);
                    _edit.Typeface = EditTypeface;
                    _edit.SetTextSize(ComplexUnitType.Dip, EditTextSizeDips);
                    _edit.SetTextColor(Android.Graphics.Color.White);
                    _edit.Text = Info.textf.Text;
                    // Only a field not marked multiline is held to one line.
                    if (!Info.textf.IsMultiline)
                    {
                        _edit.SetMaxLines(1);
                    }
                    _edit.SetMinEms(3);
                    _edit.InputType = Android.Text.InputTypes.TextVariationFilter;
                    _edit.KeyPress += HandleKeyPress;
                    AddEditControl(_edit);
                }
            }
        }

        /// <summary>
        /// Edits a numeric value shown as Info.ValueText. The typed text goes through an Evaluator,
        /// and Info.Value is set and committed only when the evaluation succeeds, so text that does
        /// not evaluate leaves the stored value as it was.
        /// </summary>
        class ValueInfoView : InfoView
        {
            EditText _edit;

            public ValueInfoView(Context context)
                : base(context)
            {
            }

            void CommitValue()
            {
                var s = _edit.Text;
                var ev = new Evaluator();
                var res = ev.Eval(s);
                if (res.Success)
                {
                    Info.Value = res.Value;
                    Commit();
                }

            }

            void StopEditing()
            {
                _edit.ClearFocus();
                var inputManager = (InputMethodManager)Context.GetSystemService(Context.InputMethodService);
                inputManager.HideSoftInputFromWindow(_edit.WindowToken, HideSoftInputFlags.NotAlways);
            }

            /// <summary>
            /// Same key handling as the text row: it commits on both key down and key up, and Enter
            /// stops editing and is consumed.
            /// </summary>
            void HandleKeyPress(object sender, View.KeyEventArgs e)
            {
                CommitValue();
                if (e.KeyCode == Keycode.Enter)
                {
                    StopEditing();
                    e.Handled = true;
                }
                else
                {
                    e.Handled = false;
                }
            }

            protected override void OnInfoChanged()
            {
                base.OnInfoChanged();
                if (Info != null)
                {
                    _edit = new EditText(Context);
                    _edit.Typeface = EditTypeface;
                    _edit.SetTextSize(Android.Util.ComplexUnitType.Dip, EditTextSizeDips);
                    _edit.Text = Info.ValueText;
                    _edit.SetMaxLines(1);
                    _edit.SetMinEms(3);
                    _edit.InputType = Android.Text.InputTypes.TextVariationFilter;
                    _edit.KeyPress += HandleKeyPress;
                    _edit.SetTextColor(Android.Graphics.Color.White);

                    AddEditControl(_edit);

                }
            }
        }

        #endregion

        #region Other adapters

        /// <summary>
        /// Feeds the list one EditInfo per row and builds the matching InfoView subclass for each.
        /// The values are held as a list that only LoadData replaces.
        /// </summary>
        class InspectAdapter : BaseAdapter
        {
            /// <summary>
            /// Either a CircuitElm or an IEditable; it is kept so that LoadData can read the values
            /// again after a commit.
            /// </summary>
            public readonly object EditItem;
            List<EditInfo> _infos;
            readonly InspectActivity _activity;

            public InspectAdapter(IEditable editable, InspectActivity activity)
            {
                EditItem = editable;
                _activity = activity;
                LoadData();
            }

            public InspectAdapter(CircuitElm elm, InspectActivity activity)
            {
                EditItem = elm;
                _activity = activity;
                LoadData();
            }

            /// <summary>
            /// Replaces the cached list with a fresh snapshot, either from the element's
            /// GetEditValues or from the editable object's EditValues. The constructors only accept
            /// those two kinds of item, so the cast in the else branch holds.
            /// </summary>
            public void LoadData()
            {
                var ce = EditItem as CircuitElm;
                if (ce != null)
                {
                    _infos = ce.GetEditValues(true).ToList();
                }
                else
                {
                    _infos = ((IEditable)EditItem).EditValues.ToList();
                }
            }

            #region IListAdapter implementation

            public override bool AreAllItemsEnabled()
            {
                return true;
            }

            public override bool IsEnabled(int position)
            {
                return true;
            }

            #endregion

            #region IAdapter implementation

            public override int Count
            {
                get
                {
                    return _infos.Count;
                }
            }

            public override bool HasStableIds
            {
                get
                {
                    return false;
                }
            }

            /// <summary>
            /// Rows are reached by position through GetEditInfoFromPosition, so no item object is
            /// exposed.
            /// </summary>
            public override Java.Lang.Object GetItem(int position)
            {
                return null;
            }

            public override long GetItemId(int position)
            {
                // The id is just the position, and HasStableIds is false, so ids do not follow a
                // value when the list reloads.
                return position;
            }

            public override bool IsEmpty
            {
                get
                {
                    return _infos.Count == 0;
                }
            }

            /// <summary>
            /// Positions at or past the end throw; a negative position would fail in the list
            /// indexer instead.
            /// </summary>
            EditInfo GetEditInfoFromPosition(int position)
            {
                if (position < _infos.Count)
                {
                    return _infos[position];
                }
                throw new Exception("Bad edit info position");
            }

            public override int ViewTypeCount
            {
                get
                {
                    // Matches the six row classes; GetItemViewType must return 0 to 5 so that the
                    // list only recycles a view into a row of the same kind.
                    return 6;
                }
            }

            /// <summary>
            /// Checks the fields in the same order as GetView, so a value with more than one field
            /// set gets the same type in both. For example, a value with both Choice and Link set
            /// is type 1 and becomes a ChoiceInfoView.
            /// </summary>
            public override int GetItemViewType(int position)
            {
                var info = GetEditInfoFromPosition(position);
                if (info.checkbox != null)
                {
                    return 0;
                }
                else if (info.Choice != null)
                {
                    return 1;
                }
                else if (info.FilePicker != null)
                {
                    return 2;
                }
                else if (info.textf != null)
                {
                    return 3;
                }
                else if (!string.IsNullOrEmpty(info.Link))
                {
                    return 4;
                }
                else
                {
                    return 5;
                }
            }

            /// <summary>
            /// Reuses convertView only when it is already the right subclass and otherwise makes a
            /// new row. Assigning Info then rebuilds the row for this value, unless the recycled
            /// row already holds this same Info.
            /// </summary>
            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                View view = convertView;

                var info = GetEditInfoFromPosition(position);

                if (info.checkbox != null)
                {
                    if (view == null || !(view is CheckboxInfoView))
                    {
                        view = new CheckboxInfoView(_activity);
                    }
                }
                else if (info.Choice != null)
                {
                    if (view == null || !(view is ChoiceInfoView))
                    {
                        view = new ChoiceInfoView(_activity);
                    }
                }
                else if (info.FilePicker != null)
                {
                    if (view == null || !(view is FilePickerInfoView))
                    {
                        view = new FilePickerInfoView(_activity);
                    }
                }
                else if (info.textf != null)
                {
                    if (view == null || !(view is TextInfoView))
                    {
                        view = new TextInfoView(_activity);
                    }
                }
                else if (!string.IsNullOrEmpty (info.Link))
                {
                    if (view == null || !(view is LinkInfoView))
                    {
                        view = new LinkInfoView(_activity);
                    }
                }
                else
                {
                    if (view == null || !(view is ValueInfoView))
                    {
                        view = new ValueInfoView(_activity);
                    }
                }
                ((InfoView)view).Info = info;

                return view;
            }
            #endregion
        }

        #endregion

    }
}
