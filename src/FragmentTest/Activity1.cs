/*
 * Main launcher activity: a navigation drawer lists the local database files and their tables, and
 * the main area swaps between a table grid fragment and a welcome fragment. loadInitialFragments
 * reads the last opened file and table from per-account preferences, and on its first run
 * DisplayDBFiles either reopens that table or clears the keys and opens the drawer. A sync starts
 * from the dialog built in SyncDB and runs in PerformSync on a background task. Progress arrives
 * through static zbase events whose handlers are attached in OnResume and detached in OnPause.
 * Fragments are found by the tags "CurrentTableGridFragment", "CurrentTableStatsFragment" and
 * "Welcome".
 */
using System;
using System.Collections.Generic;
using System.IO;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Preferences;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;

using Android.Support.V4.Widget;

namespace FragmentTest
{
	/// <summary>
	/// Because ScreenSize and Orientation changes are declared as handled here, rotation does not
	/// recreate the activity; OnConfigurationChanged runs instead and must keep the drawer toggle
	/// and grid up to date.
	/// </summary>
	[Activity (Label = "ZSS Test App", MainLauncher = true, Theme = "@android:style/Theme.Holo.Light", Icon = "@drawable/icon", ConfigurationChanges=ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
	public class Activity1 : Activity
	{
		/// <summary>
		/// Set by the sync_begin handler and cleared by the done and error handlers, which can run
		/// off the UI thread.
		/// </summary>
		private bool bSyncInProgress;
		/// <summary>
		/// True only when the auto-sync interval preference is "0"; OnCreateOptionsMenu uses it to
		/// show or hide the sync menu item.
		/// </summary>
		private bool bShowSyncOnActionBar;
		
		/// <summary>
		/// Replaced as a whole by LoadDBFilesList and read by DisplayDBFiles and by the table scan
		/// in PerformSync; DisplayDBFiles does nothing while it is null.
		/// </summary>
		private List<zBaseUtils.DbFileWrapper> _dbFiles;
		zDrawerToggle mDrawerToggle;

		/// <summary>
		/// Real names of the last opened file and table, with null meaning nothing is open; both
		/// are cleared by SwitchToEmptyFragment, and lastOpenedTable is also set by
		/// LoadNewTableFragment.
		/// </summary>
		private string lastOpenedDB;
		private string lastOpenedTable;

		private DrawerLayout mDrawer;
		/// <summary>
		/// Cleared and rebuilt on every DisplayDBFiles call.
		/// </summary>
		private LinearLayout mDrawerContents;
		private Button mSyncNewButton;
		
		/// <summary>
		/// When true, OnCreateOptionsMenu appends the loggedIn_menu items.
		/// </summary>
		public bool IsSignedIn = true;
		
		// Fields for the sync dialog
		private EditText		accountText;
		/// <summary>
		/// Each of these is assigned only when its root view is found in the inflated sync_dialog
		/// layout; the OK handler reads the values current when it is clicked.
		/// </summary>
		private EditText		dbFileText;
		private EditText		userText;
		private EditText		schemeText;
		private EditText		passwordText;
		private CheckBox		authCheckBox;
		
		/// <summary>
		/// Kept in fields so that OnPause can remove exactly the delegate instances that OnResume
		/// added; OnResume creates new lambdas on every call.
		/// </summary>
		EventHandler sync_begin;
		EventHandler sync_done;
		EventHandler<zbase_xplat.zbase.event_args> sync_dbfile_begin;
		EventHandler<zbase_xplat.zbase.event_args> sync_dbfile_done;
		EventHandler<zbase_xplat.zbase.event_args> sync_error;
		
		/// <summary>
		/// Used as a suffix; the preferences file is named "{account}_LastLoadedTableInfo", so each
		/// account keeps its own last opened file and table.
		/// </summary>
		const string PREFS = "LastLoadedTableInfo";
		const string DBFILE_KEY = "DbFileKey";
		const string TABLE_KEY = "TableKey";
		
		static EventHandler<DialogClickEventArgs> cb;
		static EventHandler<DialogClickEventArgs> cc;
		
		public Activity1 ()
		{
		}

		/// <summary>
		/// Built with no Looper argument while the activity is constructed, so it binds to the UI
		/// thread and the delayed toast runs there.
		/// </summary>
		Handler mHandler = new Handler();
		/// <summary>
		/// Makes DisplayDBFiles try to restore the last opened table only once for each activity
		/// instance.
		/// </summary>
		bool bFirstLoad = true;

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			
			// Event subscriptions are set up in OnResume rather than here, so they follow the
			// resume and pause cycle.
			loadInitialFragments();
		}

		protected override void OnPause() {
			// Removing the handlers keeps them from piling up on the static events across resume
			// cycles, and stops a paused activity from reacting to sync events.
			zbase_xplat.zbase.event_sync_begin -= sync_begin;
			zbase_xplat.zbase.event_sync_done -= sync_done;
			zbase_xplat.zbase.event_sync_error -= sync_error;
			zbase_xplat.zbase.event_sync_dbfile_begin -= sync_dbfile_begin;
			zbase_xplat.zbase.event_sync_dbfile_done -= sync_dbfile_done;

			base.OnPause ();
		}

		protected override void OnResume() {
			base.OnResume ();

			// Shows the home affordance that the drawer toggle uses to open and close the drawer.
			ActionBar.SetDisplayHomeAsUpEnabled(true);

			LoadDBFilesList();
			
			// Check if sync buttons should be on action bar
			ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(this);
			// The preference is stored as a string and parsed here, so a value that is not numeric
			// throws FormatException. For example, "0" shows the sync button and "15" hides it.
			int syncValue = Int32.Parse(prefs.GetString("pref_autosync_interval", "0"));
			this.bShowSyncOnActionBar = (syncValue == 0);
			
			// Makes OnCreateOptionsMenu run again with the new bShowSyncOnActionBar value.
			InvalidateOptionsMenu();

			// Marks the sync as running and rebuilds the menu on the UI thread, since the event
			// may be raised from the sync task.
			sync_begin = (s, e) => {
				bSyncInProgress = true;
				RunOnUiThread(() => {
					Animation animation = AnimationUtils.LoadAnimation(this, Resource.Animation.clockwise_rotation);
					animation.RepeatMode = Android.Views.Animations.RepeatMode.Reverse;
					animation.RepeatCount = 1000000;
					animation.Duration = 1400;

					InvalidateOptionsMenu();
				});
			};

			// Locals captured by both per-file handlers below, so they share the pending toast
			// action and the shown toast for this resume cycle only.
			Toast lastToast = null;
			System.Action runObj = null;

			// When a single file starts downloading, refreshes the list and schedules a toast
			// naming the file's nicename after 500 ms.
			sync_dbfile_begin = (s, e) => {
				LoadDBFilesList ();
				RunOnUiThread (() => {
					runObj = () => {
						// http://stackoverflow.com/questions/1906667/how-can-i-increase-the-displayed-time-of-a-toast
						lastToast = Toast.MakeText(this, String.Format(Resources.GetString(Resource.String.downloadingOptionalTables), e.dbf.nicename), ToastLength.Long);
						lastToast.Show();
					};
					mHandler.PostDelayed(runObj, 500); // Only show the Toast if it takes more than a half second to download
				});
			};

			// Cancels a shown toast, or removes the still-pending action if none was shown. For
			// example, a download done in 300 ms removes runObj so no toast appears, while one
			// taking 800 ms cancels lastToast.
			sync_dbfile_done = (s, e) => {
				RunOnUiThread (() => {
					if (lastToast != null)
						lastToast.Cancel();
					else if (runObj != null)
						mHandler.RemoveCallbacks(runObj); // Don't have time to pop-up the Toast anyway
					lastToast = null;
				});
			};

			// Clears the flag, then refreshes the menu and drawer list and calls OnSyncDone on the
			// UI thread.
			sync_done = (s, e) => {
				bSyncInProgress = false;
				RunOnUiThread(() => {
					InvalidateOptionsMenu();

					LoadDBFilesList();

					OnSyncDone();
				});
			};
			
			// Same cleanup as sync_done, except that OnSyncDone is not called.
			sync_error = (s, e) => {
				bSyncInProgress = false;
				RunOnUiThread (() => {
					InvalidateOptionsMenu();

					LoadDBFilesList();
				});
			};

			// Subscribed only after every handler field is assigned, so no event can arrive with a
			// null handler.
			zbase_xplat.zbase.event_sync_begin += sync_begin;
			zbase_xplat.zbase.event_sync_done += sync_done;
			zbase_xplat.zbase.event_sync_error += sync_error;
			zbase_xplat.zbase.event_sync_dbfile_begin += sync_dbfile_begin;
			zbase_xplat.zbase.event_sync_dbfile_done += sync_dbfile_done;
		}
		
		public override bool OnCreateOptionsMenu (IMenu menu)
		{
			base.OnCreateOptionsMenu (menu);
			
			MenuInflater.Inflate (Resource.Menu.activity_1, menu);
			// The sync item is hidden when auto-sync is on, leaving the drawer's per-file sync
			// buttons and the new-sync button as the ways to start a sync.
			menu.FindItem (Resource.Id.syncButton).SetVisible (bShowSyncOnActionBar);
			if (this.IsSignedIn)
			{
				MenuInflater.Inflate (Resource.Menu.loggedIn_menu, menu);
			}

			return true;
		}
		
		/// <summary>
		/// Saves the real names under the per-account keys that loadInitialFragments and
		/// DisplayDBFiles read back; Apply writes to disk asynchronously.
		/// </summary>
		public void SetCurrentlyOpenTable(zbase_xplat.zbase.dbfile dbfile, zbase_xplat.zbase.tbl table)
		{
			ISharedPreferencesEditor editor = GetSharedPreferences(string.Format ("{0}_{1}", zbase_xplat.zbase.account, PREFS), FileCreationMode.Private).Edit ();
				editor.PutString(DBFILE_KEY, dbfile.realname);
				editor.PutString(TABLE_KEY, table.realname);
				editor.Apply();
		}

		/// <summary>
		/// Syncs one database file with the server on a background task. It snapshots the schema
		/// before and after, saves the dialog values as defaults on success, fires row-change
		/// notifications for every table, and falls back to the welcome view if the open table
		/// vanished or the schema changed.
		/// </summary>
		private void PerformSync(string serverURL, string dbfile, bool bAuth, string scheme, string username, string password)
		{
			// Shown on the UI thread before the task starts and dismissed from the task's finally
			// block through RunOnUiThread.
			var prog = new ProgressDialog(this); // use this rather than ShowDialog since this doesn't block
			
			prog.Indeterminate = true;
			prog.SetMessage("Syncing...");
			prog.SetCanceledOnTouchOutside(false);
			prog.Show();

			System.Threading.Tasks.Task.Factory.StartNew (() => {
		
				string LocalDbPathAndFileName = zbase_xplat.zbase.get_path_for(dbfile);
				// Recorded before the sync so a failure deletes the local file only when this sync
				// created it; an existing database is kept.
				bool bIsLocalDB = File.Exists(LocalDbPathAndFileName);
				
				try {
					// Raises event_sync_begin, which the sync_begin handler picks up.
					zbase_xplat.zbase.notify_sync_begin ();
		
					// An empty string stands for a schema that could not be read, for example when
					// the file does not exist yet.
					string preSchemaString = string.Empty;
					using (var db = zbase_xplat.zbase.open (LocalDbPathAndFileName)) {
						try {
							preSchemaString = zbase_xplat.zbase.LoadSchemaString (db);
						} catch (Exception) {}
					}
					
					// Without authentication, the scheme, user and password are passed as null.
					if (!bAuth)
					    Lanvadex.LanvadexClient.Sync (LocalDbPathAndFileName, string.Empty, serverURL, dbfile, null, null, null);
					else
					    Lanvadex.LanvadexClient.Sync (LocalDbPathAndFileName, string.Empty, serverURL, dbfile, scheme, username, password);
					
					string postSchemaString = string.Empty;
					using (var db = zbase_xplat.zbase.open (LocalDbPathAndFileName)) {
						try {
							postSchemaString = zbase_xplat.zbase.LoadSchemaString (db);
						} catch (Exception) {}
					}
			
		            // The dialog's field values are saved as the defaults only after a successful
		            // sync, so a failed attempt does not overwrite the last working server and
		            // sign-in details. They are the values this sync was started with, read from
		            // the dialog on the UI thread.
		            ISharedPreferencesEditor prefEditor = PreferenceManager.GetDefaultSharedPreferences(this).Edit();
		            prefEditor.PutString("pref_sync_default_server", serverURL);
		            prefEditor.PutBoolean("pref_sync_default_authenticate", bAuth);
		            prefEditor.PutString("pref_sync_default_scheme", scheme);
		            prefEditor.PutString("pref_sync_default_user", username);
		            prefEditor.PutString("pref_sync_default_pass", password);
		            prefEditor.Apply();

					// The drawer is closed only when a table is open; otherwise it stays visible
					// so the user can pick one.
					RunOnUiThread (() => {
						if (lastOpenedTable != null)
							mDrawer.CloseDrawers();
					});
		
					// Raises event_sync_done, whose handler reloads the drawer list on the UI
					// thread.
					zbase_xplat.zbase.notify_sync_done ();
		
					// With no table open there is nothing to lose, so the flag starts true and the
					// welcome view is not forced.
					bool currentTableStillExists = false;
					if (lastOpenedTable == null)
						currentTableStillExists = true;		    
					
					try {
						// Opens every listed file and fires notify_change_rows for each table. Any
						// exception ends the scan silently and keeps whatever the flag held at
						// that point.
						foreach(zBaseUtils.DbFileWrapper wrapper in _dbFiles) {
							using (var db = zbase_xplat.zbase.open (zbase_xplat.zbase.get_path_for(wrapper._dbfile.realname))) {
							    foreach (var t in zbase_xplat.zbase.list_tables (db)) {
									if (t.realname == lastOpenedTable)
										currentTableStillExists = true;

									zbase_xplat.zbase.notify_change_rows(wrapper._dbfile, t);
							    }
							}
						}
					} catch { }
				    
					// A changed schema forces the welcome view even if the table name still
					// exists, because the open grid may describe old columns.
					if (preSchemaString != postSchemaString)
					    currentTableStillExists = false; // Force to refresh when schema changes
					
					RunOnUiThread(() => {
						if (!currentTableStillExists)
							SwitchToEmptyFragment();
					});
		
				} catch (z_sqlite3.sqlite3_exception e) {
		            if(!bIsLocalDB)
		            	zbase_xplat.zbase.delete_dbfile(dbfile);
		            RunOnUiThread(() => {
		                GridHelpers.AlertException(this, e);
						zbase_xplat.zbase.notify_sync_error(e);
		            });
				} catch (Lanvadex.LanvadexException ze) {
		            if(!bIsLocalDB)
		            	zbase_xplat.zbase.delete_dbfile(dbfile);
		            RunOnUiThread(() => {
		                GridHelpers.AlertException(this, ze);
						zbase_xplat.zbase.notify_sync_error(ze);
		            });
				} catch (Exception e) {
		            if(!bIsLocalDB)
		            	zbase_xplat.zbase.delete_dbfile(dbfile);
		            RunOnUiThread(() => {
		                GridHelpers.AlertException(this, e);
						zbase_xplat.zbase.notify_sync_error(e);
		            });
				} finally {
					RunOnUiThread (() => { prog.Dismiss(); });
				}

				// Runs after both success and failure because every exception is caught above; it
				// posts DisplayDBFiles to the UI thread.
				LoadDBFilesList();
			});
		}
	   	
		/// <summary>
		/// Opens the drawer and shows the sync dialog, prefilled from the defaults PerformSync
		/// saves after a successful sync. An empty dbFileName puts the focus on the file name
		/// field, and a given name puts it on the password field.
		/// </summary>
		public void SyncDB(string dbFileName)
		{
		    // Open Drawer
		    mDrawer.OpenDrawer(GravityFlags.Left);	   

		    ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(this);
		
		    // These defaults apply until a first successful sync stores real values.
		    string preferredServerName = prefs.GetString("pref_sync_default_server", "http://:8080");
		    bool authenticate = prefs.GetBoolean("pref_sync_default_authenticate", true);
		    string preferredScheme = prefs.GetString("pref_sync_default_scheme", "{ \"scheme_type\": \"table\", \"table\": \"users\" }");
		    string preferredUser = prefs.GetString("pref_sync_default_user", "admin");
		    string preferredPassword = prefs.GetString("pref_sync_default_pass", "");

			// Each row root in the layout holds an editText_value field and a button_clear button
			// that empties it.
			ViewGroup view = (ViewGroup)LayoutInflater.Inflate(Resource.Layout.sync_dialog, null);
			
		    ViewGroup accountRoot = view.FindViewById<ViewGroup>(Resource.Id.accountRoot);
		    accountText = accountRoot.FindViewById<EditText>(Resource.Id.editText_value);
		    accountText.SetHint(Resource.String.accountLabel);
		    accountText.Text = preferredServerName;
		    Button clearButton = accountRoot.FindViewById<Button>(Resource.Id.button_clear);
		    clearButton.Click += (sender, e) => { accountText.Text = string.Empty; };

		    ViewGroup dbNameRoot = view.FindViewById<ViewGroup>(Resource.Id.dbNameRoot);
		    if (dbNameRoot != null) {
				dbFileText = dbNameRoot.FindViewById<EditText>(Resource.Id.editText_value);
				dbFileText.SetHint(Resource.String.dbFileLabel);
				if (dbFileName == null || dbFileName == string.Empty)
					dbFileText.RequestFocus ();
				dbFileText.Text = dbFileName;
				dbFileText.InputType = Android.Text.InputTypes.TextVariationFilter;
				clearButton = dbNameRoot.FindViewById<Button>(Resource.Id.button_clear);
				clearButton.Click += (sender, e) => { dbFileText.Text = string.Empty; };
		    }

		    // The handler toggles the visibility of the auth fields. The initial state is also set
		    // directly, because assigning Checked raises CheckedChange only when the value
		    // changes.
		    View authStuff = view.FindViewById(Resource.Id.authStuff);
		    authCheckBox = view.FindViewById<CheckBox>(Resource.Id.authCheckBox);
		    authCheckBox.CheckedChange += (sender, e) => {
		        if (e.IsChecked)
		            authStuff.Visibility = ViewStates.Visible;
		        else
		            authStuff.Visibility = ViewStates.Gone;
		        authStuff.RequestLayout ();
		    };
		    if (authenticate) {
		        authCheckBox.Checked = true;
				authStuff.Visibility = ViewStates.Visible;
			} else {
		        authCheckBox.Checked = false;
				authStuff.Visibility = ViewStates.Gone;
			}
		    
		    ViewGroup schemeRoot = view.FindViewById<ViewGroup>(Resource.Id.schemeRoot);
		    if (schemeRoot != null) {
				schemeText = schemeRoot.FindViewById<EditText>(Resource.Id.editText_value);
				schemeText.InputType = Android.Text.InputTypes.TextVariationFilter;
				schemeText.SetHint(Resource.String.schemeLabel);
				schemeText.Text = preferredScheme;
				clearButton = schemeRoot.FindViewById<Button>(Resource.Id.button_clear);
				clearButton.Click += (sender, e) => { schemeText.Text = string.Empty; };
		    }

		    ViewGroup userRoot = view.FindViewById<ViewGroup>(Resource.Id.userRoot);
		    if (userRoot != null) {
				userText = userRoot.FindViewById<EditText>(Resource.Id.editText_value);
				userText.InputType = Android.Text.InputTypes.TextVariationFilter;
				userText.SetHint(Resource.String.userLabel);
				userText.Text = preferredUser;
		        clearButton = userRoot.FindViewById<Button>(Resource.Id.button_clear);
		        clearButton.Click += (sender, e) => { userText.Text = string.Empty; };
		    }

		    ViewGroup passRoot = view.FindViewById<ViewGroup>(Resource.Id.passRoot);
		    if (passRoot != null) {
				passwordText = passRoot.FindViewById<EditText>(Resource.Id.editText_value);
				passwordText.SetHint(Resource.String.passLabel);
				passwordText.InputType = Android.Text.InputTypes.ClassText
					| Android.Text.InputTypes.TextFlagNoSuggestions
					| Android.Text.InputTypes.TextVariationPassword;
				passwordText.Text = preferredPassword;
				passwordText.TransformationMethod = new Android.Text.Method.PasswordTransformationMethod();

				passwordText.SetImeActionLabel(Resources.GetString(Resource.String.okButton), global::Android.Views.InputMethods.ImeAction.Send);

		        clearButton = passRoot.FindViewById<Button>(Resource.Id.button_clear);
		        clearButton.Click += (sender, e) => { passwordText.Text = string.Empty; };
		    }

		    // OK syncs only when a database name is given and otherwise shows an alert; Cancel
		    // just closes the dialog.
		    AlertDialog dlg = new AlertDialog.Builder(this)
		        .SetTitle(Resource.String.okButton)
		        .SetView(view)
		        .SetPositiveButton(Resource.String.okButton,
		                                (sender, e) => {
		            if (dbFileText.Text != string.Empty)
		                PerformSync(accountText.Text, dbFileText.Text, authCheckBox.Checked, schemeText.Text, userText.Text, passwordText.Text);
		            else
		                GridHelpers.AlertMessage(this, "Missing Database Name", "Please provide a name for the DBFile.");
				})
		        .SetNegativeButton(Android.Resource.String.Cancel,
		                                (sender, e) => {
		    	}).Create();
		    // Keeps a stray touch outside the dialog from throwing away the typed values.
		    dlg.SetCanceledOnTouchOutside(false);
			if (dbFileName != null && dbFileName != string.Empty)
				passwordText.RequestFocus();
			if (passwordText != null) {
				// Pressing Send, Done or an unspecified IME action on the password field clicks
				// the positive button, so the keyboard action submits the dialog.
				passwordText.EditorAction += (object sender, TextView.EditorActionEventArgs e) => {
					if (e.ActionId == global::Android.Views.InputMethods.ImeAction.Unspecified ||
						e.ActionId == global::Android.Views.InputMethods.ImeAction.Done  ||
						e.ActionId == global::Android.Views.InputMethods.ImeAction.Send)
						dlg.GetButton((int)DialogButtonType.Positive).PerformClick();
				};
			}
		    dlg.Show();
		}
		
		
		/// <summary>
		/// Sets up the layout, the new-sync button and the drawer toggle, shows the welcome
		/// fragment, then loads the last opened names from preferences.
		/// </summary>
		public void loadInitialFragments()
		{
			SetContentView(Resource.Layout.activity_1);

			mDrawer = FindViewById<DrawerLayout>(Resource.Id.drawer_layout);
			mDrawerContents = FindViewById<LinearLayout>(Resource.Id.drawer_contents);
			mSyncNewButton = (Button)FindViewById(Resource.Id.sync_new_button);
			mSyncNewButton.Click += (senderMain,eMain) => {
		        SyncDB(string.Empty);
			};

			// Title changes on open and close come from the overrides in zDrawerToggle.
			mDrawerToggle = new zDrawerToggle(this, mDrawer, Resource.Drawable.ic_drawer_dark, Resource.String.drawer_open, Resource.String.drawer_close);
			mDrawer.SetDrawerListener(mDrawerToggle);
			
			// set this explicitly in case there is no saved instance state to trigger it
			this.InvalidateOptionsMenu ();
			
			//If there isn't a last loaded db and table, load Welcome and don't bother with the stats table
			SwitchToEmptyFragment ();
		
			// If we go to sleep while a table was in the stats view rather than the grid view, then this would be wrong, but that doesn't matter much yet since the View only shows a descriptive string right now and the Edit does nothing
			ISharedPreferences prefs = GetSharedPreferences(string.Format ("{0}_{1}", zbase_xplat.zbase.account, PREFS), FileCreationMode.Private);
			
			// Must come after SwitchToEmptyFragment, which nulls both fields. The table key is
			// read only when a file key exists.
			if ((lastOpenedDB = prefs.GetString(DBFILE_KEY, null)) != null)
			{
				lastOpenedTable = prefs.GetString(TABLE_KEY, null);
			}
		}
		
		/// <summary>
		/// The grid fragment sets its own title. Otherwise the title becomes "Welcome" if that
		/// fragment exists, and with only the stats fragment showing it is left as it is.
		/// </summary>
		public void ResetTitle()
		{
			TableGridFragment gridFragment = (TableGridFragment)FragmentManager.FindFragmentByTag("CurrentTableGridFragment");
						
			if (gridFragment != null)
				gridFragment.ResetTitle ();
			else
			{
				EmptyDetailsFragment emptyFragment = (EmptyDetailsFragment)FragmentManager.FindFragmentByTag("Welcome");

				if (emptyFragment != null)
					this.Title = "Welcome";
			}
		}

		/// <summary>
		/// Does nothing when dbfile is null. It records only lastOpenedTable and does not write
		/// preferences; SetCurrentlyOpenTable does that.
		/// </summary>
		public void LoadNewTableFragment(zbase_xplat.zbase.dbfile dbfile, zbase_xplat.zbase.tbl newTable, zbase_xplat.zbase.tbl oldTableForAssoc, byte[] idOfRowForAssoc)
		{
			if (dbfile != null)
			{
				lastOpenedTable = newTable.realname;
				
				FragmentTransaction transaction = FragmentManager.BeginTransaction ();
				TableGridFragment gridFragment = TableGridFragment.NewInstance (false, dbfile, newTable, oldTableForAssoc, idOfRowForAssoc);
				
				transaction.Replace (Resource.Id.gridFragment, gridFragment, "CurrentTableGridFragment");
				
				// Back navigation returns to the previous view; SwitchToEmptyFragment pops the
				// whole stack.
				transaction.AddToBackStack(null);
				transaction.Commit();
				
				RunOnUiThread (() => { mDrawer.CloseDrawers(); });
			}
		}

		/// <summary>
		/// Same as LoadNewTableFragment but in stats mode under its own tag; it neither records the
		/// table nor closes the drawer.
		/// </summary>
		public void LoadNewTableStatsFragment(zbase_xplat.zbase.dbfile dbfile, zbase_xplat.zbase.tbl newTable, zbase_xplat.zbase.tbl oldTableForAssoc, byte[] idOfRowForAssoc)
		{
			if (dbfile != null)
			{
				FragmentTransaction transaction = FragmentManager.BeginTransaction ();
				TableGridFragment gridFragment = TableGridFragment.NewInstance (true, dbfile, newTable, oldTableForAssoc, idOfRowForAssoc);
				
				transaction.Replace (Resource.Id.gridFragment, gridFragment, "CurrentTableStatsFragment");
				
				transaction.AddToBackStack(null);
				transaction.Commit();
			}
		}
		
		protected override void OnPostCreate (Bundle savedInstanceState)
		{
			base.OnPostCreate (savedInstanceState);
		    // Called after restore so the drawer indicator matches the drawer's actual open state.
		    mDrawerToggle.SyncState();
		}

		public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) {
			base.OnConfigurationChanged (newConfig);
		    // Needed because the manifest flags keep the activity alive across rotation, so the
		    // toggle and grid must adapt themselves.
		    mDrawerToggle.OnConfigurationChanged(newConfig);

			TableGridFragment gridFragment = (TableGridFragment)FragmentManager.FindFragmentByTag("CurrentTableGridFragment");
						
			if (gridFragment != null)
				gridFragment.Redraw ();
		}

		public override bool OnOptionsItemSelected (IMenuItem item)
		{
		    // The toggle consumes the home button first; only other items reach the checks below.
		    if (mDrawerToggle.OnOptionsItemSelected(item))
		        return true;

			if (item.ItemId == Resource.Id.syncButton)
				SyncDB(string.Empty);
			else if (item.ItemId == Resource.Id.preferencesButton)
				StartActivity(typeof(Preferences));

			return base.OnOptionsItemSelected (item);
		}
		
		public void OnSyncDone()
		{
		}

		/// <summary>
		/// Can run on a background thread (from PerformSync or the dbfile event); the view rebuild
		/// is always posted to the UI thread.
		/// </summary>
		private void LoadDBFilesList()
		{
			_dbFiles = zBaseUtils.DbFileWrapper.WrapList (zbase_xplat.zbase.list_dbfiles ());
				
			RunOnUiThread (() => { DisplayDBFiles(); });
		}

		/// <summary>
		/// Asks for confirmation. If the file is the one stored as last opened, it switches to the
		/// welcome view before deleting, then reloads the list; the stored keys are left as they
		/// are.
		/// </summary>
		private void DeleteDB(zbase_xplat.zbase.dbfile dbf) {
			new AlertDialog.Builder(this)
				.SetTitle(Resource.String.delete)
				.SetMessage(Resource.String.deleteSure)
				.SetNegativeButton(Android.Resource.String.Cancel, (sender,e) => { })
				.SetPositiveButton(Resource.String.delete, (sender,e) => {
					ISharedPreferences prefs = GetSharedPreferences(string.Format ("{0}_{1}", zbase_xplat.zbase.account, PREFS), FileCreationMode.Private);
					string tempLastOpenedDB = prefs.GetString(DBFILE_KEY, null);
					
					if (tempLastOpenedDB != null && dbf.realname == tempLastOpenedDB)
					    SwitchToEmptyFragment();
				
					zbase_xplat.zbase.delete_dbfile(dbf.realname);
		
					LoadDBFilesList();
				}).Show();
		}

		
		/// <summary>
		/// Clears the open names, pops every back-stack entry (null name with Inclusive), and
		/// replaces the content with the welcome fragment unless it is already visible.
		/// </summary>
		private void SwitchToEmptyFragment()
		{
			lastOpenedDB = lastOpenedTable = null;
			
			FragmentManager.PopBackStack (null, PopBackStackFlags.Inclusive);

			Android.App.Fragment emptyFragment = FragmentManager.FindFragmentByTag("Welcome");
			if (emptyFragment == null || !emptyFragment.IsVisible)
			{
				FragmentTransaction transaction = FragmentManager.BeginTransaction ();

				transaction.Replace (Resource.Id.gridFragment, new EmptyDetailsFragment (), "Welcome");

				transaction.Commit ();
			}

			this.ResetTitle ();
		}
		
		/// <summary>
		/// Drawer toggle that sets the title to drawer_title while the drawer is open and restores
		/// it through ResetTitle when the drawer closes. The IntPtr constructor lets the runtime
		/// wrap an existing Java instance.
		/// </summary>
		private class zDrawerToggle : Android.Support.V4.App.ActionBarDrawerToggle {
			public zDrawerToggle(Activity activity, DrawerLayout drawerLayout, int drawerImageRes, int openDrawerContentDescRes, int closeDrawerContentDescRes) : base(activity, drawerLayout, drawerImageRes, openDrawerContentDescRes, closeDrawerContentDescRes) { }
			public zDrawerToggle(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

			/// <summary>
			/// The cast assumes the drawer view's context is an Activity1.
			/// </summary>
			public override void OnDrawerClosed(Android.Views.View drawerView) {
				base.OnDrawerClosed(drawerView);
				((Activity1)drawerView.Context).ResetTitle();
			}

			public override void OnDrawerOpened(Android.Views.View drawerView) {
				base.OnDrawerOpened(drawerView);
				((Activity)drawerView.Context).SetTitle(Resource.String.drawer_title);
			}
		}
		
		/// <summary>
		/// A ListView inside the drawer's LinearLayout would otherwise not size itself to its rows,
		/// so each row is measured and the heights are summed. For example, three 48 px rows with a
		/// 2 px divider give 144 + 4 = 148 px.
		/// </summary>
		private void setListViewHeightBasedOnChildren(ListView listView) {
		    IListAdapter listAdapter = listView.Adapter;
		    if (listAdapter == null)
		        // pre-condition
		        return;
		
		    int totalHeight = 0;
		    // Converts 300 dp to pixels; at density 2.0 this is 600 px.
		    int desiredWidth = (int)(300 * Resources.DisplayMetrics.Density); // 300dp
		    
		    int i;
		    View mView;
		    for (i = 0; i < listAdapter.Count; i++) {
		        mView = listAdapter.GetView(i, null, listView);
		        mView.Measure(View.MeasureSpec.MakeMeasureSpec(desiredWidth, MeasureSpecMode.AtMost), (int)MeasureSpecMode.Unspecified);
		        totalHeight += mView.MeasuredHeight;
		    }

		    ViewGroup.LayoutParams layoutParams = listView.LayoutParameters;
		
		    // With an empty adapter there is no divider, so the height is zero.
		    layoutParams.Height = totalHeight + (listView.DividerHeight * Math.Max(0, listAdapter.Count - 1));
		    listView.LayoutParameters = layoutParams;
		    listView.RequestLayout();
		}
		
		/// <summary>
		/// Rebuilds the drawer with the new-sync button, a title, and for each file a row with sync
		/// and delete buttons plus a list of its tables. On the first call it restores the last
		/// opened table.
		/// </summary>
		private void DisplayDBFiles()
		{
			if (_dbFiles != null) 
			{ 
				mDrawerContents.RemoveAllViews();

				// RemoveAllViews detached the button, so it can be added again at the top.
				mDrawerContents.AddView(mSyncNewButton);
		
				TextView myText = new TextView (this);
				myText.SetText(Resource.String.drawer_title);
				myText.SetTextAppearance(this, global::Android.Resource.Style.TextAppearanceLarge);
				mDrawerContents.AddView(myText);

				foreach (zBaseUtils.DbFileWrapper wrapper in _dbFiles) {
					ViewGroup dbRow = (ViewGroup)LayoutInflater.Inflate(Resource.Layout.drawer_list_db_row, null);
					
					// Declared inside the loop, so each click handler captures its own file.
					zbase_xplat.zbase.dbfile dbf = wrapper._dbfile;
					
					TextView nicename = dbRow.FindViewById<TextView>(Resource.Id.nicename);
					nicename.Text = dbf.nicename;
					
					ImageButton bSync = dbRow.FindViewById<ImageButton>(Resource.Id.sync_button);
					bSync.Click += (sender, e) => { SyncDB(dbf.realname); };
					
					ImageButton bDelete = dbRow.FindViewById<ImageButton>(Resource.Id.delete_button);
					bDelete.Click += (sender, e) => { DeleteDB(dbf); };

					mDrawerContents.AddView(dbRow);
				
					ListView tableList = new ListView	(this);

					// The database is opened only to list its tables and is closed afterwards; the
					// adapter keeps the wrapped table objects.
					using (var db = zbase_xplat.zbase.open (zbase_xplat.zbase.get_path_for(dbf.realname))) {
					    	var tableListAdapter = new ArrayAdapter<zBaseUtils.TblWrapper> (this, Resource.Layout.drawer_list_tbl_row, Android.Resource.Id.Text1, zBaseUtils.TblWrapper.WrapList (zbase_xplat.zbase.list_tables (db)));
				    	tableList.Adapter = tableListAdapter;
				
					    tableList.ItemClick += (sender, e) => {
							var tbl = ((zBaseUtils.TblWrapper)tableListAdapter.GetItem(e.Position))._tbl;
							
							LoadNewTableFragment(dbf, tbl, null, null);
					    };
					}

					mDrawerContents.AddView(tableList, new ViewGroup.LayoutParams (ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent));
					tableList.RequestLayout();
					// Height is fixed after the list gets its adapter and is added, so every row
					// can be measured.
					setListViewHeightBasedOnChildren(tableList);
				}
				
				if (bFirstLoad)
				{
				bFirstLoad = false;
				bool foundLastTable = false;
				
				if (lastOpenedDB != null && lastOpenedTable != null)
				{
			        try {
						// Matches the stored real name, then looks the table up; any exception
						// leaves foundLastTable false.
						foreach(zBaseUtils.DbFileWrapper wrapper in _dbFiles) {
							if (wrapper._dbfile.realname == lastOpenedDB)
							{
								zbase_xplat.zbase.tbl lastTable = null;
								using (var db = zbase_xplat.zbase.open (zbase_xplat.zbase.get_path_for(lastOpenedDB))) {
									lastTable = GridHelpers.find_tbl(db, lastOpenedTable);
								}
								
							    if (lastTable != null) {
									foundLastTable = true;
									
				                    LoadNewTableFragment(wrapper._dbfile, lastTable, null, null);
								}
							}
						}
					} catch {}
				}
				
				// Covers both a missing table and no stored keys: the keys are removed and the
				// drawer opened so the user can choose a table.
				if (!foundLastTable)
				{
		            ISharedPreferencesEditor prefEditor = GetSharedPreferences(string.Format ("{0}_{1}", zbase_xplat.zbase.account, PREFS), FileCreationMode.Private).Edit();
		            prefEditor.Remove(DBFILE_KEY);
		            prefEditor.Remove(TABLE_KEY);
		            prefEditor.Apply();
		
		            this.mDrawer.OpenDrawer(GravityFlags.Left);
				}
				}
			}
		}
		
	    protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
	    {
	        // Results are passed to the grid fragment found by its tag; they are not forwarded
	        // when only the welcome or stats fragment is showing.
	        TableGridFragment gridFragment = (TableGridFragment)FragmentManager.FindFragmentByTag("CurrentTableGridFragment");

	        if (gridFragment != null)
	            gridFragment.OnActivityResult(requestCode, resultCode, data);

		    base.OnActivityResult (requestCode, resultCode, data);
	    }
	}
}
