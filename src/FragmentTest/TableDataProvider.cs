/*
 * Wraps an Android_raw_datasource for one table, optionally tied to an associated table and row
 * id, and gives grid views the row count, columns, sorting, filtering, cell text and images, and
 * edits. Requery runs the query, copies stored column widths into the cache, then raises the
 * columns-changed, headers and data events in that order. Sorting and filtering change the
 * datasource state and then requery on the calling thread. Each cell read fetches a statement from
 * the datasource, steps it once and resets it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Content.PM;
using Android.Database;
using Android.Preferences;

using zbase_xplat;
using z_sqlite3;

namespace FragmentTest
{
	public class TableDataProvider
	{
		/// <summary>
		/// Holds all query, sort, filter and width state; nearly every member delegates to it.
		/// </summary>
		private zb_raw_datasource _raw = null;
		private Dictionary<string, string> _field_encryption_passwords = new Dictionary<string, string>();

		public TableDataProvider(Activity context, zbase.dbfile dbfile, zbase.tbl tbl, zbase.tbl assoc_tbl_to, byte[] assoc_id_to)
		{
			_raw = new Android_raw_datasource(context, dbfile, tbl, assoc_tbl_to, assoc_id_to);
			// An empty handler, kept in the sync_done field so the finalizer can detach the same
			// instance from the static zbase event.
			sync_done = (sender, e) =>
				{
				};
			zbase.event_sync_done += sync_done;
		}

		public int Count
		{
			get
			{
				return _raw.count_rows();
			}
		}

		public int SortColumn
		{
			get
			{
				return _raw.sort_column;
			}
		}

		public bool SortDescending
		{
			get
			{
				return _raw.sort_descending;
			}
		}

		public string Where
		{
			get
			{
				return _raw.where;
			}
		}

		/// <summary>
		/// Raised last in Requery, after the column and header events, and only if the token was
		/// not cancelled by then.
		/// </summary>
		public event EventHandler event_need_to_redraw_data = delegate{};
		public void notify_need_to_redraw_data()
		{
			Android.Util.Log.Verbose("DataProviderEvents", "notify redraw data " + this.GetHashCode());
			if (event_need_to_redraw_data != null)
			{
				event_need_to_redraw_data(this, null);
			}
		}

		public event EventHandler event_need_to_redraw_headers = delegate{};
		public void notify_need_to_redraw_headers()
		{
			Android.Util.Log.Verbose("DataProviderEvents", "notify redraw headers " + this.GetHashCode());
			if (event_need_to_redraw_headers != null)
			{
				event_need_to_redraw_headers(this, null);
			}
		}

		private EventHandler sync_done = delegate{};
		public event EventHandler event_columns_changed = delegate{};
		public void notify_columns_changed()
		{
			Android.Util.Log.Verbose("DataProviderEvents", "notify columns changed " + this.GetHashCode());
			if (event_columns_changed != null)
			{
				event_columns_changed(this, null);
			}
		}

		/// <summary>
		/// Cleans up the datasource and detaches sync_done from the static event. Close calls the
		/// same cleanup but does not detach the handler.
		/// </summary>
		~TableDataProvider()
		{
			_raw.cleanup();
			_raw = null;
			zbase.event_sync_done -= sync_done;
			Android.Util.Log.Verbose("TableDataProvider", "destructor called");
		}

		/// <summary>
		/// The token is checked before run_query, after it, and before the data event. For example,
		/// cancelling during run_query skips all three events, while cancelling during the width
		/// loop still raises the column and header events but not the data event.
		/// </summary>
		public void Requery(System.Threading.CancellationToken cancel)
		{
			Android.Util.Log.Verbose("Requery", "Requery started " + this.GetHashCode() + " -- " + Thread.CurrentThread.ManagedThreadId);
			var sw = new Stopwatch();
			sw.Start();

			if (cancel.IsCancellationRequested)
			{
				return;
			}

			_raw.run_query();

			if (cancel.IsCancellationRequested)
			{
				return;
			}

			// Loads each column's stored width into the width cache, so the cache matches the new
			// columns before listeners hear that the columns changed.
			IterateOverColumns((index, col) =>
				{
					this.SetColumnWidth(index, _raw.fetch_column_width(index));
				});

			notify_columns_changed();
			notify_need_to_redraw_headers();

			if (cancel.IsCancellationRequested)
			{
				return;
			}

			notify_need_to_redraw_data();
			sw.Stop();
			Android.Util.Log.Verbose("Requery", "Requery took " + sw.ElapsedMilliseconds);
		}

		public void Close()
		{
			Android.Util.Log.Verbose("close", "close started " + this.GetHashCode() + " -- " + Thread.CurrentThread.ManagedThreadId);

			_raw.cleanup();

			Android.Util.Log.Verbose("close", "close finished");
		}

		public int index_of(string realname)
		{
			return _raw.index_of(realname);
		}

		/// <summary>
		/// Requery already raises the header event, so headers are notified twice per sort. The new
		/// token can never be cancelled.
		/// </summary>
		private void sort_by(int col, bool desc)
		{
			_raw.sort_by(col, desc);

			this.Requery(new System.Threading.CancellationToken());

			this.notify_need_to_redraw_headers();
		}

		/// <summary>
		/// Association columns ("many", "one") are not sortable. Clicking the current sort column
		/// flips the direction, and any other column sorts ascending. For example, clicking column
		/// 2 while sorted on 2 ascending gives descending, and then clicking column 3 gives
		/// ascending.
		/// </summary>
		public void column_header_clicked(int colIndex)
		{
			var col = this.GetColumn(colIndex);

			if (col.type == "many" || col.type == "one")
			{
				return;
			}

			bool desc = false;
			if (colIndex == _raw.sort_column)
			{
				desc = !_raw.sort_descending;
			}

			sort_by(colIndex, desc);
		}

		/// <summary>
		/// Only a changed filter causes a requery; setting the same string again, or null twice,
		/// does nothing.
		/// </summary>
		public void SetFilter(string value)
		{
			if (_raw.where != value)
			{
				_raw.where = value;
				Requery(new System.Threading.CancellationToken());
			}

		}

		public long GetRowID(int position)
		{
			return _raw.get_rowid(position);
		}

		/// <summary>
		/// A null filter is shown as an empty string.
		/// </summary>
		public string GetNiceFilterText()
		{
			return _raw.where == null ? string.Empty : _raw.where;
		}

		public void store_column_width(int position, int newWidth)
		{
			_raw.store_column_width(position, newWidth);
		}

		public void store_row_height(int rowHeight)
		{
			_raw.store_row_height(rowHeight);
		}

		public void RemoveRow(int position)
		{
			_raw.delete(position);
		}

		public zbase.col GetColumn(int column)
		{
			return _raw.cols[column];
		}

		public string GetColumnType(int column)
		{
			return _raw.cols[column].type;
		}

		public int GetColumnCount()
		{
			return _raw.cols != null ? _raw.cols.Count : 0;
		}

		public int GetColumnWidth(int column)
		{
			// note that this can return -1 for "use the default"
			return _raw.fetch_column_width(column);
		}

		public int GetActualColumnWidth(int column)
		{
			// this one will return the default
			return _raw.fetch_translated_column_width(column);
		}

		public void SetColumnWidth(int colIndex, int width)
		{
			_raw.cache_column_width(colIndex, width);
		}

		public void SetRowHeight(int rowHeight)
		{
			_raw.cache_row_height(rowHeight);
		}

		public int GetRowHeight()
		{
			return _raw.fetch_row_height();
		}

		public int GetRowHeightActual()
		{
			return _raw.fetch_translated_row_height();
		}

		/// <summary>
		/// When the step returns no row, the result is an empty string rather than null. Resetting
		/// the statement lets it be stepped again on the next call.
		/// </summary>
		public string RenderAsText(int row, int column)
		{
			int rc;
			string s = string.Empty;

			var stmt = _raw.get_stmt(row, column, out rc);

			if (rc == raw.SQLITE_ROW)
			{
				s = stmt.column_text(0);
			}

			stmt.reset();

			return s;
		}

		/// <summary>
		/// Unlike the two-argument overload, this returns null when no text is read, for example
		/// when no row comes back. With raw set to false it formats by column type, and other types
		/// return the stored text unchanged.
		/// </summary>
		public string RenderAsText(int row, int column, bool raw)
		{
			int rc;
			string s = null;

			var stmt = _raw.get_stmt(row, column, out rc);

			if (rc == z_sqlite3.raw.SQLITE_ROW)
			{
				s = stmt.column_text(0);
			}

			stmt.reset();

			if (s == null)
			{
				return null;
			}

			if (!raw)
			{
				var col = this.GetColumn(column);

				switch (col.type)
				{
					// Blank text is returned as it is. Text that zbase.parse_datetime cannot read
					// becomes an empty string, and parsed text is shown as yyyy-MM-dd HH:mm:ss.
					case "datetime":
						if (s != null && (s.Trim()).Length > 0)
						{
							try
							{
								var dt = zbase.parse_datetime(s);
								return dt.ToString("yyyy-MM-dd HH:mm:ss");
							}
							catch
							{
								Android.Util.Log.Verbose("datetime", "Couldn't parse '" + s + "' as a datetime");
								return string.Empty;
							}
						}
						else
						{
							return s;
						}
					// Only the time of day is kept. For example, "13:05" parses in the invariant
					// culture and is shown as "13:05:00"; unparseable text becomes an empty
					// string.
					case "time":
						if (s != null && (s.Trim()).Length > 0)
						{
							try
							{
								DateTime dt = DateTime.Parse(s, CultureInfo.InvariantCulture);
								return dt.ToString("HH:mm:ss");
							}
							catch (Exception)
							{
								return string.Empty;
							}
						}
						else
						{
							return s;
						}
					case "decimal":
						{
							return zbase.adjust_string_for_scale__add_decimal(col, s);
						}
					// Unparseable text is shown as 0. The column subtype is used as the number
					// format when it is valid; otherwise "R" keeps a round-trippable value. Stored
					// text is read and shown in the invariant culture, as decimals are, so the
					// editor writes back the number it was shown.
					case "real":
						// For example, "3.5" with a subtype that fails the format check renders as
						// "3.5", and "abc" renders as "0".
						double real_val = 0;
						try
						{
							real_val = double.Parse(s, CultureInfo.InvariantCulture);
						}
						catch
						{
							real_val = 0;
						}
						if (zbase.is_valid_number_format(col.subtype))
						{
							return real_val.ToString(col.subtype, CultureInfo.InvariantCulture);
						}
						else
						{
							return real_val.ToString("R", CultureInfo.InvariantCulture);
						}
					default:
						break;
				}
			}

			return s;
		}

		/// <summary>
		/// Returns null when no row comes back, and resets the statement before returning, as the
		/// text readers do.
		/// </summary>
		public byte[] RenderAsImage(int row, int column)
		{
			int rc;
			byte[] retval = null;

			var stmt = _raw.get_stmt(row, column, out rc);

			if (rc == raw.SQLITE_ROW)
			{
				retval = stmt.column_blob(0);
			}

			stmt.reset();

			return retval;
		}

		/// <summary>
		/// Any nonzero integer counts as checked. For example, "1" and "-2" are checked, while "0",
		/// "" and "true" are unchecked because int.Parse either gives zero or throws.
		/// </summary>
		public bool IsChecked(int row, int column)
		{
			string s = this.RenderAsText(row, column);

			if (s == null)
			{
				return false;
			}
			else
			{
				try
				{
					var v = int.Parse(s);
					return (v != 0);
				}
				catch
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Association columns hold the target table name in subtype; any other column type gives
		/// null.
		/// </summary>
		public zbase.tbl find_assoc_table(int colIndex)
		{
			var col = _raw.cols[colIndex];

			if (col.type == "many" || col.type == "one")
			{
				return _raw.find_tbl(col.subtype);
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// The column is looked up by index in the current column list, so the index must come from
		/// the latest query.
		/// </summary>
		public void UpdateCell(long rowid, int colIndex, string val)
		{
			_raw.update(_raw.cols[colIndex], rowid, val);
		}

		public void UpdateCell(long rowid, int colIndex, byte[] val)
		{
			_raw.update(_raw.cols[colIndex], rowid, val);
		}

		public bool AddRecord(object[] args)
		{
			return _raw.insert(args);
		}

		/// <summary>
		/// Holds _dataLock for the whole loop, so every callback runs under the lock. A null column
		/// list gives no callbacks.
		/// </summary>
		public void IterateOverColumns(Action<int, zbase.col> callback)
		{
			lock (_dataLock)
			{
				if (_raw.cols != null)
				{
					for (int i = 0; i < _raw.cols.Count; i++)
					{
						callback(i, _raw.cols[i]);
					}
				}
			}
		}

		/// <summary>
		/// Unlike IterateOverColumns, this does not check for a null column list before looping.
		/// </summary>
		public void IterateOverActualColumnWidths(Action<int, int> callback)
		{
			lock (_dataLock)
			{
				for (int i = 0; i < _raw.cols.Count; i++)
				{
					callback(i, _raw.fetch_translated_column_width(i));
				}
			}
		}

		/// <summary>
		/// Taken only by the two iteration methods; other members read _raw.cols without it.
		/// </summary>
		object _dataLock = new object();
	}
}
