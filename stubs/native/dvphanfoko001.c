/*
 * Stand-in for the case-file host's claims-account library dvphanfoko001.dll: an account (one
 * matter and sub account) is the file foko_LOCATION_NUMBER_SUBACCOUNT.csv in the data folder
 * (see standin.h). GetFoko opens it as of the interest date, leaving out bookings dated later;
 * GetFokoData reads table 1, its bookings, by row (from 1) and column name.
 */
#include "standin.h"
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define MAX_FOKO 64
#define MAX_COLUMNS 64
#define OUT_MAX 255

struct foko
{
    int used;
    int columns;
    char *names[MAX_COLUMNS];
    int rows;
    char **cells; /* rows * columns values */
};

static struct foko fokos[MAX_FOKO];

static int split(char *line, char **fields)
{
    int n = 0;
    char *next;
    line[strcspn(line, "\r\n")] = '\0';
    while (line != NULL && n < MAX_COLUMNS)
    {
        next = strchr(line, ';');
        if (next != NULL)
            *next++ = '\0';
        fields[n++] = strdup(line);
        line = next;
    }
    return n;
}

static int column(const struct foko *f, const char *name)
{
    int c;
    for (c = 0; name != NULL && c < f->columns; c++)
    {
        if (strcasecmp(f->names[c], name) == 0)
            return c;
    }
    return -1;
}

/* dd.MM.yyyy as yyyymmdd; 0 when the text is no date. */
static long day(const char *text)
{
    int d, m, y;
    return text != NULL && sscanf(text, "%d.%d.%d", &d, &m, &y) == 3 ? y * 10000L + m * 100 + d : 0;
}

static void release(struct foko *f)
{
    int i;
    for (i = 0; i < f->columns; i++)
        free(f->names[i]);
    for (i = 0; i < f->rows * f->columns; i++)
        free(f->cells[i]);
    free(f->cells);
    memset(f, 0, sizeof *f);
}

static int load(struct foko *f, const char *path, long until)
{
    char line[8192];
    char *fields[MAX_COLUMNS];
    int n, c, date;
    FILE *in = fopen(path, "r");
    if (in == NULL)
        return 0;
    if (fgets(line, sizeof line, in) != NULL)
        f->columns = split(line, f->names);
    date = column(f, "FTCD_DATUM");
    while (f->columns > 0 && fgets(line, sizeof line, in) != NULL)
    {
        if (line[strspn(line, " \r\n")] == '\0')
            continue;
        n = split(line, fields);
        for (c = n; c < f->columns; c++)
            fields[c] = strdup("");
        if (until > 0 && date >= 0 && day(fields[date]) > until)
        {
            for (c = 0; c < f->columns; c++)
                free(fields[c]);
            continue;
        }
        f->cells = realloc(f->cells, sizeof(char *) * (size_t)(f->rows + 1) * (size_t)f->columns);
        memcpy(f->cells + f->rows * f->columns, fields, sizeof(char *) * (size_t)f->columns);
        for (c = f->columns; c < n; c++)
            free(fields[c]);
        f->rows++;
    }
    fclose(in);
    f->used = 1;
    return 1;
}

static void put_int(char *buffer, int value)
{
    if (buffer != NULL)
        snprintf(buffer, OUT_MAX, "%d", value);
}

/*
 * Opens the account of the matter text and sub account. Returns its handle (0 when there is no
 * such account) and writes: the account's seat (its handle, 0 when it holds no bookings), the
 * number of bookings, of claim entries (booking types 1 and 21), of titles and of measures (the
 * stand-in keeps neither), and the daily interest (none is computed here).
 */
EXPORT int GetFoko(const char *akte, int subAccount, const char *titelNr, int massnahmenNr,
                   const char *zinsDatum, int refresh, char *seat, char *bookings, char *claims,
                   char *titles, char *measures, char *dailyInterest)
{
    char name[256], path[4096];
    char *outs[] = { seat, bookings, claims, titles, measures, dailyInterest };
    int location, nr, slot, row, type, count = 0;
    size_t i;
    (void)titelNr;
    (void)massnahmenNr;
    (void)refresh;
    for (i = 0; i < sizeof outs / sizeof outs[0]; i++)
    {
        if (outs[i] != NULL)
            outs[i][0] = '\0';
    }
    if (!si_parse_matter(akte, &location, &nr))
        return 0;
    snprintf(name, sizeof name, "foko_%d_%d_%d.csv", location, nr, subAccount);
    for (slot = 0; slot < MAX_FOKO && fokos[slot].used; slot++)
        ;
    if (slot == MAX_FOKO || !si_path(name, path, sizeof path) || !load(&fokos[slot], path, day(zinsDatum)))
        return 0;
    type = column(&fokos[slot], "FTCI_ARTBUCHUNG");
    for (row = 0; type >= 0 && row < fokos[slot].rows; row++)
    {
        int t = atoi(fokos[slot].cells[row * fokos[slot].columns + type]);
        count += t == 1 || t == 21;
    }
    put_int(seat, fokos[slot].rows > 0 ? slot + 1 : 0);
    put_int(bookings, fokos[slot].rows);
    put_int(claims, count);
    put_int(titles, 0);
    put_int(measures, 0);
    put_int(dailyInterest, 0);
    return slot + 1;
}

EXPORT int ReleaseFoko(int handle)
{
    if (handle < 1 || handle > MAX_FOKO || !fokos[handle - 1].used)
        return 0;
    release(&fokos[handle - 1]);
    return 1;
}

/* Writes the value of column in row (from 1) of table 1; empty and 0 when there is none. */
EXPORT int GetFokoData(int handle, int table, int row, const char *columnName, char *value)
{
    struct foko *f;
    int c;
    if (value != NULL)
        value[0] = '\0';
    if (handle < 1 || handle > MAX_FOKO || !fokos[handle - 1].used || table != 1 || value == NULL)
        return 0;
    f = &fokos[handle - 1];
    c = column(f, columnName);
    if (c < 0 || row < 1 || row > f->rows)
        return 0;
    si_copy(value, OUT_MAX, f->cells[(row - 1) * f->columns + c]);
    return 1;
}
