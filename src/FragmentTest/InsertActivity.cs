/*
 * Builds a form with one editor per table column passed in the launching Intent, lets date,
 * datetime and time fields be filled through picker dialogs, and adds the entered values as a new
 * row from either the button or the menu item. OnCreate stacks the editors in a vertical layout.
 * InsertNow walks that layout's direct children and turns text into strings, image paths into PNG
 * bytes and empty fields into nulls. The activity closes only when AddRecord reports success.
 */
using System;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Preferences;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

using zbase_xplat;

namespace FragmentTest
{
	/// <summary>
	/// Listing these changes keeps the activity from being recreated on rotation, so the built
	/// editors and their typed values stay in place.
	/// </summary>
	[Activity (Label = "Insert a new row", Theme = "@android:style/Theme.Holo.Light",
		ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize )]
	public class InsertActivity : Activity
	{
		/// <summary>
		/// Names from the launching Intent's "dbfile" and "table" extras; InsertNow matches them
		/// against realname each time it reopens the database.
		/// </summary>
		string _dbfile;
		string _tbl;

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			SetContentView (Resource.Layout.insert);
			var l = FindViewById<LinearLayout> (Resource.Id.insert_layout);

			_dbfile = Intent.GetStringExtra ("dbfile");
			_tbl = Intent.GetStringExtra ("table");

			// Each element is cast to ColumnParcelable in the loop; the order of this list fixes
			// the order of the editors and so of the values passed to AddRecord.
			IList cols = Intent.GetParcelableArrayListExtra ("columns");

			foreach (ColumnParcelable col in cols)
			{
				// Each column adds three direct children to the stack: a 20-by-20 spacer, a row
				// with the column name and type, and the editor. InsertNow relies on only the
				// editor matching its type checks.
				var nv = new View (this);

				nv.LayoutParameters = new ViewGroup.LayoutParams (20, 20);

				l.AddView (nv);

				var l2 = new LinearLayout (this);
				l2.LayoutParameters = new ViewGroup.LayoutParams (
					ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
							
				var ct = new TextView (this);
				ct.Text = String.Format ("Column: {0}", col.name);
				ct.SetTextAppearance (this, Android.Resource.Style.TextAppearanceMedium);
				l2.AddView (ct);
							
				var ct2 = new TextView (this);
				// The column definition is JSON, and the right-hand label shows the name member of
				// its type object.
				SimpleJson.JsonObject mainObject = (SimpleJson.JsonObject)SimpleJson.SimpleJson.DeserializeObject (col.defin);
				ct2.Text = String.Format ("{0}", ((SimpleJson.JsonObject)mainObject ["type"]) ["name"]);
				ct2.SetTextAppearance (this, Android.Resource.Style.TextAppearanceMedium);
				ct2.Gravity = GravityFlags.Right;
				ct2.LayoutParameters = new LinearLayout.LayoutParams (
					ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
				((LinearLayout.LayoutParams)ct2.LayoutParameters).Gravity = GravityFlags.Right;
				l2.AddView (ct2);

				l.AddView (l2);

				var v = TableGridView.CreateEditorForColType (this, col.type);
				l.AddView (v);

				// Both handlers open the picker: focus covers the first tap, and Click covers taps
				// while the field already has focus, when no focus change is raised.
				if (col.type == "date" || col.type == "datetime")
				{
					// col and v are fresh for each pass of the loop, so each handler edits its own
					// field with its own column type.
					v.FocusChange += (object sender, View.FocusChangeEventArgs e) => {
						if (e.HasFocus)
						{
							EditDateTime (col.type, (EditText)v);
						}
					};

					v.Click += (object sender, EventArgs e) => {
						EditDateTime (col.type, (EditText)v);
					};
				}
				// time columns get a time-only picker instead.
				if (col.type == "time")
				{
					v.FocusChange += (object sender, View.FocusChangeEventArgs e) => {
						if (e.HasFocus)
						{
							EditTime ((EditText)v);
						}
					};

					v.Click += (object sender, EventArgs e) => {
						EditTime ((EditText)v);
					};
				}
			}

			var b = new Button (this);
			b.Text = "Insert New Row";
			b.Click += (object sender, EventArgs e) => {
				InsertNow ();
			};
			l.AddView (b);
		}

		void InsertNow ()
		{
			var l = FindViewById<LinearLayout> (Resource.Id.insert_layout);
			// Declared outside the try so the catch can close a provider that was created before
			// the failure.
			TableDataProvider prov = null;
			try
			{
				zbase.dbfile db = null;
				zbase.tbl table = null;

				// The connection opened to list tables is disposed right after listing. If no name
				// matches, db or table is still null when the provider is built.
				foreach (var dbf in zbase.list_dbfiles ())
				{
					if (dbf.realname == _dbfile)
					{
						db = dbf;
						using (var g = zbase.open (zbase.get_path_for (dbf.realname)))
						{
							foreach (var t in zbase.list_tables (g))
							{
								if (t.realname == _tbl)
								{
									table = t;
									break;
								}
							}
						}
					}
				}

				prov = new TableDataProvider (this, db, table, null, null);
				// One slot per table column; pos advances only for editors, so slots fill in the
				// order the editors were added.
				var data = new object[prov.GetColumnCount ()];
				var pos = 0;
				// Types are compared exactly, so only plain TextView, FrameLayout and EditText
				// children are handled; the spacer View, each label row and the Button match none
				// and are passed over.
				for (int i = 0; i < l.ChildCount; i++)
				{
					var v = l.GetChildAt (i);
					if (v.GetType () == typeof(TextView))
					{
						continue;
					}
					else if (v.GetType () == typeof(FrameLayout))
					{
						// An image editor keeps the chosen file path in its Tag; with no path, or
						// a file that does not decode, the column is stored as null.
						var imgPath = (string)v.Tag;
						var bitmap = imgPath != null ? GridHelpers.ScaleImage (imgPath) : null;
						if (bitmap != null)
						{
							var ms = new MemoryStream (bitmap.ByteCount);
							bitmap.Compress (Bitmap.CompressFormat.Png, 80, ms);
							data [pos++] = ms.ToArray ();
						}
						else
						{
							data [pos++] = null;
						}
					}
					else if (v.GetType () == typeof(EditText))
					{
						// An empty field is stored as null rather than as an empty string.
						if (((EditText)v).Text != String.Empty)
						{
							data [pos++] = ((EditText)v).Text;
						}
						else
						{
							data [pos++] = null;
						}
					}
				}

				// The provider is closed before the result is checked; a false result leaves the
				// form open with its values.
				var result = prov.AddRecord (data);
				prov.Close ();
				if (result)
				{
					this.Finish ();
				}
			}
			catch (System.Exception ee)
			{
				// prov is still null if the failure came before or inside its constructor.
				if (prov != null)
				{
					prov.Close ();
				}
				GridHelpers.AlertException (this, ee);
			}

		}

		// Activity Override
		public override void OnConfigurationChanged (Android.Content.Res.Configuration newConfig)
		{
			// don't reload the current page when the orientation is changed
			base.OnConfigurationChanged (newConfig);
		}

		// Activity Override
		public override bool OnCreateOptionsMenu (IMenu menu)
		{
			base.OnCreateOptionsMenu (menu);

			MenuInflater.Inflate (Resource.Menu.insert_menu, menu);
			return true;
		}

		// Activity Override
		public override bool OnOptionsItemSelected (IMenuItem item)
		{
			// The menu item runs the same insert as the button.
			if (item.ItemId == Resource.Id.name_insert)
			{
				InsertNow ();
				return true;
			}
			
			return base.OnOptionsItemSelected (item);
		}

		public void EditDateTime (string coltype, EditText editMe)
		{
			var text = editMe.Text;

			DateTime dt = DateTime.Now;
			try
			{
				if (coltype == "datetime")
				{
					// The picker writes milliseconds; text without them gets ".000" before parsing.
					// If parsing fails the picker starts at the current time.
					dt = zbase.parse_datetime (text.Contains (".") ? text : text + ".000");
				}
				else
				{
					// date columns are parsed with the invariant culture, so the yyyy-MM-dd text
					// this picker writes reads back.
					dt = DateTime.Parse (text, System.Globalization.CultureInfo.InvariantCulture);
				}
			}
			catch (System.Exception exEditingDate)
			{
			}
			var d = new Android.App.AlertDialog.Builder (this);
			var datePicker = new Android.Widget.DatePicker (this);
			datePicker.DateTime = dt;

			d.SetView (datePicker);
			d.SetPositiveButton (Android.Resource.String.Ok, (sender, e) => {

				// Cancel on either dialog leaves the field's text unchanged.
				var dtDate = datePicker.DateTime;

				if (coltype == "date")
				{
					editMe.Text = dtDate.ToString ("yyyy-MM-dd");
				}
				else if (coltype == "datetime")
				{
					// For datetime, the picked date is kept and a second dialog picks the time,
					// starting from the hour and minute of the field's old value or of now.
					var d2 = new Android.App.AlertDialog.Builder (this);

					var timePicker = new Android.Widget.TimePicker (this);
					timePicker.SetIs24HourView (Java.Lang.Boolean.False);
					timePicker.CurrentHour = new Java.Lang.Integer (dt.Hour);
					timePicker.CurrentMinute = new Java.Lang.Integer (dt.Minute);

					d2.SetView (timePicker);
					d2.SetPositiveButton (Android.Resource.String.Ok, (sender2, e2) => {

						// Seconds and milliseconds are zero, so the written text always ends in
						// :00.000.
						var dt2 = new DateTime (dtDate.Year, dtDate.Month, dtDate.Day, (int)timePicker.CurrentHour, 
							(int)timePicker.CurrentMinute, 0, DateTimeKind.Local);
						editMe.Text = dt2.ToString ("yyyy-MM-dd HH:mm:ss.fff");
					});
					d2.SetNegativeButton (Android.Resource.String.Cancel, (sender3, e3) => {
					});
					d2.Create ().Show ();
				}
			});
			d.SetNegativeButton (Android.Resource.String.Cancel, (sender, e) => {
			});

			d.Create ().Show ();

		}

		public void EditTime (EditText editMe)
		{
			var text = editMe.Text;

			// Starts at the current time unless the field's text parses as a time.
			DateTime dt = DateTime.Now;
			try
			{
				System.Console.WriteLine("date: " + text);
				dt = DateTime.Parse (text, System.Globalization.CultureInfo.InvariantCulture);
			}
			catch (System.Exception exEditingDate)
			{
			}

			var d2 = new Android.App.AlertDialog.Builder (this);

			var timePicker = new Android.Widget.TimePicker (this);
			timePicker.SetIs24HourView (Java.Lang.Boolean.False);
			timePicker.CurrentHour = new Java.Lang.Integer (dt.Hour);
			timePicker.CurrentMinute = new Java.Lang.Integer (dt.Minute);

			d2.SetView (timePicker);
			d2.SetPositiveButton (Android.Resource.String.Ok, (sender2, e2) => {

				// Only the time of day is written; the date part is the year-1 minimum. Example:
				// picking 2:30 PM gives "14:30:00.0000000".
				var dt2 = new DateTime (DateTime.MinValue.Year, DateTime.MinValue.Month, DateTime.MinValue.Day, 
					(int)timePicker.CurrentHour, (int)timePicker.CurrentMinute, 0, DateTimeKind.Local);
				editMe.Text = dt2.ToString ("HH:mm:ss.fffffff");
			});
			d2.SetNegativeButton (Android.Resource.String.Cancel, (sender3, e3) => {
			});
			d2.Create ().Show ();
		}

	}

}
