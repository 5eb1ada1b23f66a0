/*
 * Stand-in for the case-file host's database library dvphandb002.dll: the database path and
 * name come from db.txt in the data folder (see standin.h); statements are not run but recorded,
 * one a line, in executed.sql.
 */
#include "standin.h"
#include <stddef.h>

typedef int (*error_proc)(const char *user, const char *table, const char *source,
                          long long nativeError, long long fuStyle);

static error_proc errorProc;
static char dbPath[4096];
static char dbName[4096];

/* The path as db.txt gives it; empty when it gives none. */
EXPORT const char *IsGetDBPath(void)
{
    if (!si_value("db.txt", "path", dbPath, sizeof dbPath))
        dbPath[0] = '\0';
    return dbPath;
}

EXPORT const char *IsGetDBName(void)
{
    if (!si_value("db.txt", "name", dbName, sizeof dbName))
        dbName[0] = '\0';
    return dbName;
}

EXPORT int SetErrorProc(error_proc proc)
{
    errorProc = proc;
    return proc != NULL;
}

EXPORT int ClearErrorProc(void)
{
    int had = errorProc != NULL;
    errorProc = NULL;
    return had;
}

/* Records the statement; when that fails, the error procedure (if set) is told and 0 returned. */
EXPORT int IsExecute(const char *sql)
{
    if (sql != NULL && si_write("executed.sql", "a", sql))
        return 1;
    if (errorProc != NULL)
        errorProc("", "", sql, -1, 0);
    return 0;
}

/* Parses the matter text; location and number are 0 when it holds no matter. */
EXPORT void StringToAktNrBuff(int *location, int *nr, const char *matter)
{
    if (!si_parse_matter(matter, location, nr))
        *location = *nr = 0;
}
