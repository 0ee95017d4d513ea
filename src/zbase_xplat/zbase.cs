/*
 * Manages the app's local SQLite files: where they live, which exist, their tables, and columns
 * mapped to app types. Per-table grid settings are stored inside each file. It also handles
 * inserts and deletes, decimal text, number formats and filter and search strings. Static events
 * report sync progress. sync walks each dbfile, hands its path and the credentials from the static
 * sync_ fields to the sync client, then reopens the file to raise a row-change event for each user
 * table.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

using z_sqlite3;

namespace zbase_xplat
{
    /// <summary>
    /// Every dbfile is one SQLite file in one folder under the Personal folder. Grid settings live
    /// in a table whose name holds a '$', so they are neither listed nor synced.
    /// </summary>
    public static class zbase
    {
        /// <summary>
        /// realname is the file name without ".db"; list_dbfiles sets nicename to the same text.
        /// </summary>
        public class dbfile
        {
            public string realname;
            public string nicename;
        }

        public class tbl
        {
            public string realname;
            public string nicename;
        }

        /// <summary>
        /// list_columns fills realname, nicename, type, subtype and defin; flags and extra keep
        /// their defaults here.
        /// </summary>
        public class col
        {
            public string realname;
            public string nicename;
            public string type;
            public string subtype;
            public string defin;
            public int flags;
            public string extra;
        }

        /// <summary>
        /// Per-dbfile sync events set dbf, change_rows sets dbf and tbl, and sync_error sets only
        /// err.
        /// </summary>
        public class event_args : EventArgs
        {
            public dbfile dbf;
            public tbl tbl;
            public Exception err;
        }

        /// <summary>
        /// Every event is raised with a null sender, on the thread that runs sync.
        /// </summary>
        public static event EventHandler event_sync_begin;
        public static event EventHandler event_sync_done;
        public static event EventHandler<event_args> event_sync_error;
        public static event EventHandler<event_args> event_sync_dbfile_begin;
        public static event EventHandler<event_args> event_sync_dbfile_done;
        public static event EventHandler<event_args> event_change_rows;

        public static string account = "local";
        public static bool admin;

        /// <summary>
        /// The app hands these over from its pref_sync_default_* preferences before it calls
        /// sync(). Without sync_authenticate the sync signs in with no scheme.
        /// </summary>
        public static string sync_server;
        public static bool sync_authenticate;
        public static string sync_scheme;
        public static string sync_user;
        public static string sync_pass;

        /// <summary>
        /// The '$' keeps this table out of USER_TABLES.
        /// </summary>
        private const string SETTINGS = "zbase$settings";
        /// <summary>
        /// The underscore is escaped because it is a LIKE wildcard; unescaped, names such as
        /// "sqliteX" would be hidden too. Views and indexes drop out by type, and any name
        /// containing '$' by instr.
        /// </summary>
        private const string USER_TABLES = "type='table' AND name NOT LIKE 'sqlite\\_%' ESCAPE '\\' AND instr(name, '$') = 0";

        public static void notify_sync_begin()
        {
            event_sync_begin?.Invoke(null, EventArgs.Empty);
        }

        public static void notify_sync_done()
        {
            event_sync_done?.Invoke(null, EventArgs.Empty);
        }

        public static void notify_sync_error(Exception ex)
        {
            event_sync_error?.Invoke(null, new event_args { err = ex });
        }

        public static void notify_change_rows(dbfile f, tbl t)
        {
            event_change_rows?.Invoke(null, new event_args { dbf = f, tbl = t });
        }

        /// <summary>
        /// Created on every call if missing, so callers never meet an absent folder.
        /// </summary>
        private static string folder()
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "dbfiles");
            Directory.CreateDirectory(path);
            return path;
        }

        public static string get_path_for(string realname)
        {
            return Path.Combine(folder(), realname + ".db");
        }

        public static List<dbfile> list_dbfiles()
        {
            List<string> names = new List<string>();
            foreach (string path in Directory.GetFiles(folder(), "*.db"))
            {
                names.Add(Path.GetFileNameWithoutExtension(path));
            }
            // Ordinal order does not depend on the current culture, e.g. "B" sorts before "a".
            names.Sort(StringComparer.Ordinal);

            List<dbfile> result = new List<dbfile>();
            foreach (string name in names)
            {
                result.Add(new dbfile { realname = name, nicename = name });
            }
            return result;
        }

        public static void delete_dbfile(string realname)
        {
            string path = get_path_for(realname);
            // Also removes the rollback-journal, WAL and shared-memory side files. File.Delete
            // does not throw for a file that is absent.
            foreach (string suffix in new string[] { "", "-journal", "-wal", "-shm" })
            {
                File.Delete(path + suffix);
            }
        }

        /// <summary>
        /// A sync running on another thread may hold the file; the connection waits for it.
        /// </summary>
        public static sqlite3 open(string path)
        {
            sqlite3 db = sqlite3.open(path);
            // Waits up to 10000 ms for a lock before a call fails with SQLITE_BUSY.
            db.busy_timeout(10000);
            return db;
        }

        private static string quote(string name)
        {
            // Embedded double quotes are doubled, e.g. my"t becomes "my""t".
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// The CREATE statements of the listed tables: SQLite rewrites a table's statement whenever
        /// a column is added, dropped or renamed.
        /// </summary>
        public static string LoadSchemaString(sqlite3 db)
        {
            // Ordered by name, so the same set of tables always yields the same string and two
            // schemas can be compared as text.
            return string.Join("\n", db.query_one_column<string>("SELECT sql FROM sqlite_master WHERE " + USER_TABLES + " ORDER BY name;"));
        }

        public static List<tbl> list_tables(sqlite3 db)
        {
            List<tbl> result = new List<tbl>();
            foreach (string name in db.query_one_column<string>("SELECT name FROM sqlite_master WHERE " + USER_TABLES + " ORDER BY name;"))
            {
                result.Add(new tbl { realname = name, nicename = name });
            }
            return result;
        }

        public static List<col> list_columns(sqlite3 db, tbl t)
        {
            List<col> result = new List<col>();
            using (sqlite3_stmt stmt = db.prepare_v2("SELECT name, type FROM pragma_table_info(?) ORDER BY cid;", t.realname))
            {
                while (sqlite3.SQLITE_ROW == stmt.step())
                {
                    col c = new col();
                    c.realname = stmt.column_text(0);
                    c.nicename = c.realname;
                    c.type = map_type(stmt.column_text(1), out c.subtype);
                    // The doubled braces are string.Format escapes, giving e.g.
                    // {"type":{"name":"decimal"}}.
                    c.defin = string.Format("{{\"type\":{{\"name\":\"{0}\"}}}}", c.type);
                    result.Add(c);
                }
            }
            return result;
        }

        /// <summary>
        /// Maps a declared type such as "NUMERIC(10,2)" to a zbase type. A decimal gets its scale in
        /// subtype: s of (p,s), 4 for MONEY, else 0.
        /// </summary>
        private static string map_type(string declared, out string subtype)
        {
            subtype = null;
            string name = (declared ?? "").Trim();
            string[] args = new string[0];
            int paren = name.IndexOf('(');
            if (paren >= 0)
            {
                // TrimEnd removes the closing parenthesis and trailing spaces before the split.
                args = name.Substring(paren + 1).TrimEnd(')', ' ').Split(',');
                name = name.Substring(0, paren).Trim();
            }
            switch (name.ToUpperInvariant())
            {
                case "TEXT":
                case "INTEGER":
                case "REAL":
                case "DATE":
                case "DATETIME":
                case "TIME":
                case "IMAGE":
                case "CHECKMARK":
                case "WEB":
                case "EMAIL":
                case "PHONE":
                    // Returns the declared name lower-cased, e.g. "Date" gives "date".
                    return name.ToLowerInvariant();
                case "INT":
                case "BIGINT":
                case "SMALLINT":
                case "TINYINT":
                    return "integer";
                case "BIT":
                case "BOOLEAN":
                    return "checkmark";
                case "FLOAT":
                case "DOUBLE":
                    return "real";
                case "DECIMAL":
                case "NUMERIC":
                case "MONEY":
                    int scale;
                    if (2 != args.Length || !int.TryParse(args[1].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out scale))
                    {
                        scale = ("MONEY" == name.ToUpperInvariant()) ? 4 : 0;
                    }
                    subtype = scale.ToString(CultureInfo.InvariantCulture);
                    return "decimal";
                case "DATETIME2":
                case "SMALLDATETIME":
                case "TIMESTAMP":
                    return "datetime";
                case "BLOB":
                case "BINARY":
                case "VARBINARY":
                    return "image";
                default:
                    return "text";
            }
        }

        /// <summary>
        /// Before any setting is stored the table does not exist, so the existence check makes
        /// reads return default(T) (null or 0) instead of failing. The primary key leaves at most
        /// one matching row, whose value the loop returns.
        /// </summary>
        private static T fetch_setting<T>(sqlite3 db, tbl t, string c, string name)
        {
            if (0 == db.query_scalar<long>("SELECT count(*) FROM sqlite_master WHERE type='table' AND name=?;", SETTINGS))
            {
                return default(T);
            }
            foreach (T v in db.query_one_column<T>("SELECT value FROM " + quote(SETTINGS) + " WHERE tbl=? AND col=? AND name=?;", t.realname, c, name))
            {
                return v;
            }
            return default(T);
        }

        private static void store_setting(sqlite3 db, tbl t, string c, string name, object v)
        {
            // The table is created on first store, and INSERT OR REPLACE overwrites any earlier
            // value under the same tbl, col and name.
            db.exec("CREATE TABLE IF NOT EXISTS " + quote(SETTINGS) + " (tbl TEXT NOT NULL, col TEXT NOT NULL, name TEXT NOT NULL, value, PRIMARY KEY (tbl, col, name));");
            db.exec("INSERT OR REPLACE INTO " + quote(SETTINGS) + " (tbl, col, name, value) VALUES (?, ?, ?, ?);", t.realname, c, name, v);
        }

        public static string fetch_table_sort(sqlite3 db, tbl t)
        {
            // Table-wide settings use "" as their column name.
            return fetch_setting<string>(db, t, "", "sort");
        }

        public static void store_table_sort(sqlite3 db, tbl t, string sort)
        {
            store_setting(db, t, "", "sort", sort);
        }

        public static string fetch_table_filter(sqlite3 db, tbl t)
        {
            return fetch_setting<string>(db, t, "", "filter");
        }

        public static void store_table_filter(sqlite3 db, tbl t, string filter)
        {
            store_setting(db, t, "", "filter", filter);
        }

        public static int fetch_row_height(sqlite3 db, tbl t)
        {
            return fetch_setting<int>(db, t, "", "row_height");
        }

        public static void store_row_height(sqlite3 db, tbl t, int h)
        {
            store_setting(db, t, "", "row_height", h);
        }

        public static int fetch_column_width(sqlite3 db, tbl t, col c)
        {
            return fetch_setting<int>(db, t, c.realname, "width");
        }

        public static void store_column_width(sqlite3 db, tbl t, col c, int w)
        {
            store_setting(db, t, c.realname, "width", w);
        }

        /// <summary>
        /// Returned unchanged, since nicename equals realname throughout this code.
        /// </summary>
        public static string expr_realname_to_nicename(sqlite3 db, string tbl_realname, string expr)
        {
            return expr;
        }

        public static string expr_nicename_to_realname(sqlite3 db, string tbl_realname, string expr)
        {
            return expr;
        }

        /// <summary>
        /// A filter that is one quoted SQL string, like 'ann', searches every column for the term;
        /// any other filter is SQL used as it is.
        /// </summary>
        public static string prep_where(sqlite3 db, tbl t, string w)
        {
            // The pattern accepts one single-quoted literal with '' as an escaped quote. Anything
            // else, including null, is passed through as SQL.
            if (null == w || !Regex.IsMatch(w, "^'(?:[^']|'')*'$"))
            {
                return w;
            }
            string term = w.Substring(1, w.Length - 2).Replace("''", "'");
            // Backslashes are escaped first so the escapes added for % and _ are not doubled, then
            // quotes are doubled for the SQL literal. For example, 'O''Brien' gives '%O''Brien%',
            // and '50%' gives '%50\%%'.
            string pattern = "'%" + term.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_").Replace("'", "''") + "%'";
            List<string> likes = new List<string>();
            foreach (col c in list_columns(db, t))
            {
                likes.Add(string.Format("{0} LIKE {1} ESCAPE '\\'", quote(c.realname), pattern));
            }
            return "(" + string.Join(" OR ", likes) + ")";
        }

        /// <summary>
        /// A null arg leaves its column to the column's default.
        /// </summary>
        public static long insert(sqlite3 db, tbl t, object[] args)
        {
            // Args pair with columns by position, and args past the last column are dropped. Each
            // decimal arg is rounded to its column's scale as text, e.g. 2.345 becomes "2.35" for
            // scale 2; blank text becomes null and non-numeric text throws FormatException.
            List<col> cols = list_columns(db, t);
            List<string> names = new List<string>();
            List<string> marks = new List<string>();
            List<object> values = new List<object>();
            for (int i = 0; null != args && i < args.Length && i < cols.Count; i++)
            {
                object v = args[i];
                if (null != v && "decimal" == cols[i].type)
                {
                    v = adjust_string_for_scale(cols[i], Convert.ToString(v, CultureInfo.InvariantCulture));
                }
                if (null != v)
                {
                    names.Add(quote(cols[i].realname));
                    marks.Add("?");
                    values.Add(v);
                }
            }
            // With no columns to name, DEFAULT VALUES is used, since an empty column list is not
            // valid SQL.
            if (0 == names.Count)
            {
                db.exec(string.Format("INSERT INTO {0} DEFAULT VALUES;", quote(t.realname)));
            }
            else
            {
                db.exec(string.Format("INSERT INTO {0} ({1}) VALUES ({2});", quote(t.realname), string.Join(", ", names), string.Join(", ", marks)), values.ToArray());
            }
            return db.last_insert_rowid();
        }

        public static void delete_record(sqlite3 db, tbl t, long rowid)
        {
            db.exec(string.Format("DELETE FROM {0} WHERE _ROWID_=?;", quote(t.realname)), rowid);
        }

        public static bool has_any_rows(sqlite3 db, tbl t)
        {
            // EXISTS yields 1 or 0 and stops at the first row.
            return 0 != db.query_scalar<long>(string.Format("SELECT EXISTS (SELECT 1 FROM {0});", quote(t.realname)));
        }

        public static DateTime parse_datetime(string s)
        {
            // The format is exact: text without the three millisecond digits throws
            // FormatException.
            return DateTime.ParseExact(s, "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A missing, non-numeric or negative subtype counts as scale 0.
        /// </summary>
        private static int scale_of(col c)
        {
            int scale;
            if (!int.TryParse(c.subtype, NumberStyles.Integer, CultureInfo.InvariantCulture, out scale) || scale < 0)
            {
                scale = 0;
            }
            return scale;
        }

        /// <summary>
        /// Rounds typed text to the column's scale, e.g. "2.345" to "2.35" for scale 2. Blank gives
        /// null; text that is not a number throws.
        /// </summary>
        public static string adjust_string_for_scale(col c, string v)
        {
            if (string.IsNullOrWhiteSpace(v))
            {
                return null;
            }
            // AllowThousands lets "1,234.5" parse. AwayFromZero turns 2.345 into 2.35 where
            // banker's rounding would give 2.34, and "F" pads, so "2" becomes "2.00".
            decimal d = decimal.Parse(v.Trim(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture);
            int scale = scale_of(c);
            return Math.Round(d, scale, MidpointRounding.AwayFromZero).ToString("F" + scale, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Pads a stored value with zeros to the column's scale, e.g. "2.5" to "2.50" for scale 2,
        /// and never drops digits. Text that is not a number is returned as it is.
        /// </summary>
        public static string adjust_string_for_scale__add_decimal(col c, string s)
        {
            decimal d;
            if (null == s || !decimal.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out d))
            {
                return s;
            }
            // The decimal keeps the scale it was parsed with, so "2.500" stays "2.500" for scale
            // 2.
            string text = d.ToString(CultureInfo.InvariantCulture);
            int point = text.IndexOf('.');
            int have = (point < 0) ? 0 : text.Length - point - 1;
            int scale = scale_of(c);
            if (have >= scale)
            {
                return text;
            }
            // Trace: "3" with scale 2 has no point, so it becomes "3" + "." + "00".
            return text + ((point < 0) ? "." : "") + new string('0', scale - have);
        }

        /// <summary>
        /// A format counts only when it formats without error and shows two different numbers
        /// differently, so a format of literal text alone is refused.
        /// </summary>
        public static bool is_valid_number_format(string fmt)
        {
            if (string.IsNullOrEmpty(fmt))
            {
                return false;
            }
            try
            {
                // A literal-only format such as 'N/A' prints both numbers the same and is refused.
                // An unknown format such as "Q" throws FormatException, which also counts as
                // invalid.
                return (123456789.5).ToString(fmt, CultureInfo.InvariantCulture) != (0.25).ToString(fmt, CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// Makes a full-text prefix query of the words in s, e.g. "new yo" gives "new yo*"; with no
        /// words it gives null.
        /// </summary>
        public static string fix_autocomplete_string(string s)
        {
            List<string> words = new List<string>();
            // Runs of letters and digits become words, so punctuation drops out, e.g. "new-yo"
            // gives "new yo*"; only the last word gets the prefix star.
            foreach (Match m in Regex.Matches(s ?? "", "[\\p{L}\\p{N}]+"))
            {
                words.Add(m.Value);
            }
            if (0 == words.Count)
            {
                return null;
            }
            return string.Join(" ", words) + "*";
        }

        /// <summary>
        /// Syncs every local dbfile with the server and sign-in held in the sync_ fields. The first
        /// failure stops the sync and raises sync_error instead of sync_done.
        /// </summary>
        public static void sync()
        {
            try
            {
                // Raised inside the try, so an exception from a begin handler is reported through
                // sync_error.
                notify_sync_begin();
                foreach (dbfile f in list_dbfiles())
                {
                    event_sync_dbfile_begin?.Invoke(null, new event_args { dbf = f });
                    string path = get_path_for(f.realname);
                    if (sync_authenticate)
                    {
                        // The dbfile's realname is passed as its name on the server.
                        Lanvadex.LanvadexClient.Sync(path, string.Empty, sync_server, f.realname, sync_scheme, sync_user, sync_pass);
                    }
                    else
                    {
                        Lanvadex.LanvadexClient.Sync(path, string.Empty, sync_server, f.realname, null, null, null);
                    }
                    List<tbl> tables;
                    // Opened only after the sync client returns and closed before the events, so
                    // handlers can open the file themselves.
                    using (sqlite3 db = open(path))
                    {
                        tables = list_tables(db);
                    }
                    foreach (tbl t in tables)
                    {
                        notify_change_rows(f, t);
                    }
                    event_sync_dbfile_done?.Invoke(null, new event_args { dbf = f });
                }
            }
            catch (Exception ex)
            {
                notify_sync_error(ex);
                // Later dbfiles are not synced, and sync_done is not raised after an error.
                return;
            }
            notify_sync_done();
        }
    }
}
