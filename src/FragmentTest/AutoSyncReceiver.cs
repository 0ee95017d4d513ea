/*
 * Turns each broadcast it receives into a start of BackgroundSyncService. That service may set an
 * alarm that sends this broadcast again, which keeps periodic syncing going.
 */
using System.Json;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Database;
using Android.Preferences;

using Android.Support.V4.App;

using zbase_xplat;

namespace FragmentTest
{
	[BroadcastReceiver]
	public class AutoSyncReceiver : BroadcastReceiver
	{
		public override void OnReceive (Context context, Intent intent)
		{
			Intent service = new Intent (context, typeof (BackgroundSyncService));
			context.StartService (service);
		}
	}
}
