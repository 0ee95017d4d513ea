/*
 * Static helpers for the grid screens. They show alert dialogs for a message or for one of three
 * exception kinds, and look up tables and columns by real name through zbase listings. They also
 * test column flag bits, compare strings while tolerating null, and downscale bitmaps.
 */
using System;
using System.Linq;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Widget;
using Android.Database;
using Android.Content;

namespace FragmentTest
{
	class GridHelpers
	{
		public GridHelpers ()
		{
		}

		public static void AlertMessage (Context context, string title, string message)
		{
			var builder = new Android.App.AlertDialog.Builder (context);
			builder.SetMessage (message);
			builder.SetTitle (title);
			builder.Show ();
		}

		public static void AlertException (Context context, z_sqlite3.sqlite3_exception ex)
		{
			var builder = new Android.App.AlertDialog.Builder (context);
			builder.SetMessage (ex.errmsg);
			builder.SetTitle ("Exception");
			builder.Show ();
		}

		public static void AlertException (Context context, Lanvadex.LanvadexException ex)
		{
			var builder = new Android.App.AlertDialog.Builder (context);
			builder.SetMessage (ex.ErrorCode + ": " + ex.ErrorString);
			builder.SetTitle ("Exception");
			builder.Show ();
		}

		public static void AlertException (Context context, Exception ex)
		{
			var builder = new Android.App.AlertDialog.Builder (context);
			builder.SetMessage (ex.Message);
			builder.SetTitle ("Exception");
			builder.Show ();
		}

		/// <summary>
		/// Prepares and then finalizes a SELECT on table z$ plus the real name without stepping it.
		/// The WHERE text is therefore checked by compiling it, not by reading rows.
		/// </summary>
		public static void verify_where (z_sqlite3.sqlite3 db, zbase_xplat.zbase.tbl tbl, string w)
		{
			var sql = string.Format ("SELECT z${0}._ROWID_ FROM \"z${0}\" WHERE {1};", tbl.realname, w);
			var stm = db.prepare_v2 (sql);
			stm.sqlite3_finalize (true);
		}

		/// <summary>
		/// A linear search over every listed table that returns the first match, or null when no
		/// table has this real name.
		/// </summary>
		public static zbase_xplat.zbase.tbl find_tbl (z_sqlite3.sqlite3 db, string realname)
		{
			var l = zbase_xplat.zbase.list_tables (db);
			foreach (var tbl in l)
			{
				if (tbl.realname == realname)
				{
					return tbl;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns null either when no table has t_realname or when the first such table lacks the
		/// column. Later tables with the same name are not searched.
		/// </summary>
		public static zbase_xplat.zbase.col find_tbl_col (z_sqlite3.sqlite3 db, string t_realname, string c_realname)
		{
			var l = zbase_xplat.zbase.list_tables (db);
			foreach (var tbl in l)
			{
				if (tbl.realname == t_realname)
				{
					var lc = zbase_xplat.zbase.list_columns (db, tbl);
					foreach (var col in lc)
					{
						if (col.realname == c_realname)
						{
							return col;
						}
					}
					return null;
				}
			}
			return null;
		}

		public static bool is_encrypted (zbase_xplat.zbase.col col)
		{
			return 0 != (col.flags & 4);
		}

		public static bool allowed_to_edit (zbase_xplat.zbase.col col)
		{
			// Editing is allowed for admins, or for anyone when the bit with value 2 is clear in
			// col.flags.
			return zbase_xplat.zbase.admin || 0 == (col.flags & 2);
		}

		/// <summary>
		/// Treats null and the empty string as equal in either order; every other pair uses
		/// ordinary string equality.
		/// </summary>
		public static bool sufficiently_equal (string a, string b)
		{
			if (a == b)
			{
				return true;
			}
			if (a == null && b == string.Empty)
			{
				return true;
			}
			if (b == null && a == string.Empty)
			{
				return true;
			}
			return false;
		}

		public static Bitmap ScaleImage (string path)
		{
			Bitmap b = BitmapFactory.DecodeFile (path);
			return ScaleImage (b);
		}
		/// <summary>
		/// Shrinks the bitmap to fit within desiredWidth by desiredHeight, keeping its aspect
		/// ratio, and never enlarges it. For example, 1280x720 gives ratios 2 and 1.5, so the
		/// factor is 1/2 and the result is 640x360.
		/// </summary>
		public static Bitmap ScaleImage (Bitmap b, float desiredWidth = 640f, float desiredHeight = 480f)
		{
			if (b == null)
			{
				return null;
			}
			if (desiredWidth == 0 || desiredHeight == 0)
			{
				return b;
			}

			float actualWidth = b.Width / desiredWidth;
			float actualHeight = b.Height / desiredHeight;
			if (actualWidth > 1.0f ||
			actualHeight > 1.0f)
			{
				// we ought to scale, because one dimension is too big
				float scaleFactor = 1.0f / System.Math.Max (actualWidth, actualHeight);
				Android.Util.Log.Verbose ("ZbaseImage", "scaling image by: " + scaleFactor);
				Bitmap b2 = Bitmap.CreateScaledBitmap (b, (int)(b.Width * scaleFactor), (int)(b.Height * scaleFactor), false);
				// The source bitmap is recycled once the scaled copy exists, so callers must use
				// only the returned bitmap.
				b.Recycle ();
				return b2;
			}
			else
			{
				return b;
			}
		}


	}
}
