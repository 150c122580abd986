/*
 * Stand-in for the native "SQLite.Interop.dll" of System.Data.SQLite 1.0.115.5, which ships no
 * native library for every architecture. The managed provider calls its plain sqlite3_* imports
 * straight into the system libsqlite3 (mapped by bin/System.Data.SQLite.dll.config); the *_interop
 * and interop_* helpers it also imports are written here on top of the public SQLite API.
 */
#include <string.h>
#include <sqlite3.h>

#define TEXT_LEN(p, n) do { if (plen) *plen = (p) ? (n) : 0; } while (0)

/* last_rows_affected(): the row count of the last INSERT, UPDATE or DELETE, as the EF6 provider reads it. */
static void last_rows_affected(sqlite3_context *ctx, int argc, sqlite3_value **argv)
{
  (void)argc; (void)argv;
  sqlite3_result_int(ctx, sqlite3_changes(sqlite3_context_db_handle(ctx)));
}

static int open_db(const char *filename, const char *vfs, int flags, int extFuncs, sqlite3 **ppdb)
{
  int rc = sqlite3_open_v2(filename, ppdb, flags & 0xFF, vfs);
  if (rc == SQLITE_OK && extFuncs)
    rc = sqlite3_create_function(*ppdb, "last_rows_affected", 0, SQLITE_UTF8, 0, last_rows_affected, 0, 0);
  if (rc == SQLITE_OK)
    sqlite3_extended_result_codes(*ppdb, 0);
  return rc;
}

int sqlite3_open_interop(const char *filename, const char *vfs, int flags, int extFuncs, sqlite3 **ppdb)
{
  return open_db(filename, vfs, flags, extFuncs, ppdb);
}

int sqlite3_open16_interop(const char *filename, const char *vfs, int flags, int extFuncs, sqlite3 **ppdb)
{
  int rc = open_db(filename, vfs, flags, extFuncs, ppdb);
  if (rc == SQLITE_OK)
    rc = sqlite3_exec(*ppdb, "PRAGMA encoding = \"UTF-16\";", 0, 0, 0);
  return rc;
}

int sqlite3_close_interop(sqlite3 *db) { return sqlite3_close_v2(db); }
int sqlite3_changes_interop(sqlite3 *db) { return sqlite3_changes(db); }
int sqlite3_finalize_interop(sqlite3_stmt *stmt) { return sqlite3_finalize(stmt); }
int sqlite3_reset_interop(sqlite3_stmt *stmt) { return sqlite3_reset(stmt); }
int sqlite3_backup_finish_interop(sqlite3_backup *p) { return sqlite3_backup_finish(p); }
int sqlite3_blob_close_interop(sqlite3_blob *p) { return sqlite3_blob_close(p); }
int sqlite3_malloc_size_interop(void *p) { return (int)sqlite3_msize(p); }

const char *sqlite3_errmsg_interop(sqlite3 *db, int *plen)
{
  const char *p = sqlite3_errmsg(db);
  TEXT_LEN(p, (int)strlen(p));
  return p;
}

int sqlite3_prepare_interop(sqlite3 *db, const char *sql, int nbytes, sqlite3_stmt **ppstmt, const char **ptail, int *plen)
{
  int rc = sqlite3_prepare_v2(db, sql, nbytes, ppstmt, ptail);
  *plen = nbytes - (int)(*ptail - sql);
  return rc;
}

const char *sqlite3_bind_parameter_name_interop(sqlite3_stmt *stmt, int i, int *plen)
{
  const char *p = sqlite3_bind_parameter_name(stmt, i);
  TEXT_LEN(p, (int)strlen(p));
  return p;
}

/* Column metadata: UTF-8 names with their byte length, UTF-16 names with theirs in bytes. */
static int len16(const void *p)
{
  const unsigned short *s = p;
  int n = 0;
  while (s[n]) n++;
  return n * 2;
}

#define NAME8(fn) const char *fn##_interop(sqlite3_stmt *stmt, int i, int *plen) \
  { const char *p = fn(stmt, i); TEXT_LEN(p, (int)strlen(p)); return p; }
#define NAME16(fn) const void *fn##_interop(sqlite3_stmt *stmt, int i, int *plen) \
  { const void *p = fn(stmt, i); TEXT_LEN(p, len16(p)); return p; }

NAME8(sqlite3_column_name)
NAME16(sqlite3_column_name16)
NAME8(sqlite3_column_decltype)
NAME16(sqlite3_column_decltype16)
NAME8(sqlite3_column_database_name)
NAME16(sqlite3_column_database_name16)
NAME8(sqlite3_column_table_name)
NAME16(sqlite3_column_table_name16)
NAME8(sqlite3_column_origin_name)
NAME16(sqlite3_column_origin_name16)

const unsigned char *sqlite3_column_text_interop(sqlite3_stmt *stmt, int i, int *plen)
{
  const unsigned char *p = sqlite3_column_text(stmt, i);
  *plen = sqlite3_column_bytes(stmt, i);
  return p;
}

const void *sqlite3_column_text16_interop(sqlite3_stmt *stmt, int i, int *plen)
{
  const void *p = sqlite3_column_text16(stmt, i);
  *plen = sqlite3_column_bytes16(stmt, i);
  return p;
}

const unsigned char *sqlite3_value_text_interop(sqlite3_value *v, int *plen)
{
  const unsigned char *p = sqlite3_value_text(v);
  *plen = sqlite3_value_bytes(v);
  return p;
}

const void *sqlite3_value_text16_interop(sqlite3_value *v, int *plen)
{
  const void *p = sqlite3_value_text16(v);
  *plen = sqlite3_value_bytes16(v);
  return p;
}

int sqlite3_create_function_interop(sqlite3 *db, const char *name, int nargs, int textrep, void *user,
  void (*func)(sqlite3_context *, int, sqlite3_value **), void (*step)(sqlite3_context *, int, sqlite3_value **),
  void (*final)(sqlite3_context *), int needCollSeq)
{
  (void)needCollSeq;
  return sqlite3_create_function(db, name, nargs, textrep, user, func, step, final);
}

/* The public API does not expose a function's collating sequence: none is reported, and strings compare by bytes. */
const char *sqlite3_context_collseq_interop(sqlite3_context *ctx, int *ptype, int *penc, int *plen)
{
  (void)ctx;
  *ptype = 0; *penc = 0; *plen = 0;
  return 0;
}

int sqlite3_context_collcompare_interop(sqlite3_context *ctx, const void *p1, int l1, const void *p2, int l2)
{
  int c = memcmp(p1, p2, l1 < l2 ? l1 : l2);
  (void)ctx;
  return c ? c : l1 - l2;
}

int sqlite3_table_column_metadata_interop(sqlite3 *db, const char *dbName, const char *table, const char *column,
  const char **dataType, const char **collSeq, int *notNull, int *primaryKey, int *autoInc, int *dtLen, int *csLen)
{
  int rc = sqlite3_table_column_metadata(db, dbName, table, column, dataType, collSeq, notNull, primaryKey, autoInc);
  *dtLen = (rc == SQLITE_OK && *dataType) ? (int)strlen(*dataType) : 0;
  *csLen = (rc == SQLITE_OK && *collSeq) ? (int)strlen(*collSeq) : 0;
  return rc;
}

/* Sort order and collation of an index column, read through PRAGMA index_xinfo. */
int sqlite3_index_column_info_interop(sqlite3 *db, const char *dbName, const char *index, const char *column,
  int *sortOrder, int *onError, const char **collSeq, int *colLen)
{
  static __thread char coll[256];
  sqlite3_stmt *stmt;
  char *sql = sqlite3_mprintf("PRAGMA \"%w\".index_xinfo(\"%w\")", dbName ? dbName : "main", index);
  int rc = sqlite3_prepare_v2(db, sql, -1, &stmt, 0);
  sqlite3_free(sql);
  if (rc != SQLITE_OK)
    return rc;
  rc = SQLITE_ERROR;
  while (sqlite3_step(stmt) == SQLITE_ROW)
  {
    const char *name = (const char *)sqlite3_column_text(stmt, 2);
    if (name && sqlite3_stricmp(name, column) == 0)
    {
      *sortOrder = sqlite3_column_int(stmt, 3);
      *onError = 0;
      sqlite3_snprintf(sizeof coll, coll, "%s", (const char *)sqlite3_column_text(stmt, 4));
      *collSeq = coll;
      *colLen = (int)strlen(coll);
      rc = SQLITE_OK;
      break;
    }
  }
  sqlite3_finalize(stmt);
  return rc;
}

/* Cursor internals of the VDBE are not reachable through the public API. */
int sqlite3_cursor_rowid_interop(sqlite3_stmt *stmt, int cursor, sqlite3_int64 *prowid)
{
  (void)stmt; (void)cursor;
  *prowid = 0;
  return SQLITE_ERROR;
}

int sqlite3_table_cursor_interop(sqlite3_stmt *stmt, int db, int tableRootPage)
{
  (void)stmt; (void)db; (void)tableRootPage;
  return -1;
}

const char *interop_libversion(void) { return "1.0.115.5"; }
const char *interop_sourceid(void) { return sqlite3_sourceid(); }
int interop_compileoption_used(const char *name) { return sqlite3_compileoption_used(name); }
const char *interop_compileoption_get(int n) { return sqlite3_compileoption_get(n); }
