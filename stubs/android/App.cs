// Stand-in for the Android host: Android.App as Xamarin presents it (activities, fragments, dialogs, services, alarms, notifications).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Host;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
	/// <summary>
	/// Runs activities and fragments in process. Fragment transactions queue as actions that
	/// FragmentManager.Execute drains, either from a posted loop callback or directly in
	/// PerformCreate and PopNow. Each fragment Add or Remove marks the activity menu for rebuilding
	/// by BuildMenu. Dialogs, services, notifications and alarms hand their work to Device.Current.
	/// </summary>
	public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }

	[Flags]
	public enum PopBackStackFlags { None = 0, Inclusive = 1 }

	[Flags]
	public enum PendingIntentFlags { UpdateCurrent = 0x8000000, CancelCurrent = 0x10000000 }

	public enum AlarmType { RtcWakeup = 0, Rtc = 1, ElapsedRealtimeWakeup = 2, ElapsedRealtime = 3 }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public bool MainLauncher { get; set; }
		public string Theme { get; set; }
		public string Icon { get; set; }
		public ConfigChanges ConfigurationChanges { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ServiceAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute(string[] actions)
		{
			Actions = actions;
		}

		public string[] Actions { get; }
	}

	public class Application : Context
	{
		public static Context Context { get { return Device.Current.AppContext; } }
	}

	public class ActionBar : Java.Lang.Object
	{
		internal bool HomeAsUp;

		public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp)
		{
			HomeAsUp = showHomeAsUp;
		}
	}

	public class Activity : Context
	{
		internal readonly FrameLayout Content;
		internal readonly FragmentManager Fragments;
		internal Window Window;
		internal Menu Menu;
		internal bool MenuDirty = true, Resumed;
		internal Activity Caller;
		internal int RequestCode = -1;

		public Activity()
		{
			Content = new FrameLayout(this) { Id = Android.Resource.Id.Content };
			Fragments = new FragmentManager(this);
			Title = GetType().GetCustomAttributes(typeof(ActivityAttribute), false).Cast<ActivityAttribute>().FirstOrDefault()?.Label;
		}

		public Intent Intent { get; set; }
		public string Title { get; set; }
		public ActionBar ActionBar { get; } = new ActionBar();
		public FragmentManager FragmentManager { get { return Fragments; } }
		public LayoutInflater LayoutInflater { get { return new LayoutInflater(this); } }
		public MenuInflater MenuInflater { get { return new MenuInflater(); } }

		public void SetTitle(int titleId)
		{
			Title = Resources.GetString(titleId);
		}

		public void SetContentView(int layoutResID)
		{
			Content.RemoveAllViews();
			LayoutInflater.Inflate(layoutResID, Content);
		}

		internal void SetContentView(View view)
		{
			Content.RemoveAllViews();
			Content.AddView(view, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
		}

		public View FindViewById(int id)
		{
			return Content.FindViewById(id);
		}

		public T FindViewById<T>(int id) where T : View
		{
			return (T)FindViewById(id);
		}

		public void RunOnUiThread(Action action)
		{
			Device.RunOnUi(action);
		}

		public void InvalidateOptionsMenu()
		{
			MenuDirty = true;
		}

		public void StartActivityForResult(Intent intent, int requestCode)
		{
			Device.Current.StartActivity(intent, this, requestCode);
		}

		public void Finish()
		{
			Device.Current.Finish(this);
		}

		protected virtual void OnCreate(Bundle savedInstanceState)
		{
		}

		protected virtual void OnPostCreate(Bundle savedInstanceState)
		{
		}

		protected virtual void OnResume()
		{
		}

		protected virtual void OnPause()
		{
		}

		protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
		}

		public virtual void OnConfigurationChanged(Configuration newConfig)
		{
		}

		public virtual bool OnCreateOptionsMenu(IMenu menu)
		{
			return true;
		}

		public virtual bool OnOptionsItemSelected(IMenuItem item)
		{
			return false;
		}

		/// <summary>
		/// OnCreate and OnPostCreate always get a null bundle here, while Android passes saved
		/// state when it recreates an activity.
		/// </summary>
		internal void PerformCreate()
		{
			OnCreate(null);
			Fragments.Execute();
			OnPostCreate(null);
		}

		internal void PerformResume()
		{
			OnResume();
			Resumed = true;
			Fragments.Resume();
		}

		internal void PerformPause()
		{
			Fragments.Pause();
			OnPause();
			Resumed = false;
		}

		internal void PerformResult(int requestCode, Result resultCode, Intent data)
		{
			OnActivityResult(requestCode, resultCode, data);
		}

		internal Menu BuildMenu()
		{
			if (MenuDirty) {
				MenuDirty = false;
				var m = new Menu();
				OnCreateOptionsMenu(m);
				Fragments.CreateMenus(m);
				Menu = m;
			}
			return Menu;
		}

		internal void Select(IMenuItem item)
		{
			if (!OnOptionsItemSelected(item))
				Fragments.Select(item);
		}

		internal void Back()
		{
			if (!Fragments.PopNow())
				Finish();
		}
	}

	public class Fragment : Java.Lang.Object
	{
		internal int ContainerId;
		internal bool Created, IsResumed, HasMenu;
		View view;

		public Activity Activity { get; internal set; }
		public Bundle Arguments { get; set; }
		public string Tag { get; internal set; }
		public bool IsVisible { get { return Activity != null && Activity.Fragments.Added.Contains(this) && view != null && view.IsShown; } }

		public void SetHasOptionsMenu(bool hasMenu)
		{
			HasMenu = hasMenu;
			Activity?.InvalidateOptionsMenu();
		}

		public virtual void OnCreate(Bundle savedInstanceState)
		{
		}

		public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return null;
		}

		public virtual void OnResume()
		{
		}

		public virtual void OnPause()
		{
		}

		public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
		{
		}

		public virtual bool OnOptionsItemSelected(IMenuItem item)
		{
			return false;
		}

		public virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
		}

		internal void CreateView(ViewGroup container)
		{
			if (!Created) {
				Created = true;
				OnCreate(null);
			}
			view = OnCreateView(Activity.LayoutInflater, container, null);
			if (view != null)
				container.AddView(view);
		}

		internal void DestroyView()
		{
			(view?.parent)?.RemoveView(view);
			view = null;
		}
	}

	public class FragmentTransaction : Java.Lang.Object
	{
		readonly FragmentManager manager;
		internal readonly List<Tuple<int, Fragment, string>> Ops = new List<Tuple<int, Fragment, string>>();
		internal readonly List<Fragment> Removed = new List<Fragment>();
		internal bool ToBackStack;

		internal FragmentTransaction(FragmentManager manager)
		{
			this.manager = manager;
		}

		public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag)
		{
			Ops.Add(Tuple.Create(containerViewId, fragment, tag));
			return this;
		}

		public FragmentTransaction AddToBackStack(string name)
		{
			ToBackStack = true;
			return this;
		}

		/// <summary>
		/// Always returns 0, while Android returns the back-stack entry id after AddToBackStack and
		/// a negative number otherwise.
		/// </summary>
		public int Commit()
		{
			manager.Enqueue(() => manager.Run(this));
			return 0;
		}
	}

	public class FragmentManager : Java.Lang.Object
	{
		readonly Activity activity;
		internal readonly List<Fragment> Added = new List<Fragment>();
		readonly List<FragmentTransaction> backStack = new List<FragmentTransaction>();
		readonly List<Action> pending = new List<Action>();

		internal FragmentManager(Activity activity)
		{
			this.activity = activity;
		}

		public FragmentTransaction BeginTransaction()
		{
			return new FragmentTransaction(this);
		}

		public Fragment FindFragmentByTag(string tag)
		{
			return Added.LastOrDefault(f => f.Tag == tag) ?? backStack.SelectMany(t => t.Removed).LastOrDefault(f => f.Tag == tag);
		}

		/// <summary>
		/// Back-stack names are not kept, so a non-null name pops only the top entry, while Android
		/// pops down to the named one.
		/// </summary>
		public void PopBackStack(string name, PopBackStackFlags flags)
		{
			Enqueue(() => {
				do
					Pop();
				while (name == null && flags.HasFlag(PopBackStackFlags.Inclusive) && backStack.Count > 0);
			});
		}

		internal void Enqueue(Action action)
		{
			pending.Add(action);
			Device.Loop.Post(Execute, 0);
		}

		internal void Execute()
		{
			while (pending.Count > 0) {
				var a = pending[0];
				pending.RemoveAt(0);
				a();
			}
		}

		internal void Run(FragmentTransaction t)
		{
			foreach (var op in t.Ops) {
				var removed = Added.Where(f => f.ContainerId == op.Item1).ToList();
				foreach (var f in removed)
					Remove(f);
				t.Removed.AddRange(removed);
				Add(op.Item2, op.Item1, op.Item3);
			}
			if (t.ToBackStack)
				backStack.Add(t);
		}

		void Pop()
		{
			if (backStack.Count == 0)
				return;
			var t = backStack[backStack.Count - 1];
			backStack.RemoveAt(backStack.Count - 1);
			foreach (var op in t.Ops)
				Remove(op.Item2);
			foreach (var f in t.Removed)
				Add(f, f.ContainerId, f.Tag);
		}

		internal bool PopNow()
		{
			Execute();
			if (backStack.Count == 0)
				return false;
			Pop();
			return true;
		}

		void Add(Fragment f, int container, string tag)
		{
			var parent = activity.FindViewById(container) as ViewGroup ?? throw new ArgumentException("No view found for id 0x" + container.ToString("x") + " for fragment " + f.GetType().Name);
			f.Activity = activity;
			f.ContainerId = container;
			f.Tag = tag;
			Added.Add(f);
			f.CreateView(parent);
			if (activity.Resumed) {
				f.IsResumed = true;
				f.OnResume();
			}
			activity.MenuDirty = true;
		}

		void Remove(Fragment f)
		{
			if (f.IsResumed) {
				f.IsResumed = false;
				f.OnPause();
			}
			f.DestroyView();
			Added.Remove(f);
			activity.MenuDirty = true;
		}

		internal void Resume()
		{
			foreach (var f in Added.Where(f => !f.IsResumed).ToList()) {
				f.IsResumed = true;
				f.OnResume();
			}
		}

		internal void Pause()
		{
			foreach (var f in Added.Where(f => f.IsResumed).ToList()) {
				f.IsResumed = false;
				f.OnPause();
			}
		}

		internal void CreateMenus(Menu menu)
		{
			foreach (var f in Added.Where(f => f.HasMenu).ToList())
				f.OnCreateOptionsMenu(menu, activity.MenuInflater);
		}

		internal void Select(IMenuItem item)
		{
			foreach (var f in Added.Where(f => f.HasMenu).ToList())
				if (f.OnOptionsItemSelected(item))
					return;
		}
	}

	public class Dialog : Java.Lang.Object
	{
		internal readonly Context Context;
		Window window;

		public Dialog(Context context)
		{
			Context = context;
		}

		/// <summary>
		/// Ignored here, while on Android it sets whether touching outside the dialog cancels it.
		/// </summary>
		public void SetCanceledOnTouchOutside(bool cancel)
		{
		}

		public void Show()
		{
			if (window == null)
				window = Device.Current.Open(Build(), Context, "Dialog", Dismiss);
		}

		public void Dismiss()
		{
			if (window == null)
				return;
			Device.Current.Close(window);
			window = null;
		}

		internal virtual View Build()
		{
			return new LinearLayout(Context);
		}
	}

	public class AlertDialog : Dialog
	{
		readonly Button[] buttons = new Button[3];
		string title, message;
		View view, root;

		protected AlertDialog(Context context) : base(context)
		{
		}

		public Button GetButton(int whichButton)
		{
			return whichButton >= -3 && whichButton <= -1 ? buttons[-1 - whichButton] : null;
		}

		public void SetMessage(string message)
		{
			this.message = message;
		}

		internal override View Build()
		{
			if (root != null)
				return root;
			var l = new LinearLayout(Context) { Orientation = Android.Widget.Orientation.Vertical };
			if (title != null)
				l.AddView(new TextView(Context) { Text = title });
			if (message != null)
				l.AddView(new TextView(Context) { Text = message });
			if (view != null)
				l.AddView(view);
			var bar = new LinearLayout(Context);
			foreach (var b in new[] { buttons[1], buttons[2], buttons[0] })
				if (b != null)
					bar.AddView(b);
			if (bar.ChildCount > 0)
				l.AddView(bar);
			return root = l;
		}

		void SetButton(DialogButtonType which, string text, EventHandler<DialogClickEventArgs> handler)
		{
			var b = new Button(Context) { Text = text, Id = Android.Resource.Id.Button1 - 1 - (int)which };
			b.Click += (s, e) => {
				handler?.Invoke(this, new DialogClickEventArgs((int)which));
				Dismiss();
			};
			buttons[-1 - (int)which] = b;
		}

		public class Builder : Java.Lang.Object
		{
			readonly AlertDialog dialog;

			public Builder(Context context)
			{
				dialog = new AlertDialog(context);
			}

			string Text(int resId)
			{
				return dialog.Context.Resources.GetString(resId);
			}

			public Builder SetTitle(int titleId)
			{
				return SetTitle(Text(titleId));
			}

			public Builder SetTitle(string title)
			{
				dialog.title = title;
				return this;
			}

			public Builder SetMessage(int messageId)
			{
				return SetMessage(Text(messageId));
			}

			public Builder SetMessage(string message)
			{
				dialog.message = message;
				return this;
			}

			/// <summary>
			/// The icon only reaches Device.Res.Check and is never placed in the dialog, while
			/// Android shows it beside the title.
			/// </summary>
			public Builder SetIcon(int iconId)
			{
				Device.Res.Check(iconId);
				return this;
			}

			public Builder SetView(View view)
			{
				dialog.view = view;
				return this;
			}

			public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler)
			{
				dialog.SetButton(DialogButtonType.Positive, Text(textId), handler);
				return this;
			}

			public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler)
			{
				dialog.SetButton(DialogButtonType.Negative, Text(textId), handler);
				return this;
			}

			/// <summary>
			/// Gives back the builder's one dialog each time, while Android builds a new dialog on
			/// each Create.
			/// </summary>
			public AlertDialog Create()
			{
				return dialog;
			}

			public AlertDialog Show()
			{
				dialog.Show();
				return dialog;
			}
		}
	}

	public class ProgressDialog : AlertDialog
	{
		public ProgressDialog(Context context) : base(context)
		{
		}

		public bool Indeterminate { get; set; }
	}

	public abstract class Service : Context
	{
		public virtual void OnCreate()
		{
		}

		public virtual void OnDestroy()
		{
		}

		public void StopSelf()
		{
			Device.Current.StopService(this);
		}

		internal abstract void Start(Intent intent);
	}

	public abstract class IntentService : Service
	{
		readonly Queue<Intent> queue = new Queue<Intent>();

		/// <summary>
		/// The name is ignored here, while Android uses it to name the worker thread.
		/// </summary>
		protected IntentService(string name)
		{
		}

		protected abstract void OnHandleIntent(Intent intent);

		internal override void Start(Intent intent)
		{
			lock (queue) {
				queue.Enqueue(intent);
				if (queue.Count > 1)
					return;
			}
			Task.Factory.StartNew(() => {
				while (true) {
					Intent next;
					lock (queue)
						next = queue.Peek();
					try {
						OnHandleIntent(next);
					} catch (Exception e) {
						Device.Loop.Crash(e);
					}
					lock (queue) {
						queue.Dequeue();
						if (queue.Count == 0)
							break;
					}
				}
				Device.Loop.Post(StopSelf, 0);
			}, CancellationToken.None, TaskCreationOptions.None, Device.Loop);
		}
	}

	public class Notification : Java.Lang.Object
	{
		internal string Title, Text;
		internal int Icon;

		public override string ToString()
		{
			return Title + (Text != null ? ": " + Text : "");
		}
	}

	public class NotificationManager : Java.Lang.Object
	{
		public void Notify(int id, Notification notification)
		{
			Device.Res.Check(notification.Icon);
			Device.Current.Notify(id, notification);
		}

		public void Cancel(int id)
		{
			Device.Current.Notify(id, null);
		}
	}

	public class PendingIntent : Java.Lang.Object
	{
		internal Intent Intent;
		internal string Kind;

		/// <summary>
		/// requestCode and flags are ignored, and Matches compares only kind, component and action,
		/// while Android also compares request code, data, type and categories.
		/// </summary>
		public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
		{
			return new PendingIntent { Intent = intent, Kind = "receiver" };
		}

		internal bool Matches(PendingIntent other)
		{
			return Kind == other.Kind && Intent.Component == other.Intent.Component && Intent.Action == other.Intent.Action;
		}
	}

	public class AlarmManager : Java.Lang.Object
	{
		/// <summary>
		/// type and triggerAtMillis are ignored: only the operation is recorded, replacing any
		/// matching one, so nothing here keeps the time Android would fire it at.
		/// </summary>
		public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation)
		{
			Cancel(operation);
			lock (Device.Current.Alarms)
				Device.Current.Alarms.Add(operation);
		}

		public void Cancel(PendingIntent operation)
		{
			lock (Device.Current.Alarms)
				Device.Current.Alarms.RemoveAll(a => a.Matches(operation));
		}
	}
}
