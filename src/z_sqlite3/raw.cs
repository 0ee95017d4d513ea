/*
 * Declares the parts of the SQLite C API used by the wrapper. raw publishes result-code, datatype,
 * encoding and open-flag constants. c inherits them and adds P/Invoke declarations against the
 * native library, all cdecl. Names, file names and SQL go in as byte arrays; strings coming back
 * are IntPtr pointers into memory SQLite owns, which the caller decodes. Connections, statements,
 * backups and blobs are bare IntPtr handles whose lifetime callers end with the matching close,
 * finalize or finish call.
 */
using System;

using System.Runtime.InteropServices;

namespace z_sqlite3
{
    /// <summary>
    /// Values mirror the SQLite C header, so codes from the native calls compare directly against
    /// them.
    /// </summary>
    public class raw
    {
        public const int SQLITE_OK = 0;
        public const int SQLITE_ERROR = 1;
        /// <summary>
        /// Returned when another connection holds a lock for longer than the connection's busy
        /// timeout.
        /// </summary>
        public const int SQLITE_BUSY = 5;
        /// <summary>
        /// step gives SQLITE_ROW while rows remain and SQLITE_DONE once the statement has run to
        /// its end.
        /// </summary>
        public const int SQLITE_ROW = 100;
        public const int SQLITE_DONE = 101;

        /// <summary>
        /// Datatype codes from sqlite3_column_type; sqlite3_stmt.column tests for SQLITE_NULL
        /// before reading a value.
        /// </summary>
        public const int SQLITE_INTEGER = 1;
        public const int SQLITE_FLOAT = 2;
        public const int SQLITE_TEXT = 3;
        public const int SQLITE_BLOB = 4;
        public const int SQLITE_NULL = 5;

        /// <summary>
        /// The eTextRep value for sqlite3_create_function_v2.
        /// </summary>
        public const int SQLITE_UTF8 = 1;

        /// <summary>
        /// Open flags are ORed together, e.g. READWRITE | CREATE gives 6, which opens or creates a
        /// writable file.
        /// </summary>
        public const int SQLITE_OPEN_READONLY = 0x00000001;
        public const int SQLITE_OPEN_READWRITE = 0x00000002;
        public const int SQLITE_OPEN_CREATE = 0x00000004;
    }

    /// <summary>
    /// Inherits raw so code in this assembly can write c.SQLITE_OK next to the native calls.
    /// </summary>
    internal class c : raw
    {
        /// <summary>
        /// Bare library name, resolved by the runtime's usual native-library probing.
        /// </summary>
        private const string SQLITE_DLL = "sqlite3";

        /// <summary>
        /// Passed as the destructor to the bind calls, it tells SQLite to copy the bytes before
        /// returning. The marshalled managed array is pinned only for the duration of the call.
        /// </summary>
        internal static readonly IntPtr SQLITE_TRANSIENT = new IntPtr(-1);

        /// <summary>
        /// A delegate handed to native code is not tracked by the garbage collector, so the caller
        /// must keep it referenced for as long as SQLite may call it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void callback_function(IntPtr context, int num_args, IntPtr argsptr);

        /// <summary>
        /// vfs IntPtr.Zero selects the default VFS; db receives the connection handle.
        /// </summary>
        [DllImport(SQLITE_DLL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int sqlite3_open_v2(byte[] filename, out IntPtr db, int flags, IntPtr vfs);

        [DllImport(SQLITE_DLL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int sqlite3_close(IntPtr db);

        /// <summary>
        /// Points to a static string inside the library that must not be freed.
        /// </summary>
        [DllImport(SQLITE_DLL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr sqlite3_libversion();

        [DllImport(SQLITE_DLL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int sqlite3_libversion_number();

        /// <summary>
        /// Reports the rowid of the most recent successful INSERT on this connection; zbase.insert
        /// reads it right after its own insert.
        /// </summary>
        [DllImport(SQLITE_DLL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern long sqlite3_last_insert_rowid(IntPtr db);

        [DllImport(SQLITE_DLL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int sqlite3_key(IntPtr db, byte[] key, int keylen);

        [DllImport(SQLITE_DLL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int sqlite3_rekey(IntPtr db, byte[] key, int keylen);

        [DllImport(SQLITE_DLL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int sqlite3_changes(IntPtr db);

        /// <summary>
        /// The wait is in milliseconds; zbase.open passes 10000.
        /// </summary>
        [DllImport(SQLITE_DLL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int sqlite3_busy_timeout(IntPtr db, int ms);

        [DllImport(SQLITE_DLL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int sqlite3_extended_result_codes(IntPtr db, int onoff);

        /// <summary>
        /// The message belongs to SQLite and may change with the next call on the connection, so
        /// callers decode it straight away.
        /// </summary>
        [DllImport(SQLITE_DLL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr sqlite3_errmsg(IntPtr db);

        [DllImport(SQLITE_DLL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int sqlite3_get_autocommit(IntPtr db);

        /// <summary>
        /// Database names such as "main" go in as NUL-terminated bytes. A zero handle means
        /// failure, with the error held by the destination connection.
        /// </summary>
        [DllImport(SQLITE_DLL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr sqlite3_backup_init(IntPtr destDb, byte[] destName, IntPtr sourceDb, byte[] sourceName);

        /// <summary>
        /// An nPage of -1 copies every remaining page in one step.
        /// </summary>
        [DllImport(SQLITE_DLL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int sqlite3_backup_step(IntPtr backup, int nPage);

        [DllImport(SQLITE_DLL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int sqlite3_backup_finish(IntPtr backup);

        [DllImport(SQLITE_DLL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int sqlite3_backup_remaining(IntPtr backup);

        [DllImport(SQLITE_DLL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int sqlite3_backup_pagecount(IntPtr backup);

        /// <summary>
        /// Passing IntPtr.Zero as stmt returns the connection's first statement, so repeated calls
        /// walk all of them.
        /// </summary>
        [DllImport(SQLITE_DLL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr sqlite3_next_stmt(IntPtr db, IntPtr stmt);

        [DllImport(SQLITE_DLL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int sqlite3_create_function_v2(IntPtr db, byte[] name, int nArg, int eTextRep, IntPtr pApp, callback_function xFunc, callback_function xStep, callback_function xFinal, callback_function xDestroy);

        /// <summary>
        /// Returns the pApp pointer given to sqlite3_create_function_v2, from inside the callback's
        /// context.
        /// </summary>
        [DllImport(SQLITE_DLL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr sqlite3_user_data(IntPtr context);

        [DllImport(SQLITE_DLL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void sqlite3_result_double(IntPtr context, double d);

        [DllImport(SQLITE_DLL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern double sqlite3_value_double(IntPtr value);

        [DllImport(SQLITE_DLL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int sqlite3_value_int(IntPtr value);

        /// <summary>
        /// SQL goes in as a pointer and byte count; pTail points past the first statement, so a
        /// caller can prepare the rest of a multi-statement buffer.
        /// </summary>
        [DllImport(SQLITE_DLL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int sqlite3_prepare_v2(IntPtr db, IntPtr pSql, int nBytes, out IntPtr stmt, out IntPtr pTail);

        /// <summary>
        /// A non-zero errMsg is allocated by SQLite and must be released with sqlite3_free.
        /// </summary>
        [DllImport(SQLITE_DLL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int sqlite3_exec(IntPtr db, byte[] sql, IntPtr callback, IntPtr arg, out IntPtr errMsg);

        [DllImport(SQLITE_DLL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void sqlite3_free(IntPtr p);

        /// <summary>
        /// flags 0 opens the blob read-only, and a non-zero value opens it for writing.
        /// </summary>
        [DllImport(SQLITE_DLL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int sqlite3_blob_open(IntPtr db, byte[] sdb, byte[] table, byte[] col, long rowid, int flags, out IntPtr blob);

        [DllImport(SQLITE_DLL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int sqlite3_blob_write(IntPtr blob, byte[] b, int n, int offset);

        [DllImport(SQLITE_DLL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int sqlite3_blob_read(IntPtr blob, byte[] b, int n, int offset);

        [DllImport(SQLITE_DLL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int sqlite3_blob_bytes(IntPtr blob);

        [DllImport(SQLITE_DLL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int sqlite3_blob_close(IntPtr blob);

        [DllImport(SQLITE_DLL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int sqlite3_step(IntPtr stmt);

        /// <summary>
        /// Rewinds a statement for another run while keeping its bindings; sqlite3_clear_bindings
        /// sets them all to NULL.
        /// </summary>
        [DllImport(SQLITE_DLL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int sqlite3_reset(IntPtr stmt);

        [DllImport(SQLITE_DLL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int sqlite3_clear_bindings(IntPtr stmt);

        /// <summary>
        /// Finalizing a zero handle is a harmless no-op in SQLite; the return code repeats the
        /// error of the last failed step.
        /// </summary>
        [DllImport(SQLITE_DLL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int sqlite3_finalize(IntPtr stmt);

        /// <summary>
        /// Parameter indexes run from 1 to this count.
        /// </summary>
        [DllImport(SQLITE_DLL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int sqlite3_bind_parameter_count(IntPtr stmt);

        [DllImport(SQLITE_DLL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int sqlite3_bind_null(IntPtr stmt, int index);

        [DllImport(SQLITE_DLL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int sqlite3_bind_int64(IntPtr stmt, int index, long v);

        [DllImport(SQLITE_DLL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int sqlite3_bind_double(IntPtr stmt, int index, double v);

        /// <summary>
        /// An n of -1 makes SQLite read the text up to its first zero byte.
        /// </summary>
        [DllImport(SQLITE_DLL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int sqlite3_bind_text(IntPtr stmt, int index, byte[] v, int n, IntPtr destructor);

        [DllImport(SQLITE_DLL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int sqlite3_bind_blob(IntPtr stmt, int index, byte[] v, int n, IntPtr destructor);

        [DllImport(SQLITE_DLL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int sqlite3_column_count(IntPtr stmt);

        [DllImport(SQLITE_DLL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr sqlite3_column_name(IntPtr stmt, int index);

        [DllImport(SQLITE_DLL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int sqlite3_column_type(IntPtr stmt, int index);

        [DllImport(SQLITE_DLL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern long sqlite3_column_int64(IntPtr stmt, int index);

        [DllImport(SQLITE_DLL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern double sqlite3_column_double(IntPtr stmt, int index);

        /// <summary>
        /// The pointer is invalidated by the next step, reset or finalize. sqlite3_column_bytes is
        /// called after it, so the count matches the text actually returned.
        /// </summary>
        [DllImport(SQLITE_DLL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr sqlite3_column_text(IntPtr stmt, int index);

        [DllImport(SQLITE_DLL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr sqlite3_column_blob(IntPtr stmt, int index);

        [DllImport(SQLITE_DLL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int sqlite3_column_bytes(IntPtr stmt, int index);
    }
}
