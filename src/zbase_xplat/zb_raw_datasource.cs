/*
 * Holds one SQLite connection for a table and keeps what a grid needs to show it: the column list,
 * column widths and row height in both stored and translated units, the ordered row ids matching
 * the current filter and sort, and one prepared SELECT per column. The constructor opens the
 * database, loads the columns and their statements, then restores the saved sort and filter.
 * run_query must run before rows exist, and get_stmt then reads one cell by row index and column
 * index. update, insert and delete each run through tx_immediate and report failures through the
 * platform hooks a subclass supplies. reopen reconnects and reloads columns and statements but
 * keeps the row ids.
 */
using System;
using System.Collections.Generic;

namespace zbase_xplat
{
    //
    // This object manages a datasource for a particular tbl.
    //
    public abstract class zb_raw_datasource
    {
 		private zbase.dbfile _dbfile;
		private zbase.tbl _tbl;
		private z_sqlite3.sqlite3 _db;
        private List<zbase.col> _cols;
        /// <summary>
        /// _widths holds sizes in stored units and _translatedWidths the same sizes after
        /// TranslateDimension; both are index-aligned with _cols.
        /// </summary>
        private List<int> _widths;
        private List<int> _translatedWidths;

        /// <summary>
        /// Row height in stored units, and the same height after TranslateDimension.
        /// </summary>
        private int _row_height;
        private int _translated_row_height;
        /// <summary>
        /// Upper caps applied by the cache_ and store_ size setters; those setters apply no lower
        /// bound.
        /// </summary>
        private int _max_column_width = 1000;
        private int _max_row_height = 600;
        
        /// <summary>
        /// _stmt_cache holds one prepared statement per column in _cols order; the autocomplete
        /// cache is keyed by column realname and filled lazily.
        /// </summary>
        private List<z_sqlite3.sqlite3_stmt> _stmt_cache;
        private Dictionary<string, z_sqlite3.sqlite3_stmt> _autocomplete_stmt_cache;

        private Dictionary<string, string> _field_encryption_passwords = new Dictionary<string, string>();

        /// <summary>
        /// Row ids of the current result in display order; null until run_query, and every row
        /// index used by get_rowid, get_stmt and delete points into this list.
        /// </summary>
        private List<long> _rowids;
        private int _sort_col;
        private bool _sort_descending;
        /// <summary>
        /// Filter held in realname form; null means no filter.
        /// </summary>
        private string _where;
		private zbase.tbl _assoc_tbl_to;
		/// <summary>
		/// A non-null _assoc_id_to puts the datasource in association mode and is handed to the row
		/// id query.
		/// </summary>
		private byte[] _assoc_id_to;

        /// <summary>
        /// Platform hooks: marshal an action to the UI thread, show an error to the user, and
        /// convert a screen-independent size to pixels.
        /// </summary>
        protected abstract void PostToUI(System.Action action);
        protected abstract void AlertError(string title, string message);
        protected abstract int TranslateDimension(int ScreenIndependentDimension);

        public zb_raw_datasource(zbase.dbfile dbfile, zbase.tbl tbl, zbase.tbl assoc_tbl_to, byte[] assoc_id_to)
        {
            _dbfile = dbfile;
            _tbl = tbl;

            _assoc_tbl_to = assoc_tbl_to;
            _assoc_id_to = assoc_id_to;

            // open must come before the sort and filter lookups, which read _db and _cols.
            open();

            string sort = zbase.fetch_table_sort(_db,_tbl);
            // A saved sort is a direction character followed by a column realname, as sort_by
            // writes it; e.g. "-name" sorts column name descending. An unknown column falls back
            // to column 0.
            if (null != sort && sort.Length > 1) 
		    {
		        _sort_descending = '-' == sort[0];
		        _sort_col = index_of(sort.Substring(1));
		        if (_sort_col < 0) 
		        {
		            _sort_col = 0;
		        }
		    }
		    else 
		    {
		        _sort_col = 0;
		        // Without a saved sort, rows are sorted descending on column 0.
		        _sort_descending = true;
		}
		    String filt = zbase.fetch_table_filter (_db, _tbl);
		    // A saved filter is kept only if its names still convert and it prepares as a WHERE
		    // clause; any exception leaves _where null.
		    if (null != filt && filt.Length > 1) 
		    {
		        try 
		        {
		            zbase.expr_realname_to_nicename (_db, _tbl.realname, filt);
                    verify_where(filt);
                    _where = filt;
                }
                catch (Exception)
                {
					// filter not valid.  ignore.
                }
            }

		}

        public string get_field_encryption_password(zbase.col c)
        {
            if (_field_encryption_passwords.ContainsKey(c.realname))
            {
                return _field_encryption_passwords[c.realname];
            }
            return null;
        }

        public zbase.tbl tbl
        {
            get { return _tbl; }
        }

        public zbase.dbfile dbfile
        {
            get { return _dbfile; }
        }

        public zbase.tbl assoc_tbl_to
        {
            get { return _assoc_tbl_to; }
        }

        public byte[] assoc_id_to
        {
            get { return _assoc_id_to; }
        }

        public List<zbase.tbl> list_tables()
        {
            return zbase.list_tables(_db);
        }

        public List<zbase.col> list_columns(zbase.tbl t)
        {
            return zbase.list_columns(_db, t);
        }

        /// <summary>
        /// Reloads the table list on every call and returns the first table with that realname, or
        /// null.
        /// </summary>
        public zbase.tbl find_tbl(string realname)
        {
            List<zbase.tbl> tables = zbase.list_tables(_db);
            foreach (zbase.tbl t in tables)
            {
                if (t.realname == realname)
                {
                    return t;
                }
            }

            return null;
        }

        /// <summary>
        /// Stops at the first table with the realname: if that table lacks the column, returns null
        /// without looking at later tables.
        /// </summary>
        public zbase.col find_tbl_col(string t_realname, string c_realname)
        {
            List<zbase.tbl> tables = zbase.list_tables(_db);
            foreach (zbase.tbl t in tables)
            {
                if (t.realname == t_realname)
                {
                    foreach (zbase.col c in zbase.list_columns(_db, t))
                    {
                        if (c.realname == c_realname)
                        {
                            return c;
                        }
                    }

                    return null;
                }
            }

            return null;
        }

        /// <summary>
        /// Prepares and then finalizes a SELECT with the clause, so an invalid filter throws from
        /// prepare_v2 without any rows being read.
        /// </summary>
        private void verify_where(string w)
        {
            string sql = string.Format("SELECT \"{0}\"._ROWID_ FROM \"{0}\" WHERE {1};", _tbl.realname, zbase.prep_where(_db,_tbl,w));
            var stmt = _db.prepare_v2(sql);
            stmt.sqlite3_finalize(true);
        }

        public string realname_where
        {
            get { return _where; }
        }

	    /// <summary>
	    /// The getter converts the stored realname filter back to user-facing names on every read.
	    /// </summary>
	    public string where
	    {
	        get {
                return zbase.expr_realname_to_nicename(_db,_tbl.realname,_where); 
            }

	        // Null clears the filter and persists that. A blank string also becomes null. A
	        // non-blank value is converted to realnames and verified; if it is invalid, an alert
	        // is shown and both the current and the stored filter stay unchanged.
	        set {
	            if (null==value) 
	            {
	                _where = null;
	                zbase.store_table_filter(_db, _tbl, null);
	            }
                else
                {
                    string tmp = value.Trim();
                    string actual;
                    if (tmp.Length > 0)
                    {
                        actual = zbase.expr_nicename_to_realname(_db,_tbl.realname,tmp);
                        try
                        {
                            verify_where(actual);
                        }
                        catch (z_sqlite3.sqlite3_exception ex)
                        {
                            AlertError("Invalid filter", ex.errmsg);
                            actual = null;
                            return;
                        }
                    }
                    else
                    {
                        actual = null;
                    }

                    // Persists only on a real change, so assigning the same filter again writes
                    // nothing.
                    if (_where != actual)
		            {
		                _where = actual;
		                zbase.store_table_filter(_db, _tbl, _where);
		            }
		        }
	        }
	}

        public List<zbase.col> cols
        {
            get { return _cols; }
        }

        public int sort_column
        {
            get { return _sort_col; }
        }

        public bool sort_descending
        {
            get { return _sort_descending; }
        }

        /// <summary>
        /// Persists the sort as "+" or "-" followed by the column realname, the form the
        /// constructor parses; rows are reordered only at the next run_query.
        /// </summary>
        public void sort_by(int col, bool desc)
        {
            _sort_col = col;
            _sort_descending = desc;
            zbase.store_table_sort(_db, _tbl, ((!_sort_descending) ? "+" : "-") + _cols[_sort_col].realname);
        }

		/// <summary>
		/// Linear search by realname; -1 when no column matches.
		/// </summary>
		public int index_of(string realname) 
		{
			for (int i=0; i<_cols.Count; i++) 
			{
				if (realname == _cols [i].realname) 
				{
					return i;
				}
			}
			return -1;
		}

		public int index_of(zbase.col c) 
		{
			return index_of (c.realname);
		}

        public long get_rowid(int row)
        {
            // Returns 0 instead of throwing when no query has run or the row is past the end.
            if ((null==_rowids) || (row >= _rowids.Count))
            {
                return 0;
            }
            return _rowids[row];
        }

        /// <summary>
        /// Linear scan over the current result; -1 when the id is not present.
        /// </summary>
        public int find_rowindex_for_rowid(long rowid)
        {
            for (int i=0; i<_rowids.Count; i++)
            {
                if (_rowids[i] == rowid) 
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// The row is removed from _rowids only when the delete succeeded; a failure shows an
        /// alert and keeps the row in the grid.
        /// </summary>
        public void delete(int row)
        {
            long rowid = get_rowid(row);
            _db.tx_immediate(() =>
            {
                try
                {
                    zbase.delete_record(_db, _tbl, rowid);
                    // remove the deleted record from rowids
                    _rowids.RemoveAt(row);
                }
                catch (Exception ex)
                {
                    AlertError("Delete failed", ex.ToString());
                }
            }, 60000);
        }

        /// <summary>
        /// Reads the change count of the last statement. Zero means the row id no longer exists,
        /// which is reported and returned as false. More than one throws, and the update's catch
        /// turns that into an alert.
        /// </summary>
        private bool verify_update_really_happened()
        {
            int count = _db.changes();
            if (0==count)
            {
                AlertError("Error", "The record you were editing has been deleted");
                return false;
            }
            if (count > 1) 
            {
                throw new Exception ("BUG.  UPDATE should never affect more than one record");
            }
            return true;
            }

        public bool has_calculation_fields()
        {
            foreach (zbase.col c in _cols)
            {
                if (c.type == "calculation")
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Each update overload returns true once the UPDATE changed the row. Failures are shown
        /// through AlertError and return false.
        /// </summary>
        public bool update(zbase.col col, long rowid, bool b)
        {
            // result is set inside the transaction lambda and read after tx_immediate returns.
            bool result = false;
            _db.tx_immediate(() =>
            {
                try
                {
                    // Flag bit 4 marks an encrypted field. The value is cast to BLOB and passed
                    // through lanvadex_aes_encrypt together with the column password.
                    if (0 == (col.flags & 4))
                    {
                        string sql = string.Format("UPDATE \"{0}\" SET \"{1}\"=? WHERE _ROWID_=?;", _tbl.realname, col.realname);
                        // The bool is stored as integer 1 or 0.
                        _db.exec(sql, ((!b) ? 0 : 1), rowid);
                    }
                    else
                    {
                        string sql = string.Format("UPDATE \"{0}\" SET \"{1}\"=lanvadex_aes_encrypt(CAST(? AS BLOB),?,?) WHERE _ROWID_=?;", _tbl.realname, col.realname);
                        _db.exec(sql, ((!b) ? 0 : 1), get_field_encryption_password(col), 10, rowid);
                    }

                    if (verify_update_really_happened())
                    {
                        result = true;
                    }
                }
                catch (Exception ex)
                {
                    AlertError("Update failed", ex.ToString());
                }
            }
            , 60000
            );
            return result;
        }

        public bool update(zbase.col col, long rowid, byte[] b)
        {
            bool result = false;
            _db.tx_immediate(() =>
            {
                try
                {
                    if (0 == (col.flags & 4))
                    {
                        string sql = string.Format("UPDATE \"{0}\" SET \"{1}\"=? WHERE _ROWID_=?;", _tbl.realname, col.realname);
                        _db.exec(sql, b, rowid);
                    }
                    else
                    {
                        string sql = string.Format("UPDATE \"{0}\" SET \"{1}\"=lanvadex_aes_encrypt(?,?,?) WHERE _ROWID_=?;", _tbl.realname, col.realname);
                        _db.exec(sql, b, get_field_encryption_password(col), 10, rowid);
                    }

                    if (verify_update_really_happened())
                    {
                        result = true;
                    }
                }
                catch (Exception ex)
                {
                    AlertError("Update failed", ex.ToString());
                }
            }
            , 60000
            );
            return result;
        }

        public bool update(zbase.col col, long rowid, string v)
        {
            bool result = false;
            _db.tx_immediate(() =>
            {
                try
                {
                    if (0 == (col.flags & 4))
                    {
                        string sql;
                        // Only decimal strings are changed, by adjust_string_for_scale for the
                        // column; every type then binds the string into the same UPDATE form.
                        switch (col.type)
                        {
                            case "decimal":
                                v = zbase.adjust_string_for_scale(col, v);
                                sql = string.Format("UPDATE \"{0}\" SET \"{1}\"=? WHERE _ROWID_=?;", _tbl.realname, col.realname);
                                break;
                            case "real":
                                sql = string.Format("UPDATE \"{0}\" SET \"{1}\"=? WHERE _ROWID_=?;", _tbl.realname, col.realname);
                                break;
                            case "integer":
                                sql = string.Format("UPDATE \"{0}\" SET \"{1}\"=? WHERE _ROWID_=?;", _tbl.realname, col.realname);
                                break;
                            default:
                                sql = string.Format("UPDATE \"{0}\" SET \"{1}\"=? WHERE _ROWID_=?;", _tbl.realname, col.realname);
                                break;
                        }
                        _db.exec(sql, v, rowid);
                    }
                    else
                    {
                        string sql = string.Format("UPDATE \"{0}\" SET \"{1}\"=lanvadex_aes_encrypt(CAST(? AS BLOB),?,?) WHERE _ROWID_=?;", _tbl.realname, col.realname);
                        _db.exec(sql, v, get_field_encryption_password(col), 10, rowid);
                    }
                    if (verify_update_really_happened())
                    {
                        result = true;
                    }
                }
                catch (Exception ex)
                {
                    AlertError("Update failed", ex.ToString());
                }
            }
            , 60000
            );
            return result;
        }

        public bool in_assoc_mode()
        {
            // Association mode depends only on whether an id was supplied, not on assoc_tbl_to.
            return (null != _assoc_id_to);
        }

        public bool insert(object[] args)
        {
            try
            {
                long rowid = 0;
                // rowid is captured from the lambda. The new id goes to index 0 of the current
                // result, so the new record shows first regardless of sort or filter until
                // run_query runs again; with no result yet, nothing is added.
                _db.tx_immediate(() => 
			    {
                    rowid = zbase.insert(_db, _tbl, args);
                }
                , 60000
                );
                if (null != _rowids)
                {
                    _rowids.Insert(0, rowid);
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from tx_immediate, shows an alert and returns
                // false.
                AlertError("Insert Failed!", ex.ToString());
                return false;
            }
            return true;
        }

        private void open()
        {
            // Does nothing if a connection is already open; a new connection also reloads columns,
            // statements and the filter check.
            if (null==_db) 
            {
                _db = zbase.open(zbase.get_path_for(_dbfile.realname));
			    refetch_columns();
            }
        }

        /// <summary>
        /// cache_ setters change only memory, while store_ setters also persist through zbase. Both
        /// clamp to the maximum, e.g. a row height of 900 becomes 600.
        /// </summary>
        public void cache_row_height(int h)
        {
            if (h > _max_row_height) h = _max_row_height;
            _row_height = h;
            _translated_row_height = TranslateDimension(h);
        }

        public void store_row_height(int h)
        {
            if (h > _max_row_height) h = _max_row_height;
            _row_height = h;
            _translated_row_height = TranslateDimension(h);
            zbase.store_row_height(_db, _tbl, h);
        }

        /// <summary>
        /// n indexes _cols; widths above 1000 are clamped, e.g. 1400 becomes 1000.
        /// </summary>
        public void cache_column_width(int n, int w)
        {
            if (w > _max_column_width) w = _max_column_width;
            _widths[n] = w;
            _translatedWidths[n] = TranslateDimension(w);
        }

		public void store_column_width(int n, int w) 
		{
			if (w > _max_column_width) w = _max_column_width;
			_widths [n] = w;
            _translatedWidths[n] = TranslateDimension(w);
			zbase.store_column_width (_db, _tbl, _cols [n], w);
		}

		public int fetch_column_width(int n)
		{
			return _widths[n];
		}

        public int fetch_translated_column_width(int n)
        {
            return _translatedWidths[n];
        }

        public int fetch_row_height()
        {
        	return _row_height;
        }

        public int fetch_translated_row_height()
        {
        	return _translated_row_height;
        }

        private void fetch_columns()
        {
            _cols = zbase.list_columns(_db, _tbl);

            _row_height = zbase.fetch_row_height(_db, _tbl);

            // Prevent row_height from being too small
            if (_row_height <= 40) _row_height = 40;

            _translated_row_height = TranslateDimension(_row_height);

            _widths = new List<int>();
            _translatedWidths = new List<int>();
            for (int i = 0; i < _cols.Count; i++)
            {
                int w = zbase.fetch_column_width(_db, _tbl, _cols[i]);
                // Saved widths below 40 are replaced by a per-type default: 320 for web, 60 for
                // checkmark and 200 otherwise.
                if (w < 40)
                {
                    switch (_cols[i].type)
                    {
                        case "web":
                            w = 320;
                            break;
                        case "checkmark":
                            w = 60;
                            break;
                        default:
                            w = 200;
                            break;
                    }
                }
                _widths.Add(w);
                _translatedWidths.Add(TranslateDimension(w));
            }
        }

        /// <summary>
        /// Finalizes the previous per-column statements before rebuilding. A prepare error is
        /// logged and rethrown, which leaves the new cache partly built.
        /// </summary>
        private void prepare_cached_statements()
        {
            // first, we clean up
            if (null != _stmt_cache)
            {
                foreach (z_sqlite3.sqlite3_stmt page_stmt in _stmt_cache)
                {
                    page_stmt.sqlite3_finalize(false);
                }
                _stmt_cache = null;
            }

            // now we create
            _stmt_cache = new List<z_sqlite3.sqlite3_stmt>();
			for (int i=0; i<_cols.Count; i++) 
			{
                string sql;
				zbase.col c = _cols[i];
				// Each statement selects one column for one row id, which get_stmt binds.
				sql = string.Format("SELECT \"{0}\" FROM \"{1}\" WHERE _ROWID_=?;", c.realname, _tbl.realname);
                z_sqlite3.sqlite3_stmt stmt;
                try
                {
                    stmt = _db.prepare_v2(sql);
                }
                catch (z_sqlite3.sqlite3_exception sx)
                {
					System.Console.WriteLine (sx.ToString());
                    throw;
                }
                catch (System.Exception x)
                {
					System.Console.WriteLine (x.ToString());
                    throw;
                }
                _stmt_cache.Add(stmt);
            }
        }

        public bool has_any_rows()
        {
            return zbase.has_any_rows(_db,_tbl);
        }

        private void run_query_rowids()
        {
			// Builds SELECT rowid, an optional WHERE from the filter, and ORDER BY the sort
			// column; a calculation column sorts by its expression in extra and any other by its
			// realname, both case-insensitively. With no columns, no ORDER BY is added.
			string sql = string.Format("SELECT \"{0}\"._ROWID_ FROM \"{0}\" ", _tbl.realname);
			if (null != _where) 
			{
				sql += string.Format ("WHERE {0} ", zbase.prep_where(_db,_tbl,_where));
			}
			if (_cols.Count > 0) 
			{
				switch (_cols [_sort_col].type) 
				{
				case "calculation":
					sql += string.Format ("ORDER BY ( {0} ) COLLATE NOCASE {1};",
						_cols [_sort_col].extra,
						(_sort_descending) ? "DESC" : "ASC"
					);
					break;
				default:
					sql += string.Format ("ORDER BY \"{0}\" COLLATE NOCASE {1};",
						_cols [_sort_col].realname, 
						(!_sort_descending) ? "ASC" : "DESC"
                        );
					break;
				}
			}
            // The result replaces _rowids wholesale, so row indices from before this call no
            // longer apply.
            _rowids = new List<long>(_db.query_one_column<long>(sql, _assoc_id_to));
        }

		public void run_query()
        {
            run_query_rowids();
        }

        /// <summary>
        /// Finalizes all cached statements before closing the connection; does nothing when no
        /// connection is open.
        /// </summary>
        private void close()
        {
            if (null != _db)
            {
                if (null != _autocomplete_stmt_cache)
                {
                    foreach (z_sqlite3.sqlite3_stmt stmt in _autocomplete_stmt_cache.Values)
                    {
                        stmt.sqlite3_finalize(false);
                    }
                    _autocomplete_stmt_cache = null;
                }
                if (null != _stmt_cache)
                {
                    foreach (z_sqlite3.sqlite3_stmt stmt in _stmt_cache)
                    {
                        stmt.sqlite3_finalize(false);
                    }
                    _stmt_cache = null;
                }

                _db.close();
                _db = null;
            }
        }

        public void cleanup()
        {
            close();
            _cols = null;
            _widths = null;
            _translatedWidths = null;
            _rowids = null;
            _dbfile = null; 
            _tbl = null; 
        }

        public void reopen()
        {
            close();
            open();
        }

        /// <summary>
        /// Order matters: statements are prepared from the freshly loaded _cols, and the filter is
        /// checked last against the new column names.
        /// </summary>
        public void refetch_columns()
        {
            fetch_columns();
            prepare_cached_statements();

            // if we've renamed columns then our filter may be gone
            make_sure_filter_is_still_valid();
        }

        private void make_sure_filter_is_still_valid()
        {
			try 
			{
				// A throw here means the filter names a column that no longer exists; assigning
				// null through the where setter clears it and persists no filter.
				zbase.expr_realname_to_nicename (_db, _tbl.realname, _where);
			}
			catch 
			{
				this.where = null;
			}
        }

        /// <summary>
        /// Returns null for a null prefix, for a prefix fix_autocomplete_string rejects, or on any
        /// database error; otherwise the distinct values of the column's full-text table that MATCH
        /// the prefix, sorted ascending.
        /// </summary>
        public List<string> autocomplete(zbase.col fld, string prefix)
        {
            if (null == prefix)
            {
                return null;
            }
            prefix = zbase.fix_autocomplete_string(prefix);
            if (null == prefix) 
            {
                return null;
            }

            try
            {
                if (null == _autocomplete_stmt_cache)
                {
                    _autocomplete_stmt_cache = new Dictionary<string, z_sqlite3.sqlite3_stmt>();
                }

                z_sqlite3.sqlite3_stmt stmt;
                // Each column's statement is prepared once and reused; reset and clear_bindings
                // drop the previous search before the new prefix is bound.
                if (_autocomplete_stmt_cache.ContainsKey(fld.realname))
                {
                    stmt = _autocomplete_stmt_cache[fld.realname];
                }
                else
                {
                    string sql = string.Format("SELECT DISTINCT \"{0}\" FROM \"zbfts${1}\" WHERE {0} MATCH ? ORDER BY {0} ASC;",fld.realname, _tbl.realname);
                    stmt = _db.prepare_v2(sql);
                    _autocomplete_stmt_cache[fld.realname] = stmt;
                }

                stmt.reset();
                stmt.clear_bindings();
                stmt.bind(1, prefix);

                List<string> l = new List<string>();

                while (z_sqlite3.sqlite3.SQLITE_ROW == stmt.step())
                {
                    l.Add(stmt.column_text(0));
                }

                return l;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("{0}", ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Binds the row id of the given row index to the column's cached statement and steps once;
        /// rc receives the step result, and the caller reads the value from the returned statement,
        /// which stays usable until the next reset of that column's statement.
        /// </summary>
        public z_sqlite3.sqlite3_stmt get_stmt(int row, int col, out int rc)
        {
            z_sqlite3.sqlite3_stmt stmt = _stmt_cache[col];
            stmt.reset();
            stmt.clear_bindings();
            if (0 != (_cols[col].flags & 4))
            {
                stmt.bind_text(1, get_field_encryption_password(_cols[col]));
                stmt.bind_int64(2, _rowids[row]);
            }
            else
            {
                stmt.bind_int64(1, _rowids[row]);
            }
            rc = stmt.step();
            return stmt;
        }

        public int count_rows()
        {
            // This is a high-use method that is called many times while scrolling the Android grid.
            // Therefore, we do as little as possible.
            if (null != _rowids)
            {
                return _rowids.Count;
            }
            return 0;
        }
    }
}
