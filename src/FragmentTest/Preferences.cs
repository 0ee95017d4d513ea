/*
 * A settings screen built from the Preferences XML resource. It shows the current sync server,
 * user and scheme as each entry's summary. The summaries are rebuilt on every resume and after
 * every shared-preference change, through the listener registered in OnResume.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Preferences;

namespace FragmentTest {
	[Activity (Label = "Preferences")]
	public class Preferences : PreferenceActivity, ISharedPreferencesOnSharedPreferenceChangeListener {

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate(bundle);

			AddPreferencesFromResource (Resource.Xml.Preferences);
		}

		protected override void OnResume ()
		{
			base.OnResume();

			this.RefreshSummary();

			// Registers this activity so that OnSharedPreferenceChanged rebuilds the summaries
			// after each edit made on the screen.
			PreferenceScreen.SharedPreferences.RegisterOnSharedPreferenceChangeListener (this);
		}

		private void RefreshSummary()
		{
			var pref_sync_default_server = (EditTextPreference)PreferenceScreen.FindPreference("pref_sync_default_server");
			// An unset key is read with the default "0", so both an unset value and a stored "0"
			// show "Not set".
			var default_server = PreferenceScreen.SharedPreferences.GetString("pref_sync_default_server", "0");
			if (default_server=="0") {
				pref_sync_default_server.Summary="Not set";
			}
			else {
				pref_sync_default_server.Summary = default_server;
			}

			var pref_sync_default_user = (EditTextPreference)PreferenceScreen.FindPreference("pref_sync_default_user");
			var default_user = PreferenceScreen.SharedPreferences.GetString("pref_sync_default_user", "0");
			if (default_user=="0") {
				pref_sync_default_user.Summary="Not set";
			}
			else {
				pref_sync_default_user.Summary = default_user;
			}

			var pref_sync_default_scheme = (EditTextPreference)PreferenceScreen.FindPreference("pref_sync_default_scheme");
			var default_scheme = PreferenceScreen.SharedPreferences.GetString("pref_sync_default_scheme", "0");
			if (default_scheme=="0") {
				pref_sync_default_scheme.Summary = "Not set";
			}
			else {
				pref_sync_default_scheme.Summary = default_scheme;
			}
		}

		/// <summary>
		/// Rebuilds all three summaries whichever key changed, including keys that are not shown
		/// here.
		/// </summary>
		public void OnSharedPreferenceChanged(ISharedPreferences sharedPreferences, string key)
		{
			this.RefreshSummary();
		}

	}
}
