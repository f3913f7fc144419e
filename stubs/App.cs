// Stand-in for the Android host (Mono.Android's Android.App): activities run by the Host's back stack with
// their lifecycle, results, options and context menus; dialogs shown on the Host's screen.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public bool MainLauncher { get; set; }
		public Android.Content.PM.LaunchMode LaunchMode { get; set; }
		public string Theme { get; set; }
		public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
	}

	public enum Result { Canceled = 0, Ok = -1 }

	public class Activity : Context
	{
		internal Activity caller;
		internal int requestCode = -1, state;
		internal Result resultCode = Result.Canceled;
		internal Intent resultData;
		internal readonly HashSet<View> registered = new HashSet<View>();
		Menu options;
		bool optionsShown, finishing;

		public Activity()
		{
			Window = new Window(this);
		}

		public Intent Intent { get; set; }
		public string Title { get; set; }
		public Window Window { get; }
		public MenuInflater MenuInflater => new MenuInflater(this);
		public LayoutInflater LayoutInflater => new LayoutInflater(this);
		public IWindowManager WindowManager => new DeviceWindowManager();

		protected virtual void OnCreate(Bundle savedInstanceState) { }
		protected virtual void OnPostCreate(Bundle savedInstanceState) { }
		protected virtual void OnStart() { }
		protected virtual void OnResume() { }
		protected virtual void OnStop() { }
		protected virtual void OnDestroy() { }
		protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
		public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) { }
		/// <summary>
		/// In this stub the default returns false, so no options menu shows unless overridden;
		/// Android's Activity returns true by default.
		/// </summary>
		public virtual bool OnCreateOptionsMenu(IMenu menu) => false;
		public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;
		public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
		public virtual void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo) { }
		public virtual bool OnContextItemSelected(IMenuItem item) => false;
		public virtual void OnBackPressed() => Finish();

		/// <summary>Hands the touch to the view it was aimed at.</summary>
		public virtual bool DispatchTouchEvent(MotionEvent ev) => ev.Target != null && ev.Target.OnTouchEvent(ev);

		public virtual void SetContentView(int layoutResID)
		{
			var decor = (ViewGroup)Window.DecorView;
			decor.RemoveAllViews();
			decor.AddView(LayoutInflater.Inflate(layoutResID, null), null);
		}

		public T FindViewById<T>(int id) where T : View => (T)Window.DecorView.FindViewById(id);

		public void Finish()
		{
			if (finishing) return;
			finishing = true;
			Host.Finish(this);
		}

		public override void StartActivity(Intent intent) => Host.Start(intent, -1, this);
		public void StartActivityForResult(Intent intent, int requestCode) => Host.Start(intent, requestCode, this);

		public void SetResult(Result resultCode, Intent data)
		{
			this.resultCode = resultCode;
			resultData = data;
		}

		public void RunOnUiThread(Action action) => Host.RunOnUi(action);
		public void RegisterForContextMenu(View view) => registered.Add(view);
		public void InvalidateOptionsMenu() => options = null;

		internal void HostCreate()
		{
			OnCreate(null);
			OnPostCreate(null);
		}

		internal void HostStart()
		{
			if (state == 1) return;
			state = 1;
			OnStart();
			OnResume();
		}

		internal void HostStop()
		{
			if (state != 1) return;
			state = 2;
			OnStop();
		}

		internal void HostDestroy()
		{
			state = 3;
			OnDestroy();
		}

		internal void HostResult(int code, Result result, Intent data) => OnActivityResult(code, result, data);

		/// <summary>The options menu as shown: created once (again after InvalidateOptionsMenu), prepared each time.</summary>
		internal Menu HostOptions()
		{
			if (options == null) {
				options = new Menu(null) { owner = this };
				optionsShown = OnCreateOptionsMenu(options);
			}
			return optionsShown && OnPrepareOptionsMenu(options) ? options : null;
		}
	}

	public class Dialog
	{
		internal View view;
		internal Activity owner;
		internal bool cancelable = true;

		public View FindViewById(int id) => view?.FindViewById(id);
		public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
		public void Show() { if (!Host.dialogs.Contains(this)) Host.dialogs.Add(this); }
		public void Dismiss() => Host.dialogs.Remove(this);
		public void Cancel() => Dismiss();
	}

	public class AlertDialog : Dialog
	{
		public const int ThemeDeviceDefaultDark = 4;

		internal string title, message;
		internal string[] items;
		internal int checkedItem = -1;
		internal (string text, EventHandler<DialogClickEventArgs> handler) positive, negative;
		internal EventHandler<DialogClickEventArgs> choice;

		/// <summary>A button press (-1 positive, -2 negative): its handler gets this dialog, then the dialog closes.</summary>
		internal void Press(int which)
		{
			var b = which == -1 ? positive : negative;
			if (b.text == null) {
				if (which == -2 && cancelable) Cancel();
				else throw new InvalidOperationException("the dialog has no such button");
				return;
			}
			b.handler?.Invoke(this, new DialogClickEventArgs(which));
			Dismiss();
		}

		internal void Choose(int n)
		{
			if (items == null || n < 0 || n >= items.Length) throw new InvalidOperationException("no choice " + n);
			checkedItem = n;
			choice?.Invoke(this, new DialogClickEventArgs(n));
		}

		public class Builder
		{
			readonly Context context;
			readonly AlertDialog d = new AlertDialog();

			public Builder(Context context) { this.context = context; }
			/// <summary>
			/// In this stub the theme argument is ignored, unlike Android, which applies it to the
			/// dialog it builds.
			/// </summary>
			public Builder(Context context, int theme) : this(context) { }

			public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler)
			{
				d.positive = (context.GetString(textId), handler);
				return this;
			}

			public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler)
			{
				d.negative = (context.GetString(textId), handler);
				return this;
			}

			public Builder SetCancelable(bool cancelable) { d.cancelable = cancelable; return this; }
			public Builder SetView(View view) { d.view = view; return this; }
			public Builder SetMessage(string message) { d.message = message; return this; }
			public Builder SetTitle(string title) { d.title = title; return this; }

			public Builder SetSingleChoiceItems(string[] items, int checkedItem, EventHandler<DialogClickEventArgs> handler)
			{
				d.items = items;
				d.checkedItem = checkedItem;
				d.choice = handler;
				return this;
			}

			public AlertDialog Create()
			{
				d.owner = context as Activity;
				return d;
			}
		}
	}
}
