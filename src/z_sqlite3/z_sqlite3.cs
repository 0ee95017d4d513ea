/*
 * Wraps the native SQLite C interface for managed callers. Strings cross as null-terminated UTF-8,
 * and each connection, blob, backup, value and context object holds a native pointer. Non-OK
 * result codes become sqlite3_exception carrying the connection's error message. A connection
 * comes from open and is released by close or Dispose, and the statements, blobs and backups it
 * hands out carry its pointer. Custom scalar functions reach their managed delegate through a
 * static bridge and a GCHandle that the connection frees when it closes.
 */
using System;
using System.Collections.Generic;

using System.Runtime.InteropServices;

namespace z_sqlite3
{
    internal static class utils
    {
        /// <summary>
        /// Returns null for null text; otherwise it returns the bytes plus a trailing zero, e.g.
        /// "ab" gives three bytes 0x61, 0x62, 0, the form the native calls expect.
        /// </summary>
        internal static byte[] to_utf8(System.Text.UTF8Encoding enc, string sourceText)
        {
            if (sourceText == null)
            {
                return null;
            }

            byte[] rgby;

            // Use the UTF8Encoding object to create a byte array.
            int createArrayLen = enc.GetByteCount(sourceText) + 1;
            rgby = new byte[createArrayLen];
            // GetBytes returns the count written, which is also the index of the extra last byte.
            createArrayLen = enc.GetBytes(sourceText, 0, sourceText.Length, rgby, 0);

            // Add the null terminator.
            rgby[createArrayLen] = 0;

            return rgby;
        }

        /// <summary>
        /// A zero pointer gives null and a length of zero gives an empty string; -1 means the
        /// length is unknown and is found by scanning for the terminator.
        /// </summary>
        internal static string from_utf8(System.Text.UTF8Encoding enc, IntPtr nativestring, int nativestringlen)
        {
            if (IntPtr.Zero == nativestring)
            {
                return null;
            }
            else if (nativestringlen == 0)
            {
                return string.Empty;
            }
            else
            {
                if (-1 == nativestringlen)
                {
                    // Starting from -1, the first pass checks byte 0; for "ab" followed by a zero,
                    // the loop stops at 2, the count without the terminator.
                    do
                    {
                        nativestringlen++;
                    } while (0 != Marshal.ReadByte(nativestring, nativestringlen));
                }
                byte[] buffer = new byte[nativestringlen];
                Marshal.Copy(nativestring, buffer, 0, nativestringlen);
                return enc.GetString(buffer, 0, nativestringlen);
            }
        }
    }

    [Serializable()]
    public sealed class sqlite3_exception : Exception
    {
        /// <summary>
        /// Native result code; _errmsg stays null when only the code was given, as after a failed
        /// open.
        /// </summary>
        private int _rc;
        private string _errmsg;
        internal sqlite3_exception(int rc)
        {
            _rc = rc;
        }
        internal sqlite3_exception(int rc, string errmsg)
        {
            _rc = rc;
            _errmsg = errmsg;
        }
        /// <summary>
        /// Gives the code, then the message, then the base exception text on the next line.
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0}: {1}\r\n{2}", _rc, _errmsg, base.ToString());
        }
        public int errcode
        {
            get
            {
                return _rc;
            }
        }
        public string errmsg
        {
            get
            {
                return _errmsg;
            }
        }
    }

    public class sqlite3_context
    {
        /// <summary>
        /// Native function-call context, valid only while the callback that received it runs.
        /// </summary>
        private IntPtr _ctx;
        internal sqlite3_context(IntPtr ctx)
        {
            _ctx = ctx;
        }

        /// <summary>
        /// Sets the SQL result of the function call in progress.
        /// </summary>
        public void result_double(double d)
        {
            c.sqlite3_result_double(_ctx, d);
        }
    }

    public class sqlite3_backup
    {
        private IntPtr _b;

        internal sqlite3_backup(IntPtr b)
        {
            _b = b;
        }

        internal IntPtr ptr()
        {
            return _b;
        }
    }

    public class sqlite3_value
    {
        /// <summary>
        /// Argument pointer from the bridge, used only within that callback.
        /// </summary>
        private IntPtr _v;
        internal sqlite3_value(IntPtr v)
        {
            _v = v;
        }

        public double value_double()
        {
            return c.sqlite3_value_double(_v);
        }

        public Int32 value_int()
        {
            return c.sqlite3_value_int(_v);
        }
    }

    public class sqlite3 : raw, IDisposable
    {
        private IntPtr _db;
        /// <summary>
        /// One encoder per connection, shared by every string conversion on it.
        /// </summary>
        internal System.Text.UTF8Encoding _utf8;
        /// <summary>
        /// Holds each registered wrapper so its GCHandle and callback delegate stay reachable until
        /// close frees them.
        /// </summary>
        private List<func_wrapper> _functions = new List<func_wrapper>();

        internal sqlite3(IntPtr db)
        {
            _db = db;
            _utf8 = new System.Text.UTF8Encoding();
        }

        public void Dispose()
        {
            close();
        }

        private class func_wrapper
        {
            private func _f;
            /// <summary>
            /// Kept in a field so the delegate handed to native code is not collected while the
            /// function stays registered.
            /// </summary>
            private c.callback_function _cb;
            internal GCHandle _gch;

            public func_wrapper(sqlite3 db, string name, int num_args, func f)
            {
                _cb = func_bridge;
                _f = f;
                // The handle is passed as user data so the static bridge can find this wrapper. It
                // is freed when the registration fails or the connection closes.
                _gch = GCHandle.Alloc(this);
                // Only func_bridge is given, as the scalar callback; no step, final or destroy
                // callbacks are set.
                int rc = c.sqlite3_create_function_v2(db._db, utils.to_utf8(db._utf8, name), num_args, c.SQLITE_UTF8, (IntPtr)_gch, _cb, null, null, null);
                if (rc != c.SQLITE_OK)
                {
                    _gch.Free();
                }
                // Throws with the connection's message after the handle has been freed, so a
                // failed registration leaves no handle behind.
                db.check_ok(rc);
            }

            /// <summary>
            /// Static so one method serves every function; the wrapper is recovered from the user
            /// data on each call.
            /// </summary>
            private static void func_bridge(IntPtr context, int num_args, IntPtr argsptr)
            {
                var ctx = new sqlite3_context(context);
                GCHandle gch = (GCHandle)c.sqlite3_user_data(context);
                func_wrapper ff = (func_wrapper)(gch.Target);

                // argsptr points to num_args native pointers, read one pointer size apart (4 or 8
                // bytes), e.g. the third at offset 16 in a 64-bit process.
                var args = new sqlite3_value[num_args];
                int IntPtrSize = Marshal.SizeOf(typeof(IntPtr));
                for (int i = 0; i < num_args; i++)
                {
                    var ptr = Marshal.ReadIntPtr(argsptr, i * IntPtrSize);
                    args[i] = new sqlite3_value(ptr);
                }
                ff._f(ctx, args);
            }
        }

        public delegate void func(sqlite3_context ctx, sqlite3_value[] args);

        /// <summary>
        /// Reads this connection's message right after the failing call, before another call can
        /// replace it.
        /// </summary>
        private void check_ok(int rc)
        {
            if (rc != c.SQLITE_OK)
            {
                throw new sqlite3_exception(rc, errmsg());
            }
        }

        /// <summary>
        /// By default opens for reading and writing and creates the file if it does not exist.
        /// </summary>
        public static sqlite3 open(string filename, int flags = c.SQLITE_OPEN_READWRITE | c.SQLITE_OPEN_CREATE)
        {
            IntPtr db = IntPtr.Zero;
            var rc = c.sqlite3_open_v2(utils.to_utf8(new System.Text.UTF8Encoding(), filename), out db, flags, IntPtr.Zero);
            if (rc != c.SQLITE_OK)
            {
                // No errmsg here, because the native handle may not be usable after a failed open;
                // it is still allocated, so it is closed.
                c.sqlite3_close(db);
                throw new sqlite3_exception(rc);
            }
            return new sqlite3(db);
        }

        public static string libversion()
        {
            // The native version string is null-terminated, so its length is found by scanning.
            return utils.from_utf8(new System.Text.UTF8Encoding(), c.sqlite3_libversion(), -1);
        }

        public static int libversion_number()
        {
            return c.sqlite3_libversion_number();
        }

        public long last_insert_rowid()
        {
            return c.sqlite3_last_insert_rowid(_db);
        }

        /// <summary>
        /// Backoff in milliseconds for tx_immediate retries: the 14 listed waits add up to 306 ms,
        /// after which every retry waits 100 ms.
        /// </summary>
        private static int[] delays = new int[] { 1, 1, 2, 2, 5, 10, 15, 20, 25, 25, 25, 25, 50, 100 };

        public int key(byte[] b)
        {
            return c.sqlite3_key(_db, b, b.Length);
        }

        public int rekey(byte[] b)
        {
            return c.sqlite3_rekey(_db, b, b.Length);
        }

        /// <summary>
        /// The bytes from to_utf8 include their terminating zero, and that byte is counted in the
        /// length passed on; rekey(string) does the same.
        /// </summary>
        public int key(string s)
        {
            return key(utils.to_utf8(_utf8, s));
        }

        public int rekey(string s)
        {
            return rekey(utils.to_utf8(_utf8, s));
        }

        public int changes()
        {
            return c.sqlite3_changes(_db);
        }

        public void busy_timeout(int ms)
        {
            int rc = c.sqlite3_busy_timeout(_db, ms);
            check_ok(rc);
        }

        public int extended_result_codes(int onoff)
        {
            return c.sqlite3_extended_result_codes(_db, onoff);
        }

        public string errmsg()
        {
            return utils.from_utf8(_utf8, c.sqlite3_errmsg(_db), -1);
        }

        public int get_autocommit()
        {
            return c.sqlite3_get_autocommit(_db);
        }

        /// <summary>
        /// Copies from this connection's SourceDBName into destDB's DestDBName; the native call
        /// takes the destination first.
        /// </summary>
        public sqlite3_backup backup_init(string SourceDBName, sqlite3 destDB, string DestDBName)
        {
            var b = c.sqlite3_backup_init(destDB._db, utils.to_utf8(_utf8, DestDBName), _db, utils.to_utf8(_utf8, SourceDBName));
            if (b == IntPtr.Zero)
            {
                // A failed init returns no handle and leaves its error in the destination connection.
                throw new sqlite3_exception(c.SQLITE_ERROR, destDB.errmsg());
            }
            return new sqlite3_backup(b);
        }

        public int backup_step(sqlite3_backup backup, int nPage)
        {
            return c.sqlite3_backup_step(backup.ptr(), nPage);
        }

        public int backup_finish(sqlite3_backup backup)
        {
            return c.sqlite3_backup_finish(backup.ptr());
        }

        public int backup_remaining(sqlite3_backup backup)
        {
            return c.sqlite3_backup_remaining(backup.ptr());
        }

        public int backup_pagecount(sqlite3_backup backup)
        {
            return c.sqlite3_backup_pagecount(backup.ptr());
        }

        /// <summary>
        /// Passing null starts at the first statement prepared on the connection; each later call
        /// returns the next, and null marks the end.
        /// </summary>
        public sqlite3_stmt next_stmt(sqlite3_stmt s)
        {
            IntPtr stmt = IntPtr.Zero;
            if (null == s)
            {
                stmt = c.sqlite3_next_stmt(_db, IntPtr.Zero);
            }
            else
            {
                stmt = c.sqlite3_next_stmt(_db, s.ptr());
            }
            if (stmt == IntPtr.Zero)
            {
                return null;
            }
            return new sqlite3_stmt(this, stmt);
        }

        public void create_function(string name, int num_args, func f)
        {
            _functions.Add(new func_wrapper(this, name, num_args, f));
        }

        public sqlite3_stmt prepare_v2(string sql)
        {
            string unused;
            return prepare_v2(sql, out unused);
        }

        /// <summary>
        /// The SQL bytes are pinned so pTail, which points into them, can be turned into a string
        /// before the finally block releases them.
        /// </summary>
        public sqlite3_stmt prepare_v2(string sql, out string tail)
        {
            byte[] a = utils.to_utf8(_utf8, sql);
            GCHandle gch = GCHandle.Alloc(a, GCHandleType.Pinned);
            IntPtr pSql = gch.AddrOfPinnedObject();

            try
            {
                IntPtr pTail = IntPtr.Zero;
                IntPtr stmt = IntPtr.Zero;

                // The length excludes the zero added by to_utf8, and that zero is what stops the
                // scan of the tail.
                var rc = c.sqlite3_prepare_v2(_db, pSql, a.Length - 1, out stmt, out pTail);
                check_ok(rc);
                tail = utils.from_utf8(_utf8, pTail, -1);
                // No statement is produced when the text holds only whitespace or comments, and
                // the caller gets null.
                if (stmt == IntPtr.Zero)
                {
                    return null;
                }
                return new sqlite3_stmt(this, stmt);
            }
            finally
            {
                gch.Free();
            }
        }

        public void exec(string sql)
        {
            IntPtr errMsg = IntPtr.Zero;

            var rc = c.sqlite3_exec(_db, utils.to_utf8(_utf8, sql), IntPtr.Zero, IntPtr.Zero, out errMsg);
            // The native message is freed on every path; the thrown text instead pairs the SQL
            // with the connection's errmsg.
            c.sqlite3_free(errMsg);

            if (rc != c.SQLITE_OK)
            {
                throw new sqlite3_exception(rc, String.Format("{0} -- {1}", sql, errmsg()));
            }
        }

        /// <summary>
        /// Starts a write transaction with BEGIN IMMEDIATE, retrying while the database is busy,
        /// then runs action and commits; an exception from action or from the commit triggers a
        /// rollback and is rethrown.
        /// </summary>
        public void tx_immediate(System.Action action, int timeout_ms = 60000)
        {
            byte[] buf = utils.to_utf8(_utf8, "BEGIN IMMEDIATE TRANSACTION;");

            int total = 0;
            int tries = 0;
            while (true)
            {
                IntPtr errMsg = IntPtr.Zero;
                var rc = c.sqlite3_exec(_db, buf, IntPtr.Zero, IntPtr.Zero, out errMsg);
                c.sqlite3_free(errMsg);
                if (rc == c.SQLITE_OK)
                {
                    break;
                }
                else if ((timeout_ms > 0) && (rc == c.SQLITE_BUSY))
                {
                    // With the default 60000 ms, the list gives 306 ms, and 597 more 100 ms waits
                    // bring total to 60006, past the timeout, before the busy code is thrown.
                    if (total > timeout_ms)
                    {
                        check_ok(rc);
                    }
                    else
                    {
                        // Math.Min keeps the index on the last entry once tries passes the end of
                        // the list.
                        int delay = delays[System.Math.Min(tries, delays.Length - 1)];
                        System.Threading.Thread.Sleep(delay);
                        total += delay;
                        tries++;
                    }
                }
                else
                {
                    check_ok(rc);
                }
            }
            try
            {
                action();
                exec("COMMIT TRANSACTION;");
            }
            catch (Exception e)
            {
                Console.WriteLine("{0}", e.ToString());
                // A failed rollback is ignored so that the original exception is the one rethrown.
                try
                {
                    exec("ROLLBACK TRANSACTION;");
                }
                catch
                {
                }
                throw;
            }
        }

        public void close()
        {
            if (_db != IntPtr.Zero)
            {
                // If close fails, check_ok throws before _db is cleared and the function handles
                // are freed, so close can be called again.
                int rc = c.sqlite3_close(_db);
                check_ok(rc);
                _db = IntPtr.Zero;
                // Handles are freed only after a successful close, when native code can no longer
                // call the bridge.
                foreach (func_wrapper f in _functions)
                {
                    f._gch.Free();
                }
                _functions.Clear();
            }
        }

        /// <summary>
        /// sdb names the database, such as main; flags of zero open the blob read-only and nonzero
        /// open it for writing.
        /// </summary>
        public sqlite3_blob blob_open(string sdb, string table, string column, long rowid, int flags)
        {
            IntPtr blob = IntPtr.Zero;
            var rc = c.sqlite3_blob_open(_db, utils.to_utf8(_utf8, sdb), utils.to_utf8(_utf8, table), utils.to_utf8(_utf8, column), rowid, flags, out blob);
            check_ok(rc);
            return new sqlite3_blob(this, blob);
        }

        public sqlite3_stmt prepare_v2(string sql, params object[] a)
        {
            var stmt = this.prepare_v2(sql);
            stmt.bind(a);
            return stmt;
        }

        /// <summary>
        /// Runs one statement once and disposes it; a call to exec with only SQL picks the overload
        /// without arguments, which goes through sqlite3_exec instead.
        /// </summary>
        public void exec(string sql, params object[] a)
        {
            using (var stmt = this.prepare_v2(sql, a))
            {
                stmt.step();
            }
        }

        /// <summary>
        /// Reads column 0 after a single step.
        /// </summary>
        public T query_scalar<T>(string sql, params object[] a)
        {
            using (var stmt = this.prepare_v2(sql, a))
            {
                stmt.step();
                return stmt.column<T>(0);
            }
        }

        /// <summary>
        /// Lazy: the statement is prepared on the first MoveNext and disposed when enumeration ends
        /// or the enumerator is disposed, so rows must be read while the connection is open.
        /// </summary>
        public IEnumerable<T> query<T> (string sql, params object[] a) where T:class, new()
        {
            using (var stmt = this.prepare_v2 (sql, a))
            {
                while (stmt.step () == c.SQLITE_ROW)
                {
                    yield return stmt.row<T> ();
                }
            }
        }

        public IEnumerable<T> query_one_column<T>(string sql, params object[] a)
        {
            using (var stmt = this.prepare_v2(sql, a))
            {
                // Because the method is an iterator, this check and its exception happen on the
                // first MoveNext, not at the call.
                if (stmt.column_count() != 1)
                {
                    throw new InvalidOperationException("the SELECT expression for query_one_column() must have exactly one column");
                }

                while (stmt.step() == c.SQLITE_ROW)
                {
                    yield return stmt.column<T>(0);
                }
            }
        }
    }

    public class sqlite3_blob : IDisposable
	{
        private sqlite3 _db;
        private IntPtr _blob;
		
		internal sqlite3_blob(sqlite3 db, IntPtr blob)
		{
			_db = db;
			_blob = blob;
		}

        public void Dispose()
        {
            close();
        }

        /// <summary>
        /// Errors are read from the owning connection, which holds the message for the blob.
        /// </summary>
        private void check_ok(int rc)
        {
            if (rc != c.SQLITE_OK)
            {
                throw new sqlite3_exception(rc, _db.errmsg());
            }
        }

        /// <summary>
        /// Writes all of b starting at offset, and read fills all of b the same way, so the buffer
        /// length sets how many bytes move.
        /// </summary>
        public void write(byte[] b, int offset)
        {
            var rc = c.sqlite3_blob_write(_blob, b, b.Length, offset);
            check_ok(rc);
        }

        public void read(byte[] b, int offset)
        {
            var rc = c.sqlite3_blob_read(_blob, b, b.Length, offset);
            check_ok(rc);
        }

        public int bytes()
        {
            return c.sqlite3_blob_bytes(_blob);
        }

        public void close()
        {
            if (_blob != IntPtr.Zero)
            {
                var rc = c.sqlite3_blob_close(_blob);
                // Unlike the connection, the handle is cleared even when the close fails, because
                // sqlite3_blob_close frees it either way.
                _blob = IntPtr.Zero;
                check_ok(rc);
            }
        }
	}
}
