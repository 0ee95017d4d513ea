// Stand-in for the Android host: the device that runs the app and offers what a person does with it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Net;
using Android.Support.V4.Widget;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;

namespace Android.Host
{
	public class DeviceException : Exception
	{
		public DeviceException(string message, Exception inner = null) : base(message, inner)
		{
		}
	}

	public sealed class Device : IDisposable
	{
		internal static Device Current;
		readonly MainLoop loop;
		readonly ResTable res;
		readonly Assembly app;
		readonly List<Activity> activities = new List<Activity>();
		readonly List<Window> windows = new List<Window>();
		readonly Dictionary<Type, Service> services = new Dictionary<Type, Service>();
		readonly List<Toast> toasts = new List<Toast>();
		readonly SortedDictionary<int, Notification> notifications = new SortedDictionary<int, Notification>();
		readonly List<string> notificationLog = new List<string>();
		readonly List<Intent> handedOn = new List<Intent>();
		readonly Dictionary<string, PrefsFile> prefs = new Dictionary<string, PrefsFile>();
		readonly Dictionary<string, Java.Lang.Object> systemServices = new Dictionary<string, Java.Lang.Object> {
			{ Context.NotificationService, new NotificationManager() }, { Context.AlarmService, new AlarmManager() },
			{ Context.ConnectivityService, new ConnectivityManager() }, { Context.ClipboardService, new ClipboardManager() }
		};
		internal readonly List<PendingIntent> Alarms = new List<PendingIntent>();
		/// <summary>
		/// Screen metrics are fixed at density 2 and 720 by 1280 pixels, whatever machine runs the
		/// code, and change only when Rotate swaps width and height; a real device reports its own
		/// display values.
		/// </summary>
		internal readonly DisplayMetrics Metrics = new DisplayMetrics { Density = 2, WidthPixels = 720, HeightPixels = 1280 };
		internal readonly Resources Resources = new Resources();
		internal readonly Context AppContext = new Application();
		long clock;

		public Device(string dataFolder = "appdata", string app = "FragmentTest")
		{
			DataFolder = Path.GetFullPath(dataFolder);
			Directory.CreateDirectory(Path.Combine(DataFolder, "Documents"));
			Environment.SetEnvironmentVariable("HOME", DataFolder);
			this.app = Assembly.Load(app);
			Current = this;
			res = new ResTable(this.app);
			loop = new MainLoop(Layout);
		}

		internal static MainLoop Loop { get { return Current.loop; } }
		internal static ResTable Res { get { return Current.res; } }
		internal static Assembly App { get { return Current.app; } }

		internal static void Relayout()
		{
			if (Current != null)
				Current.loop.Dirty = true;
		}

		internal static void RunOnUi(Action action)
		{
			if (Loop.OnThread)
				action();
			else
				Loop.Post(action, 0);
		}

		internal static int Dp(int dp)
		{
			return (int)(dp * Current.Metrics.Density);
		}

		public string DataFolder { get; }
		public bool Wifi { get; set; } = true;
		public string GalleryPicture { get; set; }
		public Activity Activity { get { return loop.Invoke(() => Top); } }
		public string Title { get { return loop.Invoke(() => Top?.Title); } }
		public string Clipboard { get { return ((ClipboardManager)systemServices[Context.ClipboardService]).PrimaryClip?.Text; } }
		public IReadOnlyList<string> Toasts { get { return Locked(toasts, () => toasts.Select(t => t.Text).ToList()); } }
		public IReadOnlyList<string> Notifications { get { return Locked(notifications, () => notifications.Select(n => n.Key + ": " + n.Value).ToList()); } }
		public IReadOnlyList<string> NotificationLog { get { return Locked(notifications, () => notificationLog.ToList()); } }
		public IReadOnlyList<string> HandedOn { get { return Locked(handedOn, () => handedOn.Select(i => i.ToString()).ToList()); } }
		public IReadOnlyList<string> HeldAlarms { get { return Locked(Alarms, () => Alarms.Select(a => a.Intent.ToString()).ToList()); } }

		Activity Top { get { return activities.LastOrDefault(); } }

		static List<string> Locked(object gate, Func<List<string>> read)
		{
			lock (gate)
				return read();
		}

		public void WaitIdle()
		{
			loop.WaitIdle();
		}

		void Act(Action action)
		{
			loop.WaitIdle();
			// A toast stays listed until the next action clears it here; on Android a toast goes
			// away by itself once its duration has passed.
			lock (toasts)
				toasts.Clear();
			try {
				loop.Invoke(() => {
					action();
					return 0;
				});
			} catch (Exception e) when (!(e is DeviceException)) {
				throw new DeviceException("The app crashed: " + e.Message, e);
			} finally {
				loop.WaitIdle();
			}
		}

		public void Launch()
		{
			var main = app.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
				?? throw new DeviceException("The app has no MainLauncher activity.");
			Act(() => StartActivity(new Intent(AppContext, main), null, -1));
		}

		public void Relaunch()
		{
			Act(() => {
				foreach (var a in activities.AsEnumerable().Reverse().ToList())
					Close(a);
			});
			Launch();
		}

		public void Dispose()
		{
			try {
				Act(() => {
					if (Top != null && Top.Resumed)
						Top.PerformPause();
				});
			} finally {
				loop.Stop();
			}
		}

		public View Find(string selector)
		{
			loop.WaitIdle();
			return loop.Invoke(() => Resolve(selector).Key);
		}

		public string Text(string selector)
		{
			var v = Find(selector);
			return v is TextView t ? t.Text : Label(v);
		}

		public void Tap(string selector)
		{
			Act(() => {
				var r = Resolve(selector);
				if (r.Value != null)
					((WebView)r.Key).Follow(r.Value);
				else
					Touch(r.Key, Tap());
			});
		}

		public void DoubleTap(string selector)
		{
			Act(() => Touch(Resolve(selector).Key, Tap().Concat(Tap()).ToArray()));
		}

		public void LongPress(string selector)
		{
			Act(() => {
				var v = Resolve(selector).Key;
				Touch(v, Tap().Take(1).ToArray());
				for (var x = v; x != null; x = x.parent)
					if (x.PerformLongClick() || x.parent is ListView l && l.PerformItemLongClick(x))
						break;
			});
		}

		public void Pinch(string selector, float factor)
		{
			Act(() => {
				var v = Resolve(selector).Key;
				float span = Dp(100), x = v.width / 2f, y = v.height / 2f;
				var events = new List<Tuple<MotionEventActions, float[], float[]>> { Event(MotionEventActions.Down, x - span / 2) };
				for (int i = 0; i <= 4; i++) {
					float s = span * (1 + (factor - 1) * i / 4);
					events.Add(Tuple.Create(i == 0 ? MotionEventActions.PointerDown : MotionEventActions.Move, new[] { x - s / 2, x + s / 2 }, new[] { y, y }));
				}
				events.Add(Tuple.Create(MotionEventActions.PointerUp, new[] { x - span * factor / 2, x + span * factor / 2 }, new[] { y, y }));
				events.Add(Event(MotionEventActions.Up, x - span * factor / 2));
				Touch(v, events.ToArray());
			});
		}

		public void Type(string selector, string text)
		{
			Act(() => {
				switch (Resolve(selector).Key) {
				case EditText e:
					e.RequestFocus();
					e.Text = text;
					break;
				case DatePicker d:
					d.DateTime = When(text);
					break;
				case TimePicker t:
					t.hour = When(text).Hour;
					t.minute = When(text).Minute;
					break;
				default:
					throw new DeviceException("\"" + selector + "\" is not a field one can type into.");
				}
			});
		}

		static DateTime When(string text)
		{
			return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : throw new DeviceException("\"" + text + "\" is not a date or time.");
		}

		public void Enter(string selector)
		{
			Act(() => (Resolve(selector).Key as TextView ?? throw new DeviceException("\"" + selector + "\" is not a text field.")).PressAction());
		}

		public void Scroll(int dx)
		{
			Act(() => {
				var h = Roots().SelectMany(Walk).OfType<HorizontalScrollView>().FirstOrDefault() ?? throw new DeviceException("Nothing on the screen scrolls sideways.");
				h.ScrollTo(Math.Clamp(h.ScrollX + dx, 0, h.MaxScroll));
			});
		}

		public void PickMenuItem(string item)
		{
			Act(() => {
				var a = Top ?? throw new DeviceException("The app is not running.");
				var found = a.BuildMenu().Items.FirstOrDefault(i => i.Visible && (res.Name(i.ItemId) == item || i.Title == item))
					?? throw new DeviceException("The action bar has no item \"" + item + "\".");
				a.Select(found);
			});
		}

		public void AppIcon()
		{
			Act(() => Top?.Select(new MenuItem { ItemId = Android.Resource.Id.Home, Title = "Home" }));
		}

		public void Back()
		{
			Act(() => {
				var w = windows.LastOrDefault(x => x.Owner == Top);
				var drawer = Top?.Content.Find(v => v is DrawerLayout) as DrawerLayout;
				if (w != null)
					w.Back();
				else if (drawer != null && drawer.IsOpen)
					drawer.CloseDrawers();
				else
					Top?.Back();
			});
		}

		public void Rotate()
		{
			Act(() => {
				(Metrics.WidthPixels, Metrics.HeightPixels) = (Metrics.HeightPixels, Metrics.WidthPixels);
				Relayout();
				// The Configuration passed to OnConfigurationChanged carries only the new
				// orientation, while Android hands over the whole current configuration.
				var config = new Configuration { Orientation = Metrics.WidthPixels > Metrics.HeightPixels ? Android.Content.Res.Orientation.Landscape : Android.Content.Res.Orientation.Portrait };
				foreach (var a in activities.ToList()) {
					var changes = a.GetType().GetCustomAttribute<ActivityAttribute>()?.ConfigurationChanges ?? 0;
					if (changes.HasFlag(ConfigChanges.Orientation)) {
						a.OnConfigurationChanged(config);
						continue;
					}
					bool top = a == Top;
					int index = activities.IndexOf(a);
					var b = (Activity)Activator.CreateInstance(a.GetType(), true);
					b.Intent = a.Intent;
					b.Caller = a.Caller;
					b.RequestCode = a.RequestCode;
					Close(a);
					Create(b, index, top);
				}
			});
		}

		public void SendIntent(string action, IDictionary<string, object> extras = null)
		{
			var intent = new Intent(action);
			foreach (var kv in extras ?? new Dictionary<string, object>())
				intent.Put(kv.Key, kv.Value);
			Act(() => {
				if (Deliver(intent, null) == 0)
					throw new DeviceException("No part of the app takes the intent " + action + ".");
			});
		}

		public int FireAlarms()
		{
			List<PendingIntent> due;
			lock (Alarms) {
				due = Alarms.ToList();
				Alarms.Clear();
			}
			Act(() => due.ForEach(a => Deliver(a.Intent, a.Kind)));
			return due.Count;
		}

		public string Screen()
		{
			loop.WaitIdle();
			loop.Invoke(() => Top?.BuildMenu());
			loop.WaitIdle();
			return loop.Invoke(Render);
		}

		/// <summary>
		/// Only the four services registered in systemServices are returned, and any other name
		/// gives null, including services a real Android device does provide, such as the layout
		/// inflater.
		/// </summary>
		internal Java.Lang.Object SystemService(string name)
		{
			return systemServices.TryGetValue(name, out var s) ? s : null;
		}

		internal ISharedPreferences Prefs(string name)
		{
			lock (prefs) {
				if (!prefs.TryGetValue(name, out var p))
					prefs[name] = p = new PrefsFile(Path.Combine(DataFolder, "shared_prefs", name + ".xml"));
				return p;
			}
		}

		internal void Toast(Toast toast, bool show)
		{
			lock (toasts)
				if (show)
					toasts.Add(toast);
				else
					toasts.Remove(toast);
		}

		internal void Notify(int id, Notification notification)
		{
			lock (notifications) {
				if (notification == null && notifications.Remove(id))
					notificationLog.Add("cancelled " + id);
				if (notification == null)
					return;
				notifications[id] = notification;
				notificationLog.Add("posted " + id + ": " + notification);
			}
		}

		internal Window Open(View root, Context context, string kind, Action back)
		{
			var w = new Window { Root = root, Owner = context as Activity ?? Top, Kind = kind, Back = back, Shown = true };
			root.window = w;
			windows.Add(w);
			Relayout();
			return w;
		}

		internal void Close(Window w)
		{
			windows.Remove(w);
			w.Shown = false;
			w.Root.window = null;
			Relayout();
		}

		static string KindOf(Type t)
		{
			return typeof(Activity).IsAssignableFrom(t) ? "activity" : typeof(Service).IsAssignableFrom(t) ? "service" : typeof(BroadcastReceiver).IsAssignableFrom(t) ? "receiver" : null;
		}

		IEnumerable<Type> Components(Intent intent, string kind)
		{
			if (intent.Component != null)
				return new[] { intent.Component };
			return app.GetTypes().Where(t => (kind == null || KindOf(t) == kind) && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action)));
		}

		internal int Deliver(Intent intent, string kind)
		{
			var targets = Components(intent, kind).ToList();
			foreach (var t in targets) {
				var crossed = intent.Crossed();
				crossed.Component = t;
				switch (KindOf(t)) {
				case "activity":
					StartActivity(crossed, null, -1);
					break;
				case "service":
					loop.Post(() => {
						if (!services.TryGetValue(t, out var s)) {
							services[t] = s = (Service)Activator.CreateInstance(t, true);
							s.OnCreate();
						}
						s.Start(crossed);
					}, 0);
					break;
				case "receiver":
					loop.Post(() => ((BroadcastReceiver)Activator.CreateInstance(t, true)).OnReceive(AppContext, crossed), 0);
					break;
				}
			}
			return targets.Count;
		}

		internal void StopService(Service service)
		{
			RunOnUi(() => {
				if (services.Remove(service.GetType()))
					service.OnDestroy();
			});
		}

		internal void StartActivity(Intent intent, Activity caller, int requestCode)
		{
			var type = Components(intent, "activity").FirstOrDefault();
			if (type == null) {
				lock (handedOn)
					handedOn.Add(intent);
				return;
			}
			loop.Post(() => {
				var a = (Activity)Activator.CreateInstance(type, true);
				a.Intent = intent.Crossed();
				a.Caller = caller;
				a.RequestCode = requestCode;
				if (Top != null && Top.Resumed)
					Top.PerformPause();
				Create(a, activities.Count, true);
			}, 0);
		}

		void Create(Activity a, int index, bool resume)
		{
			a.Content.window = a.Window = new Window { Root = a.Content, Owner = a, Kind = "Activity", Shown = true };
			activities.Insert(index, a);
			a.PerformCreate();
			if (resume)
				a.PerformResume();
		}

		void Close(Activity a)
		{
			if (a.Resumed)
				a.PerformPause();
			activities.Remove(a);
			foreach (var w in windows.Where(w => w.Owner == a).ToList())
				Close(w);
			a.Window.Shown = false;
			a.Content.window = null;
		}

		internal void Finish(Activity a)
		{
			loop.Post(() => {
				if (!activities.Contains(a))
					return;
				bool top = a == Top;
				Close(a);
				if (!top || Top == null)
					return;
				if (a.Caller == Top && a.RequestCode >= 0)
					Top.PerformResult(a.RequestCode, Result.Canceled, null);
				Top.PerformResume();
			}, 0);
		}

		void Layout()
		{
			for (int pass = 0; pass < 5 && loop.Dirty; pass++) {
				loop.Dirty = false;
				int w = Metrics.WidthPixels, h = Metrics.HeightPixels - Dp(80);
				foreach (var a in activities.ToList()) {
					a.Content.DoMeasure(w | View.Exactly, h | View.Exactly);
					a.Content.Place(0, 0);
				}
				foreach (var win in windows.ToList()) {
					win.Root.DoMeasure((w * 9 / 10) | View.AtMost, (h * 9 / 10) | View.AtMost);
					win.Root.Place(w / 20, h / 20);
				}
			}
		}

		Tuple<MotionEventActions, float[], float[]> Event(MotionEventActions action, float x, float y = float.NaN)
		{
			return Tuple.Create(action, new[] { x }, new[] { y });
		}

		Tuple<MotionEventActions, float[], float[]>[] Tap()
		{
			return new[] { Event(MotionEventActions.Down, float.NaN), Event(MotionEventActions.Up, float.NaN) };
		}

		void Touch(View target, params Tuple<MotionEventActions, float[], float[]>[] events)
		{
			var path = new List<View>();
			for (var v = target; v != null; v = v.parent)
				path.Insert(0, v);
			var offX = new float[path.Count];
			var offY = new float[path.Count];
			for (int i = path.Count - 2; i >= 0; i--) {
				offX[i] = offX[i + 1] + path[i + 1].left - path[i].scrollX;
				offY[i] = offY[i + 1] + path[i + 1].top;
			}
			ViewGroup captured = null;
			int level = 0;
			// Event times come from a private counter that advances 1000 per gesture and 50 per
			// event, not from the system uptime clock that Android uses for MotionEvent times.
			clock += 1000;
			foreach (var e in events) {
				clock += 50;
				var xs = e.Item2.Select(x => float.IsNaN(x) ? target.width / 2f : x).ToArray();
				var ys = e.Item3.Select(y => float.IsNaN(y) ? target.height / 2f : y).ToArray();
				Func<int, MotionEvent> at = i => new MotionEvent(e.Item1, clock, xs.Select(x => x + offX[i]).ToArray(), ys.Select(y => y + offY[i]).ToArray());
				if (captured != null) {
					captured.OnTouchEvent(at(level));
					continue;
				}
				for (level = 0; level < path.Count - 1; level++)
					if (path[level] is ViewGroup g && g.OnInterceptTouchEvent(at(level)))
						break;
				if (level < path.Count - 1) {
					captured = (ViewGroup)path[level];
					if (e.Item1 == MotionEventActions.Down)
						captured.OnTouchEvent(at(level));
					continue;
				}
				for (int i = path.Count - 1; i >= 0 && !path[i].OnTouchEvent(at(i)); i--) {
				}
			}
		}

		IEnumerable<View> Roots()
		{
			var a = Top;
			if (a == null)
				yield break;
			foreach (var w in windows.Where(w => w.Owner == a).Reverse())
				yield return w.Root;
			if (a.Content.Find(v => v is DrawerLayout) is DrawerLayout d && d.IsOpen)
				yield return d.Drawer;
			yield return a.Content;
		}

		static IEnumerable<View> Walk(View v)
		{
			if (v.Visibility != ViewStates.Visible || !OnScreen(v))
				yield break;
			yield return v;
			if (v is ViewGroup g)
				foreach (var c in g.children.ToList())
					if (!(g is DrawerLayout d && c == d.Drawer))
						foreach (var x in Walk(c))
							yield return x;
		}

		bool Is(View v, string name)
		{
			return res.Name(v.Id) == name || v.GetType().Name == name || v is TextView t && t.Text == name || v is WebView w && w.Links.Any(l => l.Key == name);
		}

		KeyValuePair<View, string> Resolve(string selector)
		{
			foreach (var root in Roots()) {
				View scope = root;
				string link = null;
				var parts = Walk(root).Any(v => Is(v, selector)) ? new[] { selector } : selector.Split('/');
				foreach (var part in parts) {
					var m = Regex.Match(part, "^(.*?)(?:#(\\d+))?$");
					var name = m.Groups[1].Value;
					if (scope != root && !(scope is ViewGroup))
						scope = scope.parent;
					var matches = Walk(scope).Where(v => (v != scope || v == root) && Is(v, name)).ToList();
					var found = m.Groups[2].Success ? matches.Skip(int.Parse(m.Groups[2].Value) - 1).FirstOrDefault()
						: matches.FirstOrDefault(v => v.Clickable || v.LongClickable || v is EditText || v.parent is AdapterView || v is WebView) ?? matches.FirstOrDefault();
					if ((scope = found) == null)
						break;
					link = scope is WebView w ? w.Links.FirstOrDefault(l => l.Key == name).Value : null;
				}
				if (scope != null)
					return new KeyValuePair<View, string>(scope, link);
			}
			throw new DeviceException("Nothing on the screen matches \"" + selector + "\".");
		}

		string Render()
		{
			var a = Top;
			if (a == null)
				return "(the app is not running)" + Environment.NewLine;
			var sb = new StringBuilder();
			sb.AppendLine("Title: " + a.Title);
			var items = (a.Menu?.Items ?? new List<MenuItem>()).Where(i => i.Visible).ToList();
			var bar = items.Where(i => i.OnBar).Select(i => "[" + i.Title + "] #" + res.Name(i.ItemId)).ToList();
			if (items.Any(i => !i.OnBar))
				bar.Add("more: " + string.Join(", ", items.Where(i => !i.OnBar).Select(i => i.Title + " #" + res.Name(i.ItemId))));
			sb.AppendLine("Action bar: " + (a.ActionBar.HomeAsUp ? "[<] " : "") + string.Join(" | ", bar));
			var drawer = a.Content.Find(v => v is DrawerLayout) as DrawerLayout;
			if (drawer != null && drawer.IsOpen) {
				sb.AppendLine("Drawer:");
				Draw(sb, drawer.Drawer, 1);
			}
			sb.AppendLine("Content:");
			Draw(sb, a.Content, 1);
			foreach (var w in windows.Where(w => w.Owner == a)) {
				sb.AppendLine(w.Kind + ":");
				Draw(sb, w.Root, 1);
			}
			foreach (var t in Toasts)
				sb.AppendLine("Toast: " + t);
			foreach (var n in Notifications)
				sb.AppendLine("Notification " + n);
			return sb.ToString();
		}

		void Draw(StringBuilder sb, View v, int depth)
		{
			if (v.Visibility != ViewStates.Visible || !OnScreen(v))
				return;
			var pad = new string(' ', depth * 2);
			var id = v.Id != 0 && v.Id != Android.Resource.Id.Content ? res.Name(v.Id) : null;
			switch (v) {
			case WebView w:
				foreach (var line in w.Lines)
					sb.AppendLine(pad + line);
				break;
			case ListView l:
				foreach (var row in l.children.Where(c => Walk(c).Any()))
					sb.AppendLine(pad + (row is ICheckable c && c.Checked ? "* " : "") + string.Join(" | ", Leaves(row).Select(Label).Where(s => s != null)));
				break;
			case LinearLayout h when h.Orientation == Android.Widget.Orientation.Horizontal && h.children.Count > 0:
				var parts = h.children.Where(c => Walk(c).Any()).Select(c => c is ViewGroup g
					? "\"" + string.Join(" ", Leaves(g).OfType<TextView>().Select(t => t.Text).Where(s => s.Length > 0)) + "\"" + (g.Id != 0 ? " #" + res.Name(g.Id) : "")
					: Label(c)).Where(s => s != null);
				sb.AppendLine(pad + (id != null ? "#" + id + ": " : "") + string.Join(" | ", parts));
				break;
			case ViewGroup g:
				if (id != null)
					sb.AppendLine(pad + "#" + id + ":");
				foreach (var c in g.children.ToList())
					if (!(g is DrawerLayout d && c == d.Drawer))
						Draw(sb, c, id != null ? depth + 1 : depth);
				break;
			default:
				var label = Label(v);
				if (label != null)
					sb.AppendLine(pad + label);
				break;
			}
		}

		static IEnumerable<View> Leaves(View v)
		{
			return Walk(v).Where(x => !(x is ViewGroup));
		}

		static bool OnScreen(View v)
		{
			int x = 0, w = v.width;
			for (; v.parent != null; v = v.parent) {
				x += v.left;
				if (v.parent is HorizontalScrollView h)
					return w == 0 || x + w > h.scrollX && x < h.scrollX + h.width;
			}
			return true;
		}

		string Label(View v)
		{
			string s;
			switch (v) {
			case CheckBox c:
				s = (c.Checked ? "[x] " : "[ ] ") + c.Text;
				break;
			case Button b:
				s = "[" + b.Text + "]";
				break;
			case EditText e:
				s = "{" + (e.Text.Length == 0 && e.Hint != null ? "(" + e.Hint + ")" : e.TransformationMethod is PasswordTransformationMethod ? new string('*', e.Text.Length) : e.Text) + "}";
				break;
			case TextView t:
				s = "\"" + t.Text + "\"";
				break;
			case ImageButton _:
				s = "[icon]";
				break;
			case ImageView i:
				s = i.bitmap != null ? "(image " + i.bitmap.Width + "x" + i.bitmap.Height + ")" : "(image)";
				break;
			case DatePicker d:
				s = "{date " + d.DateTime.ToString("yyyy-MM-dd") + "}";
				break;
			case TimePicker t:
				s = "{time " + t.hour.ToString("00") + ":" + t.minute.ToString("00") + "}";
				break;
			default:
				return null;
			}
			var name = v.Id != 0 ? res.Name(v.Id) : null;
			return name == null ? s : s + " #" + name;
		}
	}
}
