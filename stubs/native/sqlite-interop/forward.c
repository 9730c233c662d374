/* Stands in for the plain SQLite functions of SQLite.Interop (System.Data.SQLite's native library): each name of
   names.h that System.Data.SQLite.dll imports (hashed) is a GNU ifunc whose resolver hands out the function of
   libe_sqlite3 (SQLitePCLRaw.lib.e_sqlite3), so any signature passes through unchanged. */
#define IOP(hash, name)
#define FWD(hash, name) \
    extern void name(void); \
    static void *hash##_resolve(void) { return (void *)name; } \
    void hash(void) __attribute__((ifunc(#hash "_resolve")));
#include "names.h"
