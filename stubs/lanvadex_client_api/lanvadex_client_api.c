/*
 * Stand-in replacement for the native Lanvadex client library and its sync server, over SQLite.
 *
 * The server is the folder that the environment variable LANVADEX_SERVER_ROOT names; every
 * http:// or https:// URL reaches it. Each dbfile is the SQLite file <root>/<dbfile>.db, and
 * sign-in looks the user and password up in a table of <root>/auth.db.
 *
 * The local file keeps its sync state in tables whose names contain '$' (never synced):
 *   lanvadex$sync             the dbfile the file is bound to, and the last quarantine id given
 *   lanvadex$base$<table>     each synced table as the last sync left it
 *   lanvadex$quarantine       the quarantine ids that are held
 *   lanvadex$q<qid>$<table>   the changes held under a quarantine id
 * Changes are rows ("lanvadex$op", "lanvadex$rowid", the table's columns...), op 'i', 'u' or 'd',
 * found by rowid against the base copy, whose rowid column is "lanvadex$rowid".
 */
#include <sqlite3.h>
#include <stdarg.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

enum {
	LV_OK = 0,
	LV_ERROR = 200,
	LV_PARTIAL = 201,
	LV_NETWORK_CONNECTION_FAILED = 456,
	LV_AUTHENTICATION_FAILED = 712,
	LV_CONSTRAINT = 2760,
	LV_UNIQUE = 3016,
	LV_CHECK = 3272,
	LV_FOREIGN_KEY = 3528,
	LV_WRONG_DBFILE = 4040,
	LV_DBFILE_NOT_FOUND = 4552,
	LV_INVALID_ARG = 7880,
	LV_INVALID_DBFILE_NAME = 13000,
	LV_INVALID_AUTH_SCHEME = 13256,
	LV_UNSUPPORTED = 13512
};

static const struct { int code; const char *text; } error_texts[] = {
	{ 0, "ok" },
	{ 200, "error" },
	{ 201, "partial: the server rejected some rows" },
	{ 456, "network connection failed" },
	{ 712, "authentication failed" },
	{ 968, "permission denied" },
	{ 1224, "HTTP 400: bad request" },
	{ 1480, "HTTP 406: not acceptable" },
	{ 1736, "HTTP 500: internal server error" },
	{ 1992, "HTTP 404: not found" },
	{ 2248, "HTTP 502: bad gateway" },
	{ 2504, "HTTP error" },
	{ 2760, "constraint violation" },
	{ 3016, "unique constraint violation" },
	{ 3272, "check constraint violation" },
	{ 3528, "foreign key constraint violation" },
	{ 3784, "sync rejected by rule" },
	{ 4040, "the local file belongs to another dbfile" },
	{ 4296, "server rollback detected" },
	{ 4552, "dbfile not found" },
	{ 4808, "too many deadlocks" },
	{ 5064, "license error" },
	{ 7880, "invalid argument" },
	{ 13000, "invalid dbfile name" },
	{ 13256, "invalid auth scheme string" },
	{ 13512, "unsupported" }
};

typedef struct {
	int n;
	char **v;
} names;

static void names_free(names *l)
{
	for (int i = 0; i < l->n; i++)
		free(l->v[i]);
	free(l->v);
	l->n = 0;
	l->v = NULL;
}

static char *copy(const char *s)
{
	char *p;
	if (s == NULL)
		return NULL;
	p = malloc(strlen(s) + 1);
	if (p)
		strcpy(p, s);
	return p;
}

/* Sets the details to a malloc'd message, unless a message is there already, and returns rc. */
static int fail(char **pz, int rc, const char *fmt, ...)
{
	va_list ap;
	char *s;
	if (*pz == NULL) {
		va_start(ap, fmt);
		s = sqlite3_vmprintf(fmt, ap);
		va_end(ap);
		*pz = copy(s);
		sqlite3_free(s);
	}
	return rc;
}

/* The code of the last SQLite failure on db, with SQLite's message as the details. */
static int sql_fail(sqlite3 *db, char **pz)
{
	int ext = sqlite3_extended_errcode(db);
	int rc = LV_ERROR;
	if (ext == SQLITE_CONSTRAINT_UNIQUE || ext == SQLITE_CONSTRAINT_PRIMARYKEY)
		rc = LV_UNIQUE;
	else if (ext == SQLITE_CONSTRAINT_CHECK)
		rc = LV_CHECK;
	else if (ext == SQLITE_CONSTRAINT_FOREIGNKEY)
		rc = LV_FOREIGN_KEY;
	else if ((ext & 0xff) == SQLITE_CONSTRAINT)
		rc = LV_CONSTRAINT;
	return fail(pz, rc, "%s", sqlite3_errmsg(db));
}

/* Runs SQL made from fmt, which formats identifiers only ("%w" inside double quotes). */
static int execf(sqlite3 *db, char **pz, const char *fmt, ...)
{
	va_list ap;
	char *sql;
	int rc;
	va_start(ap, fmt);
	sql = sqlite3_vmprintf(fmt, ap);
	va_end(ap);
	rc = sqlite3_exec(db, sql, NULL, NULL, NULL) == SQLITE_OK ? LV_OK : sql_fail(db, pz);
	sqlite3_free(sql);
	return rc;
}

/*
 * Runs one statement with ?1 bound to text, or to num when text is NULL, and keeps the first
 * column of its rows in *out when out is not NULL.
 */
static int query(sqlite3 *db, const char *sql, const char *text, sqlite3_int64 num, names *out, char **pz)
{
	sqlite3_stmt *st = NULL;
	int step;
	if (sqlite3_prepare_v2(db, sql, -1, &st, NULL) != SQLITE_OK)
		return sql_fail(db, pz);
	if (sqlite3_bind_parameter_count(st) > 0) {
		if (text)
			sqlite3_bind_text(st, 1, text, -1, SQLITE_TRANSIENT);
		else
			sqlite3_bind_int64(st, 1, num);
	}
	while ((step = sqlite3_step(st)) == SQLITE_ROW) {
		if (out) {
			out->v = realloc(out->v, (out->n + 1) * sizeof(char *));
			out->v[out->n++] = copy((const char *)sqlite3_column_text(st, 0));
		}
	}
	if (step != SQLITE_DONE) {
		step = sql_fail(db, pz);
		sqlite3_finalize(st);
		return step;
	}
	sqlite3_finalize(st);
	return LV_OK;
}

static int is_folder(const char *path)
{
	struct stat st;
	return path != NULL && stat(path, &st) == 0 && S_ISDIR(st.st_mode);
}

static int is_file(const char *path)
{
	struct stat st;
	return path != NULL && stat(path, &st) == 0 && S_ISREG(st.st_mode);
}

static int valid_dbfile_name(const char *s)
{
	if (s == NULL || *s < 'a' || *s > 'z')
		return 0;
	for (; *s; s++)
		if (!((*s >= 'a' && *s <= 'z') || (*s >= '0' && *s <= '9') || *s == '_'))
			return 0;
	return 1;
}

static const char *skip_space(const char *s)
{
	while (*s == ' ' || *s == '\t' || *s == '\n' || *s == '\r')
		s++;
	return s;
}

/* Reads the JSON string at *p into a malloc'd copy and moves *p past it; NULL if it is none. */
static char *json_string(const char **p)
{
	static const char escaped[] = "\"\\/bfnrt", meant[] = "\"\\/\b\f\n\r\t";
	const char *s = *p, *e;
	char *out, *o;
	if (*s != '"')
		return NULL;
	out = o = malloc(strlen(s));
	for (s++; *s != '"'; s++) {
		if ((unsigned char)*s < 0x20) {
			free(out);
			return NULL;
		}
		if (*s == '\\') {
			s++;
			e = *s ? strchr(escaped, *s) : NULL;
			if (e == NULL) {
				free(out);
				return NULL;
			}
			*o++ = meant[e - escaped];
		} else {
			*o++ = *s;
		}
	}
	*o = '\0';
	*p = s + 1;
	return out;
}

/* The table that {"scheme_type": "table", "table": "<name>"} names, malloc'd; NULL for any other text. */
static char *auth_table(const char *scheme)
{
	const char *s = skip_space(scheme);
	char *key = NULL, *value = NULL, *type = NULL, *table = NULL;
	int ok = 0;
	if (*s++ != '{')
		return NULL;
	s = skip_space(s);
	if (*s == '}') {
		s++;
		ok = 1;
	}
	while (!ok) {
		if ((key = json_string(&s)) == NULL)
			break;
		s = skip_space(s);
		if (*s++ != ':')
			break;
		s = skip_space(s);
		if ((value = json_string(&s)) == NULL)
			break;
		if (strcmp(key, "scheme_type") == 0) {
			free(type);
			type = value;
		} else if (strcmp(key, "table") == 0) {
			free(table);
			table = value;
		} else {
			free(value);
		}
		free(key);
		key = value = NULL;
		s = skip_space(s);
		if (*s == '}')
			ok = 1;
		else if (*s != ',')
			break;
		s = skip_space(s + 1);
	}
	free(key);
	if (ok && *skip_space(s) == '\0' && type && strcmp(type, "table") == 0 && table && *table) {
		free(type);
		return table;
	}
	free(type);
	free(table);
	return NULL;
}

static int sign_in(const char *root, const char *table, const char *user, const char *password, char **pz)
{
	char *path = sqlite3_mprintf("%s/auth.db", root);
	char *sql = sqlite3_mprintf("SELECT 1 FROM \"%w\" WHERE \"user\" = ?1 AND \"password\" = ?2", table);
	sqlite3 *db = NULL;
	sqlite3_stmt *st = NULL;
	int found = 0;
	if (sqlite3_open_v2(path, &db, SQLITE_OPEN_READONLY, NULL) == SQLITE_OK
	    && sqlite3_prepare_v2(db, sql, -1, &st, NULL) == SQLITE_OK) {
		sqlite3_bind_text(st, 1, user, -1, SQLITE_TRANSIENT);
		sqlite3_bind_text(st, 2, password, -1, SQLITE_TRANSIENT);
		found = sqlite3_step(st) == SQLITE_ROW;
	}
	sqlite3_finalize(st);
	sqlite3_close(db);
	sqlite3_free(sql);
	sqlite3_free(path);
	if (!found)
		return fail(pz, LV_AUTHENTICATION_FAILED, "the server does not know user '%s' with that password (auth table %s)", user ? user : "", table);
	return LV_OK;
}

/* Checks the arguments, reaches the server and signs in; *server_file is the dbfile's file (sqlite3_free it). */
static int reach_server(const char *cipher, const char *url, const char *dbfile, const char *scheme,
	const char *user, const char *password, char **server_file, char **pz)
{
	const char *root = getenv("LANVADEX_SERVER_ROOT");
	char *table = NULL;
	int rc;
	if (cipher && *cipher)
		return fail(pz, LV_UNSUPPORTED, "encrypted local files are not supported");
	if (url == NULL || (strncmp(url, "http://", 7) != 0 && strncmp(url, "https://", 8) != 0))
		return fail(pz, LV_INVALID_ARG, "the server URL must start with http:// or https://: %s", url ? url : "");
	if (!valid_dbfile_name(dbfile))
		return fail(pz, LV_INVALID_DBFILE_NAME, "a dbfile name starts with a lower-case letter and holds only lower-case letters, digits and _: '%s'", dbfile ? dbfile : "");
	if (scheme && (table = auth_table(scheme)) == NULL)
		return fail(pz, LV_INVALID_AUTH_SCHEME, "expected {\"scheme_type\": \"table\", \"table\": \"<name>\"}, got: %s", scheme);
	if (!is_folder(root)) {
		free(table);
		return fail(pz, LV_NETWORK_CONNECTION_FAILED, "cannot reach %s: LANVADEX_SERVER_ROOT is %s", url, root ? "not a folder" : "not set");
	}
	if (table) {
		rc = sign_in(root, table, user, password, pz);
		free(table);
		if (rc)
			return rc;
	}
	*server_file = sqlite3_mprintf("%s/%s.db", root, dbfile);
	if (!is_file(*server_file))
		return fail(pz, LV_DBFILE_NOT_FOUND, "the server has no dbfile '%s'", dbfile);
	return LV_OK;
}

static int open_local(const char *filename, const char *cipher, int create, sqlite3 **db, char **pz)
{
	int flags = SQLITE_OPEN_READWRITE | (create ? SQLITE_OPEN_CREATE : 0);
	if (cipher && *cipher)
		return fail(pz, LV_UNSUPPORTED, "encrypted local files are not supported");
	if (filename == NULL)
		return fail(pz, LV_INVALID_ARG, "no local file name");
	if (sqlite3_open_v2(filename, db, flags, NULL) != SQLITE_OK)
		return sql_fail(*db, pz);
	sqlite3_busy_timeout(*db, 10000);
	sqlite3_extended_result_codes(*db, 1);
	return execf(*db, pz,
		"CREATE TABLE IF NOT EXISTS main.\"lanvadex$sync\" (dbfile TEXT, last_qid INTEGER NOT NULL);"
		"INSERT INTO main.\"lanvadex$sync\" SELECT NULL, 0 WHERE NOT EXISTS (SELECT 1 FROM main.\"lanvadex$sync\");"
		"CREATE TABLE IF NOT EXISTS main.\"lanvadex$quarantine\" (qid INTEGER PRIMARY KEY);");
}

static int check_binding(sqlite3 *db, const char *dbfile, char **pz)
{
	names bound = { 0, NULL };
	int rc = query(db, "SELECT dbfile FROM main.\"lanvadex$sync\" WHERE dbfile <> ?1", dbfile, 0, &bound, pz);
	if (rc == LV_OK && bound.n > 0)
		rc = fail(pz, LV_WRONG_DBFILE, "the local file is bound to dbfile '%s', not '%s'", bound.v[0], dbfile);
	names_free(&bound);
	return rc;
}

static int check_qid(sqlite3 *db, sqlite3_int64 qid, char **pz)
{
	names found = { 0, NULL };
	int rc = query(db, "SELECT qid FROM main.\"lanvadex$quarantine\" WHERE qid = ?1", NULL, qid, &found, pz);
	if (rc == LV_OK && found.n == 0)
		rc = fail(pz, LV_INVALID_ARG, "no quarantine %lld", qid);
	names_free(&found);
	return rc;
}

/* The quoted column names of a table in schema "main" or "server", joined with commas. */
static char *column_list(sqlite3 *db, const char *schema, const char *t, char **pz)
{
	names cols = { 0, NULL };
	char *sql = sqlite3_mprintf("SELECT group_concat('\"' || replace(name, '\"', '\"\"') || '\"', ', ') FROM pragma_table_info(?1, '%q')", schema);
	char *list = NULL;
	if (query(db, sql, t, 0, &cols, pz) == LV_OK && cols.n == 1 && cols.v[0]) {
		list = cols.v[0];
		cols.v[0] = NULL;
	} else {
		fail(pz, LV_ERROR, "no table %s.%s", schema, t);
	}
	names_free(&cols);
	sqlite3_free(sql);
	return list;
}

/* The local tables that have a base copy. */
static int synced_tables(sqlite3 *db, names *out, char **pz)
{
	return query(db,
		"SELECT substr(name, 15) FROM main.sqlite_master WHERE type = 'table' AND substr(name, 1, 14) = 'lanvadex$base$'"
		" AND substr(name, 15) IN (SELECT name FROM main.sqlite_master WHERE type = 'table')",
		NULL, 0, out, pz);
}

/* The tables held under a quarantine, named without the prefix "lanvadex$q<qid>$". */
static int quarantine_tables(sqlite3 *db, const char *prefix, names *out, char **pz)
{
	return query(db,
		"SELECT substr(name, length(?1) + 1) FROM main.sqlite_master WHERE type = 'table' AND substr(name, 1, length(?1)) = ?1",
		prefix, 0, out, pz);
}

/* A SELECT of the changes of main.<t> since the last sync. */
static char *changes_sql(const char *t)
{
	return sqlite3_mprintf(
		"SELECT CASE WHEN \"lanvadex$rowid\" IN (SELECT \"lanvadex$rowid\" FROM main.\"lanvadex$base$%w\") THEN 'u' ELSE 'i' END AS \"lanvadex$op\", *"
		" FROM (SELECT rowid AS \"lanvadex$rowid\", * FROM main.\"%w\" EXCEPT SELECT * FROM main.\"lanvadex$base$%w\")"
		" UNION ALL SELECT 'd', * FROM main.\"lanvadex$base$%w\" WHERE \"lanvadex$rowid\" NOT IN (SELECT rowid FROM main.\"%w\")",
		t, t, t, t, t);
}

/*
 * Applies the changes that the SELECT src gives to the server's table t, deletes first. Without
 * rejected, a failure ends it; with it, a row that breaks a constraint is left out, and the
 * message of the first such row goes to *rejected.
 */
static int apply(sqlite3 *db, const char *t, const char *src, char **rejected, char **pz)
{
	sqlite3_stmt *rows = NULL, *del = NULL, *upd = NULL, *ins = NULL, *st;
	sqlite3_str *set = sqlite3_str_new(db), *cols = sqlite3_str_new(db), *vals = sqlite3_str_new(db);
	char *sql_rows, *sql_del = NULL, *sql_upd = NULL, *sql_ins = NULL;
	int rc = LV_OK, n, i, step;
	sql_rows = sqlite3_mprintf("SELECT * FROM (%s) ORDER BY CASE \"lanvadex$op\" WHEN 'd' THEN 0 WHEN 'u' THEN 1 ELSE 2 END, \"lanvadex$rowid\"", src);
	if (sqlite3_prepare_v2(db, sql_rows, -1, &rows, NULL) != SQLITE_OK) {
		rc = sql_fail(db, pz);
		goto done;
	}
	n = sqlite3_column_count(rows) - 2;
	for (i = 1; i <= n; i++) {
		const char *c = sqlite3_column_name(rows, i + 1);
		sqlite3_str_appendf(set, "%s\"%w\" = ?%d", i > 1 ? ", " : "", c, i);
		sqlite3_str_appendf(cols, "%s\"%w\"", i > 1 ? ", " : "", c);
		sqlite3_str_appendf(vals, "%s?%d", i > 1 ? ", " : "", i);
	}
	sql_del = sqlite3_mprintf("DELETE FROM server.\"%w\" WHERE rowid = ?1", t);
	sql_upd = sqlite3_mprintf("UPDATE server.\"%w\" SET %s WHERE rowid = ?%d", t, sqlite3_str_value(set), n + 1);
	sql_ins = sqlite3_mprintf("INSERT INTO server.\"%w\" (%s) VALUES (%s)", t, sqlite3_str_value(cols), sqlite3_str_value(vals));
	if (sqlite3_prepare_v2(db, sql_del, -1, &del, NULL) != SQLITE_OK
	    || sqlite3_prepare_v2(db, sql_upd, -1, &upd, NULL) != SQLITE_OK
	    || sqlite3_prepare_v2(db, sql_ins, -1, &ins, NULL) != SQLITE_OK) {
		rc = sql_fail(db, pz);
		goto done;
	}
	while ((step = sqlite3_step(rows)) == SQLITE_ROW) {
		const char *op = (const char *)sqlite3_column_text(rows, 0);
		sqlite3_int64 rowid = sqlite3_column_int64(rows, 1);
		st = op == NULL ? ins : op[0] == 'd' ? del : op[0] == 'u' ? upd : ins;
		if (st == del) {
			sqlite3_bind_int64(del, 1, rowid);
		} else {
			for (i = 1; i <= n; i++)
				sqlite3_bind_value(st, i, sqlite3_column_value(rows, i + 1));
			if (st == upd)
				sqlite3_bind_int64(upd, n + 1, rowid);
		}
		if (sqlite3_step(st) != SQLITE_DONE) {
			if (rejected == NULL || (sqlite3_extended_errcode(db) & 0xff) != SQLITE_CONSTRAINT) {
				rc = sql_fail(db, pz);
				goto done;
			}
			fail(rejected, LV_PARTIAL, "%s", sqlite3_errmsg(db));
		}
		sqlite3_reset(st);
	}
	if (step != SQLITE_DONE)
		rc = sql_fail(db, pz);
done:
	sqlite3_finalize(rows);
	sqlite3_finalize(del);
	sqlite3_finalize(upd);
	sqlite3_finalize(ins);
	sqlite3_free(sqlite3_str_finish(set));
	sqlite3_free(sqlite3_str_finish(cols));
	sqlite3_free(sqlite3_str_finish(vals));
	sqlite3_free(sql_rows);
	sqlite3_free(sql_del);
	sqlite3_free(sql_upd);
	sqlite3_free(sql_ins);
	return rc;
}

/* Replaces the local table t and its base copy with the server's table, schema and rows. */
static int replace_table(sqlite3 *db, const char *t, char **pz)
{
	names schema = { 0, NULL };
	char *cols = column_list(db, "server", t, pz);
	int rc = cols ? LV_OK : LV_ERROR;
	if (rc == LV_OK)
		rc = query(db, "SELECT sql FROM server.sqlite_master WHERE tbl_name = ?1 AND type IN ('table', 'index') AND sql IS NOT NULL ORDER BY type = 'index'", t, 0, &schema, pz);
	if (rc == LV_OK)
		rc = execf(db, pz, "DROP TABLE IF EXISTS main.\"%w\"; DROP TABLE IF EXISTS main.\"lanvadex$base$%w\"", t, t);
	for (int i = 0; rc == LV_OK && i < schema.n; i++)
		rc = execf(db, pz, "%s", schema.v[i]);
	if (rc == LV_OK)
		rc = execf(db, pz, "INSERT INTO main.\"%w\" (rowid, %s) SELECT rowid, %s FROM server.\"%w\";"
			"CREATE TABLE main.\"lanvadex$base$%w\" AS SELECT rowid AS \"lanvadex$rowid\", * FROM main.\"%w\"",
			t, cols, cols, t, t, t);
	names_free(&schema);
	free(cols);
	return rc;
}

/* Makes the local tables the server's, drops those gone from the server, and binds the file. */
static int download(sqlite3 *db, const char *dbfile, char **pz)
{
	names tables = { 0, NULL }, gone = { 0, NULL };
	int rc, i;
	rc = query(db,
		"SELECT name FROM server.sqlite_master WHERE type = 'table' AND substr(name, 1, 7) <> 'sqlite_' AND instr(name, '$') = 0",
		NULL, 0, &tables, pz);
	for (i = 0; rc == LV_OK && i < tables.n; i++)
		rc = replace_table(db, tables.v[i], pz);
	if (rc == LV_OK)
		rc = query(db,
			"SELECT substr(name, 15) FROM main.sqlite_master WHERE type = 'table' AND substr(name, 1, 14) = 'lanvadex$base$'"
			" AND substr(name, 15) NOT IN (SELECT name FROM server.sqlite_master WHERE type = 'table')",
			NULL, 0, &gone, pz);
	for (i = 0; rc == LV_OK && i < gone.n; i++)
		rc = execf(db, pz, "DROP TABLE IF EXISTS main.\"%w\"; DROP TABLE main.\"lanvadex$base$%w\"", gone.v[i], gone.v[i]);
	if (rc == LV_OK)
		rc = query(db, "UPDATE main.\"lanvadex$sync\" SET dbfile = ?1", dbfile, 0, NULL, pz);
	names_free(&tables);
	names_free(&gone);
	return rc;
}

static int drop_quarantine(sqlite3 *db, sqlite3_int64 qid, char **pz)
{
	char *prefix = sqlite3_mprintf("lanvadex$q%lld$", qid);
	names tables = { 0, NULL };
	int rc = quarantine_tables(db, prefix, &tables, pz);
	for (int i = 0; rc == LV_OK && i < tables.n; i++)
		rc = execf(db, pz, "DROP TABLE main.\"%w%w\"", prefix, tables.v[i]);
	if (rc == LV_OK)
		rc = query(db, "DELETE FROM main.\"lanvadex$quarantine\" WHERE qid = ?1", NULL, qid, NULL, pz);
	names_free(&tables);
	sqlite3_free(prefix);
	return rc;
}

static int commit_or_rollback(sqlite3 *db, int rc, char **pz)
{
	if (rc == LV_OK)
		rc = execf(db, pz, "COMMIT");
	if (rc != LV_OK)
		sqlite3_exec(db, "ROLLBACK", NULL, NULL, NULL);
	return rc;
}

/*
 * Sync (qid 0) or the sync of a quarantine: upload in one server transaction, then download.
 * A quarantine's rows that the server rejects are left out, and the result is then Partial.
 */
static int sync_file(const char *filename, const char *cipher, sqlite3_int64 qid, const char *url, const char *dbfile,
	const char *scheme, const char *user, const char *password, char **pz)
{
	sqlite3 *db = NULL;
	char *server_file = NULL, *prefix = NULL, *src, *rejected = NULL;
	names tables = { 0, NULL }, on_server;
	int rc, i;

	*pz = NULL;
	rc = reach_server(cipher, url, dbfile, scheme, user, password, &server_file, pz);
	if (rc == LV_OK)
		rc = open_local(filename, cipher, 1, &db, pz);
	if (rc == LV_OK)
		rc = check_binding(db, dbfile, pz);
	if (rc == LV_OK && qid)
		rc = check_qid(db, qid, pz);
	if (rc == LV_OK)
		rc = query(db, "ATTACH ?1 AS server", server_file, 0, NULL, pz);
	if (rc != LV_OK)
		goto done;

	prefix = sqlite3_mprintf("lanvadex$q%lld$", qid);
	rc = execf(db, pz, "PRAGMA foreign_keys = ON; BEGIN IMMEDIATE");
	if (rc == LV_OK)
		rc = qid ? quarantine_tables(db, prefix, &tables, pz) : synced_tables(db, &tables, pz);
	for (i = 0; rc == LV_OK && i < tables.n; i++) {
		on_server = (names){ 0, NULL };
		rc = query(db, "SELECT name FROM server.sqlite_master WHERE type = 'table' AND name = ?1", tables.v[i], 0, &on_server, pz);
		if (rc == LV_OK && on_server.n > 0) {
			src = qid ? sqlite3_mprintf("SELECT * FROM main.\"%w%w\"", prefix, tables.v[i]) : changes_sql(tables.v[i]);
			rc = apply(db, tables.v[i], src, qid ? &rejected : NULL, pz);
			sqlite3_free(src);
		}
		names_free(&on_server);
	}
	rc = commit_or_rollback(db, rc, pz);
	if (rc != LV_OK)
		goto done;

	rc = execf(db, pz, "PRAGMA foreign_keys = OFF; BEGIN IMMEDIATE");
	if (rc == LV_OK && qid)
		rc = drop_quarantine(db, qid, pz);
	if (rc == LV_OK)
		rc = download(db, dbfile, pz);
	rc = commit_or_rollback(db, rc, pz);
	if (rc == LV_OK && rejected) {
		*pz = rejected;
		rejected = NULL;
		rc = LV_PARTIAL;
	}
done:
	names_free(&tables);
	free(rejected);
	sqlite3_free(prefix);
	sqlite3_free(server_file);
	sqlite3_close(db);
	return rc;
}

int lanvadex_sync(const char *zFilename, const char *zCipherKey, const char *zServerUrl, const char *zDbFile,
	const char *zAuthScheme, const char *zUser, const char *zPassword, const char *zTempDir, char **pszErrorDetails)
{
	(void)zTempDir;
	return sync_file(zFilename, zCipherKey, 0, zServerUrl, zDbFile, zAuthScheme, zUser, zPassword, pszErrorDetails);
}

int lanvadex_sync_quarantine(const char *zFilename, const char *zCipherKey, sqlite3_int64 qid, const char *zServerUrl,
	const char *zDbFile, const char *zAuthScheme, const char *zUser, const char *zPassword, const char *zTempDir,
	char **pszErrorDetails)
{
	(void)zTempDir;
	*pszErrorDetails = NULL;
	if (qid <= 0)
		return fail(pszErrorDetails, LV_INVALID_ARG, "no quarantine %lld", qid);
	return sync_file(zFilename, zCipherKey, qid, zServerUrl, zDbFile, zAuthScheme, zUser, zPassword, pszErrorDetails);
}

int lanvadex_quarantine_since_last_sync(const char *zFilename, const char *zCipherKey, const char *zTempDir,
	sqlite3_int64 *pi_qid, char **pszErrorDetails)
{
	char **pz = pszErrorDetails;
	sqlite3 *db = NULL;
	names last = { 0, NULL }, tables = { 0, NULL };
	sqlite3_int64 qid = 0;
	char *src, *cols;
	int rc, i;

	(void)zTempDir;
	*pz = NULL;
	*pi_qid = 0;
	rc = open_local(zFilename, zCipherKey, 0, &db, pz);
	if (rc == LV_OK)
		rc = execf(db, pz, "BEGIN IMMEDIATE");
	if (rc != LV_OK)
		goto done;
	rc = query(db, "SELECT last_qid + 1 FROM main.\"lanvadex$sync\"", NULL, 0, &last, pz);
	if (rc == LV_OK) {
		qid = atoll(last.v[0]);
		rc = query(db, "UPDATE main.\"lanvadex$sync\" SET last_qid = ?1", NULL, qid, NULL, pz);
	}
	if (rc == LV_OK)
		rc = query(db, "INSERT INTO main.\"lanvadex$quarantine\" (qid) VALUES (?1)", NULL, qid, NULL, pz);
	if (rc == LV_OK)
		rc = synced_tables(db, &tables, pz);
	for (i = 0; rc == LV_OK && i < tables.n; i++) {
		const char *t = tables.v[i];
		src = changes_sql(t);
		rc = execf(db, pz, "CREATE TABLE main.\"lanvadex$q%lld$%w\" AS %s", qid, t, src);
		sqlite3_free(src);
		cols = rc == LV_OK ? column_list(db, "main", t, pz) : NULL;
		if (cols)
			rc = execf(db, pz, "DELETE FROM main.\"%w\"; INSERT INTO main.\"%w\" (rowid, %s) SELECT \"lanvadex$rowid\", %s FROM main.\"lanvadex$base$%w\"",
				t, t, cols, cols, t);
		else
			rc = LV_ERROR;
		free(cols);
	}
	rc = commit_or_rollback(db, rc, pz);
	if (rc == LV_OK)
		*pi_qid = qid;
done:
	names_free(&last);
	names_free(&tables);
	sqlite3_close(db);
	return rc;
}

int lanvadex_delete_quarantine(const char *zFilename, const char *zCipherKey, sqlite3_int64 qid, char **pszErrorDetails)
{
	sqlite3 *db = NULL;
	int rc;
	*pszErrorDetails = NULL;
	rc = open_local(zFilename, zCipherKey, 0, &db, pszErrorDetails);
	if (rc == LV_OK)
		rc = execf(db, pszErrorDetails, "BEGIN IMMEDIATE");
	if (rc == LV_OK) {
		rc = check_qid(db, qid, pszErrorDetails);
		if (rc == LV_OK)
			rc = drop_quarantine(db, qid, pszErrorDetails);
		rc = commit_or_rollback(db, rc, pszErrorDetails);
	}
	sqlite3_close(db);
	return rc;
}

const char *lanvadex_errstr(int rc)
{
	for (size_t i = 0; i < sizeof error_texts / sizeof error_texts[0]; i++)
		if (error_texts[i].code == rc)
			return error_texts[i].text;
	return "unknown error";
}

void lanvadex_free(void *p)
{
	free(p);
}

int lanvadex_setup_our_ca_bundle(const char *path)
{
	return is_folder(path) ? LV_OK : LV_INVALID_ARG;
}
