using System;
using System.IO;
using System.Json;
using System.Linq;
using System.Text;
using System.Diagnostics;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Database;
using Android.Preferences;

using zbase_xplat;

using Android.Support.V4.App;

namespace FragmentTest
{
	[Service]
	[IntentFilter(new String[]{"com.lanvadex.zbaseSyncService"})]
	class BackgroundSyncService : IntentService
	{
		static readonly int SyncNotificationId = 1456;

		public BackgroundSyncService() : base("zBase Sync Service")
		{		
		}

		// Removes any progress or error notification still showing when the service ends.
		public override void OnDestroy()
		{
			var mNotificationManager = (Android.App.NotificationManager) GetSystemService(Context.NotificationService);
			mNotificationManager.Cancel(SyncNotificationId);
			base.OnDestroy();
		}

		protected override void OnHandleIntent(Intent intent)
		{
			NotificationManager mNotificationManager = (NotificationManager) GetSystemService(Context.NotificationService);

			NotificationCompat.Builder builder = new NotificationCompat.Builder(this);
			builder.SetSmallIcon (Resource.Drawable.ic_launcher);
			builder.SetContentTitle (Resources.GetString (Resource.String.SyncMessage));

			Intent resultIntent = new Intent(this, typeof (Activity1));

			// This ensures that navigating backward from the Activity leads out of
			// the app to Home page
			var stackBuilder = Android.Support.V4.App.TaskStackBuilder.Create(this);

			// Adds the back stack for the Intent (but not the Intent itself)
			stackBuilder.AddParentStack(Java.Lang.Class.FromType(typeof (Activity1)));

			// Adds the Intent that starts the Activity to the top of the stack
			stackBuilder.AddNextIntent(resultIntent);
			// UpdateCurrent reuses one pending intent for every sync notification and refreshes
			// its extras.
			PendingIntent resultPendingIntent =
				stackBuilder.GetPendingIntent(
					0,
					(int)PendingIntentFlags.UpdateCurrent
				);

			builder.SetContentIntent(resultPendingIntent);


			// Each database being synced replaces the notification text with its name, and every
			// notification shares one id.
			var prog_handler = new EventHandler<zbase.event_args>((object sender, zbase.event_args e) =>
				{
					builder.SetContentText(string.Format(Resources.GetString(Resource.String.SyncMessageDb), e.dbf.nicename));
					mNotificationManager.Notify(SyncNotificationId, builder.Build());
				});

			var done_handler = new EventHandler((object sender, EventArgs e) =>
				{
					mNotificationManager.Cancel(SyncNotificationId);
				});

			var error_handler = new EventHandler<zbase.event_args>((object sender, zbase.event_args e) =>
				{
					Android.Util.Log.Error("zbase", string.Format(Resources.GetString(Resource.String.SyncMessageError), e.err.Message), e.err);
					builder.SetContentText(string.Format(Resources.GetString(Resource.String.SyncMessageError), e.err.Message));
					mNotificationManager.Notify(SyncNotificationId, builder.Build());
				});

			zbase.event_sync_error += error_handler;
			zbase.event_sync_dbfile_begin += prog_handler;
			zbase.event_sync_done += done_handler;

			// don't check network connectivity if we don't need to for this sync
			// don't check network connectivity on this intent IF it is fired off without the 'force' and we're set to sync on wifi only
			// if we're set to sync over both, we don't need to check. if we're set to wifi only but force is sent, we don't need to check
			// 
			// if we're set to wifi only and force is NOT sent, then we need to check. if we're offline, just give up.
			if ((zBaseUtils.SyncOnWifiOnly(this)) && (!zBaseUtils.IsWifiConnected(this)))
			{
				// if we need to check (because its not forced), then check and return now if we're offline
				var extras = intent.Extras;
				bool force = false;
				// Only a true "force" extra lets the sync run on wifi-only settings without wifi.
				// Handlers are removed before the early return, because the events are static and
				// would otherwise keep this service referenced.
				if (extras != null && extras.GetBoolean("force", false))
				{
					force = true;
				}
				if (!force)
				{
					zbase.event_sync_dbfile_begin -= prog_handler;
					zbase.event_sync_done -= done_handler;
					zbase.event_sync_error -= error_handler;
					return;
				}
			}

			// check whether this intent is triggered by the wifi being turned on which was caused by us starting sync on wifi
			if ((intent.Extras != null) && (intent.Extras.GetBoolean("first", false)))
			{
			}
			else
			{
				var syncPrefs = PreferenceManager.GetDefaultSharedPreferences(this);
				zbase.sync_server = syncPrefs.GetString("pref_sync_default_server", null);
				zbase.sync_authenticate = syncPrefs.GetBoolean("pref_sync_default_authenticate", false);
				zbase.sync_scheme = syncPrefs.GetString("pref_sync_default_scheme", null);
				zbase.sync_user = syncPrefs.GetString("pref_sync_default_user", null);
				zbase.sync_pass = syncPrefs.GetString("pref_sync_default_pass", null);
				zbase.sync();
			}

			// if a next sync is desired, set it up now.
			var prefs = PreferenceManager.GetDefaultSharedPreferences(this);
			// The interval is in minutes and 0 disables it; for example, 15 schedules the next
			// sync at 15 × 60 × 1000 = 900000 ms from now.
			var autoSync = Int32.Parse(prefs.GetString("pref_autosync_interval", "0"));

			var mgr = (AlarmManager) GetSystemService(Context.AlarmService);

			var i = new Intent (this, typeof(AutoSyncReceiver));
			// CancelCurrent together with Cancel ensures only one pending auto-sync alarm exists.
			PendingIntent pi = PendingIntent.GetBroadcast(this, 0, i, PendingIntentFlags.CancelCurrent);

			// cancel any existing ones that might exist just in case
			mgr.Cancel(pi);

			if (autoSync > 0)
			{
				// ElapsedRealtime does not wake the device, so the alarm fires at the next wake
				// once the time has passed.
				mgr.Set (AlarmType.ElapsedRealtime, 
						Android.OS.SystemClock.ElapsedRealtime () + autoSync * 60 * 1000, 
						pi);
			}

			zbase.event_sync_dbfile_begin -= prog_handler;
			zbase.event_sync_done -= done_handler;
			zbase.event_sync_error -= error_handler;
		}
	}
}
