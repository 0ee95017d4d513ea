// Stand-in for the Android host: the main thread's message loop, the resource table and the menus behind the device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.App;
using Android.Content.Res;
using Android.Util;
using Android.Views;

namespace Android.Host
{
	sealed class MainLoop : TaskScheduler
	{
		sealed class Message
		{
			public Action Action;
			public long Due, Seq;
		}

		readonly object gate = new object();
		readonly List<Message> queue = new List<Message>();
		readonly List<Exception> crashes = new List<Exception>();
		readonly Thread thread;
		readonly Action layout;
		long now, seq;
		int tasks;
		bool busy, stopped;
		internal volatile bool Dirty;

		internal MainLoop(Action layout)
		{
			this.layout = layout;
			thread = new Thread(Run) { IsBackground = true, Name = "main" };
			thread.Start();
		}

		internal bool OnThread { get { return Thread.CurrentThread == thread; } }

		internal void Post(Action action, long delay)
		{
			lock (gate) {
				// Delays count in virtual time: now moves only when WaitIdle jumps it to the
				// earliest due message, so a delayed message runs once the loop is otherwise idle,
				// not after real milliseconds as with Android's Handler.
				queue.Add(new Message { Action = action, Due = now + Math.Max(0, delay), Seq = seq++ });
				Monitor.PulseAll(gate);
			}
		}

		internal void Remove(Action action)
		{
			lock (gate)
				queue.RemoveAll(m => m.Action == action);
		}

		internal void Crash(Exception e)
		{
			lock (gate)
				crashes.Add(e);
		}

		internal void Stop()
		{
			lock (gate) {
				stopped = true;
				Monitor.PulseAll(gate);
			}
		}

		Message Next()
		{
			return queue.Where(m => m.Due <= now).OrderBy(m => m.Due).ThenBy(m => m.Seq).FirstOrDefault();
		}

		void Run()
		{
			while (true) {
				Message m = null;
				lock (gate) {
					while (!stopped && (m = Next()) == null)
						Monitor.Wait(gate);
					if (stopped)
						return;
					queue.Remove(m);
					busy = true;
				}
				var t = new Task(() => {
					if (Dirty)
						layout();
					m.Action();
				});
				t.RunSynchronously(this);
				lock (gate) {
					// An exception from a message does not end the process, as an uncaught
					// exception on Android's main thread would; it is stored and rethrown as a
					// DeviceException by the next WaitIdle.
					if (t.IsFaulted)
						crashes.Add(t.Exception.InnerException);
					busy = false;
					Monitor.PulseAll(gate);
				}
			}
		}

		internal T Invoke<T>(Func<T> f)
		{
			if (OnThread)
				return f();
			T result = default(T);
			Exception error = null;
			using (var done = new ManualResetEventSlim()) {
				Post(() => {
					try {
						result = f();
					} catch (Exception e) {
						error = e;
					} finally {
						done.Set();
					}
				}, 0);
				done.Wait();
			}
			if (error != null)
				ExceptionDispatchInfo.Capture(error).Throw();
			return result;
		}

		internal void WaitIdle()
		{
			var deadline = Environment.TickCount64 + 120000;
			int steps = 0;
			lock (gate) {
				while (!stopped) {
					if (busy || tasks > 0 || Next() != null)
						Monitor.Wait(gate, 100);
					else if (Dirty && steps++ < 1000)
						queue.Add(new Message { Action = () => { }, Due = now, Seq = seq++ });
					else if (queue.Count > 0 && steps++ < 1000)
						now = queue.Min(q => q.Due);
					else
						break;
					Monitor.PulseAll(gate);
					if (Environment.TickCount64 > deadline)
						throw new TimeoutException("The app is still busy after two minutes.");
				}
				if (crashes.Count > 0) {
					var e = crashes[0];
					crashes.Clear();
					throw new DeviceException("The app crashed: " + e.Message, e);
				}
			}
		}

		protected override void QueueTask(Task task)
		{
			lock (gate)
				tasks++;
			ThreadPool.UnsafeQueueUserWorkItem(_ => {
				try {
					TryExecuteTask(task);
				} finally {
					lock (gate) {
						tasks--;
						Monitor.PulseAll(gate);
					}
				}
			}, null);
		}

		protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
		{
			return TryExecuteTask(task);
		}

		protected override IEnumerable<Task> GetScheduledTasks()
		{
			return Enumerable.Empty<Task>();
		}
	}

	sealed class Window
	{
		internal View Root;
		internal Activity Owner;
		internal string Kind;
		internal Action Back;
		internal bool Shown;
	}

	sealed class Menu : Java.Lang.Object, IMenu
	{
		internal readonly List<MenuItem> Items = new List<MenuItem>();

		public IMenuItem FindItem(int id)
		{
			return Items.FirstOrDefault(i => i.ItemId == id);
		}
	}

	sealed class MenuItem : Java.Lang.Object, IMenuItem
	{
		internal string Title;
		internal bool OnBar, Visible = true;

		public int ItemId { get; internal set; }

		public IMenuItem SetVisible(bool visible)
		{
			Visible = visible;
			return this;
		}
	}

	sealed class Attrs : IAttributeSet
	{
		readonly XElement e;

		internal Attrs(XElement e)
		{
			this.e = e;
		}

		internal string this[string name] { get { return (string)Android(e, name); } }

		internal static XAttribute Android(XElement e, string name)
		{
			return e.Attribute(XName.Get(name, "http://schemas.android.com/apk/res/android")) ?? e.Attribute(name);
		}

		internal XAttribute Android(string name)
		{
			return Android(e, name);
		}

		internal string Text(string name)
		{
			return Device.Res.Text(this[name]);
		}

		internal int Dimension(string name, int defaultValue)
		{
			return this[name] == null ? defaultValue : Device.Res.Dimension(this[name]);
		}
	}

	sealed class ResTable
	{
		readonly Dictionary<int, string> names = new Dictionary<int, string>();
		readonly Dictionary<string, int> ids = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
		readonly Dictionary<string, string> files = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		readonly Dictionary<string, XElement> values = new Dictionary<string, XElement>(StringComparer.OrdinalIgnoreCase);
		int next = 0x7f3f0000;

		internal ResTable(Assembly app)
		{
			Index(app.GetTypes().FirstOrDefault(t => t.Name == "Resource" && !t.IsNested && t.GetNestedTypes().Length > 0), "");
			Index(typeof(Android.Resource), "android:");
			var dir = Path.Combine(Path.GetDirectoryName(app.Location), "Resources");
			if (!Directory.Exists(dir))
				return;
			foreach (var d in Directory.GetDirectories(dir).OrderBy(d => d.Length)) {
				var type = Path.GetFileName(d).Split('-')[0];
				foreach (var f in Directory.GetFiles(d))
					if (type == "values")
						foreach (var e in XDocument.Load(f).Root.Elements())
							values.TryAdd(Kind(e) + "/" + (string)e.Attribute("name"), e);
					else
						files.TryAdd(type + "/" + Path.GetFileNameWithoutExtension(f), f);
			}
		}

		static string Kind(XElement e)
		{
			var n = e.Name.LocalName;
			return n.EndsWith("array") ? "array" : n == "item" ? (string)e.Attribute("type") : n;
		}

		static string Norm(string key)
		{
			return key.StartsWith("android:") ? key.Replace("_", "").Replace(".", "") : key;
		}

		void Index(Type res, string prefix)
		{
			foreach (var nested in res?.GetNestedTypes() ?? Type.EmptyTypes) {
				var n = nested.Name;
				var type = n == "Animation" ? "anim" : n == "Attribute" ? "attr" : n == "Dimension" ? "dimen" : n == "Boolean" ? "bool" : n.ToLowerInvariant();
				foreach (var f in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int))) {
					int id = (int)(f.IsLiteral ? f.GetRawConstantValue() : f.GetValue(null));
					names.TryAdd(id, prefix + type + "/" + f.Name);
					ids.TryAdd(Norm(prefix + type + "/" + f.Name), id);
				}
			}
		}

		static Exception NotFound(string what)
		{
			return new Resources.NotFoundException("Resource " + what + " not found");
		}

		bool Exists(string key)
		{
			return key.StartsWith("android:") || files.ContainsKey(key) || values.ContainsKey(key);
		}

		internal string Key(int id)
		{
			lock (names)
				return names.TryGetValue(id, out var k) ? k : throw NotFound("ID #0x" + id.ToString("x"));
		}

		internal string Name(int id)
		{
			string k;
			lock (names)
				if (!names.TryGetValue(id, out k))
					return null;
			var name = k.Substring(k.IndexOf('/') + 1);
			return k.StartsWith("android:") ? Regex.Replace(name, "(?<=.)([A-Z])", "_$1").ToLowerInvariant() : name;
		}

		internal int Id(string reference)
		{
			var m = Regex.Match(reference, "^@\\+?(android:)?([a-z]+)/(.+)$");
			if (!m.Success)
				throw NotFound(reference);
			var key = m.Groups[1].Value + m.Groups[2].Value + "/" + m.Groups[3].Value;
			lock (names) {
				if (ids.TryGetValue(Norm(key), out var id))
					return id;
				if (m.Groups[2].Value != "id" && !Exists(key))
					throw NotFound(reference);
				ids[key] = id = next++;
				names[id] = key;
				return id;
			}
		}

		internal void Check(int id)
		{
			if (!Exists(Key(id)))
				throw NotFound(Key(id));
		}

		internal XElement Xml(int id)
		{
			return files.TryGetValue(Key(id), out var path) ? XDocument.Load(path).Root : throw NotFound(Key(id));
		}

		internal string GetString(int id)
		{
			var key = Key(id);
			if (key.StartsWith("android:"))
				return key.EndsWith("/Ok") ? "OK" : key.Substring(key.IndexOf('/') + 1);
			return values.TryGetValue(key, out var e) ? Unescape(e.Value) : throw NotFound(key);
		}

		static string Unescape(string s)
		{
			s = s.Length > 1 && s[0] == '"' && s[s.Length - 1] == '"' ? s.Substring(1, s.Length - 2) : Regex.Replace(s.Trim(), "\\s+", " ");
			return Regex.Replace(s, "\\\\(.)", m => m.Groups[1].Value == "n" ? "\n" : m.Groups[1].Value);
		}

		internal string Text(string value)
		{
			return value != null && Regex.IsMatch(value, "^@(android:)?string/") ? GetString(Id(value)) : value;
		}

		internal string[] Array(string reference)
		{
			var key = "array/" + reference?.Substring(reference.IndexOf('/') + 1);
			return values.TryGetValue(key, out var e) ? e.Elements().Select(i => Text(Unescape(i.Value))).ToArray() : throw NotFound(reference);
		}

		internal int Dimension(string value)
		{
			if (value == "match_parent" || value == "fill_parent")
				return ViewGroup.LayoutParams.MatchParent;
			if (value == "wrap_content")
				return ViewGroup.LayoutParams.WrapContent;
			if (value.StartsWith("@"))
				return Dimension(values.TryGetValue("dimen/" + value.Substring(value.IndexOf('/') + 1), out var e) ? e.Value.Trim() : throw NotFound(value));
			var m = Regex.Match(value, "^(-?[0-9.]+)([a-z]*)$");
			float n = float.Parse(m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
			// Every unit other than px is scaled by density as dp is, so sp ignores font scale and
			// in, mm and pt are not converted by their own factors as on Android.
			return (int)(m.Groups[2].Value == "px" ? n : n * Device.Current.Metrics.Density);
		}
	}
}
