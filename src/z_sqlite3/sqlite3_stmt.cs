/*
 * Wraps one prepared statement together with the connection that prepared it. The connection
 * supplies error messages and the _utf8 setting used to encode and decode strings. A caller binds
 * values, calls step until SQLITE_DONE, reads columns as typed values or as a whole object filled
 * by column name, and disposes to finalize. Binding, clearing bindings and a checked finalize
 * throw sqlite3_exception carrying the connection's message on any non-OK code, and step throws on
 * anything but a row or done.
 */
using System;

using System.Runtime.InteropServices;

namespace z_sqlite3
{
    public class sqlite3_stmt : IDisposable
    {
        private sqlite3 _db;
        /// <summary>
        /// Set to IntPtr.Zero once finalized.
        /// </summary>
        private IntPtr _stmt;

        internal sqlite3_stmt(sqlite3 db, IntPtr stmt)
        {
            _db = db;
            _stmt = stmt;
        }

        internal IntPtr ptr()
        {
            return _stmt;
        }

        /// <summary>
        /// Unchecked, so disposing after a failed step does not throw a second time; repeated
        /// Dispose calls do nothing because the handle is zeroed.
        /// </summary>
        public void Dispose()
        {
            sqlite3_finalize(false);
        }

        private void check_ok(int rc)
        {
            if (rc != c.SQLITE_OK)
            {
                throw new sqlite3_exception(rc, _db.errmsg());
            }
        }

        /// <summary>
        /// With check set, a failure of the statement's last step is thrown.
        /// </summary>
        public void sqlite3_finalize(bool check)
        {
            if (_stmt != IntPtr.Zero)
            {
                int rc = c.sqlite3_finalize(_stmt);
                // Cleared before the check, so the statement counts as finalized even when
                // check_ok throws.
                _stmt = IntPtr.Zero;
                if (check)
                {
                    check_ok(rc);
                }
            }
        }

        /// <summary>
        /// Returns SQLITE_ROW or SQLITE_DONE; any other code is thrown.
        /// </summary>
        public int step()
        {
            // SQLITE_BUSY is thrown too, but only after the connection's busy timeout has run out.
            int rc = c.sqlite3_step(_stmt);
            if (rc != c.SQLITE_ROW && rc != c.SQLITE_DONE)
            {
                throw new sqlite3_exception(rc, _db.errmsg());
            }
            return rc;
        }

        public void reset()
        {
            // The return code is not checked, so a reset after a failed step does not throw.
            c.sqlite3_reset(_stmt);
        }

        public void clear_bindings()
        {
            check_ok(c.sqlite3_clear_bindings(_stmt));
        }

        /// <summary>
        /// Binds the values to parameters 1, 2, ...; values past the statement's parameter count
        /// are left out.
        /// </summary>
        public void bind(params object[] a)
        {
            if (null == a)
            {
                return;
            }
            // Extra values are ignored, e.g. three values for two parameters bind only the first
            // two; fewer values leave later parameters as they were.
            int count = Math.Min(a.Length, c.sqlite3_bind_parameter_count(_stmt));
            for (int i = 0; i < count; i++)
            {
                bind(i + 1, a[i]);
            }
        }

        /// <summary>
        /// Binds by runtime type: null as NULL, string as UTF-8 text, byte[] as a blob, float and
        /// double as double, bool as 0 or 1, and other integer types as int64. A ulong above
        /// long.MaxValue makes Convert.ToInt64 throw OverflowException; unlisted types such as
        /// decimal throw NotSupportedException.
        /// </summary>
        public void bind(int index, object v)
        {
            int rc;
            if (null == v)
            {
                rc = c.sqlite3_bind_null(_stmt, index);
            }
            else if (v is string)
            {
                // bind_utf8 checks its own result, so this branch returns without reaching
                // check_ok.
                bind_utf8(index, (string)v);
                return;
            }
            else if (v is byte[])
            {
                byte[] b = (byte[])v;
                rc = c.sqlite3_bind_blob(_stmt, index, b, b.Length, c.SQLITE_TRANSIENT);
            }
            else if (v is double || v is float)
            {
                rc = c.sqlite3_bind_double(_stmt, index, Convert.ToDouble(v));
            }
            else if (v is bool)
            {
                rc = c.sqlite3_bind_int64(_stmt, index, ((bool)v) ? 1 : 0);
            }
            else if (v is long || v is int || v is short || v is byte || v is sbyte || v is uint || v is ushort || v is ulong)
            {
                rc = c.sqlite3_bind_int64(_stmt, index, Convert.ToInt64(v));
            }
            else
            {
                throw new NotSupportedException(string.Format("cannot bind a value of type {0}", v.GetType()));
            }
            check_ok(rc);
        }

        private void bind_utf8(int index, string s)
        {
            // With length -1, SQLite reads the encoded bytes up to their first zero byte.
            check_ok(c.sqlite3_bind_text(_stmt, index, utils.to_utf8(_db._utf8, s), -1, c.SQLITE_TRANSIENT));
        }

        public void bind_text(int index, string s)
        {
            // A null string binds SQL NULL rather than empty text.
            if (null == s)
            {
                check_ok(c.sqlite3_bind_null(_stmt, index));
                return;
            }
            bind_utf8(index, s);
        }

        public void bind_int64(int index, long v)
        {
            check_ok(c.sqlite3_bind_int64(_stmt, index, v));
        }

        public int column_count()
        {
            return c.sqlite3_column_count(_stmt);
        }

        public string column_text(int index)
        {
            IntPtr p = c.sqlite3_column_text(_stmt, index);
            return utils.from_utf8(_db._utf8, p, c.sqlite3_column_bytes(_stmt, index));
        }

        public byte[] column_blob(int index)
        {
            IntPtr p = c.sqlite3_column_blob(_stmt, index);
            // SQLite returns a null pointer for a zero-length blob as well as for NULL, so both
            // come back as null here.
            if (IntPtr.Zero == p)
            {
                return null;
            }
            byte[] b = new byte[c.sqlite3_column_bytes(_stmt, index)];
            Marshal.Copy(p, b, 0, b.Length);
            return b;
        }

        public T column<T>(int index)
        {
            return (T)column(index, typeof(T));
        }

        /// <summary>
        /// A NULL column gives default(T): 0 or false for value types, null for string and byte[].
        /// Otherwise strings and blobs are read directly, float and double through double, and
        /// every other type from int64 by Convert.ChangeType. For example, 1 becomes true for bool,
        /// and a value out of range for T throws OverflowException.
        /// </summary>
        private object column(int index, Type t)
        {
            if (c.sqlite3_column_type(_stmt, index) == c.SQLITE_NULL)
            {
                return t.IsValueType ? Activator.CreateInstance(t) : null;
            }
            if (t == typeof(string))
            {
                return column_text(index);
            }
            if (t == typeof(byte[]))
            {
                return column_blob(index);
            }
            if (t == typeof(double) || t == typeof(float))
            {
                return Convert.ChangeType(c.sqlite3_column_double(_stmt, index), t);
            }
            return Convert.ChangeType(c.sqlite3_column_int64(_stmt, index), t);
        }

        /// <summary>
        /// Fills a new T's public fields from the columns of the same name.
        /// </summary>
        public T row<T>() where T : new()
        {
            T r = new T();
            Type t = typeof(T);
            for (int i = 0; i < column_count(); i++)
            {
                // The column name is read up to its NUL. GetField matches public fields
                // case-sensitively, so a column without an exactly matching field is skipped.
                string name = utils.from_utf8(_db._utf8, c.sqlite3_column_name(_stmt, i), -1);
                System.Reflection.FieldInfo f = t.GetField(name);
                if (null != f)
                {
                    f.SetValue(r, column(i, f.FieldType));
                }
            }
            return r;
        }
    }
}
