/*
 * Holds an account, username and password, and persists them in the private shared-preferences
 * file "LoginState". LoadState reads all three keys into a new instance, and SaveState writes them
 * in one edit.
 */
using System;
using System.Text;
using Android.Content;
using Android.OS;

namespace FragmentTest
{
	class LoginState
	{
		public string Account;
		public string Username;
		public string Password;

		// Our shared preferences file name
		private const String PREFS = "LoginState";

		//
		// Preference keys
		//    
		private const String ACCOUNT_KEY = "AccountKey";
		private const String USERNAME_KEY = "UsernameKey";
		private const String PASSWORD_KEY = "PasswordKey";

		public LoginState ()
		{
		}

		public bool HasSavedState ()
		{
			// Returns false for both null and empty. Because LoadState fills missing keys with
			// empty strings, a device with nothing saved reads as having no state.
			return Account != null && Account != string.Empty;
		}

		public static LoginState LoadState (Android.Content.Context con)
		{
			LoginState st = new LoginState ();

			// Load our shared preferences
			ISharedPreferences settings = con.GetSharedPreferences (PREFS, FileCreationMode.Private);

			// Restore the log in state 
			st.Account = settings.GetString (ACCOUNT_KEY, string.Empty);
			st.Username = settings.GetString (USERNAME_KEY, string.Empty);
			st.Password = settings.GetString (PASSWORD_KEY, string.Empty);
			return st;
		}

		public static void SaveState (Android.Content.Context con, string account, string username, string password)
		{
			// Load our shared preferences and save the values
			ISharedPreferences settings = con.GetSharedPreferences (PREFS, FileCreationMode.Private);
			ISharedPreferencesEditor editor = settings.Edit ();
			editor.PutString (ACCOUNT_KEY, account);
			editor.PutString (USERNAME_KEY, username);
			editor.PutString (PASSWORD_KEY, password);
			// Apply commits the three values together and writes them to disk asynchronously.
			editor.Apply ();
		}

	}
}
