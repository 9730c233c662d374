/* Stands in for the *_interop / interop_* functions of SQLite.Interop (System.Data.SQLite's native library, served
   for linux-x64 only), written over SQLite's public C API of libe_sqlite3. They are exported under the hashed
   names of names.h. Opening a connection registers the SQL functions that EF6's SQLite SQL uses (charindex,
   leftstr, rightstr, reverse, replicate, square, cot, atn2). Collation sequences of user functions and VDBE
   cursors are SQLite internals: those calls report nothing / an error. */
#include <math.h>
#include <string.h>
#include <sqlite3.h>

#define TEXT_LEN(p) ((p) ? (int)strlen((const char *)(p)) : 0)

static int text16_len(const void *p)
{
    const unsigned short *s = p;
    int n = 0;
    while (s && s[n])
        n++;
    return n * 2;
}

#define NAME_INTEROP(name) \
    static const char *name##_interop(sqlite3_stmt *stmt, int i, int *len) \
    { const char *p = name(stmt, i); *len = TEXT_LEN(p); return p; } \
    static const void *name##16_interop(sqlite3_stmt *stmt, int i, int *len) \
    { const void *p = name##16(stmt, i); *len = text16_len(p); return p; }

NAME_INTEROP(sqlite3_column_database_name)
NAME_INTEROP(sqlite3_column_decltype)
NAME_INTEROP(sqlite3_column_name)
NAME_INTEROP(sqlite3_column_origin_name)
NAME_INTEROP(sqlite3_column_table_name)

static const char *sqlite3_bind_parameter_name_interop(sqlite3_stmt *stmt, int i, int *len)
{
    const char *p = sqlite3_bind_parameter_name(stmt, i);
    *len = TEXT_LEN(p);
    return p;
}

static const unsigned char *sqlite3_column_text_interop(sqlite3_stmt *stmt, int i, int *len)
{
    const unsigned char *p = sqlite3_column_text(stmt, i);
    *len = sqlite3_column_bytes(stmt, i);
    return p;
}

static const void *sqlite3_column_text16_interop(sqlite3_stmt *stmt, int i, int *len)
{
    const void *p = sqlite3_column_text16(stmt, i);
    *len = sqlite3_column_bytes16(stmt, i);
    return p;
}

static const unsigned char *sqlite3_value_text_interop(sqlite3_value *value, int *len)
{
    const unsigned char *p = sqlite3_value_text(value);
    *len = sqlite3_value_bytes(value);
    return p;
}

static const void *sqlite3_value_text16_interop(sqlite3_value *value, int *len)
{
    const void *p = sqlite3_value_text16(value);
    *len = sqlite3_value_bytes16(value);
    return p;
}

static const char *sqlite3_errmsg_interop(sqlite3 *db, int *len)
{
    const char *p = sqlite3_errmsg(db);
    *len = TEXT_LEN(p);
    return p;
}

static int sqlite3_prepare_interop(sqlite3 *db, const char *sql, int bytes, sqlite3_stmt **stmt, const char **tail, int *len)
{
    int rc = sqlite3_prepare_v2(db, sql, bytes, stmt, tail);
    *len = TEXT_LEN(*tail);
    return rc;
}

static int sqlite3_table_column_metadata_interop(sqlite3 *db, const char *zDb, const char *zTable, const char *zColumn,
    const char **type, const char **coll, int *notNull, int *primaryKey, int *autoinc, int *typeLen, int *collLen)
{
    int rc = sqlite3_table_column_metadata(db, zDb, zTable, zColumn, type, coll, notNull, primaryKey, autoinc);
    *typeLen = TEXT_LEN(*type);
    *collLen = TEXT_LEN(*coll);
    return rc;
}

static __thread char *index_coll;

static int sqlite3_index_column_info_interop(sqlite3 *db, const char *zDb, const char *zIndex, const char *zColumn,
    int *sortOrder, int *onError, const char **coll, int *collLen)
{
    sqlite3_stmt *stmt;
    char *sql = sqlite3_mprintf("SELECT x.\"desc\", x.coll, l.\"unique\" FROM \"%w\".sqlite_master m,"
        " pragma_index_list(m.tbl_name, %Q) l, pragma_index_xinfo(l.name, %Q) x"
        " WHERE m.name = %Q AND l.name = m.name AND x.name = %Q", zDb, zDb, zDb, zIndex, zColumn);
    int rc = sqlite3_prepare_v2(db, sql, -1, &stmt, 0);
    sqlite3_free(sql);
    if (rc != SQLITE_OK)
        return rc;
    rc = sqlite3_step(stmt) == SQLITE_ROW ? SQLITE_OK : SQLITE_ERROR;
    if (rc == SQLITE_OK)
    {
        *sortOrder = sqlite3_column_int(stmt, 0);
        *onError = sqlite3_column_int(stmt, 2) ? 2 /* abort */ : 0 /* none */;
        sqlite3_free(index_coll);
        index_coll = sqlite3_mprintf("%s", sqlite3_column_text(stmt, 1));
        *coll = index_coll;
        *collLen = TEXT_LEN(index_coll);
    }
    sqlite3_finalize(stmt);
    return rc;
}

static int sqlite3_malloc_size_interop(void *p) { return (int)sqlite3_msize(p); }
static const char *interop_libversion(void) { return "1.0.115.5"; }
static const char *interop_sourceid(void) { return "Fiberizer stand-in over e_sqlite3"; }
static int interop_compileoption_used(const char *name) { return 0; }
static const char *interop_compileoption_get(int i) { return 0; }
static int sqlite3_close_interop(sqlite3 *db) { return sqlite3_close_v2(db); }
static int sqlite3_finalize_interop(sqlite3_stmt *stmt) { return sqlite3_finalize(stmt); }
static int sqlite3_reset_interop(sqlite3_stmt *stmt) { return sqlite3_reset(stmt); }
static int sqlite3_changes_interop(sqlite3 *db) { return sqlite3_changes(db); }
static int sqlite3_backup_finish_interop(sqlite3_backup *backup) { return sqlite3_backup_finish(backup); }
static int sqlite3_blob_close_interop(sqlite3_blob *blob) { return sqlite3_blob_close(blob); }

static int sqlite3_create_function_interop(sqlite3 *db, const char *name, int args, int textRep, void *user,
    void (*func)(sqlite3_context *, int, sqlite3_value **), void (*step)(sqlite3_context *, int, sqlite3_value **),
    void (*final)(sqlite3_context *), int needCollSeq)
{
    return sqlite3_create_function(db, name, args, textRep, user, func, step, final);
}

static const char *sqlite3_context_collseq_interop(sqlite3_context *ctx, int *type, int *enc, int *len)
{
    *type = *enc = *len = 0;
    return 0;
}

static int sqlite3_context_collcompare_interop(sqlite3_context *ctx, const char *p1, int len1, const char *p2, int len2)
{
    return 0;
}

static int sqlite3_cursor_rowid_interop(sqlite3_stmt *stmt, int cursor, sqlite3_int64 *rowid) { return SQLITE_ERROR; }
static int sqlite3_table_cursor_interop(sqlite3_stmt *stmt, int db, int tableRootPage) { return -1; }

/* Extension functions (SQL Server's names, as EF6's SQLite provider writes them); text counted in UTF-8 characters. */

static int null_arg(sqlite3_context *ctx, int argc, sqlite3_value **argv)
{
    for (int i = 0; i < argc; i++)
        if (sqlite3_value_type(argv[i]) == SQLITE_NULL)
        {
            sqlite3_result_null(ctx);
            return 1;
        }
    return 0;
}

/* Bytes of the first n characters of s (all of s if it is shorter). */
static int utf8_bytes(const unsigned char *s, int n)
{
    const unsigned char *p = s;
    while (*p && n-- > 0)
        for (p++; (*p & 0xC0) == 0x80; p++)
            ;
    return (int)(p - s);
}

static int utf8_chars(const unsigned char *s, int bytes)
{
    int n = 0;
    for (int i = 0; i < bytes; i++)
        n += (s[i] & 0xC0) != 0x80;
    return n;
}

/* charindex(pattern, text[, start]): 1-based position of pattern in text from start, 0 if absent. */
static void charindex(sqlite3_context *ctx, int argc, sqlite3_value **argv)
{
    if (null_arg(ctx, argc, argv))
        return;
    const char *pattern = (const char *)sqlite3_value_text(argv[0]);
    const unsigned char *text = sqlite3_value_text(argv[1]);
    int start = argc == 3 && sqlite3_value_int(argv[2]) > 1 ? sqlite3_value_int(argv[2]) - 1 : 0;
    const unsigned char *from = text + utf8_bytes(text, start);
    const char *hit = strstr((const char *)from, pattern);
    sqlite3_result_int(ctx, hit ? start + utf8_chars(from, (int)(hit - (const char *)from)) + 1 : 0);
}

static void leftstr(sqlite3_context *ctx, int argc, sqlite3_value **argv)
{
    if (null_arg(ctx, argc, argv))
        return;
    const unsigned char *s = sqlite3_value_text(argv[0]);
    sqlite3_result_text(ctx, (const char *)s, utf8_bytes(s, sqlite3_value_int(argv[1])), SQLITE_TRANSIENT);
}

static void rightstr(sqlite3_context *ctx, int argc, sqlite3_value **argv)
{
    if (null_arg(ctx, argc, argv))
        return;
    const unsigned char *s = sqlite3_value_text(argv[0]);
    int skip = utf8_chars(s, sqlite3_value_bytes(argv[0])) - sqlite3_value_int(argv[1]);
    const unsigned char *p = s + utf8_bytes(s, skip);
    sqlite3_result_text(ctx, (const char *)p, -1, SQLITE_TRANSIENT);
}

static void reverse(sqlite3_context *ctx, int argc, sqlite3_value **argv)
{
    if (null_arg(ctx, argc, argv))
        return;
    const unsigned char *s = sqlite3_value_text(argv[0]);
    int len = sqlite3_value_bytes(argv[0]);
    char *r = sqlite3_malloc(len + 1);
    if (!r)
    {
        sqlite3_result_error_nomem(ctx);
        return;
    }
    for (int i = 0, n; i < len; i += n)
    {
        n = utf8_bytes(s + i, 1);
        memcpy(r + len - i - n, s + i, n);
    }
    sqlite3_result_text(ctx, r, len, sqlite3_free);
}

static void replicate(sqlite3_context *ctx, int argc, sqlite3_value **argv)
{
    if (null_arg(ctx, argc, argv))
        return;
    const char *s = (const char *)sqlite3_value_text(argv[0]);
    sqlite3_int64 len = sqlite3_value_bytes(argv[0]), count = sqlite3_value_int64(argv[1]);
    if (count < 0)
        count = 0;
    char *r = sqlite3_malloc64(len * count + 1);
    if (!r)
    {
        sqlite3_result_error_nomem(ctx);
        return;
    }
    for (sqlite3_int64 i = 0; i < count; i++)
        memcpy(r + i * len, s, len);
    sqlite3_result_text64(ctx, r, len * count, sqlite3_free, SQLITE_UTF8);
}

static void square(sqlite3_context *ctx, int argc, sqlite3_value **argv)
{
    if (null_arg(ctx, argc, argv))
        return;
    if (sqlite3_value_type(argv[0]) == SQLITE_INTEGER)
        sqlite3_result_int64(ctx, sqlite3_value_int64(argv[0]) * sqlite3_value_int64(argv[0]));
    else
        sqlite3_result_double(ctx, sqlite3_value_double(argv[0]) * sqlite3_value_double(argv[0]));
}

static void cot(sqlite3_context *ctx, int argc, sqlite3_value **argv)
{
    if (!null_arg(ctx, argc, argv))
        sqlite3_result_double(ctx, 1.0 / tan(sqlite3_value_double(argv[0])));
}

static void atn2(sqlite3_context *ctx, int argc, sqlite3_value **argv)
{
    if (!null_arg(ctx, argc, argv))
        sqlite3_result_double(ctx, atan2(sqlite3_value_double(argv[0]), sqlite3_value_double(argv[1])));
}

static const struct
{
    const char *name;
    int args;
    void (*func)(sqlite3_context *, int, sqlite3_value **);
} functions[] = {
    { "charindex", 2, charindex }, { "charindex", 3, charindex }, { "leftstr", 2, leftstr }, { "rightstr", 2, rightstr },
    { "reverse", 1, reverse }, { "replicate", 2, replicate }, { "square", 1, square }, { "cot", 1, cot }, { "atn2", 2, atn2 },
};

static int sqlite3_open_interop(const char *filename, const char *vfs, int flags, int extFuncs, sqlite3 **db)
{
    int rc = sqlite3_open_v2(filename, db, flags, vfs);
    for (size_t i = 0; rc == SQLITE_OK && extFuncs && i < sizeof functions / sizeof *functions; i++)
        rc = sqlite3_create_function(*db, functions[i].name, functions[i].args, SQLITE_UTF8 | SQLITE_DETERMINISTIC, 0,
            functions[i].func, 0, 0);
    return rc;
}

static int sqlite3_open16_interop(const char *filename, const char *vfs, int flags, int extFuncs, sqlite3 **db)
{
    int rc = sqlite3_open_interop(filename, vfs, flags, extFuncs, db);
    return rc == SQLITE_OK ? sqlite3_exec(*db, "PRAGMA encoding = \"UTF-16\";", 0, 0, 0) : rc;
}

#define FWD(hash, name)
#define IOP(hash, name) extern __typeof(name) hash __attribute__((alias(#name)));
#include "names.h"
