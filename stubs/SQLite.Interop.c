/* Stand-in for the native SQLite.Interop.dll of System.Data.SQLite (part of the SQL Server stand-in):
   the *_interop entry points that the managed provider imports, written over Debian's libsqlite3.
   The plain sqlite3_* entry points resolve through libsqlite3. sqlite3_key accepts the key and encrypts nothing. */
#include <string.h>
#include <sqlite3.h>

static void last_rows_affected(sqlite3_context *ctx, int argc, sqlite3_value **argv)
{
    sqlite3_result_int(ctx, sqlite3_changes(sqlite3_context_db_handle(ctx)));
}

int sqlite3_open_interop(const char *file, const char *vfs, int flags, int extFuncs, sqlite3 **db)
{
    int rc = sqlite3_open_v2(file, db, flags, vfs);
    if (rc == SQLITE_OK)
        sqlite3_create_function(*db, "last_rows_affected", 0, SQLITE_UTF8, 0, last_rows_affected, 0, 0);
    return rc;
}

int sqlite3_close_interop(sqlite3 *db) { return sqlite3_close_v2(db); }
int sqlite3_key(sqlite3 *db, const void *key, int len) { return SQLITE_OK; }
int sqlite3_changes_interop(sqlite3 *db) { return sqlite3_changes(db); }
int sqlite3_finalize_interop(sqlite3_stmt *stmt) { return sqlite3_finalize(stmt); }
int sqlite3_reset_interop(sqlite3_stmt *stmt) { return sqlite3_reset(stmt); }

int sqlite3_prepare_interop(sqlite3 *db, const char *sql, int n, sqlite3_stmt **stmt, const char **remain, int *nRemain)
{
    int rc = sqlite3_prepare_v2(db, sql, n, stmt, remain);
    *nRemain = n - (int)(*remain - sql);
    return rc;
}

static const char *with_len(const char *s, int *len)
{
    *len = s ? (int)strlen(s) : 0;
    return s;
}

const char *sqlite3_errmsg_interop(sqlite3 *db, int *len) { return with_len(sqlite3_errmsg(db), len); }
const char *sqlite3_column_name_interop(sqlite3_stmt *s, int i, int *len) { return with_len(sqlite3_column_name(s, i), len); }
const char *sqlite3_column_decltype_interop(sqlite3_stmt *s, int i, int *len) { return with_len(sqlite3_column_decltype(s, i), len); }
const char *sqlite3_bind_parameter_name_interop(sqlite3_stmt *s, int i, int *len) { return with_len(sqlite3_bind_parameter_name(s, i), len); }

const unsigned char *sqlite3_column_text_interop(sqlite3_stmt *s, int i, int *len)
{
    const unsigned char *t = sqlite3_column_text(s, i);
    *len = sqlite3_column_bytes(s, i);
    return t;
}

const unsigned char *sqlite3_value_text_interop(sqlite3_value *v, int *len)
{
    const unsigned char *t = sqlite3_value_text(v);
    *len = sqlite3_value_bytes(v);
    return t;
}

int sqlite3_create_function_interop(sqlite3 *db, const char *name, int nArgs, int nType, void *user,
    void (*func)(sqlite3_context *, int, sqlite3_value **), void (*step)(sqlite3_context *, int, sqlite3_value **),
    void (*final)(sqlite3_context *), int needCollSeq)
{
    return sqlite3_create_function(db, name, nArgs, nType, user, func, step, final);
}
