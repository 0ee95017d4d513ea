// Stand-in for the Android host: Android.Preferences as Xamarin presents it, preferences built from their XML.
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Host;
using Android.Views;
using Android.Widget;

namespace Android.Preferences
{
	public static class PreferenceManager
	{
		public static ISharedPreferences GetDefaultSharedPreferences(Context context)
		{
			return Device.Current.Prefs(Device.App.GetName().Name + "_preferences");
		}
	}

	public class Preference : Java.Lang.Object
	{
		internal string Default;
		internal Attrs A;
		TextView summaryView;
		string summary;

		public string Key { get; internal set; }
		public string Title { get; internal set; }
		public ISharedPreferences SharedPreferences { get { return PreferenceManager.GetDefaultSharedPreferences(null); } }

		public string Summary {
			get { return summary; }
			set {
				summary = value;
				if (summaryView != null)
					summaryView.Text = Shown();
			}
		}

		internal virtual string Shown()
		{
			return summary ?? "";
		}

		internal virtual View Row(Context context)
		{
			var row = new LinearLayout(context) { Orientation = Orientation.Vertical };
			row.AddView(new TextView(context) { Text = Title });
			row.AddView(summaryView = new TextView(context) { Text = Shown() });
			row.Click += (s, e) => Edit(context);
			return row;
		}

		internal virtual void Edit(Context context)
		{
		}

		internal void Persist(string value)
		{
			SharedPreferences.Edit().PutString(Key, value).Apply();
			Summary = summary;
		}
	}

	public class PreferenceScreen : Preference
	{
		internal readonly List<Preference> Items = new List<Preference>();

		public Preference FindPreference(string key)
		{
			return Items.FirstOrDefault(p => p.Key == key);
		}
	}

	public class EditTextPreference : Preference
	{
		internal override void Edit(Context context)
		{
			var field = new EditText(context) { Text = SharedPreferences.GetString(Key, Default) };
			new AlertDialog.Builder(context).SetTitle(Title).SetView(field)
				.SetPositiveButton(Android.Resource.String.Ok, (s, e) => Persist(field.Text))
				.SetNegativeButton(Android.Resource.String.Cancel, (s, e) => { }).Show();
		}
	}

	public class ListPreference : Preference
	{
		string[] Entries { get { return Device.Res.Array(A["entries"]); } }
		string[] Values { get { return Device.Res.Array(A["entryValues"]); } }

		internal override string Shown()
		{
			int i = System.Array.IndexOf(Values, SharedPreferences.GetString(Key, Default));
			return (base.Shown()).Replace("%s", i >= 0 ? Entries[i] : "");
		}

		internal override void Edit(Context context)
		{
			var list = new LinearLayout(context) { Orientation = Orientation.Vertical };
			var dialog = new AlertDialog.Builder(context).SetTitle(Title).SetView(list).SetNegativeButton(Android.Resource.String.Cancel, (s, e) => { }).Create();
			for (int i = 0; i < Entries.Length; i++) {
				var value = Values[i];
				var item = new TextView(context) { Text = Entries[i] };
				item.Click += (s, e) => {
					Persist(value);
					dialog.Dismiss();
				};
				list.AddView(item);
			}
			dialog.Show();
		}
	}

	public class SwitchPreference : Preference
	{
		internal override View Row(Context context)
		{
			// The row is only a checkbox labelled with the title, so no summary is shown, unlike
			// Android's switch and checkbox preferences, which display it.
			var box = new CheckBox(context) { Text = Title, Checked = SharedPreferences.GetBoolean(Key, Default == "true") };
			box.CheckedChange += (s, e) => SharedPreferences.Edit().PutBoolean(Key, e.IsChecked).Apply();
			return box;
		}
	}

	public class CheckBoxPreference : SwitchPreference
	{
	}

	public class PreferenceActivity : Activity
	{
		public PreferenceScreen PreferenceScreen { get; private set; }

		public void AddPreferencesFromResource(int preferencesResId)
		{
			PreferenceScreen = new PreferenceScreen();
			var list = new LinearLayout(this) { Orientation = Orientation.Vertical };
			// Android builds the nested preference hierarchy; this flattens every descendant into
			// one list and skips any element with no class of that name in this assembly, so a
			// group gets no header row.
			foreach (var e in Device.Res.Xml(preferencesResId).Descendants()) {
				var type = typeof(Preference).Assembly.GetType("Android.Preferences." + e.Name.LocalName);
				if (type == null)
					continue;
				var a = new Attrs(e);
				var p = (Preference)System.Activator.CreateInstance(type);
				p.A = a;
				p.Key = a["key"];
				p.Title = a.Text("title");
				p.Summary = a.Text("summary");
				p.Default = a["defaultValue"];
				if (p.Key != null && p.Default != null && !((PrefsFile)p.SharedPreferences).Contains(p.Key)) {
					var editor = p.SharedPreferences.Edit();
					(p is SwitchPreference ? editor.PutBoolean(p.Key, p.Default == "true") : editor.PutString(p.Key, p.Default)).Apply();
				}
				PreferenceScreen.Items.Add(p);
				list.AddView(p.Row(this));
			}
			SetContentView(list);
		}
	}
}
