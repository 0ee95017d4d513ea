/*
 * Android helpers for the Wi-Fi-only sync setting and Wi-Fi connectivity. Also holds wrappers that
 * carry zbase database files and tables as Java objects whose text is their nicename.
 */
using System;
using System.Collections.Generic;
using Android.Content;

namespace FragmentTest
{
	class zBaseUtils
	{
		public zBaseUtils ()
		{
		}

		public static bool SyncOnWifiOnly (Context con)
		{
			ISharedPreferences prefs = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences (con);
			// Reads the app's default shared preferences and returns false when the key has never
			// been set.
			return prefs.GetBoolean ("pref_sync_only_on_wifi", false);
		}

		public static bool IsWifiConnected (Context con)
		{
			Android.Net.ConnectivityManager connManager = (Android.Net.ConnectivityManager)con.GetSystemService (Context.ConnectivityService);

			Android.Net.NetworkInfo wifi = connManager.GetNetworkInfo (Android.Net.ConnectivityType.Wifi);
			// GetNetworkInfo can return null on devices without Wi-Fi, which counts here as not
			// connected.
			return wifi != null && wifi.IsConnected;
		}

		/// <summary>
		/// Deriving from Java.Lang.Object lets an instance be handed to Android APIs that take Java
		/// objects, and ToString gives its display text.
		/// </summary>
		public class DbFileWrapper : Java.Lang.Object
		{
			public zbase_xplat.zbase.dbfile _dbfile;

			public DbFileWrapper (zbase_xplat.zbase.dbfile dbfile)
			{
				_dbfile = dbfile;
			}

			public override string ToString ()
			{
				return this._dbfile.nicename;
			}

			/// <summary>
			/// A null source list yields an empty list rather than null, and the order of the
			/// source list is kept.
			/// </summary>
			public static List<DbFileWrapper> WrapList (List<zbase_xplat.zbase.dbfile> otherList)
			{
				List<DbFileWrapper> myList = new List<DbFileWrapper> ();
				if (otherList != null)
				{
					foreach (var dbfile in otherList)
					{
						myList.Add (new DbFileWrapper (dbfile));
					}
				}
				return myList;
			}
		}

		public class TblWrapper : Java.Lang.Object
		{
			public zbase_xplat.zbase.tbl _tbl;

			public TblWrapper (zbase_xplat.zbase.tbl tbl)
			{
				_tbl = tbl;
			}

			public override string ToString ()
			{
				return this._tbl.nicename;
			}

			public static List<TblWrapper> WrapList (List<zbase_xplat.zbase.tbl> otherList)
			{
				List<TblWrapper> myList = new List<TblWrapper> ();
				if (otherList != null)
				{
					foreach (var tbl in otherList)
					{
						myList.Add (new TblWrapper (tbl));
					}
				}
				return myList;
			}
		}
	}
}
