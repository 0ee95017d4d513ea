/*
 * Exercises the z_sqlite3 wrapper against in-memory databases: transactions, one-column and typed
 * queries, prepare errors, failing blob and backup handles, and round-tripping one value of each
 * SQLite storage class. Each test opens its own ":memory:" connection, so nothing carries over
 * from one test to another.
 */
using System;
using System.Linq;
using Xunit;
using z_sqlite3;

namespace Tests
{
    public class SqliteTests
    {
        /// <summary>
        /// Returns an open connection holding an empty one-column table t; the caller owns it and
        /// disposes it.
        /// </summary>
        private static sqlite3 open_memory()
        {
            sqlite3 db = sqlite3.open(":memory:");
            db.exec("CREATE TABLE t (a);");
            return db;
        }

        [Fact]
        public void tx_immediate_commits_and_rolls_back_on_throw()
        {
            using (sqlite3 db = open_memory())
            {
                db.tx_immediate(() => db.exec("INSERT INTO t VALUES (?);", 1));
                // The body inserts 2 and then throws; tx_immediate must let the same exception
                // type through and roll the insert back, so only the 1 from the first, committed
                // call survives.
                Assert.Throws<InvalidOperationException>(() => db.tx_immediate(() =>
                {
                    db.exec("INSERT INTO t VALUES (?);", 2);
                    throw new InvalidOperationException();
                }));
                Assert.Equal(new long[] { 1 }, db.query_one_column<long>("SELECT a FROM t;").ToArray());
                // An autocommit value of 1 shows that no transaction was left open after the
                // throw.
                Assert.Equal(1, db.get_autocommit());
            }
        }

        [Fact]
        public void query_one_column_refuses_two_columns()
        {
            using (sqlite3 db = open_memory())
            {
                // ToList forces the query to run, so the check holds whether the two-column error
                // is raised when the query starts or when it is enumerated.
                Assert.Throws<InvalidOperationException>(() => db.query_one_column<long>("SELECT a, a FROM t;").ToList());
            }
        }

        [Fact]
        public void bad_prepare_throws_with_message()
        {
            using (sqlite3 db = open_memory())
            {
                sqlite3_exception e = Assert.Throws<sqlite3_exception>(() => db.prepare_v2("SELECT nope FROM t;"));
                Assert.Equal(raw.SQLITE_ERROR, e.errcode);
                Assert.Contains("no such column: nope", e.errmsg);
            }
        }

        [Fact]
        public void failed_blob_close_and_backup_init_throw_and_leave_no_handle()
        {
            using (sqlite3 db = sqlite3.open(":memory:"))
            {
                db.exec("CREATE TABLE k (b); INSERT INTO k VALUES (x'00');");
                // Opens rowid 1 of column b with flags 0, which in SQLite means read-only, so the
                // write below fails.
                sqlite3_blob blob = db.blob_open("main", "k", "b", 1, 0);
                Assert.Throws<sqlite3_exception>(() => blob.write(new byte[] { 1 }, 0));
                Assert.Throws<sqlite3_exception>(() => blob.close());
                // Dispose after a close that threw must not throw again.
                blob.Dispose();

                using (sqlite3 dest = sqlite3.open(":memory:"))
                {
                    dest.exec("CREATE TABLE d (a); INSERT INTO d VALUES (1);");
                    // Stepping once leaves this read active on dest, which is what makes
                    // backup_init into dest fail as "in use".
                    sqlite3_stmt reading = dest.prepare_v2("SELECT a FROM d;");
                    reading.step();
                    sqlite3_exception e = Assert.Throws<sqlite3_exception>(() => db.backup_init("main", dest, "main"));
                    Assert.Contains("destination database is in use", e.errmsg);
                    reading.Dispose();
                }
            }
        }

        /// <summary>
        /// Field names match the columns of table k; the test relies on query&lt;row_of_t&gt;
        /// filling each field from the column of the same name.
        /// </summary>
        public class row_of_t
        {
            public long i;
            public double d;
            public string s;
            public byte[] b;
            public string n;
        }

        [Fact]
        public void bind_and_column_round_trip_each_kind()
        {
            using (sqlite3 db = sqlite3.open(":memory:"))
            {
                db.exec("CREATE TABLE k (i, d, s, b, n);");
                db.exec("INSERT INTO k VALUES (?, ?, ?, ?, ?);", 42, 1.5, "h\u00e9", new byte[] { 0, 1, 2 }, null);
                row_of_t r = db.query<row_of_t>("SELECT * FROM k;").Single();
                Assert.Equal(42, r.i);
                Assert.Equal(1.5, r.d);
                Assert.Equal("h\u00e9", r.s);
                Assert.Equal(new byte[] { 0, 1, 2 }, r.b);
                Assert.Null(r.n);
                // typeof shows each bound value kept its own storage class instead of being stored
                // as text.
                Assert.Equal("integer real text blob null", db.query_scalar<string>("SELECT typeof(i)||' '||typeof(d)||' '||typeof(s)||' '||typeof(b)||' '||typeof(n) FROM k;"));
                // Reading the NULL column through query_scalar<long> yields 0.
                Assert.Equal(0L, db.query_scalar<long>("SELECT n FROM k;"));
            }
        }
    }
}
