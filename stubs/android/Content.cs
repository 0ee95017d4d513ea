// Stand-in for the Android host: Android.Content, Android.Content.Res, Android.Net and the framework's Android.Resource as Xamarin presents them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content.Res;
using Android.Host;
using Android.OS;
using Android.Util;
using Android.Views;

namespace Android
{
	/// <summary>
	/// Framework resource ids, URIs, connectivity, intents, clipboard and preferences, most of them
	/// backed by Device.Current. PrefsFile keeps a map that it loads from an XML file and rewrites
	/// there on each Apply, then it notifies listeners on the UI thread.
	/// </summary>
	public sealed class Resource
	{
		public sealed class Id
		{
			public const int Button1 = 0x01020019;
			public const int Button2 = 0x0102001a;
			public const int Button3 = 0x0102001b;
			public const int Content = 0x01020002;
			public const int Home = 0x0102002c;
			public const int Text1 = 0x01020014;
		}

		public sealed class String
		{
			public const int Cancel = 0x01040000;
			public const int Ok = 0x0104000a;
		}

		public sealed class Style
		{
			public const int TextAppearanceLarge = 0x01030042;
			public const int TextAppearanceMedium = 0x01030044;
			public const int TextAppearanceMediumInverse = 0x01030045;
		}

		public sealed class Drawable
		{
			public const int IcDialogAlert = 0x01080027;
		}

		public sealed class Color
		{
			public const int Transparent = 0x0106000d;
		}
	}
}

namespace Android.Content.PM
{
	[Flags]
	public enum ConfigChanges { KeyboardHidden = 0x20, Orientation = 0x80, ScreenSize = 0x400 }
}

namespace Android.Content.Res
{
	public enum Orientation { Undefined = 0, Portrait = 1, Landscape = 2 }

	public class Configuration : Java.Lang.Object
	{
		public Orientation Orientation { get; set; }
	}

	public class Resources : Java.Lang.Object
	{
		internal Resources()
		{
		}

		public DisplayMetrics DisplayMetrics { get { return Device.Current.Metrics; } }

		public string GetString(int id)
		{
			return Device.Res.GetString(id);
		}

		public class NotFoundException : Exception
		{
			public NotFoundException(string message) : base(message)
			{
			}
		}
	}
}

namespace Android.Net
{
	public class Uri : Java.Lang.Object
	{
		readonly string text;

		Uri(string text, string scheme)
		{
			this.text = text;
			Scheme = scheme;
		}

		public string Scheme { get; }

		public static Uri Parse(string uriString)
		{
			int i = uriString.IndexOfAny(new[] { ':', '/', '?', '#' });
			return new Uri(uriString, i > 0 && uriString[i] == ':' ? uriString.Substring(0, i) : null);
		}

		/// <summary>
		/// Joins the parts as given, while Android's Uri.fromParts percent-encodes the
		/// scheme-specific part and the fragment.
		/// </summary>
		public static Uri FromParts(string scheme, string ssp, string fragment)
		{
			return new Uri(scheme + ":" + ssp + (fragment != null ? "#" + fragment : ""), scheme);
		}

		public override string ToString()
		{
			return text;
		}
	}

	public enum ConnectivityType { Mobile = 0, Wifi = 1 }

	public class NetworkInfo : Java.Lang.Object
	{
		public bool IsConnected { get; internal set; }
	}

	public class ConnectivityManager : Java.Lang.Object
	{
		/// <summary>
		/// A mobile network always reports not connected here, and Wi-Fi follows
		/// Device.Current.Wifi.
		/// </summary>
		public NetworkInfo GetNetworkInfo(ConnectivityType networkType)
		{
			return new NetworkInfo { IsConnected = networkType == ConnectivityType.Wifi && Device.Current.Wifi };
		}
	}
}

namespace Android.Content
{
	public enum FileCreationMode { Private = 0 }

	public enum DialogButtonType { Positive = -1, Negative = -2, Neutral = -3 }

	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(int which)
		{
			Which = which;
		}

		public int Which { get; }
	}

	public class ActivityNotFoundException : Exception
	{
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class BroadcastReceiverAttribute : Attribute
	{
	}

	public abstract class Context : Java.Lang.Object
	{
		public const string AlarmService = "alarm";
		public const string ClipboardService = "clipboard";
		public const string ConnectivityService = "connectivity";
		public const string LayoutInflaterService = "layout_inflater";
		public const string NotificationService = "notification";

		public Resources Resources { get { return Device.Current.Resources; } }

		public Java.Lang.Object GetSystemService(string name)
		{
			return name == LayoutInflaterService ? new LayoutInflater(this) : Device.Current.SystemService(name);
		}

		public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
		{
			return Device.Current.Prefs(name);
		}

		public void StartActivity(Intent intent)
		{
			Device.Current.StartActivity(intent, null, -1);
		}

		public void StartActivity(System.Type type)
		{
			StartActivity(new Intent(this, type));
		}

		public void StartService(Intent service)
		{
			Device.Current.Deliver(service, "service");
		}
	}

	public abstract class BroadcastReceiver : Java.Lang.Object
	{
		public abstract void OnReceive(Context context, Intent intent);
	}

	public class Intent : Java.Lang.Object
	{
		public const string ActionDial = "android.intent.action.DIAL";
		public const string ActionSend = "android.intent.action.SEND";
		public const string ActionSendto = "android.intent.action.SENDTO";
		public const string ActionView = "android.intent.action.VIEW";
		public const string ExtraEmail = "android.intent.extra.EMAIL";

		internal System.Type Component;

		public Intent(string action)
		{
			Action = action;
		}

		public Intent(string action, Android.Net.Uri uri)
		{
			Action = action;
			Data = uri;
		}

		public Intent(Context packageContext, System.Type type)
		{
			Component = type;
		}

		public string Action { get; set; }
		public Android.Net.Uri Data { get; private set; }
		public string Type { get; private set; }
		public Bundle Extras { get; private set; }

		public Intent SetData(Android.Net.Uri data)
		{
			Data = data;
			return this;
		}

		public Intent SetType(string type)
		{
			Type = type;
			return this;
		}

		internal Intent Put(string name, object value)
		{
			(Extras ?? (Extras = new Bundle())).Map[name] = value;
			return this;
		}

		public Intent PutExtra(string name, string value)
		{
			return Put(name, value);
		}

		public Intent PutExtra(string name, string[] value)
		{
			return Put(name, value);
		}

		public Intent PutParcelableArrayListExtra(string name, IList<IParcelable> value)
		{
			return Put(name, value);
		}

		public string GetStringExtra(string name)
		{
			return Extras?.GetString(name);
		}

		public IList GetParcelableArrayListExtra(string name)
		{
			return Extras != null && Extras.Map.TryGetValue(name, out var v) ? v as IList : null;
		}

		internal Intent Crossed()
		{
			return new Intent(Action, Data) { Component = Component, Type = Type, Extras = Extras?.Crossed() };
		}

		public override string ToString()
		{
			var parts = new List<string> { Action ?? Component?.Name };
			if (Data != null)
				parts.Add(Data.ToString());
			if (Type != null)
				parts.Add("type=" + Type);
			if (Extras != null)
				parts.AddRange(Extras.Map.Select(kv => kv.Key + "=" + (kv.Value is IEnumerable e && !(kv.Value is string) ? string.Join(",", e.Cast<object>()) : kv.Value)));
			return string.Join(" ", parts);
		}
	}

	public class ClipData : Java.Lang.Object
	{
		internal string Text;

		public static ClipData NewPlainText(string label, string text)
		{
			return new ClipData { Text = text };
		}
	}

	public class ClipboardManager : Java.Lang.Object
	{
		public ClipData PrimaryClip { get; set; }
	}

	public interface ISharedPreferences
	{
		string GetString(string key, string defValue);
		bool GetBoolean(string key, bool defValue);
		ISharedPreferencesEditor Edit();
		void RegisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener);
	}

	public interface ISharedPreferencesEditor
	{
		ISharedPreferencesEditor PutString(string key, string value);
		ISharedPreferencesEditor PutBoolean(string key, bool value);
		ISharedPreferencesEditor Remove(string key);
		void Apply();
	}

	public interface ISharedPreferencesOnSharedPreferenceChangeListener
	{
		void OnSharedPreferenceChanged(ISharedPreferences sharedPreferences, string key);
	}

	sealed class PrefsFile : Java.Lang.Object, ISharedPreferences
	{
		readonly string path;
		readonly Dictionary<string, object> map = new Dictionary<string, object>();
		readonly List<ISharedPreferencesOnSharedPreferenceChangeListener> listeners = new List<ISharedPreferencesOnSharedPreferenceChangeListener>();

		internal PrefsFile(string path)
		{
			this.path = path;
			if (File.Exists(path))
				foreach (var e in XDocument.Load(path).Root.Elements())
					map[(string)e.Attribute("name")] = e.Name.LocalName == "boolean" ? (object)(bool)e.Attribute("value") : e.Value;
		}

		public string GetString(string key, string defValue)
		{
			lock (map)
				return map.TryGetValue(key, out var v) ? (string)v : defValue;
		}

		public bool GetBoolean(string key, bool defValue)
		{
			lock (map)
				return map.TryGetValue(key, out var v) ? (bool)v : defValue;
		}

		internal bool Contains(string key)
		{
			lock (map)
				return map.ContainsKey(key);
		}

		public ISharedPreferencesEditor Edit()
		{
			return new Editor { Owner = this };
		}

		public void RegisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener)
		{
			// Listeners are held strongly here, while Android keeps them only weakly.
			listeners.Add(listener);
		}

		void Save(Dictionary<string, object> changes)
		{
			lock (map) {
				foreach (var kv in changes)
					if (kv.Value == null)
						map.Remove(kv.Key);
					else
						map[kv.Key] = kv.Value;
				Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
				new XElement("map", map.Select(kv => kv.Value is bool b ? new XElement("boolean", new XAttribute("name", kv.Key), new XAttribute("value", b))
					: new XElement("string", new XAttribute("name", kv.Key), kv.Value))).Save(path);
			}
			// Every key in the edit is reported, even if its value did not change, while Android
			// skips unchanged keys.
			Device.RunOnUi(() => {
				foreach (var key in changes.Keys)
					foreach (var l in listeners.ToList())
						l.OnSharedPreferenceChanged(this, key);
			});
		}

		sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
		{
			public PrefsFile Owner;
			readonly Dictionary<string, object> changes = new Dictionary<string, object>();

			public ISharedPreferencesEditor PutString(string key, string value)
			{
				changes[key] = value;
				return this;
			}

			public ISharedPreferencesEditor PutBoolean(string key, bool value)
			{
				changes[key] = value;
				return this;
			}

			public ISharedPreferencesEditor Remove(string key)
			{
				changes[key] = null;
				return this;
			}

			/// <summary>
			/// Writes the file before returning, while Android's apply writes in the background.
			/// Changes also stay in the editor afterwards, where Android clears them.
			/// </summary>
			public void Apply()
			{
				Owner.Save(changes);
			}
		}
	}
}
