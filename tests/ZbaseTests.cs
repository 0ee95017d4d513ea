/*
 * Tests the zbase layer: mapping declared SQLite types to zbase column types, decimal scale
 * handling, search and filter WHERE clauses, inserts with defaults, per-table grid settings kept
 * across reopening a file, hiding internal tables, and the event sequence of a sync. Each test
 * instance points HOME at a fresh temporary directory and Dispose restores HOME and
 * LANVADEX_SERVER_ROOT and deletes that directory. Because these tests change process-wide
 * environment variables as well as zbase's static events and sync settings, they are kept in one
 * collection and the assembly disables test parallelization.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using z_sqlite3;
using zbase_xplat;

namespace Tests
{
    [Collection("process")]
    public class ZbaseTests : IDisposable
    {
        /// <summary>
        /// Captured before any test changes them, so Dispose can put them back; a null value is put
        /// back as an unset variable.
        /// </summary>
        private readonly string _old_home = Environment.GetEnvironmentVariable("HOME");
        private readonly string _old_root = Environment.GetEnvironmentVariable("LANVADEX_SERVER_ROOT");
        /// <summary>
        /// A new GUID per test instance keeps each test's home separate.
        /// </summary>
        private readonly string _home = Path.Combine(Path.GetTempPath(), "zbase_" + Guid.NewGuid().ToString("N"));

        public ZbaseTests()
        {
            Directory.CreateDirectory(Path.Combine(_home, "Documents"));
            // HOME is changed only through .NET here, while the server root is set with NativeEnv
            // because native code must see it.
            Environment.SetEnvironmentVariable("HOME", _home);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("HOME", _old_home);
            NativeEnv.Set("LANVADEX_SERVER_ROOT", _old_root);
            // The recursive delete also removes any database files the test created under the
            // temporary home.
            Directory.Delete(_home, true);
        }

        private static sqlite3 memory(string sql)
        {
            sqlite3 db = sqlite3.open(":memory:");
            db.exec(sql);
            return db;
        }

        private static zbase.tbl tbl(string name)
        {
            return new zbase.tbl { realname = name, nicename = name };
        }

        [Fact]
        public void declared_types_map_to_zbase_types()
        {
            // The declarations cover several spellings of each kind, a table column with no
            // declared type, and two names, phone and checkmark, that are zbase type names
            // themselves.
            using (sqlite3 db = memory("CREATE TABLE t (a phone, b INT, c bigint, d BIT, e BOOLEAN, f DOUBLE, g NUMERIC(10, 3), h MONEY, i DATETIME2, j TIMESTAMP, k TIME, l VARBINARY(50), m VARCHAR(20), n, o DATE, p checkmark, q FLOAT, r decimal(5,1));"))
            {
                List<zbase.col> cols = zbase.list_columns(db, tbl("t"));
                // For example INT and bigint both become integer, BIT and BOOLEAN become
                // checkmark, VARBINARY becomes image, and the untyped column n becomes text.
                Assert.Equal(
                    new string[] { "phone", "integer", "integer", "checkmark", "checkmark", "real", "decimal", "decimal", "datetime", "datetime", "time", "image", "text", "text", "date", "checkmark", "real", "decimal" },
                    cols.Select(c => c.type).ToArray());
                // The subtype of a decimal is its scale: 3 from NUMERIC(10, 3), 4 for MONEY, and 1
                // from decimal(5,1).
                Assert.Equal(new string[] { "3", "4", "1" }, cols.Where(c => c.type == "decimal").Select(c => c.subtype).ToArray());
                Assert.Equal("a", cols[0].realname);
                Assert.Equal("a", cols[0].nicename);
                Assert.Equal("{\"type\":{\"name\":\"phone\"}}", cols[0].defin);
            }
        }

        [Fact]
        public void decimal_scale_rounds_input_and_pads_stored_values()
        {
            zbase.col c = new zbase.col { realname = "p", type = "decimal", subtype = "2" };
            // With scale 2, "2.345" rounds to "2.35", and " -7 " is trimmed and padded to "-7.00".
            Assert.Equal("2.35", zbase.adjust_string_for_scale(c, "2.345"));
            Assert.Equal("-7.00", zbase.adjust_string_for_scale(c, " -7 "));
            Assert.Equal("2.50", zbase.adjust_string_for_scale__add_decimal(c, "2.5"));
            Assert.Equal("3.00", zbase.adjust_string_for_scale__add_decimal(c, "3"));
            // The __add_decimal form only pads: "1.234" already has more than two decimals and
            // comes back unchanged instead of being rounded.
            Assert.Equal("1.234", zbase.adjust_string_for_scale__add_decimal(c, "1.234"));
        }

        [Fact]
        public void prep_where_searches_all_columns_for_a_quoted_term_and_keeps_a_plain_filter()
        {
            using (sqlite3 db = memory("CREATE TABLE p (name, city); INSERT INTO p VALUES ('ann', 'rome'), ('bob', 'annecy'), ('carl', 'oslo'), ('d_n', 'x');"))
            {
                // Runs the clause prep_where builds against p and returns the matching names in
                // order, so each expectation below is a result set rather than SQL text.
                Func<string, string[]> names = w => db.query_one_column<string>("SELECT name FROM p WHERE " + zbase.prep_where(db, tbl("p"), w) + " ORDER BY name;").ToArray();
                // A lone quoted term is matched as a substring of any column: 'nn' finds ann by
                // name and bob by the city annecy.
                Assert.Equal(new string[] { "ann", "bob" }, names("'nn'"));
                // Only d_n matches, so the underscore is matched literally; as a LIKE wildcard it
                // would also match ann and annecy.
                Assert.Equal(new string[] { "d_n" }, names("'_n'"));
                Assert.Equal("city = 'oslo'", zbase.prep_where(db, tbl("p"), "city = 'oslo'"));
                Assert.Equal(new string[] { "carl" }, names("city = 'oslo'"));
                // Text that starts with a quote but is not a lone term is kept as a filter, so
                // only the row whose name equals ann is found.
                Assert.Equal(new string[] { "ann" }, names("'ann' = name"));
            }
        }

        [Fact]
        public void insert_leaves_blank_columns_to_their_defaults()
        {
            using (sqlite3 db = memory("CREATE TABLE t (a TEXT DEFAULT 'x', b DECIMAL(8,2) DEFAULT 5, c INTEGER NOT NULL DEFAULT 7);"))
            {
                // insert returns the new rowid; a null entry leaves that column to its default,
                // and "1.005" is rounded to the column's two decimals, giving 1.01.
                Assert.Equal(1, zbase.insert(db, tbl("t"), new object[] { null, "1.005", null }));
                Assert.Equal(2, zbase.insert(db, tbl("t"), new object[] { "y", null, null }));
                Assert.Equal(3, zbase.insert(db, tbl("t"), new object[] { null, null, null }));
                // Column c is NOT NULL, so these inserts only succeed if null values are not bound
                // to it; the default for b shows as 5 because it was stored as written.
                Assert.Equal(new string[] { "x|1.01|7", "y|5|7", "x|5|7" }, db.query_one_column<string>("SELECT a || '|' || b || '|' || c FROM t ORDER BY rowid;").ToArray());
                Assert.True(zbase.has_any_rows(db, tbl("t")));
                zbase.delete_record(db, tbl("t"), 2);
                Assert.Equal(2, db.query_scalar<long>("SELECT count(*) FROM t WHERE rowid <> 2;"));
            }
        }

        /// <summary>
        /// Grid settings written through one connection must be read back through a new connection
        /// on the same file.
        /// </summary>
        [Fact]
        public void grid_settings_are_kept_across_a_reopen()
        {
            string path = zbase.get_path_for("s");
            zbase.tbl t = tbl("t");
            zbase.col b = new zbase.col { realname = "b" };
            using (sqlite3 db = zbase.open(path))
            {
                db.exec("CREATE TABLE t (a, b);");
                // Before anything is stored, the sort is null and the row height 0.
                Assert.Null(zbase.fetch_table_sort(db, t));
                Assert.Equal(0, zbase.fetch_row_height(db, t));
                zbase.store_table_sort(db, t, "-b");
                zbase.store_table_filter(db, t, "a > 1");
                zbase.store_row_height(db, t, 80);
                zbase.store_column_width(db, t, b, 150);
                // Storing the sort a second time replaces "-b"; the reopen below expects only
                // "+a".
                zbase.store_table_sort(db, t, "+a");
            }
            using (sqlite3 db = zbase.open(path))
            {
                Assert.Equal("+a", zbase.fetch_table_sort(db, t));
                Assert.Equal("a > 1", zbase.fetch_table_filter(db, t));
                Assert.Equal(80, zbase.fetch_row_height(db, t));
                Assert.Equal(150, zbase.fetch_column_width(db, t, b));
                // A column or table that never had a setting stored reads as 0 or null.
                Assert.Equal(0, zbase.fetch_column_width(db, t, new zbase.col { realname = "a" }));
                Assert.Null(zbase.fetch_table_filter(db, tbl("other")));
            }
            // Only the file created above exists in the fresh home, so list_dbfiles returns just
            // "s", and none after delete_dbfile.
            Assert.Equal(new string[] { "s" }, zbase.list_dbfiles().Select(f => f.realname).ToArray());
            zbase.delete_dbfile("s");
            Assert.Empty(zbase.list_dbfiles());
        }

        [Fact]
        public void internal_tables_are_left_out_of_list_tables_and_the_schema_string()
        {
            // The AUTOINCREMENT column makes SQLite add sqlite_sequence, and lanvadex$base$a
            // stands for an internal table; neither may appear among the user tables.
            using (sqlite3 db = memory("CREATE TABLE b (x); CREATE TABLE a (id INTEGER PRIMARY KEY AUTOINCREMENT); CREATE TABLE \"lanvadex$base$a\" (y); INSERT INTO a DEFAULT VALUES;"))
            {
                string schema = zbase.LoadSchemaString(db);
                zbase.store_row_height(db, tbl("a"), 60);
                Assert.Equal(new string[] { "a", "b" }, zbase.list_tables(db).Select(t => t.realname).ToArray());
                // Storing a row height must not change the schema string, while the ALTER TABLE on
                // a user table below must.
                Assert.Equal(schema, zbase.LoadSchemaString(db));
                db.exec("ALTER TABLE b ADD COLUMN z;");
                Assert.NotEqual(schema, zbase.LoadSchemaString(db));
            }
        }

        [Fact]
        public void sync_raises_its_events_in_order_or_sync_error()
        {
            string root = Path.Combine(_home, "server");
            Directory.CreateDirectory(root);
            using (sqlite3 db = sqlite3.open(Path.Combine(root, "alpha.db")))
            {
                db.exec("CREATE TABLE t (a); INSERT INTO t VALUES (1);");
            }
            using (sqlite3 db = sqlite3.open(Path.Combine(root, "beta.db")))
            {
                db.exec("CREATE TABLE u (a); CREATE TABLE v (b);");
            }
            // Set through NativeEnv so native code reading the environment sees the server root
            // holding alpha.db and beta.db.
            NativeEnv.Set("LANVADEX_SERVER_ROOT", root);
            // beta is opened before alpha, so the alpha-first order expected below does not come
            // from creation order.
            zbase.open(zbase.get_path_for("beta")).Dispose();
            zbase.open(zbase.get_path_for("alpha")).Dispose();

            List<string> seen = new List<string>();
            EventHandler begin = (s, e) => seen.Add("begin");
            EventHandler done = (s, e) => seen.Add("done");
            // dbfile_begin logs the realname and dbfile_done the nicename; for these files both
            // read as the file name.
            EventHandler<zbase.event_args> dbf_begin = (s, e) => seen.Add("dbfile_begin " + e.dbf.realname);
            EventHandler<zbase.event_args> dbf_done = (s, e) => seen.Add("dbfile_done " + e.dbf.nicename);
            EventHandler<zbase.event_args> rows = (s, e) => seen.Add("change_rows " + e.dbf.realname + " " + e.tbl.realname);
            EventHandler<zbase.event_args> error = (s, e) => seen.Add("error " + ((Lanvadex.LanvadexException)e.err).ErrorCode);
            zbase.event_sync_begin += begin;
            zbase.event_sync_done += done;
            zbase.event_sync_dbfile_begin += dbf_begin;
            zbase.event_sync_dbfile_done += dbf_done;
            zbase.event_change_rows += rows;
            zbase.event_sync_error += error;
            try
            {
                zbase.sync_server = "http://localhost:8080";
                zbase.sync_authenticate = false;
                zbase.sync();
                // Expected order: one begin, then for each file a begin, one change_rows per table
                // (t for alpha; u and v for beta) and a done, then one final done.
                Assert.Equal(new string[] { "begin", "dbfile_begin alpha", "change_rows alpha t", "dbfile_done alpha", "dbfile_begin beta", "change_rows beta u", "change_rows beta v", "dbfile_done beta", "done" }, seen.ToArray());
                using (sqlite3 db = zbase.open(zbase.get_path_for("alpha")))
                {
                    Assert.Equal(1, db.query_scalar<long>("SELECT a FROM t;"));
                }

                seen.Clear();
                zbase.sync_authenticate = true;
                zbase.sync_scheme = "not json";
                zbase.sync();
                // With authentication on and a scheme that is not JSON, the first file fails with
                // InvalidAuthSchemeString: the error follows dbfile_begin alpha, and no
                // dbfile_done or done is raised after it.
                Assert.Equal(new string[] { "begin", "dbfile_begin alpha", "error " + (int)Lanvadex.LanvadexResult.InvalidAuthSchemeString }, seen.ToArray());
            }
            finally
            {
                // The handlers and static sync settings are process-wide, so they are removed and
                // reset even when an assertion fails.
                zbase.event_sync_begin -= begin;
                zbase.event_sync_done -= done;
                zbase.event_sync_dbfile_begin -= dbf_begin;
                zbase.event_sync_dbfile_done -= dbf_done;
                zbase.event_change_rows -= rows;
                zbase.event_sync_error -= error;
                zbase.sync_authenticate = false;
                zbase.sync_scheme = null;
                zbase.sync_server = null;
            }
        }
    }
}
